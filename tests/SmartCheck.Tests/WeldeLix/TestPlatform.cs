// The platform side of weldeLix in tests: weldeLix.Droid's Android classes (loaded for the whole run),
// an exception register a test can raise, handed in through DependencyService, plus a small loopback HTTP server.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using weldeLix.Services.Logger;
using Xamarin.Forms;

namespace SmartCheck.Tests.WeldeLix
{
    public static class TestPlatform
    {
        /// <summary>This run's app data folder (SMARTCHECK_DATA, or a new temporary folder).</summary>
        public static string Data { get; private set; }

        /// <summary>
        /// Runs once per run. The variable is set as well, so anything in the process that reads
        /// SMARTCHECK_DATA uses this same folder.
        /// </summary>
        static readonly Lazy<bool> ready = new Lazy<bool>(() =>
        {
            Data = Environment.GetEnvironmentVariable("SMARTCHECK_DATA");
            if (string.IsNullOrWhiteSpace(Data))
                Environment.SetEnvironmentVariable("SMARTCHECK_DATA", Data = Path.Combine(Path.GetTempPath(), "smartcheck-" + Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(Data);
            // Registered as RaisedExceptions so a test can cast what DependencyService returns and
            // raise through it.
            DependencyService.Register<IDomainExceptionRegister, RaisedExceptions>();
            return true;
        });

        public static void Init() { _ = ready.Value; }

        /// <summary>Runs after everything posted to the main thread so far.</summary>
        public static Task MainThreadDone() => Device.InvokeOnMainThreadAsync(() => { });
    }

    public class RaisedExceptions : IDomainExceptionRegister
    {
        public event IDomainExceptionRegister.OnExceptionThrownEventHandler OnExceptionThrown;
        /// <summary>
        /// With no subscriber the exception is dropped.
        /// </summary>
        public void Raise(Exception e) => OnExceptionThrown?.Invoke(e);
    }

    /// <summary>HTTP server on 127.0.0.1: answers each request with Handle(path, body) and a TokenJwt header (none under /notoken); logs "&gt;path" on arrival and "&lt;path" when answered.</summary>
    public sealed class LoopbackServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
        public readonly ConcurrentDictionary<string, string> LastBody = new ConcurrentDictionary<string, string>();
        public Func<string, string, Task<(int status, string body)>> Handle;

        public LoopbackServer(Func<string, string, Task<(int status, string body)>> handle)
        {
            Handle = handle;
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            _ = Task.Run(Serve);
        }

        /// <summary>
        /// Port 0 lets the system choose a free port. The probe is stopped right away, so the port
        /// is left free to bind or to stay unanswered.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once the listener is closed, which ends the loop.
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                // Each request runs on its own task, so a delayed answer never holds up the
                // others.
                _ = Task.Run(async () =>
                {
                    string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
                    string body = await new StreamReader(ctx.Request.InputStream).ReadToEndAsync();
                    // Logged after the body is read and before the handler answers.
                    Log.Enqueue(">" + path);
                    LastBody[path] = body;
                    var (status, text) = await Handle(path, body);
                    ctx.Response.StatusCode = status;
                    // Headers must be set before the first write to the output stream.
                    if (!path.StartsWith("notoken")) ctx.Response.Headers["TokenJwt"] = "jwt-" + path;
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    // "<" is logged before the answer is written, so a request sent after the
                    // client gets this answer is always logged after it.
                    Log.Enqueue("<" + path);
                    await ctx.Response.OutputStream.WriteAsync(bytes);
                    ctx.Response.Close();
                });
            }
        }

        /// <summary>
        /// Closing stops the listener, and Serve returns on its next wait.
        /// </summary>
        public void Dispose() => listener.Close();
    }
}
