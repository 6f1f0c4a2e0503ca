using System.Net.Http;
using System.Threading;

namespace weldeLix.Models.Requests {
    internal static class IWebRequestDataExtensions {

        public static SemaphoreSlim RequestSemaphore(this IWebRequestData iwebRequestData) {
            return iwebRequestData.RequestSemaphore;
        }
    }
}
