/*
 * A login page that first registers the device and then lets the user sign in, either online or
 * against a login saved on the device. The constructor wires the login and retry buttons and
 * starts registration without awaiting it. While registration runs, the register layout replaces
 * the main layout. After registration succeeds, _LoadLastLogin gives LoginManager a config for the
 * bound LoginType, carrying the page's check wrapper and its _OnLoginOK and _OnLoginError
 * callbacks. The checkedOfflineLogin flag, shared by _MakeLogin, CheckOfflineLogin and
 * _OnLoginError, makes a connection failure fall back to the saved-login check at most once per
 * attempt.
 */
using Plugin.DeviceInfo;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AsyncAwaitBestPractices;
using weldeLix.Services.Registration;
using weldeLix.Models.DOs;
using weldeLix.Models;
using weldeLix.Services.Login.LoginServicios;
using weldeLix.Services.Login.LoginRalsaren;
using weldeLix.Services.AppVersion;
using weldeLix.Models.Requests;

namespace weldeLix.Services.Login.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginControlCentralBox : ContentPage
    {
        /// <summary>
        /// Matches every run of whitespace; Replace with "" removes all spaces, tabs and line
        /// breaks from the user name, so " ana  maria " becomes "anamaria" in every place the user
        /// name is read.
        /// </summary>
        private readonly Regex _RegexReplaceWhite = new Regex(@"\s+");
        /// <summary>
        /// Set by CheckOfflineLogin and cleared before each online attempt; _OnLoginError reads it
        /// to decide whether an InetIssues error should still try the saved login or just show the
        /// connection message.
        /// </summary>
        private bool checkedOfflineLogin = false;

        public LoginControlCentralBox()
        {
            InitializeComponent();

            // The button hides itself and the spinner starts before the login runs. Only the error
            // paths and OnAppearing make the button visible again, so the user cannot start a
            // second attempt while one is pending.
            loginButton.Command = new Command(async () =>
            {
                errorLabel.Text = "";
                loginButton.IsVisible = false;
                loadingIndicator.IsRunning = true;
                loadingIndicator.IsVisible = true;

                await _MakeLogin();

            });


            // English default text; OnLanguageChange rebuilds it with the localized prefix once
            // Language is set.
            version.Text = "Version " + AppVersionManager.Instance.AppVersion;
            // Retry re-runs the whole registration, which hides the retry button again until
            // another error arrives.
            retryRegisterButton.Command = new Command(async () =>
            {
                await _MakeRegister();
            });
            // A constructor cannot await, so registration is started here and left running.
            // SafeFireAndForget comes from AsyncAwaitBestPractices and keeps exceptions from the
            // task from going unobserved.
            _MakeRegister().SafeFireAndForget();
        }

        #region bindings
        #region SERVICIOS

        /// <summary>
        /// Check delegate used when LoginType is Servicios. It receives the parsed auth data and
        /// returns whether the user is valid plus an error text. _LoginCheckServicios forwards
        /// calls to whatever value is bound at the time of the call.
        /// </summary>
        public Func<DO_UserAuthServicios, Task<(bool isValid, string error)>> LoginCheckServicios
        {
            get { return (Func<DO_UserAuthServicios, Task<(bool isValid, string error)>>)GetValue(LoginCheckServiciosProperty); }
            set { SetValue(LoginCheckServiciosProperty, value); }
        }

        public static readonly BindableProperty LoginCheckServiciosProperty =
        BindableProperty.Create("LoginCheckServicios", typeof(Func<DO_UserAuthServicios, Task<(bool isValid, string error)>>), typeof(LoginControlCentralBox), null);


        /// <summary>
        /// Required together with LoginCheckServicios. If either is null, _LoadLastLogin reports
        /// LoginImproperlyUsed instead of configuring the login. It is also passed into
        /// LoginConfigServicios.
        /// </summary>
        public string ProductName
        {
            get { return (string)GetValue(ProductNameProperty); }
            set { SetValue(ProductNameProperty, value); }
        }

        public static readonly BindableProperty ProductNameProperty =
        BindableProperty.Create("ProductName", typeof(string), typeof(LoginControlCentralBox), null);

        #endregion

        #region RALSAREN

        /// <summary>
        /// Check delegate used when LoginType is Ralsaren. It is read through _LoginCheckRalsaren
        /// at call time, so a later rebinding is seen by the config already set on LoginManager.
        /// </summary>
        public Func<DO_UserAuth, Task<(bool isValid, string error)>> LoginCheckRalsaren
        {
            get { return (Func<DO_UserAuth, Task<(bool isValid, string error)>>)GetValue(LoginCheckRalsarenProperty); }
            set { SetValue(LoginCheckRalsarenProperty, value); }
        }

        public static readonly BindableProperty LoginCheckRalsarenProperty =
        BindableProperty.Create("LoginCheckRalsaren", typeof(Func<DO_UserAuth, Task<(bool isValid, string error)>>), typeof(LoginControlCentralBox), null);

        #endregion

        /// <summary>
        /// Called with the SavedLogin after a successful online or offline login. It may be left
        /// unbound, since every call site uses ?.Invoke.
        /// </summary>
        public Action<SavedLogin> OnLoginOk
        {
            get { return (Action<SavedLogin>)GetValue(OnLoginOkProperty); }
            set { SetValue(OnLoginOkProperty, value); }
        }

        public static readonly BindableProperty OnLoginOkProperty =
         BindableProperty.Create("OnLoginOk", typeof(Action<SavedLogin>), typeof(LoginControlCentralBox), null);


        /// <summary>
        /// Number of days a saved login stays usable offline. The default -1 means no limit:
        /// CheckOfflineLogin then passes null to CheckLogin. The value is also inserted into the
        /// expired-login messages.
        /// </summary>
        public int LoginValidityDays
        {
            get { return (int)GetValue(LoginValidityDaysProperty); }
            set { SetValue(LoginValidityDaysProperty, value); }
        }
        public static readonly BindableProperty LoginValidityDaysProperty =
        BindableProperty.Create("LoginValidityDays", typeof(int), typeof(LoginControlCentralBox), -1);




        public string BackgroundBoxColor
        {
            get { return (string)GetValue(BackgroundBoxColorProperty); }
            set { SetValue(BackgroundBoxColorProperty, value); }
        }
        /// <summary>
        /// Hex colour string applied with Color.FromHex to FrameIntContainer. The change callback
        /// runs only when a value is set, so the "FFF" default alone leaves the frame's own colour
        /// in place.
        /// </summary>
        public static readonly BindableProperty BackgroundBoxColorProperty =
            BindableProperty.Create("BackgroundBoxColor", typeof(string), typeof(LoginControlCentralBox), "FFF", BindingMode.OneWay, null, BackgroundBoxColorChanged);
        private static void BackgroundBoxColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            LoginControlCentralBox control = (LoginControlCentralBox)bindable;

            Color colorValor = Color.FromHex((string)newValue);
            control.FrameIntContainer.BackgroundColor = colorValor;
        }

        public string ButtonLoginColor
        {
            get { return (string)GetValue(ButtonLoginColorProperty); }
            set { SetValue(ButtonLoginColorProperty, value); }
        }
        /// <summary>
        /// Both this property and UIColor write loginButton.BackgroundColor, so whichever of them
        /// is set last decides the button colour.
        /// </summary>
        public static readonly BindableProperty ButtonLoginColorProperty =
            BindableProperty.Create("ButtonLoginColor", typeof(string), typeof(LoginControlCentralBox), "FFF", BindingMode.OneWay, null, ButtonLoginColorChanged);
        private static void ButtonLoginColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            LoginControlCentralBox control = (LoginControlCentralBox)bindable;

            Color colorValor = Color.FromHex((string)newValue);
            control.loginButton.BackgroundColor = colorValor;
        }

        public string TextColor
        {
            get { return (string)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }
        /// <summary>
        /// Only the login button's text colour is changed. Entries and labels keep their own
        /// colours.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(string), typeof(LoginControlCentralBox), "FFF", BindingMode.OneWay, null, TextColorChanged);
        private static void TextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            LoginControlCentralBox control = (LoginControlCentralBox)bindable;

            Color colorValor = Color.FromHex((string)newValue);
            control.loginButton.TextColor = colorValor;
        }

        public string Language
        {
            get { return (string)GetValue(LanguageProperty); }
            set { SetValue(LanguageProperty, value); }
        }
        /// <summary>
        /// Only the exact value "es_ES" selects Spanish. Any other value, including the default "",
        /// gives English texts here and in every message the page builds.
        /// </summary>
        public static readonly BindableProperty LanguageProperty =
            BindableProperty.Create("Language", typeof(string), typeof(LoginControlCentralBox), "", BindingMode.OneWay, null, OnLanguageChange);
        private static void OnLanguageChange(BindableObject bindable, object oldValue, object newValue)
        {
            LoginControlCentralBox control = (LoginControlCentralBox)bindable;

            string lang = (string)newValue;
            control.userEntry.Placeholder = lang == "es_ES" ? "USUARIO" : "USER";
            control.passEntry.Placeholder = lang == "es_ES" ? "CONTRASEÑA" : "PASSWORD";
            control.loginButton.Text = lang == "es_ES" ? "Entrar" : "Login";
            // The version line is rebuilt rather than edited, so changing the language again swaps
            // the prefix cleanly.
            control.version.Text = (lang == "es_ES" ? "Versión " : "Version ") + AppVersionManager.Instance.AppVersion;
        }

        public string UIColor
        {
            get { return (string)GetValue(_UIColor); }
            set { SetValue(_UIColor, value); }
        }
        /// <summary>
        /// One colour applied to the login button, the retry button and the spinner together.
        /// </summary>
        public static readonly BindableProperty _UIColor =
            BindableProperty.Create("UIColor", typeof(string), typeof(LoginControlCentralBox), "FFF", BindingMode.OneWay, null, _OnUIColorChange);
        private static void _OnUIColorChange(BindableObject bindable, object oldValue, object newValue)
        {
            LoginControlCentralBox control = (LoginControlCentralBox)bindable;

            Color colorValor = Color.FromHex((string)newValue);
            control.loginButton.BackgroundColor = colorValor;
            control.retryRegisterButton.BackgroundColor = colorValor;
            control.loadingIndicator.Color = colorValor;
        }

        public string LoginImage
        {
            get { return (string)GetValue(_LoginImage); }
            set { SetValue(_LoginImage, value); }
        }
        /// <summary>
        /// File name or path turned into an ImageSource for the top icon. UserIcon and PassIcon
        /// below work the same way for the two entry icons.
        /// </summary>
        public static readonly BindableProperty _LoginImage =
            BindableProperty.Create("LoginImage", typeof(string), typeof(LoginControlCentralBox), null, BindingMode.OneWay, null, _OnLoginImageChanged);
        private static void _OnLoginImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            LoginControlCentralBox control = (LoginControlCentralBox)bindable;

            ImageSource source = ImageSource.FromFile((string)newValue);
            control.icon.Source = source;
        }

        public string UserIcon
        {
            get { return (string)GetValue(_UserIcon); }
            set { SetValue(_UserIcon, value); }
        }
        public static readonly BindableProperty _UserIcon =
            BindableProperty.Create("UserIcon", typeof(string), typeof(LoginControlCentralBox), null, BindingMode.OneWay, null, _OnUserIconChanged);
        private static void _OnUserIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            LoginControlCentralBox control = (LoginControlCentralBox)bindable;

            ImageSource source = ImageSource.FromFile((string)newValue);
            control.iconUser.Source = source;
        }

        public string PassIcon
        {
            get { return (string)GetValue(_PassIcon); }
            set { SetValue(_PassIcon, value); }
        }
        public static readonly BindableProperty _PassIcon =
            BindableProperty.Create("PassIcon", typeof(string), typeof(LoginControlCentralBox), null, BindingMode.OneWay, null, _OnPassIconChanged);
        private static void _OnPassIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            LoginControlCentralBox control = (LoginControlCentralBox)bindable;

            ImageSource source = ImageSource.FromFile((string)newValue);
            control.iconPass.Source = source;
        }

        public LoginTypes LoginType
        {
            get { return (LoginTypes)GetValue(LoginTypeProperty); }
            set { SetValue(LoginTypeProperty, value); }
        }
        /// <summary>
        /// The default is Custom, but _LoadLastLogin handles only Ralsaren and Servicios. With
        /// Custom, no config is set before the last login is read.
        /// </summary>
        public static readonly BindableProperty LoginTypeProperty =
            BindableProperty.Create("LoginType", typeof(LoginTypes), typeof(LoginControlCentralBox), LoginTypes.Custom);


        public string TextDeviceConection
        {
            get { return (string)GetValue(_TextDeviceConection); }
            // Assigning through this setter also refreshes registerLabel via CheckTextDevice.
            set { SetValue(_TextDeviceConection, value); CheckTextDevice(); }
        }
        public static readonly BindableProperty _TextDeviceConection =
            BindableProperty.Create("TextDeviceConection", typeof(string), typeof(LoginControlCentralBox), null, BindingMode.OneWay, null, _OnTextDeviceConectionChanged);
        private static void _OnTextDeviceConectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            LoginControlCentralBox control = (LoginControlCentralBox)bindable;
        }

        /// <summary>
        /// Puts the custom TextDeviceConection text on registerLabel when one is set. Otherwise it
        /// shows the localized "registering device" text. _MakeRegister calls it each time
        /// registration starts.
        /// </summary>
        public void CheckTextDevice()
        {
            if(string.IsNullOrEmpty(TextDeviceConection))
            {
                if (Language == "es_ES")
                {
                    registerLabel.Text = "Registrando dispositivo";
                    return;
                }
                registerLabel.Text = "Registering device";
                return;
            }

            registerLabel.Text = TextDeviceConection;

        }

        #endregion 

        #region overrides


        /// <summary>
        /// Runs every time the page appears: it clears the password and shows the login button
        /// again, so returning to the page never keeps an old password or a hidden button.
        /// </summary>
        protected override void OnAppearing()
        {
            passEntry.Text = "";
            loginButton.IsVisible = true;

            base.OnAppearing();
        }

        #endregion overrides

        /// <summary>
        /// Shows only the registration view, with the retry button hidden until _RegistrationError
        /// shows it. It then hands RegistrationManager the success and error callbacks of this
        /// page.
        /// </summary>
        async Task _MakeRegister()
        {
            registerLayout.IsVisible = true;
            mainLayout.IsVisible = false;
            retryRegisterButton.IsVisible = false;

            CheckTextDevice();

            await RegistrationManager.Instance.Register(_Registration_OK, _RegistrationError);
        }

        /// <summary>
        /// Switches from the registration view to the login form.
        /// </summary>
        void _Registration_OK()
        {
            registerLayout.IsVisible = false;
            mainLayout.IsVisible = true;

            // after the properties the page is given on creation (registration may answer at once)
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => _LoadLastLogin().SafeFireAndForget());
        }

        /// <summary>
        /// Builds the login config for the bound LoginType and registers it with LoginManager. The
        /// config carries the check wrapper, _OnLoginOK and an error lambda that adapts
        /// _OnLoginError to the expected delegate shape. It then pre-fills the user name from the
        /// last saved login.
        /// </summary>
        async Task _LoadLastLogin()
        {
            switch (this.LoginType)
            {

                case LoginTypes.Ralsaren:
                    {
                        if (LoginCheckRalsaren != null)
                        {
                            var config = new LoginConfigRalsaren(_LoginCheckRalsaren, _OnLoginOK, async (x, y) => await _OnLoginError(x, y));
                            LoginManager.Instance.SetLoginConfig(config);
                        }
                        else
                        {
                            // Reports a binding problem; the message includes the boolean result
                            // of the null check, which is always false in this branch.
                            await _OnLoginError(LoginManager.LoginErrorType.LoginImproperlyUsed, string.Format("Funcion de check (xaml -> LoginCheckRalsaren ) esta bien bindeada: {0}", LoginCheckRalsaren != null));
                        }
                        break;
                    }

                case LoginTypes.Servicios:
                    {
                        // Servicios needs both the check function and ProductName. The message
                        // below reports each of the two null checks separately.
                        if (LoginCheckServicios != null && ProductName != null)
                        {
                            var config = new LoginConfigServicios(_LoginCheckServicios, _OnLoginOK, async (x, y) => await _OnLoginError(x, y), ProductName);
                            LoginManager.Instance.SetLoginConfig(config);
                        }
                        else
                        {
                            await _OnLoginError(LoginManager.LoginErrorType.LoginImproperlyUsed, string.Format("Funcion de check ( xaml -> LoginCheckServicios ) esta bien bindeada: {0} ProductName esta bien bindeado: {1}",
                                LoginCheckServicios != null,
                                ProductName != null));
                        }
                        break;
                    }
            }

            // Runs after the switch in every case, including when the config was refused or
            // LoginType is Custom. Only the user name is restored; the password entry stays as
            // OnAppearing left it.
            var login = await LoginManager.Instance.GetLastLogin();
            if (login != null)
            {
                userEntry.Text = login.User;
            }

        }



        /// <summary>
        /// Thin wrappers that read the bound delegate at the moment of each call rather than
        /// capturing it when the config was built.
        /// </summary>
        async Task<(bool isValid, string error)> _LoginCheckRalsaren(DO_UserAuth loginParsedData)
        {
            return await LoginCheckRalsaren(loginParsedData);
        }

        async Task<(bool isValid, string error)> _LoginCheckServicios(DO_UserAuthServicios loginParsedData)
        {
            return await LoginCheckServicios(loginParsedData);

        }


        /// <summary>
        /// Shows a localized message for InternetIssue and ServerFailure and renames the retry
        /// button. Any other error leaves the current label text. In every case the retry button is
        /// made visible so the user can restart registration.
        /// </summary>
        void _RegistrationError(RegistrationManager.RegisterError error, RequestErrorType requestError = RequestErrorType.UnhandledException, string message = "")
        {
            switch (error)
            {
                case RegistrationManager.RegisterError.InternetIssue:
                    {
                        if (Language == "es_ES")
                        {
                            registerLabel.Text = "Problemas al conectar al servidor, compruebe su conexión";
                            retryRegisterButton.Text = "Reintentar";
                        }
                        else
                        {
                            registerLabel.Text = "Server connection failed, check your internet connection";
                            retryRegisterButton.Text = "Retry";
                        }
                        break;
                    }
                case RegistrationManager.RegisterError.ServerFailure:
                    {
                        if (Language == "es_ES")
                        {
                            registerLabel.Text = "Servidor en mantenimiento, intentelo más adelante";
                            retryRegisterButton.Text = "Reintentar";
                        }
                        else
                        {
                            registerLabel.Text = "Server under maintenance, try again later";
                            retryRegisterButton.Text = "Retry";
                        }
                        break;
                    }
                default:
                    break;
            }

            retryRegisterButton.IsVisible = true;
        }

        #region Login
        /// <summary>
        /// Entry point of the login button. An empty or whitespace-only user name stops here with
        /// an error. Otherwise it logs in online when there is internet, or checks the saved login
        /// locally.
        /// </summary>
        async Task _MakeLogin()
        {

            if (!string.IsNullOrWhiteSpace(userEntry.Text))
            {
                // Example: "  jo hn " is sent as "john"; CheckOfflineLogin cleans the entry the
                // same way.
                var cleanedUser = _RegexReplaceWhite.Replace(userEntry.Text, "");
                // A null password entry is sent as an empty string.
                var datosPass = passEntry.Text ?? "";

                // Only NetworkAccess.Internet counts as online. Any other value of the
                // Xamarin.Essentials enum (such as ConstrainedInternet, Local, None or Unknown)
                // takes the saved-login path.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // Cleared so that a connection error reported during this online attempt can
                    // still fall back to the saved login once.
                    checkedOfflineLogin = false;
                    // Not awaited. The result reaches the page through the _OnLoginOK and
                    // _OnLoginError callbacks given to LoginManager in the config.
                    LoginManager.Instance.Login(cleanedUser, datosPass);
                }
                else
                {
                    // CheckOfflineLogin sets checkedOfflineLogin, so any later InetIssues error
                    // goes straight to the connection message.
                    var (result, datosLogin) = await CheckOfflineLogin();
                    switch (result)
                    {
                        case LoginManager.LoginCheckResult.Ok:
                            {

                                // Offline success stops the spinner but keeps the login button
                                // hidden, just like the online success path.
                                OnLoginOk?.Invoke(datosLogin);
                                loadingIndicator.IsRunning = false;
                                loadingIndicator.IsVisible = false;
                                break;
                            }
                        // No saved login, or a user name or password that differs from the saved
                        // one, is reported as a connection problem. Because the flag is already
                        // set, _OnLoginError shows the message without checking again.
                        case LoginManager.LoginCheckResult.NoLoginSaved:
                        case LoginManager.LoginCheckResult.UserChanged:
                        case LoginManager.LoginCheckResult.PassChanged:
                            {
                                await _OnLoginError(LoginManager.LoginErrorType.InetIssues, "");
                                break;
                            }
                        case LoginManager.LoginCheckResult.SavedLoginExpired:
                            {
                                await _OnLoginError(LoginManager.LoginErrorType.SavedLoginExpired, "");
                                break;
                            }
                    }

                }
            }
            else
            {
                // Restores the button and spinner state, because the command hid the button before
                // calling this method.
                loginButton.IsVisible = true;
                loadingIndicator.IsRunning = false;
                loadingIndicator.IsVisible = false;
                if (Language == "es_ES")
                {
                    errorLabel.Text = "Necesario usuario";
                }
                else
                {
                    errorLabel.Text = "User necessary";
                }
            }
        }

        /// <summary>
        /// Marks the offline check as done, then asks LoginManager to compare the cleaned user name
        /// and password with the saved login, within the validity window if one is set.
        /// </summary>
        async Task<(LoginManager.LoginCheckResult result, SavedLogin datosLogin)> CheckOfflineLogin()
        {
            checkedOfflineLogin = true;
            var cleanedUser = _RegexReplaceWhite.Replace(userEntry.Text, "");
            var datosPass = passEntry.Text ?? "";

            // Example: LoginValidityDays = 30 gives a TimeSpan of 30 days. The default -1 passes
            // null, which places no limit on the age of the saved login.
            var resultado = LoginValidityDays != -1 ?
                await LoginManager.Instance.CheckLogin(cleanedUser, datosPass, new TimeSpan(LoginValidityDays, 0, 0, 0)) :
                await LoginManager.Instance.CheckLogin(cleanedUser, datosPass, null);

            return resultado;
        }

        /// <summary>
        /// Success callback given to LoginManager: it stops the spinner and then hands the login to
        /// the bound OnLoginOk.
        /// </summary>
        void _OnLoginOK(SavedLogin login)
        {
            loadingIndicator.IsRunning = false;
            loadingIndicator.IsVisible = false;
            OnLoginOk?.Invoke(login);


        }

        /// <summary>
        /// Overwrites CodDirectorioActivo with the whitespace-free user name from the entry and
        /// then calls the bound Ralsaren check directly.
        /// </summary>
        async Task<(bool isValid, string error)> _CheckLoginValidity(DO_UserAuth userAuthDO)
        {
            userAuthDO.CodDirectorioActivo = _RegexReplaceWhite.Replace(userEntry.Text, ""); ;
            return await LoginCheckRalsaren(userAuthDO);
        }

        /// <summary>
        /// All handling is queued on the main thread. This method returns once the work is queued,
        /// so callers that await it do not wait for the messages or the offline check inside.
        /// </summary>
        async Task _OnLoginError(LoginManager.LoginErrorType error_Type, string error)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                switch (error_Type)
                {
                    case LoginManager.LoginErrorType.InetIssues:
                        {
                            // The first connection failure of an online attempt tries the saved
                            // login. CheckOfflineLogin sets the flag, so a repeated InetIssues
                            // error cannot start another check.
                            if (!checkedOfflineLogin)
                            {
                                var (result, datosLogin) = await CheckOfflineLogin();
                                switch (result)
                                {
                                    case LoginManager.LoginCheckResult.Ok:
                                        {

                                            // The saved login is accepted even though the online
                                            // attempt failed.
                                            OnLoginOk?.Invoke(datosLogin);
                                            break;
                                        }
                                    case LoginManager.LoginCheckResult.NoLoginSaved:
                                    case LoginManager.LoginCheckResult.UserChanged:
                                    case LoginManager.LoginCheckResult.PassChanged:
                                        {
                                            // Same result set as in _MakeLogin: a missing or
                                            // mismatched saved login is shown as a connection
                                            // problem.
                                            if (Language == "es_ES")
                                            {
                                                errorLabel.Text = "Problemas de conexión, compruebe su conexión a internet";
                                            }
                                            else
                                            {
                                                errorLabel.Text = "Internet connection issues, check connection";
                                            }
                                            loginButton.IsVisible = true;
                                            loadingIndicator.IsRunning = false;
                                            loadingIndicator.IsVisible = false;
                                            break;
                                        }
                                    case LoginManager.LoginCheckResult.SavedLoginExpired:
                                        {
                                            if (Language == "es_ES")
                                            {
                                                // The message shows the configured LoginValidityDays
                                                // value, not the real number of days since the last
                                                // online login.
                                                errorLabel.Text = $"Por favor proceda a conectarse a la red. Lleva {LoginValidityDays} días sin conexión";
                                            }
                                            else
                                            {
                                                errorLabel.Text = $"Please connect to the net. You have {LoginValidityDays} days without connection";
                                            }
                                            loginButton.IsVisible = true;
                                            loadingIndicator.IsRunning = false;
                                            loadingIndicator.IsVisible = false;
                                            break;
                                        }
                                }
                            }
                            else
                            {

                                // The saved login was already checked during this attempt, so only
                                // the connection message is shown.
                                if (Language == "es_ES")
                                {
                                    errorLabel.Text = "Problemas de conexión, compruebe su conexión a internet";
                                }
                                else
                                {
                                    errorLabel.Text = "Internet connection issues, check connection";
                                }
                                loginButton.IsVisible = true;
                                loadingIndicator.IsRunning = false;
                                loadingIndicator.IsVisible = false;
                            }
                            break;
                        }
                    // Wrong credentials: the message is shown and the button returns so the user
                    // can try again.
                    case LoginManager.LoginErrorType.UserPass:
                        {
                            if (Language == "es_ES")
                            {
                                errorLabel.Text = "Usuario o contraseña incorrectos";
                            }
                            else
                            {
                                errorLabel.Text = "Wrong user or pass";
                            }
                            loginButton.IsVisible = true;
                            loadingIndicator.IsRunning = false;
                            loadingIndicator.IsVisible = false;
                            break;
                        }
                    case LoginManager.LoginErrorType.LoginCheckValidityFailure:
                        {
                            if (Language == "es_ES")
                            {
                                // The text from the check function is appended to the localized
                                // message.
                                errorLabel.Text = "El usuario no tiene permiso para usar esta app " + error;
                            }
                            else
                            {
                                errorLabel.Text = "User has no permission to use this app " + error;
                            }
                            loginButton.IsVisible = true;
                            loadingIndicator.IsRunning = false;
                            loadingIndicator.IsVisible = false;

                            break;
                        }
                    case LoginManager.LoginErrorType.LoginImproperlyUsed:
                        {
                            // Misuse of the control takes over the registration view in red, with
                            // the retry button hidden, so the login form stays unreachable.
                            registerLayout.IsVisible = true;
                            mainLayout.IsVisible = false;
                            retryRegisterButton.IsVisible = false;
                            registerLabel.Text = "Hay algun error en la forma de usar el login: " + error;
                            registerLabel.TextColor = Color.Red;

                            break;
                        }
                    // Reached from the offline path in _MakeLogin when the saved login is older
                    // than LoginValidityDays.
                    case LoginManager.LoginErrorType.SavedLoginExpired:
                        {
                            if (Language == "es_ES")
                            {
                                errorLabel.Text = $"Por favor proceda a conectarse a la red. Lleva {LoginValidityDays} días sin conexión";
                            }
                            else
                            {
                                errorLabel.Text = $"Please connect to the net. You have {LoginValidityDays} days without connection";
                            }
                            loginButton.IsVisible = true;
                            loadingIndicator.IsRunning = false;
                            loadingIndicator.IsVisible = false;
                            break;
                        }
                    // Error types not listed above change nothing on screen.
                    default:
                        break;
                }
            });
        }
        #endregion


    }
}
