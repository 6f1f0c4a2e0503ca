// The download after an online login (DescargaView), the sync that follows, and the expired session (each job from the start).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SmartCheck.Common;
using SmartCheck.Controls;
using SmartCheck.Features;
using SmartCheck.Features.CheckListEnCurso;
using SmartCheck.Features.Descarga;
using SmartCheck.Features.ListadoZonas;
using SmartCheck.Features.Login;
using SmartCheck.Localization;
using SmartCheck.Models.DOs;
using SmartCheck.ServerConfigs;
using SmartCheck.Services.Files;
using SmartCheck.Services.Login;
using weldeLix.Services.Synchronization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static SmartCheck.Tests.App.AppHarness;

namespace SmartCheck.Tests.App
{
    /// <summary>
    /// The xUnit collection "App" keeps these jobs from running in parallel with other tests in the
    /// same collection, so they do not overlap on the app, its databases or its screens.
    /// </summary>
    [Collection("App")]
    public class DownloadTests
    {
        /// <summary>
        /// Zone is used in the SQL filters and reports below. ItemPhoto is used both as the photo's
        /// file name and in its server URL. ActionFile is the key of the DO_Binary row for the
        /// action file.
        /// </summary>
        const string Zone = "D1000000-0000-4000-8000-000000000001", ItemPhoto = "E9000000-0000-4000-8000-000000000001", ActionFile = "E9000000-0000-4000-8000-000000000004";

        /// <summary>
        /// The localized text comes from the resource manager for the current UI culture, so the
        /// assertions match whatever language the app shows. A missing key yields null.
        /// </summary>
        static string Text(string key) => AppResources.ResourceManager.GetString(key);
        /// <summary>
        /// The default filter "1" counts every row. Both the table and the filter are put straight
        /// into the SQL, so callers pass a type name and a condition with quoted literals.
        /// </summary>
        static Task<int> Count(string table, string where = "1") => GlobalKeys.SyncDatabase.ExecuteScalarAsync<int>($"SELECT COUNT(*) FROM {table} WHERE {where}");
        /// <summary>
        /// The body goes as StringContent even for DELETE and GET. The result is the response body:
        /// ContinueWith plus Unwrap flattens the nested task, and the status code is never checked.
        /// </summary>
        static Task<string> Send(HttpMethod method, string path, string json) =>
            ServerConfig_Checklist.Instance.HttpClient.SendAsync(new HttpRequestMessage(method, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + path) { Content = new StringContent(json) })
                .ContinueWith(r => r.Result.Content.ReadAsStringAsync()).Unwrap();

        /// <summary>Starts the app, logs in online and returns the download page's view model.</summary>
        static async Task<DescargaViewModel> LogInToDownloadAsync()
        {
            await StartAsync();
            await LogInAsync();
            // The login must end on the download page before the view model can be read.
            await WaitUntil(() => OnScreen is DescargaView, 60, "DescargaView");
            // OnScreen is a UI object, so the view model is read through OnMain.
            return await OnMain(() => ((DescargaView)OnScreen).ViewModel);
        }

        /// <summary>
        /// Both conditions are needed: the main page must have been replaced by the shell and the
        /// zones list must be the current page.
        /// </summary>
        static Task ShellUp() => WaitUntil(() => Application.Current.MainPage is AppShell && OnScreen is ListadoZonasView, 120, "the zones list");

        /// <summary>
        /// The settings pair gives the SharePoint organization uid that the last step of Job1
        /// expects to turn into the "ExternalSharepoint" flag.
        /// </summary>
        [Fact]
        public Task Job1_first_download_fills_every_table_reads_the_sharepoint_flag_and_opens_the_zones_list() =>
            Run(Job1, ("settings.json", "{\"ExternalSharepointOrganizationUid\":\"A1000000-0000-4000-8000-000000000001\"}"));

        static async Task Job1()
        {
            var vm = await LogInToDownloadAsync();
            // The download page reaches the shell only after the download has finished.
            await ShellUp();

            // Comparing a tuple reports both values at once if either is wrong.
            Assert.Equal(("100%", false), (vm.Porcentaje, vm.ErrorLayoutIsVisible));
            Assert.Equal("//ContentApp/ZonesListTab/ZonesList", Shell.Current.CurrentState.Location.OriginalString);
            // The default passed here is true, so the check passes only if false was actually
            // stored. A missing key would fail it.
            Assert.False(Preferences.Get("MasteriARisDownloaded", true));
            // The master save point must exist for a later login to download only the changes.
            Assert.NotNull(await GlobalKeys.SyncDatabase.FindAsync<DataSyncManager.SyncUpdateSavePoints>(DataSyncManager.MASTERKEY));
            // every master and sync type lands in its table (the seed's actions have no header items)
            foreach (var type in DataSyncManager.Instance.GetMasterTypes().Union(DataSyncManager.Instance.GetSyncTypes()).Where(t => t != typeof(DO_ReportHeaderItem)))
                Assert.True(await Count(type.Name) > 0, type.Name + " is empty");
            Assert.Equal(2, await Count(nameof(DO_Zone)));
            Assert.Equal(2, await Count(nameof(DO_TemplateZone), $"ZoneUid = '{Zone}'"));
            // The flag is polled with WaitUntil rather than asserted once, because it is read
            // through SecureStorage.GetAsync until it equals "1".
            await WaitUntil(() => SecureStorage.GetAsync("ExternalSharepoint").Result == "1", what: "the SharePoint flag");
        }

