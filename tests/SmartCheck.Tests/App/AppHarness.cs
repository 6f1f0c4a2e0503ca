// The app test harness: each scenario runs the whole app from its start (the Android launcher) in a fresh
// load context (IsolatedApp: fresh statics) against its own server stand-in on a loopback port and its own
// data folder. A scenario is a static async method of a test class; AppHarness.Run loads this test assembly
// anew in the isolated context and calls it there, so the scenario's code sees the fresh app's types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("SmartCheck.Tests.App.CollectionsByName", "SmartCheck.Tests")]

namespace SmartCheck.Tests.App
{
    /// <summary>Collections run in the order of their names, the same in every run (the process-wide singletons
    /// that a collection sets up first, e.g. weldeLix's AppVersionManager, then do not depend on chance).</summary>
    public class CollectionsByName : ITestCollectionOrderer
    {
        /// <summary>
        /// Ordinal order, so the sequence does not depend on the current culture.
        /// </summary>
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
            collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
    }

    /// <summary>App tests share process-wide settings (environment) and run alone, after the others.</summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection { }

    public static class AppHarness
    {
        public const string User = "inspector", Password = "SmartCheck#2026";

        /// <summary>The server stand-in's root URL (SMARTCHECK_SERVER_URL) and the app's data folder (SMARTCHECK_DATA).</summary>
        public static string ServerUrl => Environment.GetEnvironmentVariable("SMARTCHECK_SERVER_URL");
        public static string DataFolder => Environment.GetEnvironmentVariable("SMARTCHECK_DATA");

