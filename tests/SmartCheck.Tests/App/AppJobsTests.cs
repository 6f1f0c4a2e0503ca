// The jobs of the app (SmartCheck): the data work of the app's start, the DB migration, and the four
// ServerConfigs against the servers stand-in through SMARTCHECK_SERVER_URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using SmartCheck.ServerConfigs;
using SmartCheck.Services.Login;
using SmartCheck.Services.Migration;
using SQLite;
using Xamarin.Essentials;
using Xunit;

namespace SmartCheck.Tests.App
{
    /// <summary>
    /// These tests call app code directly in the test's own context rather than through
    /// AppHarness.Run, and they set the environment variables themselves. Only the first test uses
    /// a fresh IsolatedApp.
    /// </summary>
    public class AppJobsTests
    {
        /// <summary>
        /// Read from the environment on every access, so it always reflects the folder the
        /// constructor may have just set.
        /// </summary>
        static string Data => Environment.GetEnvironmentVariable("SMARTCHECK_DATA");

        public AppJobsTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test. It sets a
            // fresh temp folder only when none is set, which means every later test in the process
            // reuses the first folder chosen.
            if (string.IsNullOrEmpty(Data))
                Environment.SetEnvironmentVariable("SMARTCHECK_DATA", Path.Combine(Path.GetTempPath(), "smartcheck-app-" + Guid.NewGuid().ToString("N")));
            Assembly.Load("weldeLix.Droid");
        }

        /// <summary>
        /// Opens its own synchronous connection to the named database file under Data and lists
        /// every table in sqlite_master. The using declaration closes the connection only after the
        /// list has been built.
        /// </summary>
        static List<string> Tables(string db)
        {
            using var conn = new SQLiteConnection(Path.Combine(Data, db));
            return conn.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table'");
        }

        [Fact]
        public async Task App_start_creates_the_reports_tables_and_configures_the_sync_database()
        {
            // The calls go by type and method name, so they reach the isolated context's own
            // copies of the app types and their fresh statics. The write tables are created first;
            // then a new DataSyncConfig instance configures the download tables.
            var app = new IsolatedApp();
            await app.Call("SmartCheck.Common.AppSettings", "CreateWriteTables");
            await app.Call("SmartCheck.Services.DataSyncConfig", "ConfigDataToDownload", app.New("SmartCheck.Services.DataSyncConfig"));

            // Assert.Subset checks that every listed name appears among the database's tables;
            // extra tables do not fail the test.
            Assert.Subset(Tables(GlobalKeys.ReportsDBName).ToHashSet(),
                new HashSet<string> { "DO_Report", "DO_ReportItem", "DO_ReportHeaderItem", "DO_ReportItemBinary", "DO_ReportBinary", "DO_Binary" });
            Assert.Subset(Tables(GlobalKeys.DBName).ToHashSet(),
                new HashSet<string> { "SyncUpdateSavePoints", "DO_Zone", "DO_Template", "DO_TemplateItem", "DO_Item", "DO_Status", "DO_Report", "DO_Binary" });
        }

        [Fact]
        public async Task Migration_recreates_the_report_tables_when_no_version_is_stored()
        {
            var reports = GlobalKeys.ReportsDatabase;
            // Dropping DO_Version leaves no stored version, which is the case the migration must
            // handle.
            await reports.ExecuteAsync("DROP TABLE IF EXISTS DO_Version");
            await reports.ExecuteAsync("DROP TABLE IF EXISTS DO_Report");
            // The old shape has only three columns, so IsAction and FirstValue are missing until
            // the migration adds them.
            await reports.ExecuteAsync("CREATE TABLE DO_Report (ReportUid varchar primary key not null, ReportName varchar, StatusUid varchar)");
            await reports.ExecuteAsync("INSERT INTO DO_Report VALUES ('R1', 'Old report', '209104F5-FB85-EA11-80F9-0050562E716F')");

            await MigrationManager.Instance.MigrateVersion();

            var columns = (await reports.GetTableInfoAsync(nameof(DO_Report))).Select(c => c.Name).ToList();
            Assert.Contains(nameof(DO_Report.IsAction), columns);
            Assert.Contains(nameof(DO_Report.FirstValue), columns);
            var report = await reports.FindAsync<DO_Report>("R1");
            // The old row must survive the recreation with its name kept and IsAction at its
            // default of false.
            Assert.Equal(("Old report", false), (report.ReportName, report.IsAction));
            Assert.NotNull(await reports.FindAsync<DO_Version>(VersionTracking.CurrentVersion));
        }

        /// <summary>The servers stand-in on a loopback port, the app pointed at it through SMARTCHECK_SERVER_URL.</summary>
        static readonly Lazy<string> server = new Lazy<string>(() =>
        {
            // Port 0 makes the OS choose a free loopback port; the probe is stopped so the server
            // can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Starts once per process, on the first access to server.Value, with no data folder;
            // it is never stopped here. The URL goes into the environment only after the server is
            // up.
            SmartCheckServer.Program.Start(url, null);
            Environment.SetEnvironmentVariable("SMARTCHECK_SERVER_URL", url);
            return url;
        });

        [Fact]
        public async Task ServerConfigs_log_in_to_the_four_servers_and_keep_each_token_apart()
        {
            // Forces the Lazy so the server runs and SMARTCHECK_SERVER_URL is set before any login
            // reads it.
            _ = server.Value;
            // WaitAsync throws a TimeoutException after 60 seconds instead of letting a stuck
            // login hang the run.
            var (results, user) = await LoginModularization.MakeLoginModularizated("inspector", "SmartCheck#2026").WaitAsync(TimeSpan.FromSeconds(60));

            Assert.Equal(new[] { "blueprint", "checklist", "identity", "library" }.Select(s => (s, "correct")),
                results.OrderBy(r => r.Key).Select(r => (r.Key, r.Value)));
            Assert.Equal("B1000000-0000-4000-8000-000000000001", user.UserAuthServicios.UserUid);
            var clients = new Dictionary<string, HttpClient>
            {
                ["blueprint"] = ServerConfig_Blueprint.Instance.HttpClient, ["checklist"] = ServerConfig_Checklist.Instance.HttpClient,
                ["identity"] = ServerConfig_Identity.Instance.HttpClient, ["library"] = ServerConfig_Library.Instance.HttpClient,
            };
            // Four distinct parameters means each server config's client holds a different token.
            Assert.Equal(4, clients.Values.Select(c => c.DefaultRequestHeaders.Authorization.Parameter).Distinct().Count());
            Assert.Equal(clients["library"].DefaultRequestHeaders.Authorization.Parameter, Preferences.Get("libraryToken", null));

            // Each server takes its own client's token and refuses another server's.
            var zones = await clients["blueprint"].GetStringAsync(ServerConfig_Blueprint.Instance.GetCurrentServerUrl() + "/api/zone");
            // GetStringAsync throws on a non-success status, so the refusal must come back as a
            // success response whose body carries "Error".
            var refused = await clients["checklist"].GetStringAsync(ServerConfig_Blueprint.Instance.GetCurrentServerUrl() + "/api/zone");
            Assert.Contains("D1000000-0000-4000-8000-000000000001", zones);
            Assert.Contains("\"Error\"", refused);
        }
    }
}