        [Fact]
        public Task Job2_with_the_server_down_the_failed_types_are_reported_and_retried_once_it_is_back() => Run(Job2);

        static async Task Job2()
        {
            await StartAsync();
            // The event callbacks add to this list off the test's flow, so every access takes the
            // lock.
            var failed = new List<Type>();
            // the server goes down just as the download starts (after the login)
            using (DataSyncManager.Instance.OnDownloadProcessStarted.Subscribe(_ => SetServerUp(false).Wait()))
            using (DataSyncManager.Instance.OnTypeRetriesFailed.Subscribe(f => { lock (failed) failed.Add(f.requestType); }))
            {
                // The login happens inside both subscriptions, so the server stop fires on the
                // download start and every retry failure is recorded.
                await LogInAsync();
                await WaitUntil(() => (OnScreen as DescargaView)?.ViewModel.ErrorLayoutIsVisible == true, 60, "the download error");
                // all but the 5 types that wait for others (binaries, the actions' parts, zones) fail
                await WaitUntil(() => { lock (failed) return failed.Distinct().Count() == DataSyncManager.Instance.GetMasterTypes().Count - 5; }, 30, "every type failed");
            }
            // This view model is captured once and checked again after the retry, which assumes
            // the retry keeps the same page.
            var vm = ((DescargaView)OnScreen).ViewModel;
            Assert.Equal((Text("txt_ErrorDownloading"), false), (vm.TextErrorInfo, vm.DownloadLayoutIsVisible));
            Assert.DoesNotContain(typeof(DO_Zone), failed);

            await SetServerUp(true);
            // Single() requires exactly one button on the error page. The server is brought back
            // first so that the retry can succeed.
            await OnMain(() => OnScreen.Descendants().OfType<Button>().Single().SendClicked());
            await ShellUp();

            // The same view model now shows a complete download without the error layout.
            Assert.Equal(("100%", false), (vm.Porcentaje, vm.ErrorLayoutIsVisible));
            Assert.Equal(2, await Count(nameof(DO_Zone)));
        }

        [Fact]
        public Task Job3_with_download_photos_on_the_item_images_and_the_action_files_come_down() => Run(Job3);

        static async Task Job3()
        {
            await StartAsync();
            // The wanted switch is picked as the only one that is not "OfflineSwitch", and
            // Single() throws if there is not exactly one such switch. It is toggled before the
            // login so the first download already sees it.
            await OnMain(() => OnScreen.Descendants().OfType<Switch>().Single(s => s != Find<Switch>("OfflineSwitch")).IsToggled = true);
            await LogInAsync();
            await ShellUp();

            var photo = FileManager.Instance.GetAppStorage() + "/Template_Photos/" + ItemPhoto + ".png";
            using var http = new HttpClient();
            // The stored file must match byte for byte what the server serves for that uid.
            Assert.Equal(await http.GetByteArrayAsync(ServerUrl + "/library/api/binary/file/" + ItemPhoto), File.ReadAllBytes(photo));
            // The item that highlights this document points its DocumentPath at the local file.
            Assert.Equal(photo, (await GlobalKeys.SyncDatabase.FindWithQueryAsync<DO_Item>("SELECT * FROM DO_Item WHERE HighlightedDocumentUid = ?", ItemPhoto)).DocumentPath);
            // The action file's binary row keeps the server URL as its BinaryUrl.
            Assert.Equal(ServerUrl + "/library/api/binary/file/" + ActionFile, (await GlobalKeys.SyncDatabase.FindAsync<DO_Binary>(ActionFile)).BinaryUrl);
        }

        [Fact]
        public Task Job4_a_later_login_syncs_the_changes_sends_pending_reports_and_applies_the_deletions() => Run(Job4);

