/*
 * Drives the sync manager singleton against a loopback HTTP server and a SQLite file. Master types
 * (countries, then cities, whose count is requested first) and sync types (reports, then lines)
 * are configured once through the fluent builder. Tests start downloads and await the manager's
 * observables for start, end, counts and failed retries. In the server log '>' marks a request
 * received and '<' a reply sent, which shows the blocking order, and LastBody shows what each JSON
 * function sent. The static fail flags switch the city endpoints to 500 for the failure tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using SQLite;
using weldeLix.Models.Requests;
using weldeLix.Services.DatabaseConnection;
using weldeLix.Services.Synchronization;
using weldeLix.Tools;
using Xunit;
using static weldeLix.Services.Synchronization.DataSyncManager;

namespace SmartCheck.Tests.WeldeLix
{
    /// <summary>
    /// Minimal SQLite row types whose string primary keys are the Code or Uid fields the server
    /// sends.
    /// </summary>
    public class WlCountry { [PrimaryKey] public string Code { get; set; } public string Name { get; set; } }
    public class WlCity { [PrimaryKey] public string Code { get; set; } public string CountryCode { get; set; } }
    public class WlReport { [PrimaryKey] public string Uid { get; set; } public DateTime ChangedAt { get; set; } }
    public class WlReportLine { [PrimaryKey] public string Uid { get; set; } public string ReportUid { get; set; } }

    public class DataSyncManagerTests
    {
        /// <summary>
        /// Every DatabaseManager call here, and the query inside the report JSON function, names
        /// this same file.
        /// </summary>
        const string Db = "sync-tests.db";
        /// <summary>
        /// Static so the server handler, created once, sees each test's setting; the tests clear
        /// them in finally so the others get 200 answers.
        /// </summary>
        static bool failCity, failCount;
        static readonly LoopbackServer server = new LoopbackServer(async (path, body) =>
        {
            switch (path)
            {
                case "masters/country":
                    // The delay keeps the country request in flight, so a city request sent
                    // without waiting would appear in the log before the country reply.
                    await Task.Delay(200);
                    return (200, "[{\"Code\":\"ES\",\"Name\":\"Spain\"},{\"Code\":\"FR\",\"Name\":\"France\"}]");
                case "masters/city/count":
                    return failCount ? (500, "down") : (200, "{\"Total\":3}");
                case "masters/city":
                    return failCity ? (500, "down") : (200, "[{\"Code\":\"MAD\",\"CountryCode\":\"ES\"},{\"Code\":\"BCN\",\"CountryCode\":\"ES\"},{\"Code\":\"PAR\",\"CountryCode\":\"FR\"}]");
                case "sync/report":
                    // Only a body carrying the fallback watermark gets the two reports; any later
                    // watermark gets an empty list, so a second sync adds nothing.
                    return (200, body.Contains("1800-01-01")
                        ? "[{\"Uid\":\"r1\",\"ChangedAt\":\"2025-01-01T10:00:00\"},{\"Uid\":\"r2\",\"ChangedAt\":\"2025-02-01T10:00:00\"}]"
                        : "[]");
                case "sync/line":
                    return (200, "[{\"Uid\":\"l1\",\"ReportUid\":\"r1\"}]");
                default:
                    return (404, "");
            }
        });

        /// <summary>
        /// Lazy makes the configuration and Build run once per process even though every test
        /// awaits it, since all tests share the one manager Instance.
        /// </summary>
        static readonly Lazy<Task> configured = new Lazy<Task>(() =>
        {
            TestPlatform.Init();
            var http = new HttpClient();
            return ConfigureSync().UsingDatabase(Db)
                .WithMasterTypes()
                    .AddMasterType<WlCountry, SyncWebRequest<WlCountry>>(ConfigMasterType<WlCountry>()
                        .UsingMasterHTTPClientFunction(http)
                        .UsingMasterCustomURL(server.Url + "masters/country")
                        .Create())
                    .AddMasterType<WlCity, SyncWebRequest<WlCity>>(ConfigMasterType<WlCity>()
                        .UsingMasterHTTPClientFunction(http)
                        .UsingMasterCustomURL(server.Url + "masters/city")
                        .BlockedByTypes(typeof(WlCountry))
                        .UsingCountCustomURL(server.Url + "masters/city/count")
                        .WithMaxRetry(2)
                        .Create())
                .EndMasterConfig()
                .WithSyncTypes()
                    .AddSyncType<WlReport, SyncWebRequest<WlReport>>(ConfigSyncType<WlReport>()
                        .UsingHTTPClientFunction(http)
                        .UsingCustomURL(server.Url + "sync/report")
                        .UsingJsonFunction(async () => "{\"ChangedAt\":\"" + (await DatabaseManager.GetQueryResult(Db, "SELECT MAX(ChangedAt) FROM WlReport") ?? "1800-01-01") + "\"}")
                        .Create())
                    .AddSyncType<WlReportLine, SyncWebRequest<WlReportLine>>(ConfigSyncType<WlReportLine>()
                        .UsingHTTPClientFunction(http)
                        .UsingCustomURL(server.Url + "sync/line")
                        .BlockedByTypes(typeof(WlReport))
                        .OnOkExecute(async (request, lines) => await DatabaseManager.InsertBulkAsync(Db, lines.Select(l => new WlReportLine { Uid = l.Uid + "-custom", ReportUid = l.ReportUid })))
                        .Create())
                .EndSyncConfig()
                .Build();
        });

        /// <summary>
        /// The subscription starts when the task is created, so callers create it before starting
        /// the process to catch the event; after 20 seconds it fails with a timeout instead of
        /// hanging.
        /// </summary>
        static Task<T> Next<T>(IObservable<T> events, Func<T, bool> match) =>
            events.FirstAsync(match).ToTask().WaitAsync(TimeSpan.FromSeconds(20));

        static Task<SyncProcess> Ended(SyncProcess process) => Next(Instance.OnDownloadProcessEnded, p => p == process);

        static List<string> Log() => server.Log.ToList();

        /// <summary>
        /// Passes only when the reply to first is logged and comes before the request for then; on
        /// failure the whole log is shown.
        /// </summary>
        static void AssertAnsweredBeforeAsked(string first, string then) =>
            Assert.True(Log().IndexOf("<" + first) >= 0 && Log().IndexOf("<" + first) < Log().IndexOf(">" + then), string.Join(" ", Log()));

        static Task<int> Count<T>() where T : new() => DatabaseManager.GetAsyncTableQuery<T>(Db).CountAsync();

        [Fact]
        public async Task MastersThenSyncTypesGoIntoSqliteInBlockingOrder()
        {
            await configured.Value;
            var downloaded = new List<(Type, int)>();
            var counts = new List<(Type, int)>();
            using var s1 = Instance.OnTypeDownloaded.Subscribe(downloaded.Add);
            using var s2 = Instance.OnCountExecuted.Subscribe(counts.Add);

            for (int run = 0; run < 2; run++)   // the second run in the same process waits for its blockers again
            {
                server.Log.Clear();
                var started = Next(Instance.OnDownloadProcessStarted, p => p == SyncProcess.Masters);
                var ended = Ended(SyncProcess.Masters);
                // The error code comes back from the start call, and the end of the download is
                // awaited separately through OnDownloadProcessEnded.
                Assert.Equal(SyncError.None, await Instance.StartMasterDownload());
                await started;
                await ended;
                AssertAnsweredBeforeAsked("masters/country", "masters/city/count");
                AssertAnsweredBeforeAsked("masters/city/count", "masters/city");
            }
            // After two runs the tables hold 2 and 3 rows, the sizes of a single server answer.
            Assert.Equal((2, 3), (await Count<WlCountry>(), await Count<WlCity>()));
            // OnCountExecuted reports the total read from the count endpoint, 3 for cities.
            Assert.Contains((typeof(WlCity), 3), counts);
            Assert.Contains((typeof(WlCountry), 2), downloaded);

            var syncEnded = Ended(SyncProcess.Sync);
            Assert.Equal(SyncError.None, await Instance.StartManualSync());
            await syncEnded;
            AssertAnsweredBeforeAsked("sync/report", "sync/line");
            // With no reports stored yet, the first sync sends the fallback watermark.
            Assert.Contains("1800-01-01", server.LastBody["sync/report"]);
            Assert.Equal(2, await Count<WlReport>());
            Assert.Equal("l1-custom", Assert.Single(await DatabaseManager.GetAllAsync<WlReportLine>(Db)).Uid);

            syncEnded = Ended(SyncProcess.Sync);
            await Instance.StartManualSync();
            await syncEnded;
            // The second sync sends the later of the two stored ChangedAt values as its watermark.
            Assert.Contains("2025-02-01T10:00:00", server.LastBody["sync/report"]);

            // CleanMasterTables empties only master tables: countries and cities drop to zero
            // while the two reports stay.
            await Instance.CleanMasterTables();
            Assert.Equal((0, 0, 2), (await Count<WlCountry>(), await Count<WlCity>(), await Count<WlReport>()));
        }

        [Fact]
        public async Task FailingMasterIsRetriedUpToItsMaxRetryAndDontRetryEndsTheDownload()
        {
            await configured.Value;
            server.Log.Clear();
            failCity = true;
            try
            {
                // Both waits are set up before the download starts so that neither event is
                // missed.
                var failed = Next(Instance.OnTypeRetriesFailed, _ => true);
                var ended = Ended(SyncProcess.Masters);
                await Instance.StartMasterDownload();
                // The failure event carries the process, the type and its retry count, 2, matching
                // WithMaxRetry.
                Assert.Equal((SyncProcess.Masters, typeof(WlCity), 2), await failed);
                // Three city list requests: the first attempt plus two retries.
                Assert.Equal(3, Log().Count(l => l == ">masters/city"));
                // The download ends only after the failed type is given up on through
                // DontRetryFailedMasterType.
                await Instance.DontRetryFailedMasterType(typeof(WlCity));
                await ended;
            }
            finally { failCity = false; }
        }

        [Fact]
        public async Task FailingCountIsNotResentAndDontRetryDropsItsMaster()
        {
            await configured.Value;
            server.Log.Clear();
            failCount = true;
            try
            {
                var failed = Next(Instance.OnTypeRetriesFailed, _ => true);
                var ended = Ended(SyncProcess.Masters);
                await Instance.StartMasterDownload();
                // A failed count is reported under the Counts process with 0 retries, so counts
                // are not resent.
                Assert.Equal((SyncProcess.Counts, typeof(WlCity), 0), await failed);
                await Instance.DontRetryFailedMasterType(typeof(WlCity));
                await ended;
                Assert.Equal(1, Log().Count(l => l == ">masters/city/count"));
                // Once the count is dropped, the city list is never requested.
                Assert.DoesNotContain(">masters/city", Log());
            }
            finally { failCount = false; }
        }
    }
}
