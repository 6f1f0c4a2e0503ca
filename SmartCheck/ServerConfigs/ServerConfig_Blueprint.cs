/*
 * Supplies the connection settings for one backend through a single shared instance. Its private
 * constructor builds an HttpClient wrapping a RequestLogger handler, with a base address from
 * GetCurrentServerUrl and a 300-second timeout. The base address is resolved only then, so a later
 * change of environment or override variable does not move the client, while the login and logout
 * URLs are rebuilt on every call. Token and header methods edit the client's default headers, so
 * they affect every later request through this instance.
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
    public class ServerConfig_Blueprint : ServerConfig
    {
        public static ServerConfig_Blueprint Instance { get; } = new ServerConfig_Blueprint();

        private HttpClient httpClient;
        private TimeSpan timeOut;

        /// <summary>
        /// Relative request paths for zones and their /del listing on this server.
        /// </summary>
        public readonly string GetAllZones = "/api/zone";
        public readonly string GetDelZones = "/api/zone_contract/del";

        private ServerConfig_Blueprint()
        {
            SetHttpClientConfig();
        }

        public override HttpClient HttpClient { get => httpClient; set => httpClient = value; }
        public override string ApiBundle => "YOUR_API_BUNDLE";
        public override string ApiKey => "YOUR_API_KEY";
        protected override string ProductionServerUrl => "https://plans.example";
        protected override string PreProductionServerUrl => "https://plans-staging.example";
        protected override string DevelopmentServerUrl => "https://plans-testing.example";
        /// <summary>
        /// All three API segments are empty, so GetCurrentServerApi returns the empty string in
        /// every environment.
        /// </summary>
        protected override string ProductionServerApi => "";
        protected override string PreProductionServerApi => "";
        protected override string DevelopmentServerApi => "";

        /// <summary>
        /// The setter only stores the value; HttpClient.Timeout keeps the copy made during
        /// configuration.
        /// </summary>
        public override TimeSpan TimeOut
        {
            get => timeOut;
            set
            {
                if (value != timeOut)
                {
                    timeOut = value;
                }
            }
        }

        /// <summary>
        /// TimeOut must be set before it is copied into the new client, and the client must exist
        /// before BaseAddress is assigned; the URL must be absolute or the Uri constructor throws.
        /// </summary>
        private void SetHttpClientConfig()
        {
            TimeOut = new TimeSpan(0, 0, 300);

            HttpClient = new HttpClient(new RequestLogger());
            HttpClient.BaseAddress = new Uri(GetCurrentServerUrl());
            HttpClient.Timeout = TimeOut;
        }

        public override string GetCurrentServerApi()
        {
            var currentApi = "";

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
            if (Environment.GetEnvironmentVariable("SMARTCHECK_SERVER_URL") is string localUrl && localUrl != "") return localUrl.TrimEnd('/') + "/blueprint";
            var currentUrl = "";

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

        public override void AddTokenFromHeaderAuthorization(string tokenJWT)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokenJWT);
        }

        /// <summary>
        /// Leaves an Authorization header with scheme Bearer and an empty parameter instead of
        /// setting it to null.
        /// </summary>
        public override void RemoveTokenFromHeaderAuthorization()
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "");
        }

        /// <summary>
        /// Runs synchronously and returns a completed task; a name already among the defaults is
        /// not replaced, and a null dictionary throws.
        /// </summary>
        public override Task AddHeaders(Dictionary<string, string> headersToAdd)
        {
            foreach (var header in headersToAdd)
            {
                HttpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the keys are used; a name that is not present is skipped without error.
        /// </summary>
        public override Task RemoveHeaders(Dictionary<string, string> headersToAdd)
        {
            foreach (var header in headersToAdd)
            {
                HttpClient.DefaultRequestHeaders.Remove(header.Key);
            }

            return Task.CompletedTask;
        }
    }
}
