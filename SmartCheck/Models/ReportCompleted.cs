/*
 * Models a finished report as a flat record of uids, names, nullable dates and three flags, plus
 * lists of its header items, items, item binaries and report binaries. When Newtonsoft.Json
 * serializes it, the flags go through a custom boolean converter instead of the default handling.
 */
using Newtonsoft.Json;
using SmartCheck.Models.DOs;
using System;
using System.Collections.Generic;

namespace SmartCheck.Models
{
    public class ReportCompleted
    {
        public string ReportUid { get; set; }
        public string ReportName { get; set; }
        public string ReportDescription { get; set; }
        public string StatusUid { get; set; }
        public string UserUid { get; set; }
        public string TemplateUid { get; set; }
        public string ZoneUid { get; set; }
        public string ReportRelatedElement { get; set; }
        public DateTime? ReportStartDate { get; set; }
        public DateTime? ReportEndDate { get; set; }
        public DateTime? ReportExpectedDate { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? ChangedAt { get; set; }
        /// <summary>
        /// Enabled starts true, so a payload that omits it deserializes as enabled, while Pending
        /// and IsAction fall back to false.
        /// </summary>
        [JsonConverter(typeof(weldeLix.Tools.JsonBooleanConverter))]
        public bool Enabled { get; set; } = true;
        [JsonConverter(typeof(weldeLix.Tools.JsonBooleanConverter))]
        public bool Pending { get; set; }
        [JsonConverter(typeof(weldeLix.Tools.JsonBooleanConverter))]
        public bool IsAction { get; set; }

        public List<DO_ReportHeaderItem> ReportHeaderItems { get; set; }
        public List<DO_ReportItem> ReportItems { get; set; }
        public List<DO_ReportItemBinary> ReportItemBinarys { get; set; }
        public List<DO_ReportBinary> ReportBinarys { get; set; }
    }
}
