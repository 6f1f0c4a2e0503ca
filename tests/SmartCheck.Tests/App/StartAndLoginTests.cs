// The app starts from its Android head and a user logs in (each job from the start, through the launcher).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SmartCheck.Common;
using SmartCheck.Droid;
using SmartCheck.Features;
using SmartCheck.Features.Descarga;
using SmartCheck.Features.Login;
using SmartCheck.Localization;
using SmartCheck.Models.DOs;
using SmartCheck.ServerConfigs;
using SmartCheck.Services.Files;
using SmartCheck.Services.Login;
using weldeLix.Services.Login.LoginServicios;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static SmartCheck.Tests.App.AppHarness;

namespace SmartCheck.Tests.App
{
    /// <summary>
    /// Shares the "App" collection with ShellTests, so these tests never run in parallel with the
    /// shell tests.
    /// </summary>
    [Collection("App")]
    public class StartAndLoginTests
    {
        [Fact]
        public Task Start_runs_the_splash_then_the_main_activity_and_shows_the_login_page() => Run(Start);

        /// <summary>
        /// StartAsync returns the activity that ends up running. The launcher must then hold
        /// MainActivity alone, so the splash activity is gone by that point.
        /// </summary>
        static async Task Start()
        {
            var activity = await StartAsync();

            Assert.IsType<MainActivity>(activity);
            Assert.Equal(new[] { typeof(MainActivity) }, AndroidHost.Launcher.Activities.Select(a => a.GetType()));
            Assert.IsType<SmartCheck.App>(Application.Current);
            // The main page starts as a NavigationPage holding the login page; the AppShell
            // appears only after a login (see OfflineLogin).
            Assert.IsType<NavigationPage>(Application.Current.MainPage);
            Assert.IsType<LoginView>(OnScreen);
        }
    
        /// <summary>
        /// Resource text by key, so expected messages follow the resources rather than literals.
        /// </summary>
        static string Text(string key) => AppResources.ResourceManager.GetString(key);
        /// <summary>
        /// Reads errorLabel on the main thread.
        /// </summary>
        static Task<string> Error() => OnMain(() => Find<Label>("errorLabel").Text);

        /// <summary>Clicks login and waits until the page answers (its login button is back) with an error text.</summary>
        static async Task<string> LogInExpectingError(string user, string password, bool online = true)
        {
            // The label is cleared first, so the wait below cannot pass on an error left by an
            // earlier attempt.
            await OnMain(() => Find<Label>("errorLabel").Text = "");
            await LogInAsync(user, password, online);
            // The test waits for both the login button to be back and a non-empty error text
            // before reading the error.
            await WaitUntil(() => Find<Button>("loginButton").IsVisible && !string.IsNullOrEmpty(Find<Label>("errorLabel").Text), what: "the login error");
            return await Error();
        }

        /// <summary>A login saved by an earlier online login of the inspector, made `age` ago.</summary>
        static void SaveLogin(TimeSpan age)
        {
            // Stores a SavedLoginServicios_Mod as JSON under UserDataLogged, dated age before now.
            // For example, an age of 16 days puts it past the 15-day limit that OfflineLogin
            // checks. Wait() is used because this method is void.
            SecureStorage.SetAsync("UserDataLogged", JsonConvert.SerializeObject(new SavedLoginServicios_Mod(User, Password, DateTime.Now - age))).Wait();
            Preferences.Set("lastUserLogged", User);
            // A checklist token is saved as well; OfflineLogin checks that an offline login puts
            // it back on the checklist client.
            Preferences.Set("checklistToken", "checklist-token");
        }

        [Fact]
        public Task Online_login_keeps_each_servers_token_saves_the_login_and_opens_the_download() => Run(OnlineLogin);

        static async Task OnlineLogin()
        {
            await StartAsync();
            await LogInAsync();
            await WaitUntil(() => OnScreen is DescargaView, 60, "DescargaView");

            // Reads the four servers' tokens from preferences, with an empty string for any that
            // is missing.
            var tokens = new[] { "blueprintToken", "checklistToken", "identityToken", "libraryToken" }.Select(k => Preferences.Get(k, "")).ToArray();
            // All four tokens are present and all are different.
            Assert.Equal(4, tokens.Where(t => t != "").Distinct().Count());
            // Each token is the bearer parameter on its own server's HttpClient, in the same order
            // as the keys above.
            Assert.Equal(tokens, new[] { ServerConfig_Blueprint.Instance.HttpClient, ServerConfig_Checklist.Instance.HttpClient, ServerConfig_Identity.Instance.HttpClient, ServerConfig_Library.Instance.HttpClient }
                .Select(c => c.DefaultRequestHeaders.Authorization?.Parameter));
            var saved = await LoginHelper.GetLastLogin();
            // The saved login holds the user, the password and the user uid that the server
            // returns for this user.
            Assert.Equal((User, Password, "B1000000-0000-4000-8000-000000000001"), (saved.User, saved.Pass, saved.UserAuthServicios.UserUid));
            Assert.Equal(User, GlobalKeys.UserAuth.User);
            Assert.Equal(User, Preferences.Get("lastUserLogged", ""));
        }

