/*
 * Question option row in SQLite and JSON with a name, order text and status uid. It reaches
 * question groups only through DO_QuestionGroupOption links.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Opción de pregunta
    /// </summary>
    public class DO_QuestionOption : DOBase
    {
        [PrimaryKey]
        public string QuestionOptionUid { get; set; }
        public string QuestionOptionName { get; set; }
        public string QuestionOptionDescription { get; set; }
        public string QuestionOptionOrder { get; set; }
        public string StatusUid { get; set; }
    }
}
