/*
 * Report row saved locally and synced as JSON. It links a template, status, user and zone by uid
 * and carries the report's start, expected, due and end dates.
 */
using System;
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Reporte
    /// </summary>
    public class DO_Report : DOBase
    {
        /// <summary>
        /// Primary key, so each report needs a unique uid.
        /// </summary>
        [PrimaryKey]
        public string ReportUid { get; set; }
        public string ReportName { get; set; }
        public string ReportDescription { get; set; }
        public string TemplateUid { get; set; }
        public string StatusUid { get; set; }
        public string UserUid { get; set; }
        public string ZoneUid { get; set; }
        public string ReportRelatedElement { get; set; }

        /// <summary>
        /// CompletedStatus and the two first-value fields are not serialized to JSON. They have no
        /// SQLite Ignore attribute, so they are still stored as columns.
        /// </summary>
        [JsonIgnore]
        public string CompletedStatus { get; set; }

        #region First Item Value DO_ReportHeaderItem
        [JsonIgnore]
        public bool IsFirstValueActivated { get; set; }
        [JsonIgnore]
        public string FirstValue { get; set; }
        #endregion
        public DateTime? ReportStartDate { get; set; }
        public DateTime? ReportExpectedDate { get; set; }
        public DateTime? ReportDueDate { get; set; }
        public DateTime? ReportEndDate { get; set; }
        /// <summary>
        /// Read and written through JsonBooleanConverter, like the other bool flags.
        /// </summary>
        [JsonConverter(typeof(JsonBooleanConverter))]
        public bool IsAction { get; set; }
    }
}
