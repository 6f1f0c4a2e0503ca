/*
 * Display model for an action: the raw fields come from JSON, and four read-only label properties
 * build localized "Label: value" text for the UI. Each label is built on first read from a
 * resource string plus the raw field, then cached in its backing field. Dates go through
 * FormmatedDate, which picks month-first or day-first order from the current culture. The class
 * inherits ObservableObject, but none of these properties raise change notifications.
 */
using System;
using System.Globalization;
using System.Text;
using weldeLix.Tools;
using MvvmHelpers;
using Newtonsoft.Json;
using SmartCheck.Localization;

namespace SmartCheck.Models.VDOs
{
    public class VDO_Action : ObservableObject
    {
        private string responsibleText;
        private string estimatedDate;
        private string executionDate;
        private string executor;
        public string ReportUid { get; set; }
        public string ActionId { get; set; }
        public string ActionName { get; set; }
        public string ActionDescription { get; set; }
        public string ActionResponsible { get; set; }
        public string ActionExecutor { get; set; }
        public DateTime? ActionEstimatedDate { get; set; }
        public DateTime? ActionExecutionDate { get; set; }
        public string State { get; set; }
        public string TemplateUid { get; set; }
        public DateTime? CreatedAt { get; set; }
        [JsonConverter(typeof(JsonBooleanConverter))]
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// After the first read the text is cached while non-empty, so later changes to
        /// ActionResponsible do not show up. Only the private setter can reset it.
        /// </summary>
        public string ResponsibleText
        {
            get
            {
                if (string.IsNullOrEmpty(responsibleText))
                {
                    responsibleText = AppResources.ResourceManager.GetString("txt_Responsible") + ": " + ActionResponsible;
                }
                return responsibleText;
            }
            private set
            {
                responsibleText = value;
            }
        }

        /// <summary>
        /// When ActionEstimatedDate is null the date part is empty, and the result is just the
        /// label followed by ": ".
        /// </summary>
        public string EstimatedDate
        {
            get
            {
                if (string.IsNullOrEmpty(estimatedDate))
                {
                    estimatedDate = AppResources.ResourceManager.GetString("txt_EstimatedDate") + ": " + FormmatedDate(ActionEstimatedDate);
                }
                return estimatedDate;
            }
            private set
            {
                estimatedDate = value;
            }
        }

        public string ExecutionDate
        {
            get
            {
                if (string.IsNullOrEmpty(executionDate))
                {
                    executionDate = AppResources.ResourceManager.GetString("txt_ExecutionDate") + ": " + FormmatedDate(ActionExecutionDate);
                }
                return executionDate;
            }
            private set
            {
                executionDate = value;
            }
        }

        public string Executor
        {
            get
            {
                if (string.IsNullOrEmpty(executor))
                {
                    executor = AppResources.ResourceManager.GetString("txt_Executor") + ": " + ActionExecutor;
                }
                return executor;
            }
            private set
            {
                executor = value;
            }
        }

        #region Métodos públicos
        /// <summary>
        /// A culture name such as "en-US" or "en-GB" starts with "en" and gets MM/dd/yyyy; any
        /// other, such as "es-ES", gets dd/MM/yyyy. The "/" becomes the culture's date separator,
        /// and null returns an empty string.
        /// </summary>
        private string FormmatedDate(DateTime? date)
        {
            if (CultureInfo.CurrentCulture.Name.StartsWith("en"))
            {
                return date?.ToString("MM/dd/yyyy") ?? string.Empty;
            }
            return date?.ToString("dd/MM/yyyy") ?? string.Empty;
        }
        #endregion
    }
}
