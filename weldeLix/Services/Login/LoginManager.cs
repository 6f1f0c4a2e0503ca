using AsyncAwaitBestPractices;

using weldeLix.Models.DOs;
using weldeLix.Models.Requests;
using weldeLix.Services.InternetConnection;
using weldeLix.Services.WebRequests;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace weldeLix.Services.Login
{
    /// <summary>
    /// This is a process-wide singleton. The constructor subscribes to connection changes, and
    /// Dispose removes that subscription.
    /// </summary>
    public class LoginManager : IDisposable
    {
        #region PARAMS

        private string user;
        private string password;

        private bool connected;

        /// <summary>
        /// SetLoginConfig must be called before Login or CheckLogin, because both dereference this
        /// without a null check. GetLastLogin and DeleteSavedLogin return quietly when it is null.
        /// </summary>
        private ILoginConfig loginConfig;

        /// <summary>
        /// Manager singleton instance.
        /// </summary>
        public static LoginManager Instance { get; }

        /// <summary>
        /// Currently logged in user. Found in <see cref="SavedLogin"/>
        /// </summary>
        public SavedLogin UserLogged => loginConfig?.UserLogged;



        #endregion






        #region CONSTRUCTOR
        static LoginManager()
        {
            Instance = new LoginManager();
        }

        private LoginManager()
        {
            InternetConnectionManager.Instance.OnConnectionChangedEvent += _OnConnectionChangedEvent;
            connected = InternetConnectionManager.Instance.Connected;
        }
        #endregion





        #region PUBLIC_METHODS

        /// <summary>
        /// This replaces any earlier config and always returns true. UserLogged then comes from the
        /// new config.
        /// </summary>
        public bool SetLoginConfig(ILoginConfig config)
        {
            loginConfig = config;
            return true;
        }

        /// <summary>
        /// Starts the Login process without waiting for it. The login configuration must be specified through <see cref="SetLoginConfig"/> to <see cref="LoginManager"/> before login.<br/>
        /// If there is no internet access, the configuration is notified with an internet issues error.
        /// </summary>
        /// <param name="user">The login user name</param>
        /// <param name="password">The login user password</param>
        public void Login(string user, string password)
        {
            this.user = user;
            this.password = password;

            // Network access is read at call time from Xamarin.Essentials.
            if (Xamarin.Essentials.Connectivity.NetworkAccess.HasFlag(Xamarin.Essentials.NetworkAccess.Internet) == true)
            {
                // Login returns before the request completes. The outcome arrives only through the
                // config's LoginOK or LoginError delegates.
                RequestLogin().SafeFireAndForget();
            }
            else
            {
                loginConfig.LoginExecutionError(LoginErrorType.InetIssues);
            }
        }

        /// <summary>
        /// Checks user data against last login, expired dates and such. No request is performed within this function, if necessary, use <see cref="Login"/>.
        /// </summary>
        /// <param name="user">User to check against</param>
        /// <param name="password">Password to check against</param>
        public async Task<(LoginCheckResult valid, SavedLogin loginFound)> CheckLogin(string user, string password, TimeSpan? savedLoginTimeValidity = null)
        {
            return await loginConfig.CheckLogin(user, password, savedLoginTimeValidity);
        }

        /// <summary>
        /// Search for last login used. If no login is found, returns null.
        /// </summary>
        public async Task<SavedLogin> GetLastLogin()
        {
            return loginConfig == null ? null : await loginConfig.GetLastLogin();
        }

        /// <summary>
        /// Clears the saved login data.
        /// </summary>
        public void DeleteSavedLogin()
        {
            loginConfig?.DeleteSavedLogin();
        }
        #endregion






        #region PRIVATE_METHODS


        private void _OnConnectionChangedEvent(bool connected)
        {
            this.connected = connected;
        }

        private async Task RequestLogin()
        {
            var request = new StringWebRequest(RequestManager.Instance.GetServerConfig<ServerConfig>().HttpClient, HttpMethod.Post, RequestManager.Instance.GetLoginUrl(), loginConfig.GetLoginJson(user, password), OnLoginOK, OnLoginError);
            await RequestManager.Instance.CreateRequest(request);
        }
        #endregion






        #region EVENT_METHODS

        /// <summary>
        /// Server check of user and password login was successful.
        /// </summary>
        private async Task OnLoginOK(IWebRequestData request, string serverResponse)
        {
            // A response that fails to parse and a rejected validity check both end up as
            // LoginCheckValidityFailure, carrying the message.
            var (result, error) = await loginConfig.CheckServerLoginResponse(serverResponse);



            if (result)
            {
                await loginConfig.LoginExecutionOK();
            }
            else
            {
                loginConfig.LoginExecutionError(LoginErrorType.LoginCheckValidityFailure, error);
            }
        }

        /// <summary>
        /// Server check of user and password login returned an error.
        /// </summary>
        private Task OnLoginError(RequestErrorType requestError, IWebRequestData request, string error)
        {
            // Only Unreachable is reported as InetIssues. Every other request error is reported as
            // UserPass.
            if(requestError == RequestErrorType.Unreachable)
            {
                loginConfig.LoginExecutionError(LoginErrorType.InetIssues, error);
            }
            else
            {
                loginConfig.LoginExecutionError(LoginErrorType.UserPass, error);
            }

            return Task.CompletedTask;
        }
        #endregion

        public void Dispose()
        {
            InternetConnectionManager.Instance.OnConnectionChangedEvent -= _OnConnectionChangedEvent;
        }
        /// <summary>
        /// Each alias shares the value of its original, so a switch cannot list both as separate
        /// cases. ToString may also return any of the names that share a value.
        /// </summary>
        public enum LoginCheckResult
        {
            Ok,
            NoLoginSaved,
            UserChanged,
            PassChanged,
            SavedLoginExpired,
            // Names the SmartCheck app uses
            OK = Ok, AreValid = Ok,
            NEED_LOGIN = NoLoginSaved, AreUninitialized = NoLoginSaved,
            USER_NOT_FOUND = UserChanged, FailedUser = UserChanged,
            PASS_INCORRECT = PassChanged, FailedPassword = PassChanged,
            LOGIN_EXPIRED = SavedLoginExpired,
        }

        /// <summary>
        /// As above, aliases share values. None and LoginImproperlyUsed have no alias.
        /// </summary>
        public enum LoginErrorType
        {
            None,
            ServerLoginError,
            InetIssues,
            UserPass,
            SavedLoginExpired,
            LoginCheckValidityFailure,
            LoginImproperlyUsed,
            // Names the SmartCheck app uses
            loginError = ServerLoginError,
            needOnlineLogin = InetIssues,
            wrongUserOrPass = UserPass,
            loginExpired = SavedLoginExpired,
            notPermision = LoginCheckValidityFailure,
        }
    }
}
