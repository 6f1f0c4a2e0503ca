/*
 * Status row in SQLite and JSON, scoped to an organization. Items, question groups, reports and
 * templates point to it through StatusUid.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Estado
    /// </summary>
    public class DO_Status : DOBase
    {
        [PrimaryKey]
        public string StatusUid { get; set; }
        public string StatusName { get; set; }
        public string StatusDescription { get; set; }
        public string OrganizationUid { get; set; }
    }
}