        static async Task Job4()
        {
            // This first login and download store the state that the second login syncs against.
            await StartAsync();
            await LogInAsync();
            await ShellUp();
            // on the server: two templates, a template item and an item binary deleted, a unit changed; here: a finished report not sent yet,
            // a report in progress of a deleted template, a zone no longer the user's
            await Send(HttpMethod.Delete, "/api/template_item/FE000000-0000-4000-8000-000000000010", "");
            await Send(HttpMethod.Delete, "/api/item_binary/FF000000-0000-4000-8000-000000000001", "");
            await Send(HttpMethod.Delete, "/api/template/FA000000-0000-4000-8000-000000000002", "");
            await Send(HttpMethod.Delete, "/api/template/FA000000-0000-4000-8000-000000000003", "");
            // This report has no end date and uses template FA…02, which is deleted on the server
            // just before.
            await GlobalKeys.ReportsDatabase.InsertAsync(new DO_Report { ReportUid = "AD000000-0000-4000-8000-0000000000BB", ReportName = "In progress", TemplateUid = "FA000000-0000-4000-8000-000000000002",
                ZoneUid = Zone, UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid, StatusUid = "93BAEF72-93D9-EB11-80FB-0050562E716F", ReportStartDate = DateTime.UtcNow, Enabled = true });
            await Send(HttpMethod.Post, "/api/unit", "{\"UnitUid\":\"F4000000-0000-4000-8000-000000000002\",\"UnitGroupUid\":\"F3000000-0000-4000-8000-000000000002\",\"UnitName\":\"cm\"}");
            // Unlike the report above, this one has an end date and a different status. It is
            // expected on the server after the next login.
            await GlobalKeys.ReportsDatabase.InsertAsync(new DO_Report { ReportUid = "AD000000-0000-4000-8000-0000000000AA", ReportName = "Sent later", TemplateUid = "FA000000-0000-4000-8000-000000000001",
                ZoneUid = Zone, UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid, StatusUid = "209104F5-FB85-EA11-80F9-0050562E716F", ReportStartDate = DateTime.UtcNow, ReportEndDate = DateTime.UtcNow, Enabled = true });
            // The server never sends this zone, so the sync has to remove it.
            await GlobalKeys.SyncDatabase.InsertAsync(new DO_Zone { ZoneUid = "D1000000-0000-4000-8000-0000000000FF", ZoneName = "Old zone" });
            // Closing the session makes the next LogInAsync a later login rather than a first one.
            await OnMain(() => LoginHelper.CloseSessionLogin());

            // Each entry is a downloaded type with the number of rows that came down for it.
            var downloaded = new List<(Type, int)>();
            using (DataSyncManager.Instance.OnTypeDownloaded.Subscribe(d => { lock (downloaded) downloaded.Add(d); }))
            {
                await LogInAsync();
                // Either page is accepted, since a short download may pass through DescargaView
                // too fast for the check to see it.
                await WaitUntil(() => OnScreen is DescargaView || OnScreen is ListadoZonasView, 60, "the download");
                await ShellUp();
            }

            Assert.Contains((typeof(DO_Unit), 1), downloaded);     // only what changed since the stored ChangedAt
            // A count of 0 means the type was still requested, but nothing had changed since the
            // save point.
            Assert.Contains((typeof(DO_Status), 0), downloaded);
            Assert.Equal("cm", (await GlobalKeys.SyncDatabase.FindAsync<DO_Unit>("F4000000-0000-4000-8000-000000000002")).UnitName);
            Assert.Equal(0, await Count(nameof(DO_TemplateItem), "TemplateItemUid = 'FE000000-0000-4000-8000-000000000010'"));
            Assert.Equal(0, await Count(nameof(DO_ItemBinary), "ItemBinaryUid = 'FF000000-0000-4000-8000-000000000001'"));
            // The template removal is polled because it is not yet done when the shell appears.
            await WaitUntil(() => Count(nameof(DO_Template), "TemplateUid = 'FA000000-0000-4000-8000-000000000003'").Result == 0, what: "the deleted template gone");
            // a deleted template that still has a report here stays until the report is done
            Assert.Equal(1, await Count(nameof(DO_Template), "TemplateUid = 'FA000000-0000-4000-8000-000000000002'"));
            // The template kept for the open report is recorded in TemplatesPendingToDelete.
            Assert.Equal(1, await Count("TemplatesPendingToDelete", "ToDeleteTemplateUid = 'FA000000-0000-4000-8000-000000000002'"));
            // Only the two server zones remain, sorted for a stable comparison, so "Old zone" is
            // gone.
            Assert.Equal(new[] { Zone, "D1000000-0000-4000-8000-000000000002" }, (await GlobalKeys.SyncDatabase.Table<DO_Zone>().ToListAsync()).Select(z => z.ZoneUid).OrderBy(z => z));
            // The headers list returned by the server contains the finished report, so it was sent
            // during the login.
            Assert.Contains("AD000000-0000-4000-8000-0000000000AA", await Send(HttpMethod.Get, "/api/report/GetAllHeaders", "{}"));
        }

