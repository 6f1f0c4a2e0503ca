/*
 * Lets the pipeline handle requests of any answer type through one interface: each carries its
 * HTTP settings, status, the IDs of requests that block it and a semaphore guarding that list,
 * plus hooks to parse the answer, report success or failure and unlock waiting requests. The
 * extension class exposes the semaphore as a method, so a class that implements the property
 * explicitly can still reach it from its own code.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace weldeLix.Models.Requests {
    /// <summary>
    /// What the request pipeline knows of a request, whatever type its answer is parsed into
    /// </summary>
    public interface IWebRequestData {
        HttpClient HttpClient { get; set; }
        HttpMethod HttpMethod { get; set; }
        string TokenJwt { get; set; }
        string ID { get; set; }
        string ApiToken { get; set; }
        string JSON { get; set; }
        string URL { get; set; }
        RequestStatus Status { get; set; }
        List<string> BlockingRequests { get; set; }
        SemaphoreSlim RequestSemaphore { get; set; }

        Task<bool> Unlock<K>(WebRequest<K> request, K UnlockingRequestData);
        Task UnlockAlreadySentBlocking(List<string> uids);
        Task<List<IWebRequestData>> ProcessUnlock(List<IWebRequestData> unlocked, MemoryStream stream);
        Task OnExecutedOK(MemoryStream stream);
        void OnExecutedError(RequestErrorType error, string errorData);
        Task<bool> TryParseData(MemoryStream stream);
        IWebRequestData Clone();
    }

    internal static class IWebRequestDataExtensions {

        public static SemaphoreSlim RequestSemaphore(this IWebRequestData iwebRequestData) {
            return iwebRequestData.RequestSemaphore;
        }
    }
}