        [Fact]
        public Task A_wrong_password_or_an_empty_field_shows_its_error_and_stays() => Run(WrongLogin);

        static async Task WrongLogin()
        {
            await StartAsync();
            Assert.Equal(Text("txt_UserOrPassEmpty"), await LogInExpectingError(User, ""));
            // The empty password is refused before any request goes out: the identity client still
            // has no Authorization header.
            Assert.Null(ServerConfig_Identity.Instance.HttpClient.DefaultRequestHeaders.Authorization);
            Assert.Equal(Text("txt_UserOrPassError"), await LogInExpectingError(User, "wrong"));

            Assert.IsType<LoginView>(OnScreen);
            // Neither failed attempt saved anything, so the last login's user is empty.
            Assert.Equal("", (await LoginHelper.GetLastLogin()).User);
        }

        [Fact]
        public Task Offline_login_accepts_the_saved_login_within_15_days_and_refuses_others() => Run(OfflineLogin);

        static async Task OfflineLogin()
        {
            // A saved login 16 days old is refused offline, with a message ending in the 15-day
            // limit.
            SaveLogin(TimeSpan.FromDays(16));
            // The network is turned off before start, so the app sees no access from the
            // beginning.
            AndroidHost.Phone.Online = false;
            await StartAsync();
            Assert.Equal(NetworkAccess.None, Connectivity.NetworkAccess);

            Assert.Equal(Text("txt_LoginExpiredError") + " 15", await LogInExpectingError(User, Password, false));
            // A 14-day-old save is within the limit, so from here only a wrong user or password
            // makes the login fail.
            SaveLogin(TimeSpan.FromDays(14));
            Assert.Equal(Text("txt_UserOrPassError"), await LogInExpectingError("auditor", "Audit#2026", false));
            Assert.Equal(Text("txt_UserOrPassError"), await LogInExpectingError(User, "wrong", false));

            await LogInAsync(User, Password, false);
            await WaitUntil(() => GlobalKeys.UserAuth?.User == User, what: "the user logged in");
            // The offline login puts the saved checklist token back as the checklist client's
            // bearer.
            Assert.Equal("checklist-token", ServerConfig_Checklist.Instance.HttpClient.DefaultRequestHeaders.Authorization?.Parameter);
            // A successful login replaces the NavigationPage with the AppShell.
            await WaitUntil(() => Application.Current.MainPage is AppShell, what: "the shell");
        }

        [Fact]
        public Task Password_recovery_sends_the_mail_to_the_identity_server() => Run(Recovery);

        static async Task Recovery()
        {
            await StartAsync();
            await OnMain(() =>
            {
                // Taps the recovery label as a finger would, through its first tap recognizer.
                var label = Find<Label>("buttonRecovPass");
                label.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(label);
            });
            Assert.True(((LoginViewModel)OnScreen.BindingContext).IsVisibleRecoverPasswordPanel);
            await OnMain(() =>
            {
                // The recovery mail entry is the only Entry with no StyleId apart from the user
                // and password entries; Single throws if that stops holding.
                OnScreen.Descendants().OfType<Entry>().Single(e => e.StyleId == null && e != Find<Entry>("userEntry") && e != Find<Entry>("passEntry")).Text = "inspector@smartcheck.test";
                OnScreen.Descendants().OfType<Button>().Single(b => b.Text == Text("txt_Accept")).SendClicked();
            });
            await WaitUntil(() => Page.Dialogs.Any(), what: "the answer");

            // Exactly one dialog is shown, the request-sent message, and the page goes back to its
            // login panel.
            Assert.Equal(Text("txt_RecoverPasswordRequestSend"), Page.Dialogs.Single().Message);
            Assert.True(((LoginViewModel)OnScreen.BindingContext).IsVisibleLoginPanel);
        }

        [Fact]
        public Task The_password_eye_and_the_online_and_photos_switches_change_what_the_page_uses() => Run(Switches);

