namespace weldeLix.Services.InternetConnection {
    /// <summary>
    /// Platform: the phone's own connection watcher, preferred on Android (implemented by weldeLix.Droid)
    /// </summary>
    public interface IConnectionManager {
        /// <summary>
        /// On Android this is raised only when the overall online state flips, with the new value.
        /// </summary>
        event InternetConnectionManager.OnConnectionChanged OnConnectionChangedEvent;
        bool ConnectedStatus { get; }
    }
}
