using System.Threading.Tasks;

namespace weldeLix.Models.Requests {
    /// <summary>
    /// requestResult is the answer parsed into T.
    /// </summary>
    public delegate Task OnDone<T>(IWebRequestData requestExecuted, T requestResult);

    public delegate Task OnError(RequestErrorType requestErrorType, IWebRequestData requestExecuted, string errorGiven);

    public enum RequestErrorType {
        None,
        Unreachable,
        ServerHandledError,
        InternalServerError,
        UnhandledException,
        Cancelled,
        ParseError,
        /// <summary>Name used by the SmartCheck app for <see cref="Unreachable"/></summary>
        CONNECTION_ERROR = Unreachable,
    }

    public enum RequestStatus {
        Created,
        Waiting,
        Blocked,
        Sent,
        Cancelled,
    }

    /// <summary>
    /// A request that the synchronizer sends again when it fails, up to MaxRetry times
    /// </summary>
    public interface IRetryable {
        int CurrentRetry { get; set; }
        int MaxRetry { get; set; }
    }
}
