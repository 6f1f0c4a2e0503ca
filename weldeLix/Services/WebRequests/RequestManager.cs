/*
 * RequestManager is a process-wide singleton that passes web requests to an
 * HttpClientRequestExecutor, which queues, looks up, removes and unblocks them by ID and downloads
 * files. It also holds the active ServerConfig, which supplies URLs, the API key, headers and
 * tokens. While Registering is true, CreateRequest makes every other request wait on
 * RegisterRequestUID. The URL and key getters return null until SetServerConfig has been called.
 */
using weldeLix.Models.Requests;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace weldeLix.Services.WebRequests
{
    public sealed class RequestManager
    {
        #region Global
        /// <summary>
        /// Eagerly built singleton; the private constructor starts with a pool size of 10 and an
        /// empty header table.
        /// </summary>
        public static RequestManager Instance { get; } = new RequestManager();
        RequestManager() 
        { 
            requestExecutor = new HttpClientRequestExecutor(10); 
            onExpiredTokenJWT = new Subject<IWebRequestData>();
            ExtraHeaders = new Dictionary<string, string>();
        }

        HttpClientRequestExecutor requestExecutor;
        ServerConfig _serverConfig;

        public bool Registering { get; set; } = false;
        public string RegisterRequestUID { get; set; } = null;

        public readonly Subject<IWebRequestData> onExpiredTokenJWT;
        public IObservable<IWebRequestData> OnExpiredTokenJWT => onExpiredTokenJWT;
        public Dictionary<string, string> ExtraHeaders { get; set; }

        /// <summary>
        /// Swaps in a new executor, so requests queued on the old one can no longer be reached
        /// through this manager; call it before queuing anything.
        /// </summary>
        public void SetParallelPool(int parallelPool) => requestExecutor = new HttpClientRequestExecutor(parallelPool);

        public void SetServerConfig(ServerConfig serverConfig) => _serverConfig = serverConfig;

        /// <summary>
        /// Not async, so bad arguments throw at the call itself rather than through the returned
        /// Task; url and httpClient are passed on unchecked.
        /// </summary>
        public Task DownloadFileAsync(HttpClient httpClient, string url, string filepath, string filename)
        {
            if (string.IsNullOrWhiteSpace(filepath))
                throw new ArgumentException($"filepath can not be null or empty, set folder to save downloaded file");

            if (string.IsNullOrWhiteSpace(filename))
                throw new ArgumentException($"filename can not be null or empty, set downloaded filename");

            return requestExecutor.DownloadFileAsync(httpClient, url, filepath, filename);
        }

        public void AddExtraHeader(string header, string value)
        {
            // TryAdd leaves an existing value in place, so adding a header name twice keeps the
            // first value.
            ExtraHeaders.TryAdd(header, value);
        }

        public void RemoveExtraHeader(string header)
        {
            ExtraHeaders.Remove(header);
        }


        /// <summary>
        /// Returns null when no config is set; a config of another ServerConfig subtype makes the
        /// cast throw InvalidCastException.
        /// </summary>
        public TServerConfig GetServerConfig<TServerConfig>()
            where TServerConfig : ServerConfig
        {
            if (_serverConfig != null)
                return (TServerConfig)_serverConfig;

            return null;
        }

        public string GetLoginUrl() => _serverConfig?.GetLoginUrl();
        public string GetRegistrationUrl() => _serverConfig?.GetRegistrationUrl();
        public string GetApiKey() => _serverConfig?.ApiKey;

        public async Task<string> GetApiToken(string uid)
        {
            if (uid != Instance.RegisterRequestUID)
            {
                return "";
            }
            else
                return "";
        }

        #endregion



        #region API

        /// <summary>
        /// During registration, a non-registration request gets RegisterRequestUID added to its
        /// blocking list (the list is created if null) before it goes to the executor; the ID is
        /// returned once the executor's MakeRequest task completes.
        /// </summary>
        public async Task<string> CreateRequest(IWebRequestData request)
        {
            if(Registering && request.ID != RegisterRequestUID)
            {
                var blockingRequests = request.BlockingRequests ?? new List<string>();
                blockingRequests.Add(RegisterRequestUID);
                request.BlockingRequests = blockingRequests;
            }

            await requestExecutor.MakeRequest(request);

            return request.ID;
        }

        public Task<(bool Result, List<IWebRequestData> Users)> TryDeleteRequest(string uid) => requestExecutor?.TryRemoveRequest(uid);

        public Task<List<IWebRequestData>> RemoveBlockedBy(string uid) => requestExecutor?.RemoveBlockedBy(uid);

        public Task ForgetExecuted(string uid) => requestExecutor.ForgetExecuted(uid);

        public List<IWebRequestData> GetRequests() => requestExecutor?.GetRequests();

        public IWebRequestData GetRequest(string uid) => requestExecutor?.GetRequest(uid);

        /// <summary>
        /// Broadcasts on the "AppEvent" message with "OnSleep" as the argument, so MessagingCenter
        /// subscribers to this sender react to app suspension.
        /// </summary>
        public void OnSleep() => MessagingCenter.Send(this, "AppEvent", nameof(OnSleep));

        public void OnResume() => MessagingCenter.Send(this, "AppEvent", nameof(OnResume));

        public Task<string> LogRequestHierarchy() => requestExecutor.PrintHierarchy();
        #endregion
    }

    /// <summary>
    /// Abstract description of a backend, with production, pre-production and development URLs and
    /// APIs that subclasses choose between.
    /// </summary>
    public abstract class ServerConfig
    {
        #region API
        public abstract HttpClient HttpClient { get; set; }
        public abstract TimeSpan TimeOut { get; set; }

        public abstract string ApiBundle { get; }
        public abstract string ApiKey { get; }

        protected abstract string ProductionServerUrl { get; }
        protected abstract string PreProductionServerUrl { get; }
        protected abstract string DevelopmentServerUrl { get; }

        protected abstract string ProductionServerApi { get; }
        protected abstract string PreProductionServerApi { get; }
        protected abstract string DevelopmentServerApi { get; }

        public abstract string GetCurrentServerUrl();
        public abstract string GetCurrentServerApi();

        public abstract string GetRegistrationUrl();

        public abstract string GetLoginUrl();

        public abstract string GetLoginOutUrl();

        public abstract Task AddHeaders(Dictionary<string, string> headersToAdd);
        public abstract Task RemoveHeaders(Dictionary<string, string> headersToAdd);

        public abstract void AddTokenFromHeaderAuthorization(string tokenJWT);
        public abstract void RemoveTokenFromHeaderAuthorization();

        /// <summary>
        /// Default adds no extra headers; subclasses override it to supply per-request headers.
        /// </summary>
        public virtual Dictionary<string, string> GetExtraRequestHeaders() => new Dictionary<string, string>();
        #endregion
    }
}
