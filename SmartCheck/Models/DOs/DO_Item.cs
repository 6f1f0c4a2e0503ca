/*
 * Item definition row kept in the local SQLite database and exchanged as JSON. It inherits the
 * enabled, timestamp and pending-sync fields from DOBase, and every link to another table is held
 * as a plain uid string.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    public class DO_Item : DOBase
    {
        /// <summary>
        /// sqlite-net uses ItemUid as the table key, so each item needs a uid that is unique in
        /// this table.
        /// </summary>
        [PrimaryKey]
        public string ItemUid { get; set; }
        public string ItemName { get; set; }
        public string ItemDescription { get; set; }
        public string StatusUid { get; set; }
        public string ItemStyleUid { get; set; }
        public string QuestionGroupUid { get; set; }
        public string UnitUid { get; set; }
        /// <summary>
        /// Range limits and the operand are kept as text, not as numbers.
        /// </summary>
        public string RangeMin { get; set; }
        public string RangeMax { get; set; }
        public string OperatorUid { get; set; }
        public string OperandValue { get; set; }
        public string TrueScoreUid { get; set; }
        public string FalseScoreUid { get; set; }
        public string RangeTrueMin { get; set; }
        public string RangeTrueMax { get; set; }
        public string HighlightedDocumentUid { get; set; }

        #region EXTRA DATA
        /// <summary>
        /// The Document fields are left out of JSON. They have no SQLite Ignore attribute, so they
        /// are still stored as columns.
        /// </summary>
        [JsonIgnore]
        public string DocumentPath { get; set; }
        [JsonIgnore]
        public string DocumentExt { get; set; }
        [JsonIgnore]
        public string DocumentName { get; set; }
        [JsonIgnore]
        public string DocumentUrl { get; set; }
        #endregion
    }
}
