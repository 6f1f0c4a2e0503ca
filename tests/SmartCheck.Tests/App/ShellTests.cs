// The shell after the download (zones, the four lists of a zone, tabs, flyout menu, QR, user info, logout).
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using SmartCheck.Common;
using SmartCheck.Controls.ShellControls;
using SmartCheck.Features.CheckListEnCurso;
using SmartCheck.Features.CheckListEnviados;
using SmartCheck.Features.CheckListPeriodicos;
using SmartCheck.Features.ListadoCheckList;
using SmartCheck.Features.ListadoZonas;
using SmartCheck.Features.ListadoAcciones;
using SmartCheck.Features.Login;
using SmartCheck.Features.PopupInformation;
using SmartCheck.Features.TemplateCheckList;
using SmartCheck.Features.Popups;
using SmartCheck.Controls;
using ZXing.Net.Mobile.Forms;
using SmartCheck.Localization;
using SmartCheck.Models;
using SmartCheck.Models.DOs;
using SmartCheck.Services.Syncronization;
using weldeLix.Services.Synchronization;
using Xamarin.Forms;
using Xunit;
using static SmartCheck.Tests.App.AppHarness;

namespace SmartCheck.Tests.App
{
    /// <summary>
    /// Every test here drives the same app through shared static state, such as Shell.Current,
    /// Shared.Instance, GlobalKeys and Page.Dialogs. Putting them in the xUnit "App" collection
    /// makes them run one after another rather than in parallel.
    /// </summary>
    [Collection("App")]
    public class ShellTests
    {
        /// <summary>
        /// This zone uid appears both in the seeded report JSON and in the report inserted later,
        /// so both reports count toward "Warehouse A".
        /// </summary>
        const string WarehouseA = "D1000000-0000-4000-8000-000000000001";
        /// <summary>
        /// This is the current Shell route as a string. Assertions compare it with absolute routes
        /// such as "//ContentApp/ZonesListTab/ZonesList".
        /// </summary>
        static string Location => Shell.Current.CurrentState.Location.OriginalString;

