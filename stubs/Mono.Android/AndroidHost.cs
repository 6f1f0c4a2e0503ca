// Stand-in for the phone itself (no library): the app data folder, the network switch, and the OS's
// part at start: the launcher that creates the app's activities and runs their lifecycle on the main
// thread (Xamarin.Forms' Device main thread, as on Android where Forms posts to the main looper).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;

namespace AndroidHost
{
    public static class Phone
    {
        /// <summary>The app data folder: SMARTCHECK_DATA, else ~/.smartcheck (created on use).</summary>
        public static string DataFolder
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("SMARTCHECK_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".smartcheck");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        static readonly Android.Net.Network wifi = new Android.Net.Network(Android.Net.TransportType.Wifi);
        static bool online = true;

        /// <summary>Whether the phone's Wi-Fi network (with Internet) is up; a test switches it.</summary>
        public static bool Online
        {
            get => online;
            set
            {
                if (online == value) return;
                online = value;
                // Network changes come only from setting Online, never from the machine's own
                // connection, and always as the one fixed Wi-Fi network.
                NetworkChanged?.Invoke(value ? null : wifi, value ? wifi : null);
                OnlineChanged?.Invoke(value);
            }
        }

        /// <summary>Raised after Online changes (Xamarin.Essentials' Connectivity listens here).</summary>
        public static event Action<bool> OnlineChanged;
        internal static event Action<Android.Net.Network, Android.Net.Network> NetworkChanged;
        internal static Android.Net.Network Network => online ? wifi : null;
    }

    /// <summary>The OS's part: starts the app's [Activity(MainLauncher = true)], keeps its activity stack.</summary>
    public static class Launcher
    {
        static readonly List<Activity> stack = new List<Activity>();
        static readonly ManualResetEventSlim stopped = new ManualResetEventSlim(true);

        /// <summary>The app assembly started last.</summary>
        public static Assembly App { get; private set; }
        /// <summary>The exception that ended the app, if one did.</summary>
        public static Exception Crash { get; private set; }
        public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToList(); } }
        public static Activity Current { get { lock (stack) return stack.LastOrDefault(); } }
        public static bool Running => !stopped.IsSet;

        /// <summary>Starts the app: its launcher activity runs OnCreate on the main thread, then whatever
        /// activity that started. Returns the activity in front once they have.</summary>
        public static async Task<Activity> StartAsync(Assembly app)
        {
            var main = app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] in " + app.GetName().Name);
            App = app;
            Crash = null;
            Preload(app);
            stopped.Reset();
            await Device.InvokeOnMainThreadAsync(() => Launch(main));
            await Device.InvokeOnMainThreadAsync(() => { });
            if (Crash != null) ExceptionDispatchInfo.Capture(Crash).Throw();
            return Current;
        }

        /// <summary>The program's Main: starts the app and keeps it running until it ends or is stopped (Ctrl+C).</summary>
        public static int Run(Assembly app)
        {
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; Stop(); };
            try { StartAsync(app).GetAwaiter().GetResult(); }
            catch (Exception e) { Console.Error.WriteLine("The app failed to start: " + e); return 1; }
            stopped.Wait();
            return Crash == null ? 0 : 1;
        }

        /// <summary>Ends every activity (OnDestroy, top first) and the app.</summary>
        public static void Stop()
        {
            if (!Running) return;
            Action finishAll = () => { while (Current is Activity top) Finish(top); };
            if (Device.IsInvokeRequired) Device.InvokeOnMainThreadAsync(finishAll).Wait();
            else finishAll();
        }

        /// <summary>Blocks until the app has stopped, or the timeout passes.</summary>
        public static bool WaitForStop(TimeSpan timeout) => stopped.Wait(timeout);

        /// <summary>Loads every assembly beside the app, as Xamarin.Android preloads the APK's assemblies
        /// (so DependencyService finds the [assembly: Dependency] lines of those the code never names).</summary>
        static void Preload(Assembly app)
        {
            foreach (var dll in Directory.GetFiles(Path.GetDirectoryName(app.Location), "*.dll"))
                try { Assembly.LoadFrom(dll); } catch (BadImageFormatException) { } catch (FileLoadException) { }
        }

        internal static void Launch(Type type)
        {
            var before = Current;
            bool created = Guard(() =>
            {
                var activity = (Activity)Activator.CreateInstance(type);
                lock (stack) stack.Add(activity);
                Console.WriteLine("Activity: " + type.FullName);
                activity.Create(null);
            });
            if (created && before?.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                Finish(before);
        }

        internal static void Finish(Activity activity)
        {
            lock (stack) if (!stack.Remove(activity)) return;
            activity.IsFinishing = true;
            Guard(activity.Destroy);
            if (Current == null) { Console.WriteLine("App stopped"); stopped.Set(); }
        }

        /// <summary>Runs a lifecycle call; an exception it throws goes to AndroidEnvironment's handlers, and unhandled it ends the app.</summary>
        static bool Guard(Action call)
        {
            // On Android an exception no handler takes ends the whole process. Here it is only
            // kept in Crash, the stack is dropped without OnDestroy, and Running turns false while
            // the host process lives on.
            try { call(); return true; }
            catch (Exception e)
            {
                if (Android.Runtime.AndroidEnvironment.RaiseThrowable(e)) return false;
                Console.Error.WriteLine("The app crashed: " + e);
                Crash = e;
                lock (stack) stack.Clear();
                stopped.Set();
                return false;
            }
        }
    }
}
