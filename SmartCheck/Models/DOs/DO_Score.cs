/*
 * Score row in SQLite and JSON, scoped to an organization. Items, question group options and
 * report answers refer to it by score uid.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Valoración
    /// </summary>
    public class DO_Score : DOBase
    {
        [PrimaryKey]
        public string ScoreUid { get; set; }
        public string ScoreName { get; set; }
        public string ScoreDescription { get; set; }
        public string ScoreOrder { get; set; }
        public string OrganizationUid { get; set; }
    }
}
