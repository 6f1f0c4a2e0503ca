/*
 * Tracks whether the device has internet access and notifies subscribers when that changes. On
 * Android it uses a platform IConnectionManager from DependencyService when one is registered,
 * forwarding both Connected and event subscriptions to it; otherwise it listens to
 * Xamarin.Essentials Connectivity, keeps its own flag and raises its private event itself. The
 * choice is made once in the constructor.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace weldeLix.Services.InternetConnection {


    public sealed class InternetConnectionManager {
        static InternetConnectionManager() {
            Instance = new InternetConnectionManager();
        }

        public static InternetConnectionManager Instance { get; }

        /// <summary>
        /// Guards the private event's handler list during add, remove and the copy taken before
        /// raising.
        /// </summary>
        private readonly object someEventLock = new object();

        public delegate void OnConnectionChanged(bool connected);


        private IConnectionManager backupConnectionManager;
        
        private bool connected;

        private event OnConnectionChanged onConnectionChanged;


        public event OnConnectionChanged OnConnectionChangedEvent
        {
            add {
                lock (someEventLock) {
                    if (backupConnectionManager == null) {
                        onConnectionChanged += value;
                    }
                    else {
                        backupConnectionManager.OnConnectionChangedEvent += value;
                    }
                }
            }
            remove {
                lock (someEventLock) {
                    if(backupConnectionManager == null) {
                        onConnectionChanged -= value;
                    }
                    else {
                        backupConnectionManager.OnConnectionChangedEvent -= value;
                    }
                }
            }
        }

        private InternetConnectionManager() {
            if (Device.RuntimePlatform == Device.Android) {
                backupConnectionManager = DependencyService.Get<IConnectionManager>();
            }
            

            if (backupConnectionManager == null) {
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
                Connected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            }

        }

        public bool Connected {
            get {
                if (backupConnectionManager != null) {
                    return backupConnectionManager.ConnectedStatus;
                }
                else {
                    return connected;
                }
            }

            private set
            {
                connected = value;
            }
        }

        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e) {
            OnInetChanged(e.NetworkAccess == NetworkAccess.Internet);
        }

        /// <summary>
        /// Raises only on a real change: with the flag true, a report of true does nothing, while a
        /// report of false stores false and calls handlers with false. Handlers are copied inside
        /// the lock and called outside it, so a handler can subscribe or unsubscribe without
        /// blocking on the lock.
        /// </summary>
        private void OnInetChanged(Boolean connected)
        {
            System.Console.WriteLine("connectionChange " + connected.ToString());
            if (Connected != connected)
            {
                this.Connected = connected;

                OnConnectionChanged tmpCopy = null;
                lock (someEventLock) {
                    tmpCopy = onConnectionChanged;
                }
                if (tmpCopy != null)
                {
                    tmpCopy(connected);
                }

            }
        }

    }
}