        static async Task Switches()
        {
            await StartAsync();
            var vm = (LoginViewModel)OnScreen.BindingContext;
            var online = Find<Switch>("OfflineSwitch");
            // The photos switch is the only Switch on the page other than the online one.
            var photos = OnScreen.Descendants().OfType<Switch>().Single(s => s != online);
            // Each switch's label is the first Label in the Grid that holds the switch.
            Label LabelOf(Switch s) => ((Grid)s.Parent).Children.OfType<Label>().First();
            Task<(string, bool, string)> Shown() => OnMain(() => (LabelOf(online).Text, photos.IsEnabled, LabelOf(photos).Text));
            await OnMain(() =>
            {
                var eye = (View)Find<Element>("showPassword");
                eye.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(eye);
                // The eye tap and the photos toggle happen in one main-thread call before anything
                // is checked.
                photos.IsToggled = true;
            });
            Assert.False(Find<Entry>("passEntry").IsPassword);
            Assert.True(Shared.DownloadPhotos);

            // Online off: no request is sent, the saved login (none) is checked; the photos switch goes off with it.
            Assert.Equal(Text("txt_FirstLoginOfflineError"), await LogInExpectingError(User, Password, false));
            // An offline attempt sends no request; it leaves GlobalKeys.Online false and turns the
            // photos option off.
            Assert.False(GlobalKeys.Online);
            Assert.False(vm.DownloadPhotos);
            Assert.Null(ServerConfig_Identity.Instance.HttpClient.DefaultRequestHeaders.Authorization);

            // No network: the online switch cannot be turned on.
            AndroidHost.Phone.Online = false;
            await OnMain(() => online.IsToggled = true);
            // The page turns the switch back off by itself; the wait watches the view model for
            // that.
            await WaitUntil(() => !vm.OnlineLoginActivated, what: "the switch back off");
            Assert.Equal(Text("txt_NoInternetChange"), Page.Dialogs.Last().Message);
            // While offline, the online label shows the offline text and the photos switch is
            // disabled with its disabled text.
            Assert.Equal((Text("txt_DownloadOffline"), false, Text("txt_LoginDownloadPhotosDisabled")), await Shown());

            // Network back, online on again: the online label and the photos switch follow it.
            AndroidHost.Phone.Online = true;
            await OnMain(() => online.IsToggled = true);
            await WaitUntil(() => GlobalKeys.Online, what: "online again");
            await OnMain(() => photos.IsToggled = true);
            Assert.Equal((Text("txt_DownloadOnline"), true, Text("txt_LoginDownloadPhotosEnabled")), await Shown());
        }

        [Fact]
        public Task A_login_by_another_user_clears_the_previous_users_tables_and_files() => Run(OtherUser);

        static async Task OtherUser()
        {
            // A different last user is set before start, so the test user's login counts as a
            // change of user.
            Preferences.Set("lastUserLogged", "auditor");
            await StartAsync();
            // Waits until the reports table is mapped before inserting into it.
            await WaitUntil(() => GlobalKeys.ReportsDatabase.TableMappings.Any(m => m.TableName == nameof(DO_Report)), what: "the reports tables");
            await GlobalKeys.ReportsDatabase.InsertAsync(new DO_Report { ReportUid = "R-auditor" });
            var storage = FileManager.Instance.GetAppStorage();
            // Leaves data of the previous user behind: a report row, a gallery picture and a file
            // in app storage.
            FileManager.Instance.SaveToGallery("auditor.jpg", new byte[] { 1 });
            File.WriteAllText(Path.Combine(storage, "auditor.pdf"), "x");
            Page.DialogHandler = d => true;

            await LogInAsync();
            await WaitUntil(() => OnScreen is DescargaView, 60, "DescargaView");

            // The delete-data question was shown. After it the table is empty, the stray file and
            // the Pictures folder are removed, and the reports database file itself stays.
            Assert.Contains(Page.Dialogs, d => d.Message == Text("txt_MessageDeleteDataLastUser"));
            Assert.Equal(0, await GlobalKeys.ReportsDatabase.Table<DO_Report>().CountAsync());
            Assert.False(File.Exists(Path.Combine(storage, "auditor.pdf")));
            Assert.False(Directory.Exists(Path.Combine(storage, "Pictures")));
            Assert.True(File.Exists(Path.Combine(storage, GlobalKeys.ReportsDBName)));
            Assert.Equal(User, Preferences.Get("lastUserLogged", ""));
        }
    }
}
