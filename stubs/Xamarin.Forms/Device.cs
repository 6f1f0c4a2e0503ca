// Stand-in for Xamarin.Forms.Device: the app's one main (UI) thread, with a SynchronizationContext,
// and the platform facts the app reads (RuntimePlatform is Android, the idiom a phone).
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";
        public const string UWP = "UWP";

        /// <summary>
        /// Settable and fixed at Android and Phone in this stub. In Xamarin.Forms, RuntimePlatform
        /// and Idiom are read-only values that the running platform supplies.
        /// </summary>
        public static string RuntimePlatform { get; set; } = Android;
        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;

        static readonly MainThreadContext main = new MainThreadContext();

        /// <summary>The main thread's context: code posted here runs, in order, on the main thread.</summary>
        public static SynchronizationContext MainThreadContext => main;
        public static bool IsInvokeRequired => Thread.CurrentThread != main.Thread;

        public static void BeginInvokeOnMainThread(Action action) => main.Post(_ => action(), null);

        public static Task InvokeOnMainThreadAsync(Action action) =>
            InvokeOnMainThreadAsync(() => { action(); return Task.FromResult(true); });

        public static Task InvokeOnMainThreadAsync(Func<Task> work) =>
            InvokeOnMainThreadAsync(async () => { await work(); return true; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> work) => InvokeOnMainThreadAsync(() => Task.FromResult(work()));

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> work)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvokeOnMainThread(async () =>
            {
                try { done.SetResult(await work()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task;
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback()) timer.Dispose();
                else timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Fixed sizes that ignore targetElementType. Xamarin.Forms asks the platform for these, so
        /// real sizes differ by platform and element type.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20, _ => 14 };
    }

    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }

    /// <summary>A thread that runs posted work one item at a time, as a phone's UI thread does.</summary>
    sealed class MainThreadContext : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        public readonly Thread Thread;

        public MainThreadContext()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception ex) { Console.Error.WriteLine("Unhandled exception on the main thread: " + ex); }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(s => { try { d(s); } catch (Exception ex) { error = ex; } finally { done.Set(); } }, state);
            done.Wait();
            if (error != null) throw error;
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
