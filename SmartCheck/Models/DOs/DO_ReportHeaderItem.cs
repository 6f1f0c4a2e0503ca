/*
 * Answer row for one template header item within a report, stored in SQLite and JSON. It holds the
 * chosen option, the score and the raw answer text.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Item de report header
    /// </summary>
    public class DO_ReportHeaderItem : DOBase
    {
        [PrimaryKey]
        public string ReportHeaderItemUid { get; set; }
        public string ReportHeaderItemComment { get; set; }
        public string UserUid { get; set; }
        public string ReportUid { get; set; }
        public string TemplateHeaderItemUid { get; set; }
        public string ScoreUid { get; set; }
        public string QuestionOptionUid { get; set; }
        public string AnswerValue { get; set; }
        /// <summary>
        /// These conditional fields match those of DO_TemplateHeaderItem: a flag, a parent uid and
        /// a parent value held as text.
        /// </summary>
        [JsonConverter(typeof(JsonBooleanConverter))]
        public bool IsConditional { get; set; }
        public string ConditionalParentUID { get; set; }
        public string ConditionalParentValue { get; set; }
    }
}