        [Fact]
        public Task Job5_the_title_bar_sync_icon_resyncs_downloads_the_zones_templates_and_refreshes_the_list() => Run(Job5);

        static async Task Job5()
        {
            await StartAsync();
            await LogInAsync();
            await ShellUp();
            await WaitUntil(() => ((ListadoZonasViewModel)OnScreen.BindingContext).ZonasList?.Count > 0, what: "zones");
            // Selecting the zone through the view model's command opens that zone's list.
            await OnMain(() => ((ListadoZonasViewModel)OnScreen.BindingContext).SelectedZoneCommand.Execute(((ListadoZonasViewModel)OnScreen.BindingContext).ZonasList.First(z => z.ZoneUid == Zone)));
            await WaitUntil(() => OnScreen is CheckListEnCursoView && ((CheckLitsEnCursoViewModel)OnScreen.BindingContext).CheckLists != null, what: "the zone's list");
            // The list instance is kept so that a reload can be detected by the reference
            // changing.
            var shown = await OnMain(() => ((CheckLitsEnCursoViewModel)OnScreen.BindingContext).CheckLists);
            // on the server: a template in a status the sync leaves out, for this zone, with an item whose binary is not here
            await Send(HttpMethod.Post, "/api/template", "{\"TemplateUid\":\"FA000000-0000-4000-8000-0000000000AA\",\"TemplateName\":\"Monthly audit\",\"StatusUid\":\"6EEFB93A-EB74-EA11-80F9-0050562E716F\"}");
            await Send(HttpMethod.Post, "/api/template_zone", "{\"TemplateZoneUid\":\"FB000000-0000-4000-8000-0000000000AA\",\"TemplateUid\":\"FA000000-0000-4000-8000-0000000000AA\",\"ZoneUid\":\"" + Zone + "\"}");
            await Send(HttpMethod.Post, "/api/template_item", "{\"TemplateItemUid\":\"FE000000-0000-4000-8000-0000000000AA\",\"TemplateUid\":\"FA000000-0000-4000-8000-0000000000AA\",\"ItemUid\":\"F9000000-0000-4000-8000-000000000012\",\"TemplateItemOrder\":1}");
            // The local binary is deleted so the sync has to bring it back.
            await GlobalKeys.SyncDatabase.DeleteAsync<DO_Binary>("E9000000-0000-4000-8000-000000000003");

            await OnMain(() =>
            {
                // The sync icon is the element named "imageAnimed" in the shell title view of the
                // current page.
                var sync = (View)((View)Shell.GetTitleView(OnScreen)).FindByName("imageAnimed");
                // ToList copies the recognizers before any tap handler runs, and every tap
                // recognizer is fired.
                foreach (var tap in sync.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(sync);
            });
            await WaitUntil(() => ((CheckLitsEnCursoViewModel)OnScreen.BindingContext).CheckLists != shown, 60, "the list reloaded after the sync");

            // The binary row deleted earlier is back after the sync.
            await WaitUntil(() => Count(nameof(DO_Binary), "BinaryUid = 'E9000000-0000-4000-8000-000000000003'").Result == 1, 30, "the item's binary (library)");
            Assert.Equal("Monthly audit", (await GlobalKeys.SyncDatabase.FindAsync<DO_Template>("FA000000-0000-4000-8000-0000000000AA"))?.TemplateName);
            // The sync refreshes the list without leaving the zone's page.
            Assert.IsType<CheckListEnCursoView>(OnScreen);
        }

        /// <summary>
        /// With TokenMinutes at 0, the token has already expired when the app first uses it.
        /// </summary>
        [Fact]
        public Task Job6_an_expired_token_shows_the_expired_session_and_goes_back_to_the_login() => Run(Job6, ("settings.json", "{\"TokenMinutes\":0}"));

        static async Task Job6()
        {
            await StartAsync();
            // Every dialog is answered with true, so the expired session alert does not block the
            // flow.
            Page.DialogHandler = d => true;
            await LogInAsync();
            await WaitUntil(() => Page.Dialogs.Any(d => d.Message == Text("txt_ExpiredSession")), 60, "the expired session alert");
            // Logging out replaces the shell with a NavigationPage whose current page is the
            // login.
            await WaitUntil(() => OnScreen is LoginView && Application.Current.MainPage is NavigationPage, 30, "the login page");

            Assert.Null(GlobalKeys.UserAuth);
            // The ?. operator covers a header that was removed entirely, as well as one left
            // without a token.
            Assert.True(string.IsNullOrEmpty(ServerConfig_Checklist.Instance.HttpClient.DefaultRequestHeaders.Authorization?.Parameter));
        }
    }
}