        /// <summary>Runs the static scenario in a fresh app against a fresh server; serverFiles are written into the
        /// server's data folder first (e.g. ("settings.json", "{\"TokenMinutes\":0}")).</summary>
        public static async Task Run(Func<Task> scenario, params (string name, string text)[] serverFiles)
        {
            // The scenario is looked up again by name in the fresh context, and only a static
            // method can be called there without an instance from the old context.
            if (!scenario.Method.IsStatic) throw new ArgumentException("The scenario must be a static method", nameof(scenario));
            var root = Path.Combine(Path.GetTempPath(), "smartcheck-apptest-" + Guid.NewGuid().ToString("N"));
            var serverData = Directory.CreateDirectory(Path.Combine(root, "server")).FullName;
            foreach (var (name, text) in serverFiles) File.WriteAllText(Path.Combine(serverData, name), text);
            // Port 0 lets the system pick a free loopback port; the listener is stopped so the
            // server can bind to it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The process-wide variables are restored in finally, since other tests in the process
            // read them.
            var saved = (ServerUrl, DataFolder);
            Environment.SetEnvironmentVariable("SMARTCHECK_SERVER_URL", url);
            Environment.SetEnvironmentVariable("SMARTCHECK_DATA", Directory.CreateDirectory(Path.Combine(root, "app")).FullName);
            var server = SmartCheckServer.Program.Start(url, serverData);
            // The isolated context has its own AppHarness statics but shares this AppDomain, so
            // SetServerUp reaches the server through AppDomain data. The lambda reassigns server,
            // so the finally below stops whichever host is current.
            AppDomain.CurrentDomain.SetData(nameof(SetServerUp), (Func<bool, Task>)(async up =>
            {
                await server.StopAsync();
                // The old host is disposed before a new one starts on the same URL and data
                // folder.
                if (up) { await server.DisposeAsync(); server = SmartCheckServer.Program.Start(url, serverData); }
            }));
            try
            {
                var app = new IsolatedApp();
                // The test assembly is loaded again inside IsolatedApp, so the scenario sees that
                // context's fresh app types and statics.
                var tests = app.LoadFromAssemblyPath(typeof(AppHarness).Assembly.Location);
                // Type.EmptyTypes selects the parameterless overload; GetType with true throws
                // when the type is missing.
                var method = tests.GetType(scenario.Method.DeclaringType.FullName, true)
                    .GetMethod(scenario.Method.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                var run = tests.GetType(typeof(AppHarness).FullName, true).GetMethod(nameof(RunInside), BindingFlags.Static | BindingFlags.NonPublic);
                // The scenario's own exception is rethrown with its stack, so the test fails with
                // it rather than with TargetInvocationException.
                try { await (Task)run.Invoke(null, new object[] { method.CreateDelegate<Func<Task>>() }); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
            finally
            {
                await server.StopAsync();
                await server.DisposeAsync();
                Environment.SetEnvironmentVariable("SMARTCHECK_SERVER_URL", saved.ServerUrl);
                Environment.SetEnvironmentVariable("SMARTCHECK_DATA", saved.DataFolder);
                // A folder that cannot be deleted is left in place instead of failing the test.
                try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>Takes the server stand-in down (false), or brings it back on the same URL and data folder (true).</summary>
        public static Task SetServerUp(bool up) => Task.Run(() => ((Func<bool, Task>)AppDomain.CurrentDomain.GetData(nameof(SetServerUp)))(up));

        /// <summary>In the fresh context: the scenario, then the app stopped; a crash of the app fails the test.</summary>
        static async Task RunInside(Func<Task> scenario)
        {
            try { await scenario(); }
            finally
            {
                // The phone's online flag is set back before the app is stopped.
                AndroidHost.Phone.Online = true;
                AndroidHost.Launcher.Stop();
                AndroidHost.Launcher.WaitForStop(TimeSpan.FromSeconds(10));
            }
            // This runs only after the scenario succeeds; a scenario exception propagates first.
            Assert.Null(AndroidHost.Launcher.Crash);
        }

        /// <summary>Starts the app as the phone does (SplashActivity, MainActivity, App) and waits until its first page has
        /// appeared and its start work is done.</summary>
        public static async Task<Android.App.Activity> StartAsync()
        {
            var activity = await AndroidHost.Launcher.StartAsync(typeof(SmartCheck.Droid.MainActivity).Assembly);
            await WaitUntil(() => Application.Current?.VisiblePage?.HasAppeared == true, what: "the first page");
            // App's constructor configures the sync database in the background (a user takes longer to type)
            var configured = typeof(weldeLix.Services.Synchronization.DataSyncManager).GetField("configured", BindingFlags.Instance | BindingFlags.NonPublic);
            await WaitUntil(() => (bool)configured.GetValue(weldeLix.Services.Synchronization.DataSyncManager.Instance), what: "the sync database");
            return activity;
        }

        /// <summary>The page on screen, and a named element of it (x:Name).</summary>
        public static Page OnScreen => Application.Current?.VisiblePage;
        /// <summary>
        /// Throws with the type, the name and the page on screen, rather than returning null.
        /// </summary>
        public static T Find<T>(string name) where T : class => OnScreen?.FindByName(name) as T ?? throw new InvalidOperationException($"No {typeof(T).Name} '{name}' on {OnScreen?.GetType().Name}");

        /// <summary>Runs UI work on the app's main thread.</summary>
        public static Task OnMain(Action action) => Device.InvokeOnMainThreadAsync(action);
        public static Task<T> OnMain<T>(Func<T> func) => Device.InvokeOnMainThreadAsync(func);

        /// <summary>Waits (checking on the main thread) until the condition holds; fails after the given seconds.</summary>
        public static async Task WaitUntil(Func<bool> condition, double seconds = 30, string what = null)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            // The condition reads UI state, so it is checked on the main thread; it is polled
            // every 50 ms.
            while (!await OnMain(condition))
            {
                // Stops early when the app has crashed or stopped, with the crash as the inner
                // exception.
                if (AndroidHost.Launcher.Crash != null || !AndroidHost.Launcher.Running) throw new InvalidOperationException("The app stopped (see its output)", AndroidHost.Launcher.Crash);
                if (DateTime.UtcNow > end) throw new TimeoutException($"Not met in {seconds}s: {what ?? "condition"} (page on screen: {OnScreen?.GetType().Name})");
                await Task.Delay(50);
            }
        }

        /// <summary>Types user and password on the LoginView and taps the login button (the online switch as given).</summary>
        public static async Task LogInAsync(string user = User, string password = Password, bool online = true)
        {
            await WaitUntil(() => OnScreen?.GetType().Name == "LoginView", what: "LoginView");
            await OnMain(() =>
            {
                Find<Switch>("OfflineSwitch").IsToggled = online;
                Find<Entry>("userEntry").Text = user;
                Find<Entry>("passEntry").Text = password;
                Find<Button>("loginButton").SendClicked();
            });
        }

        /// <summary>Starts the app, logs in online and waits until the download is done and the shell is up.</summary>
        public static async Task StartLogInAndDownloadAsync(string user = User, string password = Password)
        {
            await StartAsync();
            await LogInAsync(user, password);
            // 120 s, since the whole download has to finish first.
            await WaitUntil(() => Application.Current.MainPage is Shell, 120, "the shell after the download");
        }
    }
}