        /// <summary>The views of a list item that answer a tap (card first, then its icons), depth first.</summary>
        static View[] Tappables(View item) => new[] { item }.Concat(item.Descendants().OfType<View>()).Where(v => v.GestureRecognizers.Count > 0 || v.Behaviors.Count > 0).ToArray();
        /// <summary>
        /// Casts the named element to a CollectionView, then takes the first of its item views
        /// whose binding context is a T passing the predicate. If no view matches, First throws, so
        /// a missing item fails the test at once.
        /// </summary>
        static View Item<T>(string list, Func<T, bool> which) => ((CollectionView)OnScreen.FindByName(list)).ItemViews.First(v => v.BindingContext is T t && which(t));
        /// <summary>Taps a view as a finger does: each tap recognizer it holds (its own or a behavior's).</summary>
        static Task Tap(View view) => OnMain(() => { foreach (var g in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(view); });
        /// <summary>
        /// Single throws unless exactly one tab bar is on screen. The named layout inside it is
        /// tapped like any other view.
        /// </summary>
        static Task TapTab(string layout) => Tap((View)OnScreen.Descendants().OfType<ShellTabsContentZone>().Single().FindByName(layout));
        /// <summary>
        /// The handler stays installed for every later dialog until the next Answer call. That is
        /// why each step sets it before the tap that raises a question. It returns a completed task
        /// only so it can be awaited alongside the other steps.
        /// </summary>
        static Task Answer(Func<Dialog, bool> handler) { Page.DialogHandler = d => handler(d); return Task.CompletedTask; }
        /// <summary>
        /// The checklist page counts as loaded only when its last item is the end marker and
        /// IsLoadingData is false. The ?. keeps a null item list from throwing while the predicate
        /// is polled.
        /// </summary>
        static bool Loaded => OnScreen is TemplateCheckListView c && c.ViewModel.ListItemsChecklist?.LastOrDefault() is SmartCheck.Models.VDOs.VDO_ChecklistEnd && !c.ViewModel.IsLoadingData;
        /// <summary>
        /// Looks the key up in the resource manager under the current UI culture, so the check
        /// matches whatever language the dialogs were shown in.
        /// </summary>
        static bool Said(string key) => Page.Dialogs.Any(d => d.Message == AppResources.ResourceManager.GetString(key));

        /// <summary>
        /// Run receives a DO_Report.json with one non-pending report in WarehouseA. That report is
        /// what gives the zone its single sent report. Its start and end dates are set relative to
        /// UtcNow at run time.
        /// </summary>
        [Fact]
        public Task Zones_with_counts_info_and_photos_then_the_tabs_periodic_and_sent_lists_and_back() => Run(ZonesAndLists,
            ("DO_Report.json", "[{\"ReportUid\":\"5E000000-0000-4000-8000-000000000001\",\"ReportName\":\"Sent inspection\",\"TemplateUid\":\"FA000000-0000-4000-8000-000000000001\","
                + "\"StatusUid\":\"209104F5-FB85-EA11-80F9-0050562E716F\",\"UserUid\":\"B1000000-0000-4000-8000-000000000001\",\"ZoneUid\":\"" + WarehouseA + "\",\"IsAction\":true,\"Enabled\":true,\"Pending\":false,"
                + "\"ReportStartDate\":\"" + DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss") + "\",\"ReportEndDate\":\"" + DateTime.UtcNow.AddHours(-20).ToString("yyyy-MM-ddTHH:mm:ss") + "\","
                + "\"CreatedAt\":\"2026-01-01T08:00:00.000\",\"ChangedAt\":\"2026-01-01T08:00:00.000\"}]"));

        /// <summary>
        /// Walks from the zone list into one zone, across its tabs, and back with the hardware back
        /// button. It checks counts, colours and popups along the way.
        /// </summary>
        static async Task ZonesAndLists()
        {
            await StartLogInAndDownloadAsync();
            await WaitUntil(() => OnScreen is ListadoZonasView z && z.ViewModel.ZonasList?.Count == 2, what: "the user's two zones");
            var zone = ((ListadoZonasView)OnScreen).ViewModel.ZonasList.Single(z => z.ZoneName == "Warehouse A");
            // Compares the in-progress and sent counts as one tuple. The expected 1 is the seeded
            // report.
            Assert.Equal((0, 1), (zone.ChecklistEncurso, zone.ChecklistEnviados));
            Assert.True(zone.ChecklistPeriodicosCaducados > 0 && zone.ChecklistPeriodicosPorComenzar > zone.ChecklistPeriodicosCaducados);
            // Tappables returns views depth first, so index 0 is the card, 1 its info icon and 2
            // its photos icon. A layout change that reorders icons shifts these indices.
            var card = Tappables(Item<VDO_Zone>("ZonesCollectionViewPhone", z => z.ZoneName == "Warehouse A"));
            Assert.Contains(card[0].Descendants().OfType<Label>(), l => l.Text == "Warehouse A");

            await Tap(card[1]);    // info
            await WaitUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is InformationPopupView, what: "zone information");
            await OnMain(() => PopupNavigation.Instance.PopAsync());
            // Accepts any question that the photo download asks before it starts.
            await Answer(d => true);
            await Tap(card[2]);    // the zone's photos
            // Waits up to 60 seconds for the completion dialog, not just for the tap to return.
            await WaitUntil(() => Said("txt_DownloadPhotosCompleted"), 60, "zone photos downloaded");
            Assert.False(((VDO_Zone)card[0].BindingContext).HasPhotosToDownload);

            await Tap(card[0]);
            await WaitUntil(() => OnScreen is CheckListEnCursoView && Location == "//ContentApp/ListChecklistEnCurso/EnCurso", what: "in-progress list");
            // Tapping the card also records the chosen zone in Shared.Instance, which the zone's
            // lists read.
            Assert.Equal("Warehouse A", Shared.Instance.ZoneSelected.ZoneName);

            await TapTab("layoutPlantillas");
            await WaitUntil(() => OnScreen is ListadoCheckListView l && l.ViewModel.CheckLists?.Count > 0, what: "templates list");
            await TapTab("layoutPeriodicos");
            await WaitUntil(() => OnScreen is CheckListPeriodicosView p && p.ViewModel.CheckLists?.Count > 1, what: "periodic list");
            var periodic = ((CheckListPeriodicosView)OnScreen).ViewModel.CheckLists;
            Assert.All(periodic, p => Assert.Equal("Weekly forklift check", p.TemplateName));
            Assert.All(periodic, p => Assert.Equal(p.ExpectedDate < DateTime.Now ? Color.Red : Color.Default, p.TextStartDateColor));
            Assert.Single(periodic, p => p.ExpectedDate > DateTime.Now);

            // Writes a pending report straight into the local database before the sent tab opens.
            // The list must then hold both the seeded sent report and this unsent one.
            await GlobalKeys.ReportsDatabase.InsertAsync(new DO_Report { ReportUid = "5E000000-0000-4000-8000-000000000002", ReportName = "To send", ZoneUid = WarehouseA,
                TemplateUid = "FA000000-0000-4000-8000-000000000001", ReportStartDate = DateTime.UtcNow, ReportEndDate = DateTime.UtcNow, Pending = true, Enabled = true });
            await TapTab("layoutEnviados");
            await WaitUntil(() => OnScreen is CheckListEnviadosView s && s.ViewModel.ReporstEnded?.Count == 2, what: "sent list");
            var sent = ((CheckListEnviadosView)OnScreen).ViewModel.ReporstEnded;
            // Sorting by name makes the comparison independent of the list's own order.
            // IsSendedReport is true only for the seeded, non-pending report.
            Assert.Equal(new[] { ("Sent inspection", true), ("To send", false) }, sent.Select(r => (r.TemplateName, r.IsSendedReport)).OrderBy(r => r.TemplateName));
            await Tap(Tappables(Item<SmartCheck.Models.VDOs.VDO_ChecklistEnded>("CheckListEnviados", r => !r.IsSendedReport))[0]);
            await WaitUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is InformationPopupView, what: "report information");
            await OnMain(() => PopupNavigation.Instance.PopAsync());

