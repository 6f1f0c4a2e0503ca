/*
 * Template row saved in SQLite and JSON. It holds a version, cron text, links to the original and
 * previous template uids, and a derived date string.
 */
using System;
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Plantilla
    /// </summary>
    public class DO_Template : DOBase
    {
        [PrimaryKey]
        public string TemplateUid { get; set; }
        public string TemplateName { get; set; }
        public string TemplateDescription { get; set; }
        public string TemplateVersion { get; set; }
        public string TemplateCron { get; set; }
        public string StatusUid { get; set; }
        public string OriginalTemplateUid { get; set; }
        public string PreviousTemplateUid { get; set; }

        /// <summary>
        /// Backing field that holds yesterday's local date as yyyy-MM-dd.
        /// </summary>
        [JsonIgnore]
        private string miFechaSimulada;
        public string MiFechaSimuladaPeriodica
        {
            get
            {
                return miFechaSimulada;
            }
            // Any value assigned from code, JSON or the database is discarded. The setter always
            // stores the day before today in yyyy-MM-dd form.
            set
            {
                miFechaSimulada = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// Fills the date so a new instance has it before any setter runs.
        /// </summary>
        public DO_Template()
        {
            miFechaSimulada = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
        }
    }
}
