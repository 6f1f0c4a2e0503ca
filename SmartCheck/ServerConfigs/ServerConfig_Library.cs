/*
 * Connection settings for the file library backend. Its static Instance is created by the type's
 * initializer, and since the constructor is public, other instances can be made, each owning a
 * separate HttpClient. Every client gets a RequestLogger handler, a base URL fixed at construction
 * and a 300-second timeout. Login and logout URLs are rebuilt per call, and the header methods
 * change the defaults sent with every later request.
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
    public class ServerConfig_Library : ServerConfig
    {
        public static ServerConfig_Library Instance { get; } = new ServerConfig_Library();

        private HttpClient httpClient;
        private TimeSpan timeOut;

        #region EndPoints
        /// <summary>
        /// GetAllBinaries and PostCreateBinary share /api/binary, so both fields name the same
        /// path.
        /// </summary>
        public readonly string GetAllBinaries = "/api/binary";
        public readonly string GetActionBinaries = "/api/binary/get";
        public readonly string GetExternalSharepoint = "/api/externalSharepoint/get";
        public readonly string PostCreateBinary = "/api/binary";
        public readonly string GetDelBinaries = "/api/binary/del";

        /// <summary>
        /// Unlike GetDelBinaries, this path ends in /delete, not /del.
        /// </summary>
        public readonly string DeleteBinary = "/api/binary/delete";
        #endregion

        public ServerConfig_Library()
        {
            SetHttpClientConfig();
        }

        public override HttpClient HttpClient { get => httpClient; set => httpClient = value; }
        /// <summary>
        /// Key, bundle and API segments are all empty, so GetCurrentServerApi returns the empty
        /// string whatever the environment.
        /// </summary>
        public override string ApiBundle => "";
        public override string ApiKey => "";
        protected override string ProductionServerUrl => "https://files.example";
        protected override string PreProductionServerUrl => "https://files-staging.example";
        protected override string DevelopmentServerUrl => "https://files-testing.example";
        protected override string ProductionServerApi => "";
        protected override string PreProductionServerApi => "";
        protected override string DevelopmentServerApi => "";

        /// <summary>
        /// Changing TimeOut after construction does not reach HttpClient.Timeout, which holds the
        /// copy made in SetHttpClientConfig.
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
        /// Sets TimeOut first so the client can copy it; needs an absolute URL from
        /// GetCurrentServerUrl, or the Uri constructor throws.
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
            if (Environment.GetEnvironmentVariable("SMARTCHECK_SERVER_URL") is string localUrl && localUrl != "") return localUrl.TrimEnd('/') + "/library";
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

        /// <summary>
        /// Completes at once; added headers stay on the client for all later requests, and a name
        /// already present is not replaced.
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
        /// Only keys are read; names not present are skipped.
        /// </summary>
        public override Task RemoveHeaders(Dictionary<string, string> headersToAdd)
        {
            foreach (var header in headersToAdd)
            {
                HttpClient.DefaultRequestHeaders.Remove(header.Key);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Every later request through this client carries the token as a Bearer credential.
        /// </summary>
        public override void AddTokenFromHeaderAuthorization(string tokenJWT)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokenJWT);
        }

        /// <summary>
        /// Sets an empty Bearer credential rather than clearing Authorization.
        /// </summary>
        public override void RemoveTokenFromHeaderAuthorization()
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "");
        }
    }
}
