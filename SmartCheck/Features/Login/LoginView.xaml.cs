/*
 * Code-behind for a Xamarin.Forms login page. It shows a logo for the current environment, checks
 * the entries, and then logs in either online through LoginModularization or offline against a
 * saved login. The button command hides the button and recovery link, starts the spinner and
 * awaits _MakeLogin, which strips whitespace from the user name and picks the online or offline
 * path. Success goes to OnLoginOk, which the constructor wires to the view model. Failures go to
 * _OnLoginError, which sets a localized message and restores the idle controls. The
 * checkedOfflineLogin field is shared between the two paths and decides whether a needOnlineLogin
 * error may still try the offline check.
 */
using weldeLix.Models.DOs;
using weldeLix.Services.Login.Control;
using static weldeLix.Services.Login.LoginManager;
using weldeLix.Services.Login.LoginServicios;
using SmartCheck.Common;
using SmartCheck.Localization;
using SmartCheck.Services.Login;
using SmartCheck.ServerConfigs;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartCheck.Features.Login
{
    public partial class LoginView
    {
        /// <summary>
        /// Created in the constructor with DisableLoading as its callback, so the view model can
        /// return the page to its idle state.
        /// </summary>
        private LoginViewModel viewModel;
        /// <summary>
        /// Matches runs of whitespace; replacing them with "" removes all of it, so " jo hn "
        /// becomes "john".
        /// </summary>
        private readonly Regex _RegexReplaceWhite = new Regex(@"\s+");
        /// <summary>
        /// Cleared at the start of every online attempt and set by CheckOfflineLogin; the
        /// needOnlineLogin branch of _OnLoginError reads it to decide whether an offline check has
        /// already run.
        /// </summary>
        private bool checkedOfflineLogin;

        public LoginView()
        {
            InitializeComponent();

            viewModel = new LoginViewModel(DisableLoading);
            BindingContext = viewModel;

            // The default case leaves whatever logo source the markup set.
            switch (AppSettings.CurrentEnviroment)
            {
                case AppSettings.Enviroment.DEV:
                    logoImage.Source = "SmartCheck.Resources.Images.SmartCheck_dev.png".GetStreamForResource();
                    break;
                case AppSettings.Enviroment.PRE:
                    logoImage.Source = "SmartCheck.Resources.Images.SmartCheck_pre.png".GetStreamForResource();
                    break;
                case AppSettings.Enviroment.PRO:
                    logoImage.Source = "SmartCheck.Resources.Images.SmartCheck.png".GetStreamForResource();
                    break;
                default:
                    break;
            };

            // These bindable properties are set after the view model exists; the 15 days feed both
            // the offline validity window and the expiry messages.
            OnLoginOk = viewModel.OnLoginOK;
            LoginValidityDays = 15;
            LoginType = LoginTypes.D_Services;
            // Only null or empty entries are rejected here; a whitespace-only user name gets
            // through and is caught in _MakeLogin.
            loginButton.Command = new Command(async () =>
            {
                if ((!string.IsNullOrEmpty(userEntry.Text) && !string.IsNullOrEmpty(passEntry.Text)))
                {
                    errorLabel.Text = "";
                    buttonRecovPass.IsVisible = false;
                    loginButton.IsVisible = false;
                    loadingIndicator.IsRunning = true;
                    loadingIndicator.IsVisible = true;
                    // The page stays in its loading state until a success or error path restores
                    // the controls.
                    await _MakeLogin();
                }
                else
                {
                    errorLabel.Text = AppResources.ResourceManager.GetString("txt_UserOrPassEmpty");
                }
            });

            version.Text = $"Version {Xamarin.Essentials.VersionTracking.CurrentVersion}";
        }

        protected override void OnAppearing()
        {
            viewModel.AppearingAsync();
            base.OnAppearing();
        }

        /// <summary>
        /// Wrappers around bindable properties that use GetValue/SetValue, so these values can also
        /// come from bindings.
        /// </summary>
        public Func<DO_UserAuthServicios, Task<(bool correct, string error)>> LoginCheckServicios { get => (Func<DO_UserAuthServicios, Task<(bool, string)>>)GetValue(LoginCheckServiciosProperty); set => SetValue(LoginCheckServiciosProperty, value); }
        public Action<SavedLoginServicios_Mod> OnLoginOk { get => (Action<SavedLoginServicios_Mod>)GetValue(OnLoginOkProperty); set => SetValue(OnLoginOkProperty, value); }
        public int LoginValidityDays { get => (int)GetValue(LoginValidityDaysProperty); set => SetValue(LoginValidityDaysProperty, value); }
        public LoginTypes LoginType { get => (LoginTypes)GetValue(LoginTypeProperty); set => SetValue(LoginTypeProperty, value); }

        private async Task _MakeLogin()
        {
            // A whitespace-only user name ends here and the idle controls are restored directly,
            // without going through _OnLoginError.
            if (!string.IsNullOrWhiteSpace(userEntry.Text))
            {
                // Save para descargar fotos
                Xamarin.Essentials.Preferences.Set("DownloadPhotos", Shared.DownloadPhotos);

                // Only the user name is stripped; the password is used exactly as typed, and a
                // null password becomes "".
                var user = _RegexReplaceWhite.Replace(userEntry.Text, "");
                var password = passEntry.Text ?? "";

                // The online path needs both an internet connection and the view model's flag; if
                // either is missing, the offline check runs even when a network is present.
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet && viewModel.OnlineLoginActivated)
                {
                    checkedOfflineLogin = false;

                    //Realizmos todos los login que se nos indiquen que hagamos
                    var loginResults = await LoginModularization.MakeLoginModularizated(user, password);
                    //si todos los login han sido correctos seguimos con el resto de checks habituales
                    if (loginResults.Item1.Where(login => login.Value != "correct").Count() == 0)
                    {
                        // Reached only when no result differs from "correct", which includes an
                        // empty result set; the login data is saved before OnLoginOk runs.
                        LoginHelper.SaveLoginData(loginResults.Item2);
                        OnLoginOk?.Invoke(loginResults.Item2);
                    }
                    else
                    {
                        //Gestion de errores
                        string serviciosInError = "";
                        // Keys of the failing services are joined with no separator, so failing
                        // keys A and B give "AB" after the txt_LoginErrorIn text.
                        foreach (var item in loginResults.Item1)
                        {
                            if (item.Value != "correct")
                            {
                                serviciosInError += item.Key.ToString();
                            }
                        }
                        LoginErrorType typeError;
                        // If any failure text contains either substring, the error is classed as a
                        // wrong user or password; any other failure is a general login error. Only
                        // the notPermision case of _OnLoginError shows the passed text.
                        if (loginResults.Item1.Where(login => login.Value.Contains("Password incorrect")).Count() > 0
                            || loginResults.Item1.Where(login => login.Value.Contains("User not found")).Count() > 0)
                        {
                            typeError = LoginErrorType.wrongUserOrPass;
                        }
                        else
                        {
                            typeError = LoginErrorType.loginError;
                        }
                        await _OnLoginError(typeError, AppResources.ResourceManager.GetString("txt_LoginErrorIn") + serviciosInError);
                    }
                }
                else
                {
                    // OfflineLogin is async void, so _MakeLogin returns before the offline check
                    // has finished.
                    OfflineLogin();
                }
            }
            else
            {
                buttonRecovPass.IsVisible = true;
                loginButton.IsVisible = true;
                loadingIndicator.IsRunning = false;
                loadingIndicator.IsVisible = false;
                errorLabel.Text = AppResources.ResourceManager.GetString("txt_UserOrPassEmpty");
            }
        }

        private async void OfflineLogin()
        {
            // Maps each result of the stored-login check to success or to an error type for
            // _OnLoginError.
            var (res, savedLogin) = await CheckOfflineLogin();
            switch (res)
            {
                case LoginCheckResult.OK:
                    OnLoginOk?.Invoke(savedLogin);
                    // Runs after OnLoginOk has been invoked. This branch stops the spinner but
                    // leaves the login button and recovery link hidden.
                    OfflineAddTokenJWT();
                    loadingIndicator.IsRunning = false;
                    loadingIndicator.IsVisible = false;
                    break;
                // CheckOfflineLogin has already set checkedOfflineLogin, so _OnLoginError shows
                // the first-login-offline message rather than checking again.
                case LoginCheckResult.NEED_LOGIN: await _OnLoginError(LoginErrorType.needOnlineLogin, ""); break;
                case LoginCheckResult.PASS_INCORRECT:
                case LoginCheckResult.USER_NOT_FOUND:
                    await _OnLoginError(LoginErrorType.wrongUserOrPass, ""); break;
                case LoginCheckResult.LOGIN_EXPIRED: await _OnLoginError(LoginErrorType.loginExpired, ""); break;
            }
        }

        /// <summary>
        /// Reads the four saved tokens from Preferences and hands them to their server configs; a
        /// missing key yields "".
        /// </summary>
        private void OfflineAddTokenJWT()
        {
            var blpToken = Xamarin.Essentials.Preferences.Get("blueprintToken", "");
            var chkToken = Xamarin.Essentials.Preferences.Get("checklistToken", "");
            var idenToken = Xamarin.Essentials.Preferences.Get("identityToken", "");
            var libToken = Xamarin.Essentials.Preferences.Get("libraryToken", "");

            ServerConfig_Blueprint.Instance.AddTokenFromHeaderAuthorization(blpToken);
            ServerConfig_Checklist.Instance.AddTokenFromHeaderAuthorization(chkToken);
            ServerConfig_Identity.Instance.AddTokenFromHeaderAuthorization(idenToken);
            ServerConfig_Library.Instance.AddTokenFromHeaderAuthorization(libToken);
        }

        /// <summary>
        /// Sets checkedOfflineLogin first, then strips the user name the same way as the online
        /// path so both paths compare the same value. It passes the validity window to the
        /// statically imported CheckLogin.
        /// </summary>
        private async Task<(LoginCheckResult, SavedLoginServicios_Mod)> CheckOfflineLogin()
        {
            checkedOfflineLogin = true;
            var user = _RegexReplaceWhite.Replace(userEntry.Text ?? "", "");
            var password = passEntry.Text ?? "";
            // With LoginValidityDays at 15 this is a window of exactly 15 days.
            var savedLoginTimeValidity = TimeSpan.FromDays(LoginValidityDays);

            return await CheckLogin(user, password, savedLoginTimeValidity);
        }

        /// <summary>
        /// Returns a completed task at once. The switch is queued on the main thread, so a caller
        /// that awaits this does not wait for the message to appear.
        /// </summary>
        private Task _OnLoginError(LoginErrorType error_Type, string error)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                switch (error_Type)
                {
                    case LoginErrorType.needOnlineLogin:
                        // If an offline check has already run, no second one is attempted and the
                        // first-login-offline message is shown.
                        if (checkedOfflineLogin)
                        {
                            errorLabel.Text = AppResources.ResourceManager.GetString("txt_FirstLoginOfflineError");
                            buttonRecovPass.IsVisible = true;
                            loginButton.IsVisible = true;
                            loadingIndicator.IsRunning = false;
                            loadingIndicator.IsVisible = false;
                        }
                        else
                        {
                            // Fallback offline check. On OK this branch only invokes OnLoginOk,
                            // without restoring tokens or stopping the spinner as OfflineLogin
                            // does.
                            var (res, savedLogin) = await CheckOfflineLogin();
                            switch (res)
                            {
                                case LoginCheckResult.OK:
                                    OnLoginOk?.Invoke(savedLogin);
                                    break;
                                case LoginCheckResult.NEED_LOGIN:
                                case LoginCheckResult.PASS_INCORRECT:
                                case LoginCheckResult.USER_NOT_FOUND:
                                    errorLabel.Text = AppResources.ResourceManager.GetString("txt_InternetConnectionIssues");
                                    buttonRecovPass.IsVisible = true;
                                    loginButton.IsVisible = true;
                                    loadingIndicator.IsRunning = false;
                                    loadingIndicator.IsVisible = false;
                                    break;
                                case LoginCheckResult.LOGIN_EXPIRED:
                                    // The day count is appended with no space, unlike the
                                    // loginExpired case below, so 15 days gives "...15" here and
                                    // "... 15" there.
                                    errorLabel.Text = AppResources.ResourceManager.GetString("txt_LoginExpiredError") + LoginValidityDays.ToString();
                                    buttonRecovPass.IsVisible = true;
                                    loginButton.IsVisible = true;
                                    loadingIndicator.IsRunning = false;
                                    loadingIndicator.IsVisible = false;
                                    break;
                            }
                        }
                        break;

                    case LoginErrorType.loginError:
                        errorLabel.Text = AppResources.ResourceManager.GetString("txt_LoginError");
                        buttonRecovPass.IsVisible = true;
                        loginButton.IsVisible = true;
                        loadingIndicator.IsRunning = false;
                        loadingIndicator.IsVisible = false;
                        break;

                    case LoginErrorType.wrongUserOrPass:
                        errorLabel.Text = AppResources.ResourceManager.GetString("txt_UserOrPassError");
                        buttonRecovPass.IsVisible = true;
                        loginButton.IsVisible = true;
                        loadingIndicator.IsRunning = false;
                        loadingIndicator.IsVisible = false;
                        break;

                    // The only case that shows the error argument, placed after a single space.
                    case LoginErrorType.notPermision:
                        errorLabel.Text = AppResources.ResourceManager.GetString("txt_UserNoPermission") + " " + error;
                        buttonRecovPass.IsVisible = true;
                        loginButton.IsVisible = true;
                        loadingIndicator.IsRunning = false;
                        loadingIndicator.IsVisible = false;
                        break;

                    case LoginErrorType.loginExpired:
                        errorLabel.Text = AppResources.ResourceManager.GetString("txt_LoginExpiredError") + $" {LoginValidityDays}";
                        buttonRecovPass.IsVisible = true;
                        loginButton.IsVisible = true;
                        loadingIndicator.IsRunning = false;
                        loadingIndicator.IsVisible = false;
                        break;
                }
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Restores the idle state: the button and recovery link are visible and the spinner is
        /// stopped and hidden.
        /// </summary>
        public void DisableLoading()
        {
            buttonRecovPass.IsVisible = true;
            loginButton.IsVisible = true;
            loadingIndicator.IsRunning = false;
            loadingIndicator.IsVisible = false;
        }
    }
}
