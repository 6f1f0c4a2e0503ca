using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using SmartCheck.Tests.WeldeLix;
using weldeLix.Services.AppVersion;
using weldeLix.Services.FileStorage;
using weldeLix.Services.Login;
using weldeLix.Services.Login.LoginServicios;
using weldeLix.Services.Registration;
using weldeLix.Services.WebRequests;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static weldeLix.Services.Login.LoginManager;

namespace SmartCheck.Tests.Login
{
    /// <summary>Login tests toggle Connectivity and the RequestManager's server config: they run alone.</summary>
    [CollectionDefinition("Login", DisableParallelization = true)]
    public class LoginCollection { }

    public class TestAppVersion : IAppVersion
    {
        public string GetVersionNumber() => "1.0.0";
        public string GetBuildNumber() => "1";
        public string GetAppName() => "SmartCheck";
    }

    /// <summary>The app's server configuration, pointed at the server stand-in's identity routes for weldeLix.</summary>
    class StandInServerConfig : ServerConfig
    {
        readonly string url;
        public StandInServerConfig(string url) { this.url = url; }
        public override HttpClient HttpClient { get; set; } = new HttpClient();
        public override TimeSpan TimeOut { get; set; }
        public override string ApiBundle => "";
        public override string ApiKey => "";
        protected override string ProductionServerUrl => url;
        protected override string PreProductionServerUrl => url;
        protected override string DevelopmentServerUrl => url;
        protected override string ProductionServerApi => "/identity/api";
        protected override string PreProductionServerApi => "/identity/api";
        protected override string DevelopmentServerApi => "/identity/api";
        public override string GetCurrentServerUrl() => url;
        public override string GetCurrentServerApi() => "/identity/api";
        public override string GetRegistrationUrl() => url + "/identity/api/servicios/register";
        public override string GetLoginUrl() => url + "/identity/api/servicios/login";
        public override string GetLoginOutUrl() => url + "/identity/api/auth/logout";
        public override Task AddHeaders(System.Collections.Generic.Dictionary<string, string> headersToAdd) => Task.CompletedTask;
        public override Task RemoveHeaders(System.Collections.Generic.Dictionary<string, string> headersToAdd) => Task.CompletedTask;
        public override void AddTokenFromHeaderAuthorization(string tokenJWT) { }
        public override void RemoveTokenFromHeaderAuthorization() { }
    }

    [Collection("Login")]
    public class LoginTests : IDisposable
    {
        const string Pass = "SmartCheck#2026";
        readonly string serverData = Path.Combine(Path.GetTempPath(), "smartcheck-login-server-" + Guid.NewGuid().ToString("N"));
        readonly IDisposable server;

        public LoginTests()
        {
            TestPlatform.Init();
            DependencyService.Register<IAppVersion, TestAppVersion>();
            var url = "http://127.0.0.1:" + LoopbackServer.FreePort();
            server = SmartCheckServer.Program.Start(url, serverData);
            RequestManager.Instance.SetServerConfig(new StandInServerConfig(url));
        }

        public void Dispose()
        {
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            RequestManager.Instance.SetServerConfig(null);
            LoginManager.Instance.SetLoginConfig(null);
            server.Dispose();
            try { Directory.Delete(serverData, true); } catch (IOException) { }
        }

        /// <summary>Logs in through LoginManager with the Servicios config, as the login page does; gives what reached the OK or error callback.</summary>
        static async Task<(SavedLogin login, LoginErrorType error, string message)> Login(string user, string pass)
        {
            var done = new TaskCompletionSource<(SavedLogin, LoginErrorType, string)>(TaskCreationOptions.RunContinuationsAsynchronously);
            LoginManager.Instance.SetLoginConfig(new LoginConfigServicios(auth => Task.FromResult((auth.Code == "inspector", "Not allowed")),
                login => done.TrySetResult((login, LoginErrorType.None, null)), (type, error) => done.TrySetResult((null, type, error)), "SmartCheck"));
            LoginManager.Instance.Login(user, pass);
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        [Fact]
        public async Task LoginIsCheckedByTheServerAndSaved()
        {
            var (login, error, _) = await Login("inspector", Pass);

            Assert.Equal(LoginErrorType.None, error);
            Assert.Equal("inspector", Assert.IsType<SavedLoginServicios>(login).UserAuthServicios.Code);
            var saved = await new LoginConfigServicios(null, null, null, "SmartCheck").GetLastLogin();
            Assert.Equal(("inspector", Pass), (saved.User, saved.Pass));
        }

        [Fact]
        public async Task WrongPasswordReachesTheErrorCallbackWithTheServerError()
        {
            var (login, error, message) = await Login("inspector", "wrong");

            Assert.Null(login);
            Assert.Equal(LoginErrorType.UserPass, error);
            Assert.Contains("Password incorrect", message);
        }

        [Fact]
        public async Task WithoutNetworkTheSavedLoginIsCheckedOffline()
        {
            Assert.NotNull((await Login("inspector", Pass)).login);
            Connectivity.SetNetworkAccess(NetworkAccess.None);

            Assert.Equal(LoginErrorType.InetIssues, (await Login("inspector", Pass)).error);
            Assert.Equal(LoginCheckResult.Ok, (await LoginManager.Instance.CheckLogin("inspector", Pass, TimeSpan.FromDays(1))).valid);
            Assert.Equal(LoginCheckResult.UserChanged, (await LoginManager.Instance.CheckLogin("other", Pass)).valid);
            Assert.Equal(LoginCheckResult.PassChanged, (await LoginManager.Instance.CheckLogin("inspector", "wrong")).valid);
            Assert.Equal(LoginCheckResult.SavedLoginExpired, (await LoginManager.Instance.CheckLogin("inspector", Pass, TimeSpan.Zero)).valid);
        }

        [Fact]
        public async Task DeviceRegistersOnceAndKeepsItsRegistration()
        {
            FileManager.Instance.DeleteFile("reg.gd");
            var registered = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            RegistrationManager.Registration_ERROR failed = (e, type, message) => registered.TrySetException(new Exception($"{e} {type} {message}"));

            Assert.NotNull(await RegistrationManager.Instance.Register(() => registered.TrySetResult(true), failed));
            await registered.Task.WaitAsync(TimeSpan.FromSeconds(20));
            var token = await RegistrationManager.Instance.GetApiToken();

            bool again = false;
            Assert.Null(await RegistrationManager.Instance.Register(() => again = true, failed));
            Assert.True(again);
            Assert.Equal(token, await RegistrationManager.Instance.GetApiToken());
            Assert.Equal(token, (await FileManager.Instance.ReadAsType<RegistrationManager.RegistrationResponse>("reg.gd")).ApiToken);
            var devices = JsonNode.Parse(File.ReadAllText(Path.Combine(serverData, "Devices.json"))).AsArray();
            Assert.Equal(token, devices.Single()["ApiToken"].ToString());
        }
    }
}
