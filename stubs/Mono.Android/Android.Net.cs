// Stand-in for Android.Net (Mono.Android): ConnectivityManager with NetworkCallback registration over
// the phone's one network (AndroidHost.Phone: Wi-Fi, up unless a test switches it off), NetworkRequest,
// TransportType, Network and Uri.
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    /// <summary>
    /// One ConnectivityManager passes the phone's NetworkChanged to each callback whose request
    /// matches by transport, and an empty request matches any network. It calls OnLost before
    /// OnAvailable. It walks a copy of the callback list taken under the lock, so callbacks may
    /// register meanwhile.
    /// </summary>
    public enum TransportType { Cellular = 0, Wifi = 1, Bluetooth = 2, Ethernet = 3, Vpn = 4 }

    public class Network : Java.Lang.Object
    {
        internal Network(TransportType transport) { Transport = transport; }
        internal TransportType Transport { get; }
        public override string ToString() => Transport.ToString();
    }

    public class NetworkRequest : Java.Lang.Object
    {
        internal readonly HashSet<TransportType> Transports = new HashSet<TransportType>();

        internal bool Matches(Network network) => Transports.Count == 0 || Transports.Contains(network.Transport);

        public class Builder : Java.Lang.Object
        {
            readonly NetworkRequest request = new NetworkRequest();
            public Builder AddTransportType(TransportType type) { request.Transports.Add(type); return this; }
            public NetworkRequest Build() => request;
        }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        internal static readonly ConnectivityManager Instance = new ConnectivityManager();
        readonly List<(NetworkRequest request, NetworkCallback callback)> callbacks = new List<(NetworkRequest, NetworkCallback)>();

        ConnectivityManager() { AndroidHost.Phone.NetworkChanged += OnNetworkChanged; }

        /// <summary>Registers the callback; it hears OnAvailable at once when a matching network is up.</summary>
        public void RegisterNetworkCallback(NetworkRequest request, NetworkCallback callback)
        {
            lock (callbacks) callbacks.Add((request, callback));
            var network = AndroidHost.Phone.Network;
            if (network != null && request.Matches(network)) callback.OnAvailable(network);
        }

        void OnNetworkChanged(Network lost, Network available)
        {
            List<(NetworkRequest request, NetworkCallback callback)> now;
            lock (callbacks) now = callbacks.ToList();
            foreach (var (request, callback) in now)
            {
                if (lost != null && request.Matches(lost)) callback.OnLost(lost);
                if (available != null && request.Matches(available)) callback.OnAvailable(available);
            }
        }

        public class NetworkCallback : Java.Lang.Object
        {
            public virtual void OnAvailable(Network network) { }
            public virtual void OnLost(Network network) { }
            public virtual void OnUnavailable() { }
        }
    }

    public class Uri : Java.Lang.Object
    {
        readonly System.Uri uri;
        Uri(string text) { uri = new System.Uri(text, System.UriKind.RelativeOrAbsolute); }
        public static Uri Parse(string text) => new Uri(text);
        public string Path => uri.IsAbsoluteUri ? System.Uri.UnescapeDataString(uri.AbsolutePath) : uri.OriginalString;
        public override string ToString() => uri.OriginalString;
    }
}
