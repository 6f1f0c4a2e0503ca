/*
 * Question group row in SQLite and JSON with a status uid. Items point to it through
 * QuestionGroupUid, and DO_QuestionGroupOption rows link options to it.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Grupo de pregunta
    /// </summary>
    public class DO_QuestionGroup : DOBase
    {
        [PrimaryKey]
        public string QuestionGroupUid { get; set; }
        public string QuestionGroupName { get; set; }
        public string QuestionGroupDescription { get; set; }
        public string QuestionGroupOrder { get; set; }
        public string StatusUid { get; set; }
    }
}
