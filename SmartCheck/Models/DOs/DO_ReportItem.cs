/*
 * Answer row for one template item inside a report, stored in SQLite and JSON. It holds the answer
 * value, chosen option, score, comment, image binary uid, conditional data and an action uid.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Item de reporte
    /// </summary>
    public class DO_ReportItem : DOBase
    {
        [PrimaryKey]
        public string ReportItemUid { get; set; }
        public string TemplateItemUid { get; set; }
        public string ReportUid { get; set; }
        public string ScoreUid { get; set; }
        public string AnswerValue { get; set; }
        public string ReportItemBinaryImageUid { get; set; }
        public string QuestionOptionUid { get; set; }
        public string ReportItemComment { get; set; }
        public string UserUid { get; set; }
        public string OrganizationUid { get; set; }
        /// <summary>
        /// IsConditional, like IsAction, is read and written through JsonBooleanConverter.
        /// </summary>
        [JsonConverter(typeof(JsonBooleanConverter))]
        public bool IsConditional { get; set; }
        public string ConditionalParentUID { get; set; }
        public string ConditionalParentValue { get; set; }
        [JsonConverter(typeof(JsonBooleanConverter))]
        public bool IsAction { get; set; }
        public string ActionUid { get; set; }
    }
}
