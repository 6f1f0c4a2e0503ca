/*
 * Holds the connection settings for the checklist server: relative endpoint paths, the server
 * address for each environment, and one shared HttpClient that callers use for every request.
 * Creating an instance runs SetHttpClientConfig, which sets the timeout and builds the client with
 * its base address fixed at that moment. After that, the header and token methods change the
 * client's default headers, which apply to every later request on that client. GetCurrentServerUrl
 * is the source of every address, so the base address, the login URL and the logout URL all follow
 * the same override and environment rules.
 */
using weldeLix.Services.WebRequests;
using SmartCheck.Common;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace SmartCheck.ServerConfigs
{
    public class ServerConfig_Checklist : ServerConfig
    {
        #region Singleton
        /// <summary>
        /// Built when the class is first used, so the HttpClient and its base address are fixed
        /// then. Because the constructor is public, other instances with their own clients can
        /// still be created.
        /// </summary>
        public static ServerConfig_Checklist Instance { get; } = new ServerConfig_Checklist();
        #endregion

        #region EndPoints
        /// <summary>
        /// Each endpoint is a relative path that starts with a slash and is meant to be resolved
        /// against HttpClient.BaseAddress. The "/del" group mirrors the plain resource paths.
        /// </summary>
        public readonly string GetAllProfiles = "/api/profile";
        public readonly string GetAllStatus = "/api/status";
        public readonly string GetAllTemplates = "/api/template";
        public readonly string GetAllTemplatesBinaries = "/api/template_binary";
        public readonly string GetAllTemplatesZones = "/api/template_zone";
        public readonly string GetAllQuestionOptions = "/api/question_option";
        public readonly string GetAllQuestionGroups = "/api/question_group";
        public readonly string GetAllScores = "/api/score";
        public readonly string GetAllQuestionGroupOptions = "/api/question_group_option";
        public readonly string GetAllUnitGroup = "/api/unit_group";
        public readonly string GetAllUnits = "/api/unit";
        public readonly string GetAllOperatorGroups = "/api/operator_group";
        public readonly string GetAllOperators = "/api/operator";
        public readonly string GetAllItemTypes = "/api/item_type";
        public readonly string GetAllItemStyles = "/api/item_style";
        public readonly string GetAllItems = "/api/item";
        public readonly string GetAllItemsBinaries = "/api/item_binary";
        public readonly string GetAllTemplateItems = "/api/template_item";
        public readonly string GetAllTemplateHeadersItems = "/api/template_header_item";
        public readonly string GetAllReports = "/api/report";
        public readonly string GetAllReportBinaries = "/api/report_binary";
        public readonly string GetAllReportItems = "/api/report_item";
        public readonly string GetAllReportItemBinaries = "/api/report_item_binary";
        public readonly string GetAllReportHeaderItems = "/api/report_header_item";
        public readonly string GetAllReportHeaderItemBinaries = "/api/report_header_item_binary";
        public readonly string GetAllActionReportItems = "/api/report_item/GetActionItems";
        public readonly string GetAllHeaders = "/api/report/GetAllHeaders";
        public readonly string GetAllActions = "/api/report/GetActionHeaders";
        public readonly string GetAllActionsBinaries = "/api/report_binary";
        public readonly string PostReportFull = "/api/report/full";
        public readonly string GetDelOperatorGroups = "/api/operator_group/del";
        public readonly string GetDelUnitGroup = "/api/unit_group/del";
        public readonly string GetDelItemType = "/api/item_type/del";
        public readonly string GetDelStatus = "/api/status/del";
        public readonly string GetDelScore = "/api/score/del";
        public readonly string GetDelOperator = "/api/operator/del";
        public readonly string GetDelUnit = "/api/unit/del";
        public readonly string GetDelItemStyle = "/api/item_style/del";
        public readonly string GetDelQuestionOption = "/api/question_option/del";
        public readonly string GetDelQuestionGroup = "/api/question_group/del";
        public readonly string GetDelQuestionGroupOption = "/api/question_group_option/del";
        public readonly string GetDelTemplate = "/api/template/del";
        public readonly string GetDelTemplateZone = "/api/template_zone/del";
        public readonly string GetDelTemplateBinary = "/api/template_binary/del";
        public readonly string GetDelTemplateItem = "/api/template_item/del";
        public readonly string GetDelTemplateHeaderItem = "/api/template_header_item/del";
        public readonly string GetDelItemBinary = "/api/item_binary/del";
        public readonly string GetDelItem = "/api/item/del";
        public readonly string GetDelReport = "/api/report/del";
        public readonly string GetDelReportHeaderItem = "/api/report_header_item/del";
        public readonly string GetDelReportItem = "/api/report_item/del";
        public readonly string GetDelReportBinaries = "/api/report_binary/del";
        public readonly string CheckVersion = "/api/check";
        #endregion

        #region Urls
        /// <summary>
        /// Unlike the endpoint fields, these are static and end in a slash, so a value can be
        /// appended straight after them.
        /// </summary>
        public static string DeleteReport { get; } = "/api/report/";
        public static string DeleteReportItem { get; } = "/api/report_item/";
        public static string DeleteReportHeaderItem { get; } = "/api/report_header_items/";
        public static string DeleteReportItemBinary { get; } = "/api/report_item_binary/";
        public static string DeleteReportBinary { get; } = "/api/report_binary/";
        #endregion

        #region Variables
        private HttpClient httpClient;
        /// <summary>
        /// Kept apart from HttpClient.Timeout. Setting this field does not change the timeout of a
        /// client that already exists.
        /// </summary>
        private TimeSpan timeOut;
        #endregion

        #region PublicMethods
        public ServerConfig_Checklist()
        {
            SetHttpClientConfig();
        }
        #endregion

        #region ServerConfig methods

        public override HttpClient HttpClient { get => httpClient; set => httpClient = value; }
        public override string ApiBundle => "YOUR_API_BUNDLE";
        public override string ApiKey => "YOUR_API_KEY";
        protected override string ProductionServerUrl => "https://inspections.example";
        protected override string PreProductionServerUrl => "https://inspections-staging.example";
        protected override string DevelopmentServerUrl => "https://audits-testing.example";
        protected override string ProductionServerApi => "";
        protected override string PreProductionServerApi => "";
        protected override string DevelopmentServerApi => "";

        public override TimeSpan TimeOut
        {
            get => timeOut;
            set
            {
                // Stores the value only when it changes. Nothing here copies it to the HttpClient.
                if (value != timeOut)
                {
                    timeOut = value;
                }
            }
        }

        private void SetHttpClientConfig()
        {
            // 300 seconds gives a five-minute limit. The value must be set before the client is
            // built, because it is copied to HttpClient.Timeout on the next lines.
            TimeOut = new TimeSpan(0, 0, 300);

            // Every request goes through RequestLogger as the client's message handler.
            HttpClient = new HttpClient(new RequestLogger());
            // The base address is taken only once, so a later change of environment or of
            // SMARTCHECK_SERVER_URL does not affect this client.
            HttpClient.BaseAddress = new Uri(GetCurrentServerUrl());
            HttpClient.Timeout = TimeOut;
        }

        public override string GetCurrentServerApi()
        {
            var currentApi = "";

            // Each of the three Api properties returns an empty string, so every branch here
            // returns an empty string. An environment value that matches no case also returns an
            // empty string.
            switch (AppSettings.CurrentEnviroment)
            {
                case AppSettings.Enviroment.DEV:
                    currentApi = DevelopmentServerApi;
                    break;
                case AppSettings.Enviroment.PRE:
                    currentApi = PreProductionServerApi;
                    break;
                case AppSettings.Enviroment.PRO:
                    currentApi = ProductionServerApi;
                    break;
            }

            return currentApi;
        }

        public override string GetCurrentServerUrl()
        {
            /* SMARTCHECK_SERVER_URL apunta la app a esta maquina */
            if (Environment.GetEnvironmentVariable("SMARTCHECK_SERVER_URL") is string localUrl && localUrl != "") return localUrl.TrimEnd('/') + "/checklist";
            var currentUrl = "";

            // An environment value that matches no case returns an empty string. That empty string
            // would make new Uri throw when the client is built.
            switch (AppSettings.CurrentEnviroment)
            {
                case AppSettings.Enviroment.DEV:
                    currentUrl = DevelopmentServerUrl;
                    break;
                case AppSettings.Enviroment.PRE:
                    currentUrl = PreProductionServerUrl;
                    break;
                case AppSettings.Enviroment.PRO:
                    currentUrl = ProductionServerUrl;
                    break;
            }

            return currentUrl;
        }

        public override string GetLoginUrl()
        {
            // Builds an absolute URL, not a relative one. With the override above, this gives
            // ".../checklist/api/auth/login".
            return this.GetCurrentServerUrl() + "/api/auth/login";
        }

        public override string GetLoginOutUrl()
        {
            return this.GetCurrentServerUrl() + "/api/auth/logout";
        }

        public override string GetRegistrationUrl()
        {
            return "";
        }        

        public override Task AddHeaders(Dictionary<string, string> headersToAdd)
        {
            // Add appends to any values already stored under the same name rather than replacing
            // them. These headers stay on the shared client for every later request until
            // RemoveHeaders is called.
            foreach (var header in headersToAdd)
            {
                HttpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
            }

            return Task.CompletedTask;
        }

        public override Task RemoveHeaders(Dictionary<string, string> headersToAdd)
        {
            foreach (var header in headersToAdd)
            {
                // Only the keys are used, and the values are ignored. Removing a name that is not
                // present does nothing.
                HttpClient.DefaultRequestHeaders.Remove(header.Key);
            }

            return Task.CompletedTask;
        }

        public override void AddTokenFromHeaderAuthorization(string tokenJWT)
        {
            // Replaces any Authorization header already set, so only one bearer token is sent at a
            // time.
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokenJWT);
        }

        public override void RemoveTokenFromHeaderAuthorization()
        {
            // Leaves a Bearer scheme with an empty credential, rather than setting Authorization
            // to null.
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "");
        }
        #endregion
    }
}
