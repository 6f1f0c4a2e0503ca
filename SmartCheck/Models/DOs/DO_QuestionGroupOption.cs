/*
 * Link row that places a question option inside a question group, with its own order text and a
 * score uid. It is stored in SQLite and JSON.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Opción de un grupo de preguntas
    /// </summary>
    public class DO_QuestionGroupOption : DOBase
    {
        [PrimaryKey]
        public string QuestionGroupOptionUid { get; set; }
        public string QuestionGroupUid { get; set; }
        public string QuestionOptionUid { get; set; }
        public string QuestionGroupOptionOrder { get; set; }
        public string ScoreUid { get; set; }
    }
}
