/*
 * Drives the login screen by holding the bound state for the login and password-recovery panels,
 * the show/hide password toggle, the online switch and the photo-download option. The constructor
 * wires the commands, sets the defaults and restores the last user's mail and password. A
 * successful login arrives through OnLoginOK, and the user is compared with the one saved in
 * preferences. A different user must confirm, after which the old report tables, master tables and
 * files are wiped. The password then goes to secure storage, and navigation leads to the download
 * view when online, or to the platform shell after optional file migration and sending pending
 * reports.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Windows.Input;
using SmartCheck.Models.DOs;
using SmartCheck.Common;
using System.Net;
using SmartCheck.ServerConfigs;
using System.Collections.Generic;
using System.IO;
using SmartCheck.Features.Descarga;
using weldeLix.Services.WebRequests;
using weldeLix.Models.Requests;
using Xamarin.Forms;
using Xamarin.Essentials;
using SmartCheck.Base;
using weldeLix.Services.Synchronization;
using SmartCheck.Services;
using SmartCheck.Services.ExpiredToken;
using SmartCheck.Services.DownloadFile;
using SmartCheck.Services.Files;
using SmartCheck.Helpers;
using AsyncAwaitBestPractices.MVVM;

namespace SmartCheck.Features.Login
{
    /// <summary>
    /// View model behind the login page; it is built with a cancel callback and reached by the
    /// login component through OnLoginOK.
    /// </summary>
    public class LoginViewModel : BaseTemplateViewModel
    {
        /// <summary>
        /// Backing field for DownloadPhotos. Its setter also copies the value into Common.Shared.
        /// </summary>
        bool downloadPhotos;
        public CustomStreamImageSource IconInfoSource { get; set; }

        /// <summary>
        /// A public property to set the backing store of the downloadPhotos.
        /// </summary>
        public bool DownloadPhotos
        {
            get => downloadPhotos;
            set
            {
                SetProperty(ref downloadPhotos, value);
                // Assigned on every set, changed or not, so the shared flag always matches the
                // last value written here.
                Common.Shared.DownloadPhotos = value;
            }
        }

        /// <summary>
        /// Inner field to the panel visibility.
        /// </summary>
        bool isVisibleRecoverPasswordPanel;
        /// <summary>
        /// A public property to set the backing store of the backing store of the isVisibleRecoverPasswordPanel.
        /// </summary>
        public bool IsVisibleRecoverPasswordPanel
        {
            get => isVisibleRecoverPasswordPanel;
            set
            {
                SetProperty(ref isVisibleRecoverPasswordPanel, value);
            }
        }

        /// <summary>
        /// Inner field to stores the control for show or not login panel.
        /// </summary>
        bool isVisibleLoginPanel = true;
        /// <summary>
        /// A public property to set the backing store of isVisibleLoginPanel.
        /// </summary>
        public bool IsVisibleLoginPanel
        {
            get => isVisibleLoginPanel;
            set
            {
                SetProperty(ref isVisibleLoginPanel, value);
            }
        }

        /// <summary>
        /// Inner field for the user to recover.
        /// </summary>
        string userRecover;
        /// <summary>
        /// A public property to set the backing store of the backing store of the userRecover.
        /// </summary>
        public string UserRecover
        {
            get => userRecover;
            set
            {
                SetProperty(ref userRecover, value);
            }
        }

        /// <summary>
        /// Inner field for the last user mail.
        /// </summary>
        string lastUser;
        /// <summary>
        /// A public property to set the backing store of the lastUser.
        /// </summary>
        public string MailUser
        {
            get => lastUser;
            set
            {
                SetProperty(ref lastUser, value);
            }
        }

        /// <summary>
        /// Inner field for the last user password.
        /// </summary>
        string passwordUser;
        /// <summary>
        /// A public property to set the backing store of the passwordUser.
        /// </summary>
        public string PasswordUser
        {
            get => passwordUser;
            set
            {
                SetProperty(ref passwordUser, value);
            }
        }

        /// <summary>
        /// Inner field online login activated.
        /// </summary>
        bool onlineLoginActivated;
        /// <summary>
        /// A public property to set the backing store of the onlineLoginActivated.
        /// </summary>
        public bool OnlineLoginActivated
        {
            get => onlineLoginActivated;
            set
            {
                // Manual equality check, so assigning the current value raises no PropertyChanged.
                if (onlineLoginActivated != value)
                {
                    onlineLoginActivated = value;
                    OnPropertyChanged(nameof(OnlineLoginActivated));
                }
            }
        }

        /// <summary>
        /// Inner field to stores the state of the password visibility.
        /// </summary>
        bool isPassword;
        /// <summary>
        /// A public property to set the backing store of the isPassword.
        /// </summary>
        public bool IsPassword
        {
            get => isPassword;
            set
            {
                SetProperty(ref isPassword, value);
            }
        }
        /// <summary>
        /// Inner field to stores the icon for the show/hide password state.
        /// </summary>
        CustomStreamImageSource showPasswordStateIcon;
        /// <summary>
        /// A public property to set the backing store of the showPasswordStateIcon.
        /// </summary>
        public CustomStreamImageSource ShowPasswordStateIcon
        {
            get => showPasswordStateIcon;
            set
            {
                SetProperty(ref showPasswordStateIcon, value);
            }
        }


        public Command ShowRecoveryPasswordPanelCommand { get; set; }

        /// <summary>
        /// Hides the login panel and shows the recovery panel. It returns a completed task so it
        /// fits the async lambdas used by the commands.
        /// </summary>
        Task ShowRecoveryPasswordPanelAction()
        {
            IsVisibleLoginPanel = false;
            IsVisibleRecoverPasswordPanel = true;

            return Task.CompletedTask;
        }

        public Command CancelRecoveryPasswordPanelCommand { get; set; }

        /// <summary>
        /// Returns to the login panel without sending anything; the typed UserRecover text is kept.
        /// </summary>
        Task CancelRecoveryPasswordPanelAction()
        {
            ShowLoginPanel();
            return Task.CompletedTask;
        }


        public Command SendRecoveryEmailCommand { get; set; }
        /// <summary>
        /// Password recovery runs only with internet access and a non-empty mail. Each of the other
        /// cases shows its own localized alert and sends nothing.
        /// </summary>
        async Task SendRecoveryEmailAction()
        {
            //Check the actual connection
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                //Check if we have an empty text
                if (!string.IsNullOrEmpty(UserRecover)) //My text have something 
                {
                    // The loader is cleared only in the success or error callback, so it stays
                    // visible until the request manager reports back.
                    IsBusy = true;
                    // The body is a one-field JSON object whose UserMail value is the typed text.
                    string jsonRequestPassRecover = "{\"UserMail\" : \"" + UserRecover + "\"}";

                    // Posts to the identity server's current URL followed by its recovery path.
                    // The response is parsed as a string array for the success callback.
                    BasicWebRequest<string[]> recoverRequest = new BasicWebRequest<string[]>(
                        ServerConfig_Identity.Instance.HttpClient,
                        HttpMethod.Post,
                        $"{ServerConfig_Identity.Instance.GetCurrentServerUrl()}{ServerConfig_Identity.Instance.SendRecoveryPass}",
                        jsonRequestPassRecover, async (request, response_objects) => await _OnRecoverRequestOK(request, response_objects), _OnRecoverRequestError);
                    recoverRequest.IgnoreFields = true; //Add an ignore fields request in order to don't create new Server Credentials configuration

                    // The outcome arrives through the two callbacks passed above, not through this
                    // await.
                    await RequestManager.Instance.CreateRequest(recoverRequest);
                }
                else  //My text is empty so we send a message to user with error
                {
                    await ShowRecoverMessage("txt_EmptyTextToReveryPassError");
                }
            }
            else  //There isn't connection to server so we send a message to user with error
            {
                await ShowRecoverMessage("txt_RecoverPasswordConnectivity");
            }
        }
        /// <summary>
        /// Counts as sent only when the first element contains "Email sent". An empty array or any
        /// other text shows the failure message and leaves the recovery panel open.
        /// </summary>
        async Task _OnRecoverRequestOK(IWebRequestData request, string[] serverResponse)
        {
            IsBusy = false;
            if (serverResponse.Length > 0 && serverResponse[0].Contains("Email sent"))
            {
                await ShowRecoverMessage("txt_RecoverPasswordRequestSend");
                // Runs after the user dismisses the alert, so the panel switches back only once
                // the message is read.
                ShowLoginPanel();
            }
            //No se ha podido resetear la capa de Seguridad
            else
                await ShowRecoverMessage("txt_RecoverPasswordRequestError");
        }

        /// <summary>
        /// Connection errors get the connectivity text, and every other error type gets the generic
        /// failure text.
        /// </summary>
        Task _OnRecoverRequestError(RequestErrorType requestErrorType, IWebRequestData requestExecuted, string errorGiven)
        {
            IsBusy = false;
            //En caso de error mandamos el texto indicando que no se ha podido enviar el correo
            if (requestErrorType == RequestErrorType.CONNECTION_ERROR)
                Task.FromResult(ShowRecoverMessage("txt_RecoverPasswordConnectivity"));
            else
                Task.FromResult(ShowRecoverMessage("txt_RecoverPasswordRequestError"));
            return Task.CompletedTask;
        }
        /// <summary>
        /// Shows a localized one-button alert titled with txt_Attention, whose body is looked up by
        /// the given resource key.
        /// </summary>
        async Task ShowRecoverMessage(string messageInfo)
        {
            await Application.Current.MainPage.DisplayAlert(Localization.AppResources.ResourceManager.GetString("txt_Attention"), Localization.AppResources.ResourceManager.GetString(messageInfo), Localization.AppResources.ResourceManager.GetString("txt_Accept"));
        }

        /// <summary>
        /// Login success callback exposed as a plain Action so the login component can call it. The
        /// constructor points it at _OnLoginOK.
        /// </summary>
        private Action<weldeLix.Services.Login.LoginServicios.SavedLoginServicios_Mod> _onLoginOK;
        public Action<weldeLix.Services.Login.LoginServicios.SavedLoginServicios_Mod> OnLoginOK
        {
            get => _onLoginOK;
            set => SetProperty(ref _onLoginOK, value);
        }

        /// <summary>
        /// Supplied by the constructor and invoked when the user refuses to replace the previous
        /// user's data.
        /// </summary>
        private SimpleDelegate CancelLogin;

        /// <summary>
        /// Compares the logged user with the "lastUserLogged" preference. An empty stored value or
        /// the same user is accepted straight away. If "a" is stored and "b" logs in, a confirm
        /// dialog appears: accepting does the same steps plus DeleteLastUserData, and cancelling
        /// calls CancelLogin and keeps the old user's data.
        /// </summary>
        async Task _OnLoginOK(weldeLix.Services.Login.LoginServicios.SavedLoginServicios_Mod userLogged)
        {
            string lastUser = Preferences.Get("lastUserLogged", "");
            if (string.IsNullOrEmpty(lastUser) || lastUser.Equals(userLogged.User))
            {
                // Auth and the remembered user are set before token-expiry subscription and
                // navigation, which come after.
                GlobalKeys.UserAuth = userLogged;
                Preferences.Set("lastUserLogged", userLogged.User);
                await StoreLastPassword(userLogged.Pass);
                ExpiredTokenService.SubscribeToExpiredEvent(true);
                // ControlLoginNavigationTo is async void, so this method finishes before the
                // navigation itself completes.
                ControlLoginNavigationTo();
            }
            else if (!lastUser.Equals(userLogged.User) && !string.IsNullOrEmpty(lastUser))
            {
                if (await Application.Current.MainPage.DisplayAlert(Localization.AppResources.ResourceManager.GetString("txt_Attention"), Localization.AppResources.ResourceManager.GetString("txt_MessageDeleteDataLastUser"), Localization.AppResources.ResourceManager.GetString("txt_Accept"), Localization.AppResources.ResourceManager.GetString("txt_Cancel")))
                {
                    GlobalKeys.UserAuth = userLogged;
                    Preferences.Set("lastUserLogged", userLogged.User);
                    await StoreLastPassword(userLogged.Pass);
                    // Awaited before navigation, so the next screen starts without the previous
                    // user's reports and files.
                    await DeleteLastUserData();
                    ExpiredTokenService.SubscribeToExpiredEvent(true);
                    ControlLoginNavigationTo();
                }
                else
                {
                    CancelLogin();
                }
            }
        }

        /// <summary>
        /// Sets the MasteriARisDownloaded preference to true, then runs the three clean-ups
        /// concurrently and waits until all of them finish.
        /// </summary>
        async Task DeleteLastUserData()
        {
            Preferences.Set("MasteriARisDownloaded", true);

            //We delete the information from Master DB
            await Task.WhenAll(
                    //Delete iAR default tables
                    DataSyncManager.Instance.CleanMasterTables(),

                    //We clean the application tables
                    CleanWriteTables(),

                    //We delete the files from Application folder
                    DeleteFilesFromAppFolder()
                );
        }
        /// <summary>
        /// Empties five report tables one after another, in this order. ConfigureAwait(false) lets
        /// the continuations run off the UI thread.
        /// </summary>
        async Task CleanWriteTables()
        {
            await GlobalKeys.ReportsDatabase.DeleteAllAsync<DO_ReportHeaderItem>().ConfigureAwait(continueOnCapturedContext: false);
            await GlobalKeys.ReportsDatabase.DeleteAllAsync<DO_ReportItem>().ConfigureAwait(continueOnCapturedContext: false);
            await GlobalKeys.ReportsDatabase.DeleteAllAsync<DO_Report>().ConfigureAwait(continueOnCapturedContext: false);
            await GlobalKeys.ReportsDatabase.DeleteAllAsync<DO_Binary>().ConfigureAwait(continueOnCapturedContext: false);
            await GlobalKeys.ReportsDatabase.DeleteAllAsync<DO_ReportItemBinary>().ConfigureAwait(continueOnCapturedContext: false);
        }
        /// <summary>
        /// Runs synchronously and returns a completed task. It deletes top-level files in the app
        /// folder unless their path contains ".db", ".gd" or "SmartCheckLogFile", so "data.db" is
        /// kept and "photo.jpg" is deleted. It then deletes, recursively, every subdirectory whose
        /// path contains "Pictures".
        /// </summary>
        Task DeleteFilesFromAppFolder()
        {
            try // Try to delete all files and directory under app folder
            {
                string appFolderName = FileManager.Instance.GetAppStorage();
                if (Directory.Exists(appFolderName))
                {
                    var contentFolder = Directory.GetFiles(appFolderName);
                    foreach (var item in contentFolder)
                    {
                        if (!item.Contains(".db") && !item.Contains(".gd") && !item.Contains("SmartCheckLogFile"))
                        {
                            //check if the data is a file.
                            if (File.Exists(item))
                            {
                                File.Delete(item);
                                Console.WriteLine("Borrado fichero: " + item);
                            }
                            else
                            {
                                Console.WriteLine("No existe fichero: " + item);
                            }
                        }
                    }
                    var contentFolderDir = Directory.GetDirectories(appFolderName);
                    foreach (var item in contentFolderDir)
                    {
                        if (item.Contains("Pictures"))
                        {
                            Directory.Delete(item, true);
                            Console.WriteLine("Borrado carpeta recursivamente: " + item);
                        }
                    }

                }
                else
                {
                    Console.WriteLine("{0} No existe la carpeta de la ruta especificada:", appFolderName);
                }
            }
            catch (UnauthorizedAccessException ex) //Control for OS that not permit access to these files
            {
                Console.WriteLine("Excepción controlada en LoginViewModel/DeleteFilesFromAppFolder: " + ex.Message + ", \n Trace: " + ex.StackTrace);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets both flags so that exactly one of the two panels is visible.
        /// </summary>
        void ShowLoginPanel()
        {
            IsVisibleRecoverPasswordPanel = false;
            IsVisibleLoginPanel = true;
        }


        private Action _onExitClick;
        public Action OnExitClick
        {
            get => _onExitClick;
            set => SetProperty(ref _onExitClick, value);
        }

        /// <summary>
        /// Main method to manage the next View to Navigate.
        /// </summary>
        async void ControlLoginNavigationTo()
        {
            // The online route needs both real internet access and the switch turned on. Anything
            // else takes the offline route.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet && OnlineLoginActivated)
            {
                await Application.Current.MainPage.Navigation.PushAsync(new DescargaView());
            }
            else
            {
                //We need to generate all files that need migration data
                //Control loader
                IsBusy = true;
                // The flag is cleared only after MigrateData completes, so later logins skip
                // migration. If MigrateData throws, the flag stays true.
                if (Common.Shared.MigrateFiles)
                {
                    //Create Files that not exists
                    await DownloadFileAndGenerate.MigrateData();
                    Common.Shared.MigrateFiles = false;
                }

                //Go to MainShell
                await GoToMainShell();
            }
        }

        /// <summary>
        /// Pending reports are sent first, and only when GlobalKeys.Online is set. MainPage is then
        /// replaced with the platform's shell and navigation goes to the zones list route.
        /// Platforms other than Android and iOS get no navigation.
        /// </summary>
        private async Task GoToMainShell()
        {
            //Sincronizamos siempre al hacer login es una buena manera de obtener las diferencias. 
            if (GlobalKeys.Online)
            {
                await SendReportManager.Instance.SendPendings();
            }

            if (Device.RuntimePlatform == "Android")
            {
                // MainPage is replaced first so that Shell.Current refers to the new shell when
                // GoToAsync runs.
                Application.Current.MainPage = new AppShell();
                await Shell.Current.GoToAsync("//ContentApp/ZonesListTab/ZonesList");
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                Application.Current.MainPage = new AppShellAux();
                await Shell.Current.GoToAsync("//ContentApp/ZonesListTab/ZonesList");
            }
        }
        public ICommand ToggleCommand { get; }
        /// <summary>
        /// Acts only when the switch differs from GlobalKeys.Online. With internet, the global
        /// value follows the switch. Without internet, turning the switch on is reverted and an
        /// alert is shown, while turning it off leaves GlobalKeys.Online unchanged.
        /// </summary>
        public async Task OnlineSwitchToggled()
        {
            if (Common.GlobalKeys.Online != OnlineLoginActivated)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    GlobalKeys.Online = OnlineLoginActivated;
                }
                else
                {
                    if (OnlineLoginActivated)
                    {
                        OnlineLoginActivated = false;
                        await Application.Current.MainPage.DisplayAlert(Localization.AppResources.ResourceManager.GetString("txt_Attention"), Localization.AppResources.ResourceManager.GetString("txt_NoInternetChange"), Localization.AppResources.ResourceManager.GetString("txt_Accept"));
                    }
                }
            }
        }

        /// <summary>
        /// Lowercase re-entry guard for the popup and password commands, separate from the
        /// inherited IsBusy loader property.
        /// </summary>
        bool isBusy;
        public IAsyncCommand ShowPopupInfoCommand { get; set; }
        public async Task ShowPopupInfo()
        {
            if (!isBusy)
            {
                isBusy = true;
                // BeginInvokeOnMainThread only queues the alert, so the guard below is cleared as
                // soon as it is queued, not when the alert closes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(Localization.AppResources.ResourceManager.GetString("txt_Attention"), Localization.AppResources.ResourceManager.GetString("txt_InformationOfflineOnline"), Localization.AppResources.ResourceManager.GetString("txt_Accept"));
                });
                isBusy = false;
            }
        }
        public IAsyncCommand ShowPopupInfoPhotosCommand { get; set; }
        public async Task ShowPopupInfoPhotos()
        {
            if (!isBusy)
            {
                isBusy = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(Localization.AppResources.ResourceManager.GetString("txt_Attention"), Localization.AppResources.ResourceManager.GetString("txt_InformationDownloadPhotos"), Localization.AppResources.ResourceManager.GetString("txt_Accept"));
                });
                isBusy = false;
            }
        }

        public IAsyncCommand ShowPasswordCommand { get; set; }
        /// <summary>
        /// Flips IsPassword and picks the matching icon: true shows showPasswordIcon and false
        /// shows notShowPasswordIcon. The constructor starts with true and showPasswordIcon, so
        /// state and icon begin in step.
        /// </summary>
        public async Task ShowPassword()
        {
            if (!isBusy)
            {
                isBusy = true;
                IsPassword = !IsPassword;
                //When we show the password, we change the image of the icon
                if (IsPassword)
                {
                    ShowPasswordStateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.showPasswordIcon.png");
                }
                else //When we hide the password, we change the image of the icon too
                {
                    ShowPasswordStateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.notShowPasswordIcon.png");
                }
                isBusy = false;
            }
        }

        /// <summary>
        /// Must run before the page is used, because it assigns every command, the login callback
        /// and the cancel delegate, and starts loading the saved credentials.
        /// </summary>
        public LoginViewModel(SimpleDelegate cancelLoginControl)
        {
            // Action cannot return a Task, so the async lambda wraps _OnLoginOK.
            OnLoginOK = async (obj) => await _OnLoginOK(obj).ConfigureAwait(false);
            CancelLogin = cancelLoginControl;

            //By default we're going to set false the downloadPhotos.
            Common.Shared.DownloadPhotos = false;
            // The setter also writes Common.Shared.DownloadPhotos, which repeats the line above.
            DownloadPhotos = false;
            IsPassword = true;

            //Only allow offline mode if internet isn't available
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // Without internet, offline mode is forced. With internet, GlobalKeys.Online is
                // left as it is, and AppearingAsync later copies it into the switch.
                OnlineLoginActivated = false;
                GlobalKeys.Online = false;
            }

            //Create commands to recovery password panel and manage email sending.
            ShowRecoveryPasswordPanelCommand = new Command(async () => await ShowRecoveryPasswordPanelAction());
            CancelRecoveryPasswordPanelCommand = new Command(async () => await CancelRecoveryPasswordPanelAction());
            // AsyncCommand from AsyncAwaitBestPractices wraps the Task-returning methods directly.
            // The plain Command instances above use async lambdas instead.
            ShowPasswordCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand(ShowPassword); 
            SendRecoveryEmailCommand = new Command(async () => await SendRecoveryEmailAction());
            ShowPopupInfoCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand(ShowPopupInfo);
            ShowPopupInfoPhotosCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand(ShowPopupInfoPhotos);
            ToggleCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand(() => OnlineSwitchToggled());

            IconInfoSource = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.iconoinfo.png");

            //Init show/hide password icon
            ShowPasswordStateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.showPasswordIcon.png");

            // Runs last so the mail and password fields are filled after all defaults are set.
            SetLastUserMail();
        }

        /// <summary>
        /// The mail is set at once. LoadLastPassword is started without being awaited, so the
        /// password field fills in later.
        /// </summary>
        private void SetLastUserMail()
        {
            MailUser = Preferences.Get("lastUserLogged", "");
            _ = LoadLastPassword();
        }

        /// <summary>
        /// A null password is stored as an empty string, and secure storage failures are only
        /// logged. The plain preference copy is removed in every case, even when the secure write
        /// failed.
        /// </summary>
        private static async Task StoreLastPassword(string password)
        {
            try
            {
                await SecureStorage.SetAsync("lastPasswordUserLogged", password ?? string.Empty);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Excepción controlada en LoginViewModel/StoreLastPassword: " + ex.Message);
            }
            Preferences.Remove("lastPasswordUserLogged");
        }

        /// <summary>
        /// Reads the password from secure storage. If nothing is there but the old preference key
        /// exists, its value is moved into secure storage, and StoreLastPassword removes the
        /// preference. The field is filled only if the user has not typed a password yet.
        /// </summary>
        private async Task LoadLastPassword()
        {
            string lastPassword = null;
            try
            {
                lastPassword = await SecureStorage.GetAsync("lastPasswordUserLogged");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Excepción controlada en LoginViewModel/LoadLastPassword: " + ex.Message);
            }

            if (lastPassword == null && Preferences.ContainsKey("lastPasswordUserLogged"))
            {
                lastPassword = Preferences.Get("lastPasswordUserLogged", "");
                await StoreLastPassword(lastPassword);
            }

            if (string.IsNullOrEmpty(PasswordUser))
                PasswordUser = lastPassword ?? "";
        }

        /// <summary>
        /// On each appearance, restores the photo option from the "DownloadPhotos" preference
        /// (default false) and syncs the switch with GlobalKeys.Online. The loader is shown around
        /// the base call.
        /// </summary>
        public override async Task AppearingAsync()
        {
            IsBusy = true;
            DownloadPhotos = Preferences.Get("DownloadPhotos", false);
            // The DownloadPhotos setter has already written this shared value.
            Common.Shared.DownloadPhotos = DownloadPhotos;

            OnlineLoginActivated = GlobalKeys.Online;
            await base.AppearingAsync();
            IsBusy = false;
        }

        /// <summary>
        /// Without internet, works from the cached version status. With internet, it sends a GET
        /// with Origin, APP-VERSION and APP-ENVIRONMENT headers. On failure it falls back to the
        /// cached status if one exists, otherwise it shows txt_VersionCheckError. The loader is
        /// cleared on every branch.
        /// </summary>
        async Task CheckVersion()
        {
            IsBusy = true;
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await ManageVersion();
                IsBusy = false;
            }
            else
            {
                string serverUrl = ServerConfig_Checklist.Instance.GetCurrentServerUrl();
                string versionRequestUrl = serverUrl + ServerConfig_Checklist.Instance.CheckVersion;

                Dictionary<string, string> header = new Dictionary<string, string>();
                header.Add("Origin", serverUrl);
                header.Add("APP-VERSION", VersionTracking.CurrentVersion);
                header.Add("APP-ENVIRONMENT", AppSettings.CurrentEnvironmentString);

                var versionResult = await Requester.GetHttpAsync<List<DO_CheckVersion>>(versionRequestUrl, header);

                if (versionResult.StatusCode == HttpStatusCode.OK)
                {

                    // The first element's VersionStatus overwrites the cached status before
                    // ManageVersion reads it.
                    Preferences.Set(GlobalKeys.VersionStatusPrefs, versionResult.Response[0].VersionStatus);
                    await ManageVersion();
                    IsBusy = false;
                }
                else
                {
                    if (Preferences.ContainsKey(GlobalKeys.VersionStatusPrefs))
                    {
                        await ManageVersion();
                        IsBusy = false;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(Localization.AppResources.ResourceManager.GetString("txt_Attention"), Localization.AppResources.ResourceManager.GetString("txt_VersionCheckError"), Localization.AppResources.ResourceManager.GetString("txt_Accept"));
                        IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// With no cached status, shows txt_NoVersion and stops. VersionUsable offers an optional
        /// update with Accept/Cancel. VersionError shows a one-button alert and then opens the
        /// store anyway. Any other value does nothing.
        /// </summary>
        async Task ManageVersion()
        {
            if (!Preferences.ContainsKey(GlobalKeys.VersionStatusPrefs))
            {
                await Application.Current.MainPage.DisplayAlert(Localization.AppResources.ResourceManager.GetString("txt_Attention"), Localization.AppResources.ResourceManager.GetString("txt_NoVersion"), Localization.AppResources.ResourceManager.GetString("txt_Accept"));
                return;
            }

            string prefsResult = Preferences.Get(GlobalKeys.VersionStatusPrefs, null);

            if (prefsResult == GlobalKeys.VersionUsable) //Nueva Version Disponible
            {
                if (await Application.Current.MainPage.DisplayAlert(Localization.AppResources.ResourceManager.GetString("txt_Attention"), Localization.AppResources.ResourceManager.GetString("txt_NewVersionAvailable"), Localization.AppResources.ResourceManager.GetString("txt_Accept"), Localization.AppResources.ResourceManager.GetString("txt_Cancel")))
                {
                    await DownloadNewVersion();
                }
            }

            else if (prefsResult == GlobalKeys.VersionError)
            {
                await Application.Current.MainPage.DisplayAlert(Localization.AppResources.ResourceManager.GetString("txt_Attention"), Localization.AppResources.ResourceManager.GetString("txt_NewVersionAvailable"), Localization.AppResources.ResourceManager.GetString("txt_Accept"));

                await DownloadNewVersion();
            }
        }

        /// <summary>
        /// Opens the platform's store page in the external browser. The iOS address includes the
        /// current region name in lowercase, for example "ES" becomes "es". Other platforms open
        /// nothing.
        /// </summary>
        async Task DownloadNewVersion()
        {
            if (Device.RuntimePlatform == "Android")
            {
                await Browser.OpenAsync("https://play.google.com/store/apps/details?id=com.example.smartcheck", BrowserLaunchMode.External);
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                string region = System.Globalization.RegionInfo.CurrentRegion.Name.ToLower();
                await Browser.OpenAsync($"https://itunes.apple.com/{region}/app/twitter/id333903271?mt=8", BrowserLaunchMode.External);
            }
        }
        

        /// <summary>
        /// Parameterless void delegate type used for the cancel-login callback passed to the
        /// constructor.
        /// </summary>
        public delegate void SimpleDelegate();
    }
}
