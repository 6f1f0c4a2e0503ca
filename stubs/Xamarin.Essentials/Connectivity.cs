// Stand-in for Xamarin.Essentials.Connectivity and Platform (Android): the network state follows the
// phone's network (AndroidHost.Phone.Online) and a test or driver may set it; either switch drives the
// other, and a new value raises ConnectivityChanged as the phone would.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess access = AndroidHost.Phone.Online ? NetworkAccess.Internet : NetworkAccess.None;

        static Connectivity() => AndroidHost.Phone.OnlineChanged += online => SetNetworkAccess(online ? NetworkAccess.Internet : NetworkAccess.None);

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess => access;

        /// <summary>Changes the network state (tests, drivers) and tells the subscribers.</summary>
        public static void SetNetworkAccess(NetworkAccess value)
        {
            if (access == value) return;
            access = value;
            AndroidHost.Phone.Online = value == NetworkAccess.Internet;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
        }
    }

    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}
