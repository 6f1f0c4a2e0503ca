/*
 * Tracks whether the device has a usable network by registering two Android network callbacks, one
 * for Wi-Fi and one for cellular, each reporting availability changes into SetOnline with its own
 * transport type. SetOnline records the per-transport state in a dictionary and treats the device
 * as online when any transport is up. OnInetChanged then raises OnConnectionChangedEvent only when
 * that combined state differs from the last value raised. Subscribers are added, removed and read
 * under one shared lock, so the event can fire while other threads subscribe or unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Net;
using Android.OS;
using static weldeLix.Services.InternetConnection.InternetConnectionManager;

[assembly: Xamarin.Forms.Dependency(typeof(weldeLix.Droid.Services.ConnectivityManager.ConnectionManager))]
namespace weldeLix.Droid.Services.ConnectivityManager
{
    public class ConnectionManager : weldeLix.Services.InternetConnection.IConnectionManager
    {
        /// <summary>
        /// Combined status; it stays false until a callback reports a transport as available.
        /// </summary>
        private bool IsOnline;

        /// <summary>
        /// Last reported state per transport; the callbacks registered here only write the two
        /// seeded keys.
        /// </summary>
        private Dictionary<TransportType, bool> Connections;

        private OnConnectionChanged onConnectionChanged;

        private readonly object someEventLock = new object();

        public ConnectionManager()
        {
            try
            {

                // Seeding both transports as false lets SetOnline's Any compute the combined
                // status from the first callback onward.
                Connections = new Dictionary<TransportType, bool>()
                {
                    {TransportType.Cellular,false},
                    {TransportType.Wifi,false}
                };

                var connectivityManager =
                   (Android.Net.ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.App.Application.ConnectivityService);
                // Bind the listener to a request object
                var requestObject = new NetworkRequest.Builder()
                    .AddTransportType(TransportType.Wifi) // For example WiFi
                    .Build();
                var callbackObject = new NetworkCallback();

                var requestObject2 = new NetworkRequest.Builder()
                    .AddTransportType(TransportType.Cellular)
                    .Build();

                var callbackObject2 = new NetworkCallback();
                // Each callback carries its own transport so SetOnline knows which dictionary
                // entry to update.
                callbackObject2.type = TransportType.Cellular;
                callbackObject2.NetworkAvailable = SetOnline;
                callbackObject.NetworkAvailable = SetOnline;
                callbackObject.type = TransportType.Wifi;


                // Register the listener to a specific connection type
                connectivityManager.RegisterNetworkCallback(requestObject, callbackObject);
                connectivityManager.RegisterNetworkCallback(requestObject2, callbackObject2);
            }
            catch (Exception e)
            {
                // If any setup step throws, the error is only printed, registration may be
                // partial, and the status stays false.
                Console.WriteLine(e.Message);
            }
        }

        public bool GetConnectionStatus()
        {
            return IsOnline;
        }

        public void SetOnline(bool isOnline, TransportType type)
        {
            Connections[type] = isOnline;

            // Example: Wi-Fi lost while cellular is up gives {Cellular: true, Wifi: false}, so
            // IsOnline stays true.
            IsOnline = Connections.Any(x=>x.Value);
            OnInetChanged(IsOnline);
        }
        // sets isOnline=true or isOnline=false meaning connected to the Internet or not
        public event OnConnectionChanged OnConnectionChangedEvent
        {
            add
            {
                lock (someEventLock)
                {
                    onConnectionChanged += value;
                }
            }
            remove
            {
                lock (someEventLock)
                {
                    onConnectionChanged -= value;
                }
            }
        }

        /// <summary>
        /// Last value handed to subscribers; unlike IsOnline, it changes only when OnInetChanged
        /// actually raises the event.
        /// </summary>
        public bool Connected { get; private set; }

        public bool ConnectedStatus => IsOnline;

        private void OnInetChanged(bool connected)
        {
            Console.WriteLine("connectionChange " + connected);
            // Suppresses repeats; for example, cellular becoming available while Wi-Fi is already
            // up raises nothing.
            if (Connected != connected)
            {
                Connected = connected;
                OnConnectionChanged evnt = null;
                lock (someEventLock)
                {
                    // The delegate is copied inside the lock and invoked outside it, so handlers
                    // run without holding the lock and a concurrent unsubscribe does not affect
                    // this call.
                    evnt = onConnectionChanged;
                }
                evnt?.Invoke(connected);
            }
        }

        // MUST HAVE ONE OF THESE PER NETWORK CONNECTION TYPE.
        private class NetworkCallback : Android.Net.ConnectivityManager.NetworkCallback
        {
            public TransportType type;

            public Action<bool, TransportType> NetworkAvailable { get; set; }

            public override void OnAvailable(Network network)
            {
                base.OnAvailable(network);
                // NetworkAvailable must be assigned before registration, since it is invoked
                // without a null check.
                NetworkAvailable(true,type);
            }

            public override void OnLost(Network network)
            {
                base.OnLost(network);
                NetworkAvailable(false,type);
            }
            public override void OnUnavailable()
            {
                base.OnUnavailable();
                // Treated the same as a lost network for this callback's transport.
                NetworkAvailable(false,type);
            }
        }
    }
}
