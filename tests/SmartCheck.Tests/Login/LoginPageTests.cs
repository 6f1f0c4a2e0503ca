// Jobs on weldeLix's LoginControlCentralBox page (built from its XAML), driven as a user
// would (typing into its entries, tapping its buttons), against the server stand-in on loopback.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using SmartCheck.Tests.WeldeLix;
using weldeLix.Services.AppVersion;
using weldeLix.Services.Login;
using weldeLix.Services.Login.Control;
using weldeLix.Services.Login.LoginServicios;
using weldeLix.Services.Registration;
using weldeLix.Services.WebRequests;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SmartCheck.Tests.Login
{
    /// <summary>
    /// Login tests run one at a time and share one LoginServer, which xUnit creates once for the
    /// collection and disposes after its last test.
    /// </summary>
    [CollectionDefinition("Login", DisableParallelization = true)]
    public class LoginCollection : ICollectionFixture<LoginServer> { }

    /// <summary>The server stand-in, and weldeLix pointed at its identity server (as the app hands it its ServerConfig).</summary>
    public sealed class LoginServer : IDisposable
    {
        public readonly WebApplication App;
        public readonly string DataDir;

        /// <summary>
        /// Order matters here: the platform is set up and the app-version service registered before
        /// the server starts. Then weldeLix's RequestManager is pointed at the server's /identity
        /// url.
        /// </summary>
        public LoginServer()
        {
            TestPlatform.Init();
            DependencyService.Register<IAppVersion, TestAppVersion>();
            // A new data folder for each server keeps devices from earlier runs out of
            // Devices.json, which DeviceRegistersOnceAndKeepsItsRegistration reads from here.
            DataDir = Path.Combine(TestPlatform.Data, "server-" + Guid.NewGuid().ToString("N"));
            // The server listens on loopback at a free port.
            var url = "http://127.0.0.1:" + LoopbackServer.FreePort();
            App = SmartCheckServer.Program.Start(url, DataDir);
            RequestManager.Instance.SetServerConfig(new IdentityConfig(url + "/identity"));
        }

        /// <summary>
        /// Dispose cannot be async, so it waits for the server's asynchronous shutdown.
        /// </summary>
        public void Dispose() => App.DisposeAsync().AsTask().Wait();
    }

    /// <summary>
    /// Fixed version, build and name handed to weldeLix through DependencyService.
    /// </summary>
    public class TestAppVersion : IAppVersion
    {
        public string GetVersionNumber() => "1.0.0";
        public string GetBuildNumber() => "1";
        public string GetAppName() => "SmartCheck";
    }

    /// <summary>
    /// Every environment's url and api resolve to the same url, so whichever environment weldeLix
    /// picks, its requests reach the started server. The header and token methods do nothing.
    /// </summary>
    class IdentityConfig : ServerConfig
    {
        readonly string url;
        public IdentityConfig(string url) { this.url = url; HttpClient = new HttpClient(); }
        public override HttpClient HttpClient { get; set; }
        public override TimeSpan TimeOut { get; set; } = TimeSpan.FromSeconds(30);
        public override string ApiBundle => "";
        public override string ApiKey => "";
        protected override string ProductionServerUrl => url;
        protected override string PreProductionServerUrl => url;
        protected override string DevelopmentServerUrl => url;
        protected override string ProductionServerApi => "/api";
        protected override string PreProductionServerApi => "/api";
        protected override string DevelopmentServerApi => "/api";
        public override string GetCurrentServerUrl() => url;
        public override string GetCurrentServerApi() => "/api";
        /// <summary>
        /// Registration and login go under /api/servicios, logout under /api/auth.
        /// </summary>
        public override string GetRegistrationUrl() => url + "/api/servicios/register";
        public override string GetLoginUrl() => url + "/api/servicios/login";
        public override string GetLoginOutUrl() => url + "/api/auth/logout";
        public override Task AddHeaders(System.Collections.Generic.Dictionary<string, string> headersToAdd) => Task.CompletedTask;
        public override Task RemoveHeaders(System.Collections.Generic.Dictionary<string, string> headersToAdd) => Task.CompletedTask;
        public override void AddTokenFromHeaderAuthorization(string tokenJWT) { }
        public override void RemoveTokenFromHeaderAuthorization() { }
    }

    [Collection("Login")]
    public class LoginPageTests
    {
        /// <summary>
        /// Kept so the device test can read the server's DataDir.
        /// </summary>
        readonly LoginServer server;
        public LoginPageTests(LoginServer server) { this.server = server; }

        /// <summary>
        /// One opened page plus a completion source that the page's OnLoginOk completes.
        /// </summary>
        sealed class Screen
        {
            public LoginControlCentralBox Page;
            /// <summary>
            /// RunContinuationsAsynchronously keeps the test's awaiting code from running inline
            /// inside the page's OnLoginOk call.
            /// </summary>
            public readonly TaskCompletionSource<SavedLogin> LoggedIn = new TaskCompletionSource<SavedLogin>(TaskCreationOptions.RunContinuationsAsynchronously);
            public string Error => Page.FindByName<Label>("errorLabel").Text;

            /// <summary>
            /// Types and clicks on the main thread, then returns without waiting for the result;
            /// callers read that from LoggedIn or Error.
            /// </summary>
            public async Task LogIn(string user, string pass)
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    Page.FindByName<Entry>("userEntry").Text = user;
                    Page.FindByName<Entry>("passEntry").Text = pass;
                    Page.FindByName<Button>("loginButton").SendClicked();
                });
            }
        }

        /// <summary>Opens the page as a program using it does (a Servicios login) and waits for the device registration.</summary>
        static async Task<Screen> Open(int validityDays = -1)
        {
            // screen is created first so the OnLoginOk lambda can capture it before Page is
            // assigned.
            var screen = new Screen();
            // Validity defaults to -1. The login check accepts an answer only when its Code is
            // non-null.
            screen.Page = await Device.InvokeOnMainThreadAsync(() => new LoginControlCentralBox
            {
                LoginType = LoginTypes.Servicios,
                ProductName = "SmartCheck",
                LoginValidityDays = validityDays,
                LoginCheckServicios = auth => Task.FromResult((auth.Code != null, "")),
                OnLoginOk = login => screen.LoggedIn.TrySetResult(login),
            });
            // mainLayout becoming visible is taken as registration being done, and then
            // TestPlatform.MainThreadDone is awaited.
            await Until(() => screen.Page.FindByName<Grid>("mainLayout").IsVisible);
            await TestPlatform.MainThreadDone();
            return screen;
        }

        static async Task Until(Func<bool> condition)
        {
            // Polls up to 200 times, 50 ms apart (about 10 s). The assert after the loop then
            // fails if the condition never held.
            for (int i = 0; i < 200 && !condition(); i++) await Task.Delay(50);
            Assert.True(condition());
        }

        [Fact]
        public async Task LoginCheckedByServerIsSavedAndCallsOk()
        {
            var screen = await Open();
            await screen.LogIn("inspector", "SmartCheck#2026");
            // The result is cast to SavedLoginServicios; the server's auth Code carries the user
            // name.
            var login = (SavedLoginServicios)await screen.LoggedIn.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("inspector", login.UserAuthServicios.Code);
            // After the login, LoginManager also accepts the same user and password.
            Assert.Equal(LoginManager.LoginCheckResult.Ok, (await LoginManager.Instance.CheckLogin("inspector", "SmartCheck#2026")).valid);
        }

        [Fact]
        public async Task WrongPasswordShowsTheError()
        {
            var screen = await Open();
            await screen.LogIn("inspector", "nope");
            await Until(() => !string.IsNullOrEmpty(screen.Error));
            Assert.Equal("Wrong user or pass", screen.Error);
            // A refused login never completes LoggedIn.
            Assert.False(screen.LoggedIn.Task.IsCompleted);
        }

        [Fact]
        public async Task EmptyUserIsRefused()
        {
            var screen = await Open();
            await screen.LogIn("  ", "x");
            // The error is checked as soon as the click returns, with no waiting, and the login
            // button stays visible.
            Assert.Equal("User necessary", screen.Error);
            Assert.True(screen.Page.FindByName<Button>("loginButton").IsVisible);
        }

        [Fact]
        public async Task WithoutNetworkTheSavedLoginIsCheckedOffline()
        {
            // An online login first saves the credentials that the offline checks compare against.
            var online = await Open();
            await online.LogIn("inspector", "SmartCheck#2026");
            await online.LoggedIn.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // The finally block restores the network, so later tests in the collection see it
            // again.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            try
            {
                // With 30 validity days, the login saved moments ago passes offline.
                var ok = await Open(validityDays: 30);
                await ok.LogIn("inspector", "SmartCheck#2026");
                Assert.Equal("inspector", (await ok.LoggedIn.Task.WaitAsync(TimeSpan.FromSeconds(10))).User);

                // Another user, or the same user with a changed password, is refused offline with
                // the connection message.
                foreach (var (user, pass) in new[] { ("auditor", "SmartCheck#2026"), ("inspector", "changed") })
                {
                    var changed = await Open(validityDays: 30);
                    await changed.LogIn(user, pass);
                    await Until(() => !string.IsNullOrEmpty(changed.Error));
                    Assert.Equal("Internet connection issues, check connection", changed.Error);
                }

                // Zero validity days refuses even the login just saved, and the message reports 0
                // days.
                var expired = await Open(validityDays: 0);
                await expired.LogIn("inspector", "SmartCheck#2026");
                await Until(() => !string.IsNullOrEmpty(expired.Error));
                Assert.Equal("Please connect to the net. You have 0 days without connection", expired.Error);
            }
            finally { Connectivity.SetNetworkAccess(NetworkAccess.Internet); }
        }

        [Fact]
        public async Task DeviceRegistersOnceAndKeepsItsRegistration()
        {
            await Open();
            await Open();
            // After two opens Devices.json holds one device. Its ApiToken equals the stored token,
            // and a further Register(null, null) gives null.
            var devices = JsonNode.Parse(File.ReadAllText(Path.Combine(server.DataDir, "Devices.json"))).AsArray();
            Assert.Single(devices);
            Assert.Equal(devices[0]["ApiToken"].ToString(), await RegistrationManager.Instance.GetApiToken());
            Assert.Null(await RegistrationManager.Instance.Register(null, null));
        }

        [Fact]
        public async Task OkWithoutAServerAnswerSavesNothingAndStillCallsOk()
        {
            // given starts non-null, so finding it null afterwards proves the callback ran with no
            // saved login.
            SavedLogin given = new SavedLogin("u", "p", DateTime.Now);
            var config = new LoginConfigServicios(auth => Task.FromResult((true, "")), login => given = login, (type, error) => { }, "SmartCheck");
            await config.LoginExecutionOK();
            Assert.Null(given);
        }
    }
}
