/*
 * Runs a login page that first registers the device, then takes a user name and password and hands
 * a successful login to the host through OnLoginOk. The constructor starts registration. Only when
 * RegistrationManager reports success does the page swap the registration panel for the login form
 * and give LoginManager a config whose check, success and error callbacks point back into this
 * page. Pressing the login button sends the credentials to LoginManager when there is internet
 * access, and otherwise checks the saved login offline. Errors from either path reach
 * _OnLoginError, which updates the labels on the main thread.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using weldeLix.Models.DOs;
using weldeLix.Models.Requests;
using weldeLix.Services.AppVersion;
using weldeLix.Services.Login.LoginRalsaren;
using weldeLix.Services.Login.LoginServicios;
using weldeLix.Services.Registration;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace weldeLix.Services.Login.Control
{
    public partial class LoginControl : ContentPage
    {
        /// <summary>
        /// Check function used when LoginType is Servicios. _LoadLastLogin needs it, together with
        /// ProductName, before it builds a LoginConfigServicios, and reports LoginImproperlyUsed if
        /// either is null.
        /// </summary>
        public static readonly BindableProperty LoginCheckServiciosProperty =
            BindableProperty.Create(nameof(LoginCheckServicios),
                typeof(Func<DO_UserAuthServicios, Task<(bool, string)>>), typeof(LoginControl), null,
                BindingMode.TwoWay);
        
        /// <summary>
        /// Product name passed into LoginConfigServicios. A null value blocks the Servicios config
        /// in the same way a missing check function does.
        /// </summary>
        public static readonly BindableProperty ProductNameProperty = BindableProperty.Create(nameof(ProductName),
            typeof(string), typeof(LoginControl), null, BindingMode.TwoWay);

        public Func<DO_UserAuthServicios, Task<(bool, string)>> LoginCheckServicios
        {
            get => (Func<DO_UserAuthServicios, Task<(bool, string)>>) GetValue(LoginCheckServiciosProperty);
            set => SetValue(LoginCheckServiciosProperty, value);
        }
        
        public string ProductName
        {
            get => (string) GetValue(ProductNameProperty);
            set => SetValue(ProductNameProperty, value);
        }


        /// <summary>
        /// Check function used when LoginType is Ralsaren. If it is null when registration
        /// succeeds, _LoadLastLogin reports LoginImproperlyUsed instead of configuring
        /// LoginManager.
        /// </summary>
        public static readonly BindableProperty LoginCheckRalsarenProperty =
            BindableProperty.Create(nameof(LoginCheckRalsaren),
                typeof(Func<DO_UserAuth, Task<(bool, string)>>), typeof(LoginControl), null,
                BindingMode.TwoWay);

        public Func<DO_UserAuth, Task<(bool, string)>> LoginCheckRalsaren
        {
            get => (Func<DO_UserAuth, Task<(bool, string)>>) GetValue(LoginCheckRalsarenProperty);
            set => SetValue(LoginCheckRalsarenProperty, value);
        }

        /// <summary>
        /// Receives the SavedLogin on each successful outcome. These are online success forwarded
        /// by _OnLoginOK, and an Ok offline check reached from either _MakeLogin or _OnLoginError.
        /// </summary>
        public static readonly BindableProperty OnLoginOkProperty =
            BindableProperty.Create(nameof(OnLoginOk),
                typeof(Action<SavedLogin>), typeof(LoginControl), null, BindingMode.TwoWay);

        public Action<SavedLogin> OnLoginOk
        {
            get => (Action<SavedLogin>) GetValue(OnLoginOkProperty);
            set => SetValue(OnLoginOkProperty, value);
        }

        /// <summary>
        /// Number of days a saved login stays usable offline. The default -1 makes
        /// CheckOfflineLogin pass no validity span at all, and the number is also printed in both
        /// expired-login messages.
        /// </summary>
        public static readonly BindableProperty LoginValidityDaysProperty =
            BindableProperty.Create(nameof(LoginValidityDays),
                typeof(int), typeof(LoginControl), -1, BindingMode.TwoWay);

        public int LoginValidityDays
        {
            get => (int) GetValue(LoginValidityDaysProperty);
            set => SetValue(LoginValidityDaysProperty, value);
        }

        /// <summary>
        /// Hex colour for the login button's text, parsed with Color.FromHex in TextColorChanged.
        /// Xamarin.Forms does not call a property-changed callback for the default value, so the
        /// button keeps its XAML colour until a value is actually set.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(
                nameof(TextColor),
                typeof(string),
                typeof(LoginControl),
                "FFF",
                BindingMode.TwoWay,
                null,
                TextColorChanged);

        public string TextColor
        {
            get => (string) GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        private static void TextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (LoginControl) bindable;

            var color = Color.FromHex((string) newValue);

            obj.loginButton.TextColor = color;
        }


        /// <summary>
        /// Image file name for the exit button. Each change loads it with ImageSource.FromFile and
        /// replaces the button's source.
        /// </summary>
        public static readonly BindableProperty _ExitImage =
            BindableProperty.Create(
                nameof(ExitImage),
                typeof(string),
                typeof(LoginControl),
                default(string),
                BindingMode.TwoWay,
                null,
                _OnExitImageChanged);

        public string ExitImage
        {
            get => (string) GetValue(_ExitImage);
            set => SetValue(_ExitImage, value);
        }

        private static void _OnExitImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (LoginControl) bindable;

            var imgSource = ImageSource.FromFile((string) newValue);

            obj.exitButton.Source = imgSource;
        }


        /// <summary>
        /// Action run by the exit button. Each new value is wrapped in a fresh Command that
        /// replaces whatever command the button had before.
        /// </summary>
        public static readonly BindableProperty OnExitClickProperty =
            BindableProperty.Create(
                nameof(OnExitClick),
                typeof(Action),
                typeof(LoginControl),
                default(Action),
                BindingMode.TwoWay,
                null,
                _OnExitClickChange);

        public Action OnExitClick
        {
            get => (Action) GetValue(OnExitClickProperty);
            set => SetValue(OnExitClickProperty, value);
        }

        private static void _OnExitClickChange(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (LoginControl) bindable;

            obj.exitButton.Command = new Command((Action) newValue);
        }


        /// <summary>
        /// Layout selector read only by its change callback. OnSizeAllocated sets it to 1 in
        /// landscape and 0 in portrait, and the constructor starts it at -1.
        /// </summary>
        public static readonly BindableProperty _GridViewControl =
            BindableProperty.Create(
                nameof(GridViewControl),
                typeof(int),
                typeof(LoginControl),
                0,
                BindingMode.TwoWay,
                null,
                _OnGridViewChanged);

        public int GridViewControl
        {
            get => (int) GetValue(_GridViewControl);
            set => SetValue(_GridViewControl, value);
        }

        private static void _OnGridViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (LoginControl) bindable;

            GridLength value;
            GridLength value2;

            if (object.Equals(newValue, null))
            {
                value = new GridLength(0);
                value2 = new GridLength(0);
            }
            else
            {
                // Positive values give column1 that many star units and collapse row1; zero or
                // less collapse column1 and give row1 one star. For example, 1 (landscape) yields
                // column1 = 1* and row1 = 0, while 0 or the constructor's -1 yields column1 = 0
                // and row1 = 1*.
                var position = (int) newValue;

                if (position <= 0)
                {
                    value = new GridLength(0);
                    value2 = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    value2 = new GridLength(0);
                    value = new GridLength(position, GridUnitType.Star);
                }
            }

            // These elements exist only after InitializeComponent, which is why the constructor
            // sets GridViewControl after loading the XAML.
            obj.column1.Width = value;
            obj.row1.Height = value2;
        }


        /// <summary>
        /// Only the exact string es_ES selects Spanish; any other value, including the empty
        /// default, gives English. This callback rewrites the fixed labels, while the error and
        /// registration messages elsewhere read Language at the moment they are shown.
        /// </summary>
        public static readonly BindableProperty LanguageProperty =
            BindableProperty.Create(
                nameof(Language),
                typeof(string),
                typeof(LoginControl),
                string.Empty,
                BindingMode.TwoWay,
                propertyChanged: OnLanguageChange
                , propertyChanging: null,
                coerceValue: null,
                defaultValueCreator: null);

        public string Language
        {
            get => (string) GetValue(LanguageProperty);
            set => SetValue(LanguageProperty, value);
        }


        private static void OnLanguageChange(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (LoginControl) bindable;

            var newValueToString = (string) newValue;

            obj.loginTitle.Text = newValueToString == "es_ES" ? "INICIAR SESIÓN" : "SIGN IN";
            obj.userEntry.Placeholder = newValueToString == "es_ES" ? "USUARIO" : "USER";
            obj.passEntry.Placeholder = newValueToString == "es_ES" ? "CONTRASEÑA" : "PASSWORD";
            obj.loginButton.Text = newValueToString == "es_ES" ? "Entrar" : "Login";
            // Replaces the English version text written in the constructor, keeping the version
            // number read from AppVersionManager.
            obj.version.Text = $"{(newValueToString == "es_ES" ? "Versión " : "Version ")}{AppVersionManager.Instance.AppVersion}";
        }


        /// <summary>
        /// One hex colour shared by both colour rows, the login and retry button backgrounds and
        /// the loading indicator. Because the callback does not run for the "FFF" default, these
        /// keep their XAML colours until a value is set.
        /// </summary>
        public static readonly BindableProperty _UIColor =
            BindableProperty.Create(
                nameof(UIColor),
                typeof(string),
                typeof(LoginControl),
                "FFF",
                BindingMode.TwoWay,
                null,
                _OnUIColorChange);

        public string UIColor
        {
            get => (string) GetValue(_UIColor);
            set => SetValue(_UIColor, value);
        }

        private static void _OnUIColorChange(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (LoginControl) bindable;

            var color = Color.FromHex((string) newValue);

            obj.colorRow1.Color = color;
            obj.colorRow2.Color = color;

            obj.loginButton.BackgroundColor = color;

            obj.retryRegisterButton.BackgroundColor = color;

            obj.loadingIndicator.Color = color;
        }

        /// <summary>
        /// The same file is loaded into both the horizontal and the vertical image views, so either
        /// layout shows it.
        /// </summary>
        public static readonly BindableProperty _LoginImage =
            BindableProperty.Create(
                nameof(LoginImage),
                typeof(string),
                typeof(LoginControl),
                defaultValue: default(string),
                BindingMode.TwoWay,
                null,
                _OnLoginImageChanged);

        public string LoginImage
        {
            get => (string) GetValue(_LoginImage);
            set => SetValue(_LoginImage, value);
        }

        private static void _OnLoginImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (LoginControl) bindable;

            var imgSource = ImageSource.FromFile((string) newValue);

            obj.horizontalImage.Source = imgSource;
            obj.verticalImage.Source = imgSource;
        }


        /// <summary>
        /// Selects which config _LoadLastLogin hands to LoginManager. With the default Custom,
        /// neither the Ralsaren nor the Servicios branch runs there, and only the last user is
        /// loaded.
        /// </summary>
        public static readonly BindableProperty LoginTypeProperty =
            BindableProperty.Create(
                nameof(LoginType),
                typeof(LoginTypes),
                typeof(LoginControl),
                LoginTypes.Custom,
                BindingMode.TwoWay);

        public LoginTypes LoginType
        {
            get => (LoginTypes) GetValue(LoginTypeProperty);
            set => SetValue(LoginTypeProperty, value);
        }


        public static readonly BindableProperty _TextDeviceConection =
            BindableProperty.Create(
                nameof(TextDeviceConection),
                typeof(string),
                typeof(LoginControl),
                null,
                BindingMode.TwoWay,
                null,
                _OnTextDeviceConectionChanged);

        /// <summary>
        /// Text shown on the registration panel while registering. CheckTextDevice falls back to a
        /// localized default when this is null or empty.
        /// </summary>
        public string TextDeviceConection
        {
            get => (string) GetValue(_TextDeviceConection);
            set
            {
                // CheckTextDevice runs here only when this setter is called from code. A value
                // that arrives through a binding goes straight to SetValue and is shown the next
                // time _MakeRegister calls CheckTextDevice.
                SetValue(_TextDeviceConection, value);

                CheckTextDevice();
            }
        }

        private static void _OnTextDeviceConectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (LoginControl) bindable;
        }

        /// <summary>
        /// Reads Language at call time. A language set after this call does not re-translate the
        /// default text until CheckTextDevice runs again.
        /// </summary>
        public void CheckTextDevice()
        {
            if (string.IsNullOrEmpty(TextDeviceConection))
            {
                if (this.Language == "es_ES")
                {
                    registerLabel.Text = "Registrando dispositivo";
                }
                else
                {
                    registerLabel.Text = "Registering device";
                }
            }
            else
            {
                registerLabel.Text = TextDeviceConection;
            }
        }

        /// <summary>
        /// Each time the page appears, the password is cleared and the login button is shown again.
        /// A returning user must retype the password and is not left with the button hidden by an
        /// earlier attempt.
        /// </summary>
        protected override void OnAppearing()
        {
            this.passEntry.Text = "";
            this.loginButton.IsVisible = true;
            base.OnAppearing();
        }

        public LoginControl()
        {
            this.SizeChanged += OnSizeAllocated;

            this.InitializeComponent();

            // Must come after InitializeComponent, because the change callback writes to column1
            // and row1, which come from the XAML.
            this.GridViewControl = -1;

            // Hides the button and starts the indicator before the attempt. Every failure path in
            // _MakeLogin and _OnLoginError shows the button again. An online result arrives later
            // through the LoginManager callbacks, not when _MakeLogin returns.
            this.loginButton.Command = new Command(async () =>
            {
                errorLabel.Text = "";
                loginButton.IsVisible = false;
                loadingIndicator.IsRunning = true;
                loadingIndicator.IsVisible = true;
                await _MakeLogin();
            });

            this.version.Text = $"Version {AppVersionManager.Instance.AppVersion}";

            // The retry button repeats the whole registration, including hiding itself until the
            // next failure.
            retryRegisterButton.Command = new Command(async () => { await _MakeRegister(); });

            // Registration starts as soon as the page is built. SafeFireAndForget lets the
            // constructor return without awaiting it, and the login form stays hidden until
            // _Registration_OK runs.
            _MakeRegister().SafeFireAndForget();
        }


        /// <summary>
        /// Landscape, where Width is greater than Height, selects layout 1. Square or portrait
        /// selects layout 0.
        /// </summary>
        private void OnSizeAllocated(object sender, EventArgs e)
        {
            if (this.Width > this.Height)
            {
                GridViewControl = 1;
            }
            else
            {
                GridViewControl = 0;
            }
        }


        /// <summary>
        /// Shows the registration panel, hides the login form and the retry button, then asks
        /// RegistrationManager to register with _Registration_OK and _RegistrationError as
        /// callbacks.
        /// </summary>
        private async Task _MakeRegister()
        {
            this.registerLayout.IsVisible = true;
            this.mainLayout.IsVisible = false;

            this.retryRegisterButton.IsVisible = false;

            CheckTextDevice();
            
            await RegistrationManager.Instance.Register(_Registration_OK, _RegistrationError, false);
        }

        private void _Registration_OK()
        {
            this.registerLayout.IsVisible = false;
            this.mainLayout.IsVisible = true;

            // The login form becomes visible in the same step that starts _LoadLastLogin. That
            // method is where LoginManager first receives this page's config and where the last
            // user is filled in.
            _LoadLastLogin().SafeFireAndForget();
        }


        /// <summary>
        /// Removes every run of whitespace, so " jo hn " becomes "john". _MakeLogin and
        /// CheckOfflineLogin both apply it, so the online and offline checks see the same user
        /// string.
        /// </summary>
        private readonly Regex _RegexReplaceWhite = new Regex(@"\s+");

        /// <summary>
        /// Builds the LoginManager config for the selected LoginType, using this page's wrappers as
        /// the check, success and error callbacks. It then fills the user field from the last saved
        /// login, if LoginManager returns one. A missing check function or product name is reported
        /// as LoginImproperlyUsed, but the last user is still loaded afterwards.
        /// </summary>
        private async Task _LoadLastLogin()
        {
            if (LoginType == LoginTypes.Ralsaren)
            {
                if (LoginCheckRalsaren != null)
                {
                    // _OnLoginError returns before its UI work runs, so awaiting it inside this
                    // lambda does not wait for the labels to change.
                    var loginConfig = new LoginConfigRalsaren(_LoginCheckRalsaren, _OnLoginOK,
                        async (x, y) => { await _OnLoginError(x, y); });

                    LoginManager.Instance.SetLoginConfig(loginConfig);
                }
                else
                {
                    await _OnLoginError(LoginManager.LoginErrorType.LoginImproperlyUsed,
                        $"Funcion de check (xaml -> LoginCheckRalsaren ) esta bien bindeada: {LoginCheckRalsaren != null}");
                }
            }
            else if (LoginType == LoginTypes.Servicios)
            {
                if (LoginCheckServicios != null && ProductName != null)
                {
                    var loginConfig = new LoginConfigServicios(_LoginCheckServicios, _OnLoginOK,
                        async (x, y) => { await _OnLoginError(x, y); }, ProductName);

                    LoginManager.Instance.SetLoginConfig(loginConfig);
                }
                else
                {
                    await _OnLoginError(LoginManager.LoginErrorType.LoginImproperlyUsed,
                        $"Funcion de check ( xaml -> LoginCheckServicios ) esta bien bindeada: {LoginCheckServicios != null} ProductName esta bien bindeado: {ProductName != null}");
                }
            }

            var lastLogin = await LoginManager.Instance.GetLastLogin();

            if (lastLogin != null)
            {
                this.userEntry.Text = lastLogin.User;
            }
        }

        /// <summary>
        /// Reads LoginCheckRalsaren each time it is called rather than capturing it when the config
        /// is built. A function rebound after _LoadLastLogin is therefore the one LoginManager ends
        /// up calling.
        /// </summary>
        private async Task<(bool, string)> _LoginCheckRalsaren(DO_UserAuth loginParsedData)
        {
            return await LoginCheckRalsaren(loginParsedData);
        }

        private async Task<(bool, string)> _LoginCheckServicios(DO_UserAuthServicios loginParsedData)
        {
            // Same late read as the Ralsaren wrapper, applied to the Servicios check function.
            return await LoginCheckServicios(loginParsedData);
        }


        /// <summary>
        /// Only InternetIssue and ServerFailure replace the label and retry text. For any other
        /// error the label keeps its current text. In every case the retry button is made visible
        /// so the user can run _MakeRegister again.
        /// </summary>
        private void _RegistrationError(RegistrationManager.RegisterError error,
            RequestErrorType requestError = RequestErrorType.UnhandledException, string message = "")
        {
            switch (error)
            {
                case RegistrationManager.RegisterError.InternetIssue:
                    if (this.Language == "es_ES")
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
                case RegistrationManager.RegisterError.ServerFailure:
                    if (this.Language == "es_ES")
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

            this.retryRegisterButton.IsVisible = true;
        }


        /// <summary>
        /// Requires a non-blank user name. With internet access it hands the credentials to
        /// LoginManager.Login and returns at once, leaving the outcome to _OnLoginOK or
        /// _OnLoginError. Without internet it checks the saved login directly.
        /// </summary>
        private async Task _MakeLogin()
        {
            if (!string.IsNullOrWhiteSpace(userEntry.Text))
            {
                var user = _RegexReplaceWhite.Replace(userEntry.Text, "");
                // A null password becomes an empty string, so LoginManager never receives null
                // here.
                var pass = passEntry.Text ?? "";

                var netAccess = Connectivity.NetworkAccess;

                if (netAccess == NetworkAccess.Internet)
                {
                    // Cleared before the online attempt. If LoginManager then reports InetIssues,
                    // _OnLoginError still runs the offline check once before giving up.
                    checkedOfflineLogin = false;
                    LoginManager.Instance.Login(user, pass);
                    return;
                }

                (var result, var savedLogin) = await CheckOfflineLogin();

                // Ok signs in with the saved login and stops the indicator. A missing saved login
                // or a changed user or password is reported as InetIssues; because
                // CheckOfflineLogin has already set checkedOfflineLogin, _OnLoginError shows the
                // connection message instead of checking again.
                switch (result)
                {
                    case LoginManager.LoginCheckResult.Ok:

                        OnLoginOk?.Invoke(savedLogin);
                        loadingIndicator.IsRunning = false;
                        loadingIndicator.IsVisible = false;

                        break;
                    case LoginManager.LoginCheckResult.NoLoginSaved:
                    case LoginManager.LoginCheckResult.UserChanged:
                    case LoginManager.LoginCheckResult.PassChanged:
                        await _OnLoginError(LoginManager.LoginErrorType.InetIssues, "");
                        break;
                    case LoginManager.LoginCheckResult.SavedLoginExpired:
                        await _OnLoginError(LoginManager.LoginErrorType.SavedLoginExpired, "");
                        break;
                }
            }
            else
            {
                // Blank user path: it undoes the button and indicator changes made by the login
                // command before showing the error.
                loginButton.IsVisible = true;
                loadingIndicator.IsRunning = false;
                loadingIndicator.IsVisible = false;

                if (this.Language == "es_ES")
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
        /// True once the saved login has been checked in the current attempt. _OnLoginError reads
        /// it to choose between showing a connection error and running CheckOfflineLogin.
        /// </summary>
        private bool checkedOfflineLogin;

        /// <summary>
        /// Sets the flag first, then asks LoginManager to compare the entered credentials with the
        /// saved login. With LoginValidityDays = 30, the span passed is 30 days; with -1, null is
        /// passed instead.
        /// </summary>
        private async Task<(LoginManager.LoginCheckResult, SavedLogin)> CheckOfflineLogin()
        {
            checkedOfflineLogin = true;

            var user = _RegexReplaceWhite.Replace(userEntry.Text, "");
            var pass = passEntry.Text ?? "";
            if (LoginValidityDays != -1)
            {
                TimeSpan? validity = new TimeSpan(LoginValidityDays, 0, 0, 0);

                return await LoginManager.Instance.CheckLogin(
                    user,
                    pass,
                    validity);
            }

            return await LoginManager.Instance.CheckLogin(
                user,
                pass,
                null);
        }

        /// <summary>
        /// Success callback handed to LoginManager. It stops the indicator and forwards the login
        /// to the host, leaving the login button hidden.
        /// </summary>
        private void _OnLoginOK(SavedLogin login)
        {
            loadingIndicator.IsRunning = false;
            loadingIndicator.IsVisible = false;

            OnLoginOk?.Invoke(login);
        }

        private async Task<(bool, string)> _CheckLoginValidity(DO_UserAuth userAuthDO)
        {
            userAuthDO.CodDirectorioActivo = _RegexReplaceWhite.Replace(userEntry.Text, "");

            return await LoginCheckRalsaren(userAuthDO);
        }

        /// <summary>
        /// Posts all UI work to the main thread and returns without waiting for it, so the returned
        /// task can finish before any label changes. Most cases show a localized message and
        /// restore the login button. LoginImproperlyUsed instead switches back to the registration
        /// panel.
        /// </summary>
        private async Task _OnLoginError(LoginManager.LoginErrorType error_Type, string error)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                switch (error_Type)
                {
                    case LoginManager.LoginErrorType.InetIssues:

                        // The flag is false only after an online attempt. In that case the saved
                        // login is tried once here, and the flag then blocks a second offline
                        // check within the same attempt.
                        if (checkedOfflineLogin)
                        {
                            // Ya habiamos intentado el login offline y ha fallado

                            if (this.Language == "es_ES")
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
                        else
                        {
                            // Podemos hacer el chequeo de la cuenta offline

                            (var result, var savedLogin) = await CheckOfflineLogin();

                            switch (result)
                            {
                                case LoginManager.LoginCheckResult.Ok:
                                    // Ok from the offline check inside this handler forwards the
                                    // saved login but leaves the indicator state as it is.
                                    OnLoginOk?.Invoke(savedLogin);
                                    break;
                                case LoginManager.LoginCheckResult.NoLoginSaved:
                                case LoginManager.LoginCheckResult.UserChanged:
                                case LoginManager.LoginCheckResult.PassChanged:

                                    if (this.Language == "es_ES")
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
                                case LoginManager.LoginCheckResult.SavedLoginExpired:

                                    if (this.Language == "es_ES")
                                    {
                                        errorLabel.Text =
                                            $"Por favor proceda a conectarse a la red. Lleva {LoginValidityDays} días sin conexión";
                                    }
                                    else
                                    {
                                        errorLabel.Text =
                                            $"Please connect to the net. You have {LoginValidityDays} days without connection";
                                    }

                                    loginButton.IsVisible = true;
                                    loadingIndicator.IsRunning = false;
                                    loadingIndicator.IsVisible = false;
                                    break;
                            }
                        }

                        break;
                    case LoginManager.LoginErrorType.UserPass:
                        if (this.Language == "es_ES")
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
                    case LoginManager.LoginErrorType.LoginCheckValidityFailure:
                        if (this.Language == "es_ES")
                        {
                            // error holds extra text from the caller and is appended after the
                            // localized message.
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
                    case LoginManager.LoginErrorType.LoginImproperlyUsed:

                        // Reuses the registration panel to show a setup error: the login form is
                        // hidden, no retry is offered and the message is shown in red.
                        this.registerLayout.IsVisible = true;
                        this.mainLayout.IsVisible = false;

                        this.retryRegisterButton.IsVisible = false;
                        registerLabel.Text = "Hay algun error en la forma de usar el login: " + error;
                        registerLabel.TextColor = Color.Red;

                        break;
                    case LoginManager.LoginErrorType.SavedLoginExpired:
                        if (this.Language == "es_ES")
                        {
                            // Same text as the expired case after an offline check. Here it comes
                            // from _MakeLogin, whose offline path maps SavedLoginExpired straight
                            // to this error type.
                            errorLabel.Text =
                                $"Por favor proceda a conectarse a la red. Lleva {LoginValidityDays} días sin conexión";
                        }
                        else
                        {
                            errorLabel.Text =
                                $"Please connect to the net. You have {LoginValidityDays} days without connection";
                        }

                        loginButton.IsVisible = true;
                        loadingIndicator.IsRunning = false;
                        loadingIndicator.IsVisible = false;
                        break;
                }
            });
        }

    }
}