            // SendBackButtonPressed returns true only when the Shell handled the back press. The
            // next wait proves it returned to the zones route.
            Assert.True(await OnMain(() => Shell.Current.SendBackButtonPressed()));
            await WaitUntil(() => OnScreen is ListadoZonasView && Location == "//ContentApp/ZonesListTab/ZonesList", what: "back to the zones");
        }
        [Fact]
        public Task Templates_start_a_report_only_when_confirmed_and_the_in_progress_list_opens_and_deletes_it() => Run(TemplatesAndInProgress);

        /// <summary>
        /// Declines and then accepts the create-report question, generates a template QR, and
        /// opens, sends, reopens and finally deletes the new report.
        /// </summary>
        static async Task TemplatesAndInProgress()
        {
            await StartLogInAndDownloadAsync();
            await WaitUntil(() => OnScreen is ListadoZonasView z && z.ViewModel.ZonasList?.Count == 2, what: "zones");
            await Tap(Tappables(Item<VDO_Zone>("ZonesCollectionViewPhone", z => z.ZoneName == "Warehouse A"))[0]);
            await WaitUntil(() => OnScreen is CheckListEnCursoView e && e.ViewModel.CheckLists != null, what: "in-progress list");
            await TapTab("layoutPlantillas");
            await WaitUntil(() => OnScreen is ListadoCheckListView l && l.ViewModel.CheckLists?.Count > 0 && !l.ViewModel.IsRunningLoading, what: "templates");
            var template = Tappables(Item<VDO_Checklist>("CheckListTemplates", t => t.TemplateName == "Daily safety inspection"));

            // Every dialog is now declined, so the create-report question is answered no.
            await Answer(d => false);
            await Tap(template[0]);
            await WaitUntil(() => Said("txt_CreateReport"), what: "create report question");
            // The pause gives any navigation that a wrong answer might trigger time to happen
            // before the route and report count are checked.
            await Task.Delay(300);
            Assert.Equal("//ContentApp/ListChecklistPlantillas/Plantillas", await OnMain(() => Location));
            Assert.Equal(0, await GlobalKeys.ReportsDatabase.Table<DO_Report>().CountAsync());

            // The QR image is the last tappable view in the template's card.
            await Tap(template.Last());    // the template's QR image
            await WaitUntil(() => Page.Dialogs.Any(d => d.Message.StartsWith(AppResources.txt_QRGenerationOk)), what: "QR generated");
            // The success message is the OK text followed by the file path. Substring strips the
            // text so File.Exists can check the written file.
            Assert.True(System.IO.File.Exists(Page.Dialogs.Last(d => d.Message.StartsWith(AppResources.txt_QRGenerationOk)).Message.Substring(AppResources.txt_QRGenerationOk.Length)));

            // Only the create-report and template-photo questions are accepted; any other dialog
            // is declined.
            await Answer(d => d.Message == AppResources.txt_CreateReport || d.Message == AppResources.txt_DownloadPhotosPopupTemplate);
            await Tap(template[0]);    // the template's photos are downloaded first
            await WaitUntil(() => Loaded, 60, "checklist page");
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(DataFolder, "Template_Photos", "E9000000-0000-4000-8000-000000000001.png")));
            var uid = Shared.Instance.VDOTemplateSelected.ReportUid;
            // The predicate blocks on FindAsync on each poll until the report row exists.
            await WaitUntil(() => GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(uid).Result != null, what: "the new report");
            int sent = 0;    // leaving the checklist page online sends the report in progress
            // Counts send notifications for this report only. The using disposes the subscription
            // when the method ends.
            using var sends = SmartCheck.Services.SendReportManager.Instance.OnSendedReportOkObserv.Subscribe(u => sent += u == uid ? 1 : 0);

            Assert.True(await OnMain(() => Shell.Current.SendBackButtonPressed()));
            await WaitUntil(() => sent == 1, what: "report sent");
            await WaitUntil(() => OnScreen is CheckListEnCursoView e && e.ViewModel.CheckLists?.Any(c => c.ReportUid == uid) == true, what: "the report in progress");
            Shared.Instance.VDOTemplateSelected = null;
            await Tap(Tappables(Item<VDO_Checklist>("CheckListEnCurso", c => c.ReportUid == uid))[0]);
            await WaitUntil(() => Loaded && Shared.Instance.VDOTemplateSelected?.ReportUid == uid, what: "the report reopened");
            Assert.True(await OnMain(() => Shell.Current.SendBackButtonPressed()));
            // A second leave from the checklist page must send the report again, giving a count of
            // 2.
            await WaitUntil(() => sent == 2 && OnScreen is CheckListEnCursoView e && e.ViewModel.CheckLists?.Any(c => c.ReportUid == uid) == true, what: "back to the list");

            await Answer(d => true);
            // The delete icon is the last tappable view in the in-progress card. Answer(true)
            // confirms the deletion.
            await Tap(Tappables(Item<VDO_Checklist>("CheckListEnCurso", c => c.ReportUid == uid)).Last());    // delete
            await WaitUntil(() => ((CheckListEnCursoView)OnScreen).ViewModel.CheckLists.Count == 0, what: "report deleted");
            // The server's delete endpoint must list the uid, which shows the deletion reached the
            // server as well as the local list.
            Assert.Contains(uid, await ServerGet("checklist/api/report/del"));
        }

        [Fact]
        public Task Flyout_menu_switch_user_info_actions_qr_and_disconnect() => Run(Flyout);

        /// <summary>
        /// Exercises each flyout entry in turn, from zone navigation and the online switch to user
        /// info, photos, actions, QR scanning and disconnecting. It then checks that a new
        /// session's menu navigates once.
        /// </summary>
        static async Task Flyout()
        {
            await StartLogInAndDownloadAsync();
            await WaitUntil(() => OnScreen is ListadoZonasView z && z.ViewModel.ZonasList?.Count == 2, what: "zones");
            // Builds a menu from the Shell's ItemTemplate instead of finding the one on screen.
            // Taps on it still drive the app's navigation.
            var menu = await OnMain(() => (ShellMenuItemView)Shell.Current.ItemTemplate.CreateContent());
            ShellMenuItem Entry(string text) => menu.Descendants().OfType<ShellMenuItem>().First(i => i.TextItem == text);
            await Answer(d => true);

            await Tap(Entry(AppResources.txt_Zones));    // zones sub-menu, a zone, its lists
            await Tap(menu.Descendants().OfType<Label>().First(l => l.Text == "Production line 1"));
            await Tap(menu.Descendants().OfType<ShellMenuTypeList>().First(i => i.TextItem == AppResources.txt_Templates));
            await WaitUntil(() => OnScreen is ListadoCheckListView l && l.ViewModel.ZoneSelectedName == "Production line 1", what: "templates of the zone from the menu");
            await Tap(menu.Descendants().OfType<ShellMenuTypeList>().First(i => i.TextItem == AppResources.txt_Sended));
            await WaitUntil(() => OnScreen is CheckListEnviadosView, what: "sent list from the menu");

            var online = menu.Descendants().OfType<Switch>().Single();    // offline, then online again: a sync
            await OnMain(() => online.IsToggled = false);
            await WaitUntil(() => !GlobalKeys.Online, what: "offline");
            // Clearing the date means a non-null value afterwards can only come from a sync run
            // after switching back online.
            GlobalKeys.DateLastSync = null;
            await OnMain(() => online.IsToggled = true);
            await WaitUntil(() => GlobalKeys.Online && GlobalKeys.DateLastSync != null, 60, "online after a sync");
            await WaitUntil(() => menu.Descendants().OfType<ShellMenuItem>().Any(i => i.TextItem == GlobalKeys.DateLastSync), what: "last sync date in the menu");
            var title = (View)Shell.GetTitleView(OnScreen);    // the title's sync icon turns from the tap until the sync ends
            // The sync started by the switch must be idle before the title icon is tapped.
            // Otherwise the tap would fall inside a sync that is already running.
            await WaitUntil(() => DataSyncManager.Instance.SyncStatus == DataSyncManager.SyncProcessStatus.Idle && !Shared.Instance.UpdatingRotation, 60, "the switch's sync ended");
            // The FirstAsync task is created before the tap so the finished event cannot be
            // missed.
            var finished = SyncManagerAppProcces.Instance.OnFinishedSyncObserv.FirstAsync().ToTask();
            var sync = (View)title.FindByName("imageAnimed");
            // Tapping and reading Updating in one main-thread call shows the flag is set
            // immediately by the tap.
            Assert.True(await OnMain(() => { foreach (var tap in sync.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.SendTapped(sync); return ((ShellTitleViewModel)title.BindingContext).Updating; }));
            await finished.WaitAsync(TimeSpan.FromSeconds(60));
            // The pause lets the title's view model see the end of the sync before Updating is
            // checked as false.
            await Task.Delay(500);
            Assert.False(((ShellTitleViewModel)title.BindingContext).Updating);

            await Tap(Entry(AppResources.txt_InfoUser));
            // The user panel counts as shown only when the profile entry's parent StackLayout is
            // visible.
            await WaitUntil(() => menu.Descendants().OfType<ShellMenuTypeList>().Any(i => i.TextItem == "Inspector" && i.Parent is StackLayout p && p.IsVisible), what: "user panel");
            Assert.Contains(menu.Descendants().OfType<ShellMenuTypeList>(), i => i.TextItem == "inspector@smartcheck.test");
            await Tap((View)Shell.GetTitleView(OnScreen).FindByName("modeIcon"));
            await WaitUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is InfoUserPopup p && ((InfoUserPopupViewModel)p.BindingContext).UserProfile == "Inspector", what: "user popup");
            Assert.StartsWith("v", ((InfoUserPopupViewModel)PopupNavigation.Instance.PopupStack.Last().BindingContext).AppVersion);
            await OnMain(() => PopupNavigation.Instance.PopAsync());

            await Tap(Entry(AppResources.txt_DownloadAllPhotos));
            await WaitUntil(() => Said("txt_DownloadPhotosCompleted"), 60, "all photos downloaded");

            await Tap(Entry(AppResources.txt_Actions));
            await WaitUntil(() => OnScreen is ListadoAccionesView && Location == "//ContentApp/ListActions/ListActions", what: "actions list");

            await Tap(Entry("QR"));    // an unknown code, then a template's
            await WaitUntil(() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is ZXingScannerPage, what: "scanner");
            // A code that matches no template must produce the not-in-database error rather than
            // navigation.
            await OnMain(() => ((ZXingScannerPage)Application.Current.MainPage.Navigation.ModalStack.Last()).Scan("no such template"));
            await WaitUntil(() => Page.Dialogs.Any(d => d.Message == AppResources.txt_ErrorReadingQRNoDB), what: "unknown code said");
            await Tap(Entry("QR"));
            await WaitUntil(() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is ZXingScannerPage, what: "scanner");
            await OnMain(() => ((ZXingScannerPage)Application.Current.MainPage.Navigation.ModalStack.Last()).Scan("FA000000-0000-4000-8000-000000000002"));
            await WaitUntil(() => Location == "//ContentApp/ChecklistTemplates/TemplateChecklist", what: "the scanned template's checklist");
            // Scanning a template uid selects both the template and its zone, then opens its
            // checklist.
            Assert.Equal(("Weekly forklift check", "Warehouse A"), (Shared.Instance.VDOTemplateSelected.TemplateName, Shared.Instance.ZoneSelected.ZoneName));

            await Tap(Entry(AppResources.txt_Disconect));
            await WaitUntil(() => OnScreen is LoginView, what: "login page after disconnecting");
            // Disconnecting clears the stored user along with returning to the login page.
            Assert.Null(GlobalKeys.UserAuth);

            await LogInAsync(online: false);    // a new session: only its shell answers the menu
            await WaitUntil(() => OnScreen is ListadoZonasView, what: "the shell of the new session");
            int navigations = 0;
            // Counts navigations on the new session's Shell.
            Shell.Current.Navigating += (s, e) => navigations++;
            // The menu is rebuilt from the new Shell so its entries belong to the new session.
            menu = await OnMain(() => (ShellMenuItemView)Shell.Current.ItemTemplate.CreateContent());
            await Tap(Entry(AppResources.txt_Actions));
            await WaitUntil(() => OnScreen is ListadoAccionesView, what: "actions list of the new session");
            // The pause lets any further navigation raised by the same tap arrive. The count must
            // then be exactly one.
            await Task.Delay(300);
            Assert.Equal(1, navigations);
        }

        /// <summary>A GET on the server stand-in as the inspector (its login gives the token).</summary>
        static async Task<string> ServerGet(string path)
        {
            // Each call logs in anew with the harness user, so no token is kept between calls.
            using var http = new System.Net.Http.HttpClient { BaseAddress = new Uri(ServerUrl + "/") };
            var login = await http.PostAsync("checklist/api/auth/login", new System.Net.Http.StringContent("{\"UserAlias\":\"" + User + "\",\"Password\":\"" + Password + "\"}", System.Text.Encoding.UTF8, "application/json"));
            // The token comes from the login response's TokenJwt header. GetValues throws if that
            // header is absent.
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", login.Headers.GetValues("TokenJwt").First());
            return await http.GetStringAsync(path);
        }
    }
}
