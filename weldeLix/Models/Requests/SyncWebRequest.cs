/*
 * A list request that also implements IRetryable, with CurrentRetry starting at zero and MaxRetry
 * at -1.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using weldeLix.Models.DOs;

namespace weldeLix.Models.Requests {
    public class SyncWebRequest<T> : PerformanceListWebRequest<T>, IRetryable {

        /// <summary>
        /// Replaces the base removal with a no-op, so IDs reported as already sent stay in
        /// BlockingRequests.
        /// </summary>
        public override Task UnlockAlreadySentBlocking(List<string> uids) {
            return Task.CompletedTask;
        }

        public int CurrentRetry { get; set; }
        public int MaxRetry { get; set; } = -1;
    }


}
