/*
 * Runs the deletion phase of a data sync. When DataSyncManager reports that a download process has
 * ended, it regenerates document items and downloads action binaries. It then asks the servers
 * which records of 24 tables were removed and deletes those records from the local sync database.
 * DeleteSyncData sets RequestCount to 24 and queues one request per table, most carrying the
 * newest local ChangedAt of that table. Each success handler decrements the count under
 * RequestSemaphore, and so does the shared error handler, without the semaphore; the call that
 * brings the count to zero runs FinishUpdate. FinishUpdate completes the source that
 * DeleteSyncData awaits and publishes on OnFinishedSyncSubject, and a lost connection during a
 * sync reaches FinishUpdate early. SubscribeToEvents must be called before downloads can start any
 * of this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using weldeLix.Models.Requests;
using weldeLix.Services.DatabaseConnection;
using weldeLix.Services.InternetConnection;
using weldeLix.Services.WebRequests;
using weldeLix.Services.Synchronization;
using weldeLix.Tools;
using SmartCheck.Common;
using SmartCheck.Localization;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Models.VDOs;
using SmartCheck.ServerConfigs;
using Xamarin.Forms;
using SmartCheck.Services.DownloadActBinaries;
using SmartCheck.Services.DownloadFile;

namespace SmartCheck.Services.Syncronization
{
    /// <summary>
    /// The constructor is private and the only instance is built in the static constructor, so all
    /// sync state below, counters and flags included, is shared by the whole process.
    /// </summary>
    public class SyncManagerAppProcces
    {
        public static SyncManagerAppProcces Instance { get; }

        /// <summary>
        /// Number of delete requests from DeleteSyncData that have not called back yet. It is set
        /// to 24 before the first request and decremented once by each success handler and by
        /// OnDeleteSyncRequestError; zero or below lets CheckIsCompletedDeleteSyncData run
        /// FinishUpdate.
        /// </summary>
        private int RequestCount;
        public String deleteQueries = "";

        //Downlads
        private IDisposable OnSyncStar;
        /// <summary>
        /// Handles returned by the two Subscribe calls in SubscribeToEvents, kept so
        /// DisposeEventSubscription can detach both handlers again.
        /// </summary>
        private IDisposable OnSyncEnded;

        /// <summary>
        /// Pushed true by OnStartSync when a download process starts; OnStartSyncObserv exposes the
        /// same stream as a plain observable so subscribers cannot push into it.
        /// </summary>
        public Subject<bool> OnStartSyncSubject = new Subject<bool>();
        /// <summary>
        /// Pushed true on the main thread at the end of FinishUpdate, whether the deletions
        /// completed, OnDownloadedSyncEnded failed, or a lost connection cut the sync short.
        /// </summary>
        public Subject<bool> OnFinishedSyncSubject = new Subject<bool>();

        public IObservable<bool> OnStartSyncObserv => OnStartSyncSubject;
        public IObservable<bool> OnFinishedSyncObserv => OnFinishedSyncSubject;
        
        /// <summary>
        /// Set while connectivity is lost during a running sync. While it is true,
        /// CheckIsCompletedDeleteSyncData does not call FinishUpdate, because the disconnect path
        /// has already called it.
        /// </summary>
        private bool syncCancelation;
        /// <summary>
        /// True from OnStartSync until FinishUpdate resets it; OnConnectivityChanged ignores every
        /// connection change while it is false.
        /// </summary>
        private bool syncStarted;
        /// <summary>
        /// Guards SubscribeToEvents and DisposeEventSubscription, so repeated calls neither
        /// subscribe twice nor dispose handles that were never created.
        /// </summary>
        private bool isListeningToSyncEvents;
        /// <summary>
        /// Created fresh by each DeleteSyncData call and completed by FinishUpdate. DeleteSyncData
        /// awaits its task, so that method returns only after the final callback or a disconnect.
        /// </summary>
        private TaskCompletionSource<bool> onDeleteElementsEnded;

        /// <summary>
        /// Runs once before the type is first used, so the connectivity handler wired in the
        /// constructor is attached a single time for the life of the process.
        /// </summary>
        static SyncManagerAppProcces()
        {
            Instance = new SyncManagerAppProcces();
           
        }
        /// <summary>
        /// Capacity one, so only one success handler at a time decrements RequestCount, runs its
        /// delete and checks for completion. OnDeleteSyncRequestError decrements outside this
        /// semaphore.
        /// </summary>
        private readonly SemaphoreSlim RequestSemaphore = new SemaphoreSlim(1, 1);
        
        /// <summary>
        /// The connectivity handler is attached here rather than in SubscribeToEvents, so it stays
        /// attached even after DisposeEventSubscription.
        /// </summary>
        private SyncManagerAppProcces()
        {
            syncStarted = false;
            syncCancelation = false;
            InternetConnectionManager.Instance.OnConnectionChangedEvent += OnConnectivityChanged;
        }

        /// <summary>
        /// Attaches OnStartSync and OnDownloadedSyncEnded to DataSyncManager's download start and
        /// end streams. Without this call, a finished download does not start the deletion phase.
        /// </summary>
        public void SubscribeToEvents()
        {
            if (!isListeningToSyncEvents)
            {
                isListeningToSyncEvents = true;
                OnSyncStar = DataSyncManager.Instance.OnDownloadProcessStarted.Subscribe(OnStartSync);
                OnSyncEnded = DataSyncManager.Instance.OnDownloadProcessEnded.Subscribe(OnDownloadedSyncEnded);
            }
            
        }
        /// <summary>
        /// Detaches both handlers and clears the flag, so a later SubscribeToEvents call can attach
        /// them again.
        /// </summary>
        public void DisposeEventSubscription()
        {
            if (isListeningToSyncEvents)
            {
                isListeningToSyncEvents = false;
                OnSyncStar.Dispose();
                OnSyncEnded.Dispose();

            }
        }
        
       
        /// <summary>
        /// Marks a sync as running so that connectivity changes begin to matter, clears any stale
        /// cancellation and notifies OnStartSyncObserv subscribers. The SyncProcess argument is not
        /// read.
        /// </summary>
        private void OnStartSync(DataSyncManager.SyncProcess obj)
        {
            syncCancelation = false;
            syncStarted = true;
            OnStartSyncSubject.OnNext(true);
        }

        /// <summary>
        /// Acts only while a sync is running. When the connection is lost mid-sync, syncCancelation
        /// becomes true, the alert is queued and FinishUpdate runs at once. When the connection
        /// returns, syncCancelation becomes false and nothing else happens.
        /// </summary>
        private void OnConnectivityChanged(bool connected)
        {
            if (!syncStarted)
            {
                return;
            }
            // Stores the current state rather than only setting the flag, so a reconnect before
            // FinishUpdate resets the flags clears the cancellation again.
            syncCancelation = !connected;
            if (!connected && syncCancelation)
            {
                // DisplayAlert has to run on the UI thread. BeginInvokeOnMainThread only queues
                // it, so FinishUpdate below does not wait for the user to close the alert.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(
                        AppResources.ResourceManager.GetString("txt_Attention"),
                        AppResources.ResourceManager.GetString("txt_ErrorSyncNoInternet"),
                        AppResources.ResourceManager.GetString("txt_Accept"));
                });
                // Completes the pending DeleteSyncData wait and publishes the finished event now.
                // Requests still in flight keep decrementing RequestCount, but while
                // syncCancelation stays true their completion checks do not call FinishUpdate.
                FinishUpdate();
            }
            
        }

        /// <summary>
        /// async void because it is an Rx subscriber callback. All of its work sits inside the try,
        /// so a failure ends the sync through FinishUpdate instead of escaping the handler. The
        /// order is document items first, then action binaries, then the deletion requests.
        /// </summary>
        private async void OnDownloadedSyncEnded(DataSyncManager.SyncProcess obj)
        {
            try
            {
                // Stored as a local-time string in the current culture's default format, before
                // any of the later steps can fail.
                GlobalKeys.DateLastSync = DateTime.Now.ToString();
                await DownloadFileAndGenerate.GenerateDocumentItem(1);

                // The action list is read once. For each action, the binary records linked to its
                // ReportUid are read from the sync database and downloaded, one action at a time,
                // before any deletion request is sent.
                var lst = DAO_Action.GetAllActionsAux();
                foreach(VDO_Action act in await lst)
                    await DownloadBinaries.DownloadActionBinaries(await DAO_ActionBinary.GetActionsBinaryByReportUid(act.ReportUid, GlobalKeys.SyncDatabase));

                // Waits until RequestCount reaches zero or until a disconnect calls FinishUpdate
                // first.
                await DeleteSyncData();
            }
            catch (Exception ex)
            {
                // Ends the sync so that syncStarted is cleared and OnFinishedSyncObserv still
                // fires; the exception itself is only written to the console.
                FinishUpdate();
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Sends 24 delete-list requests, one per table, and returns true once FinishUpdate
        /// completes onDeleteElementsEnded. Most request bodies hold the newest local ChangedAt of
        /// their table, so the server can list only the removals made since then. Each success
        /// handler deletes the listed rows under RequestSemaphore.
        /// </summary>
        public async Task<bool> DeleteSyncData()
        {
            // Created before any request is queued, so a callback that finishes early already has
            // a source to complete.
            onDeleteElementsEnded = new TaskCompletionSource<bool>();
            // Must equal the number of CreateRequest calls below, one per table. A lower value
            // would finish the sync before every deletion ran, and a higher one would leave the
            // await at the end waiting.
            RequestCount = 24;
            string lastChangedAt = await GetLastChangedAt(typeof(DO_OperatorGroup));

            // Passes the generic handler with T set to DO_OperatorGroup; that handler derives both
            // the table name and the key column from T.
            DelCustomWebRequest<DO_OperatorGroup> operatorGroupRequest = new DelCustomWebRequest<DO_OperatorGroup>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelOperatorGroups,
                lastChangedAt,
                DelOperatorGroupOnOK<DO_OperatorGroup>,
                OnDeleteSyncRequestError);
            // Completion is not judged from this await. DeleteSyncData tracks it only through
            // RequestCount and the callbacks, whatever CreateRequest itself waits for.
            await RequestManager.Instance.CreateRequest(operatorGroupRequest);

            // Each table gets its own ChangedAt body, so a table that has never been filled asks
            // for everything since the fallback moment in GetLastChangedAt.
            lastChangedAt = await GetLastChangedAt(typeof(DO_UnitGroup));

            DelCustomWebRequest<DO_UnitGroup> unitGroupRequest = new DelCustomWebRequest<DO_UnitGroup>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelUnitGroup,
                lastChangedAt,
                DelUnitGroupOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(unitGroupRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_ItemType));

            DelCustomWebRequest<DO_ItemType> itemTypeRequest = new DelCustomWebRequest<DO_ItemType>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelItemType,
                lastChangedAt,
                DelItemTypeOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(itemTypeRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_Status));

            DelCustomWebRequest<DO_Status> statusRequest = new DelCustomWebRequest<DO_Status>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelStatus,
                lastChangedAt,
                DelStatusOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(statusRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_Score));

            DelCustomWebRequest<DO_Score> scoreRequest = new DelCustomWebRequest<DO_Score>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelScore,
                lastChangedAt,
                DelScoreOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(scoreRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_Operator));

            DelCustomWebRequest<DO_Operator> operatorRequest = new DelCustomWebRequest<DO_Operator>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelOperator,
                lastChangedAt,
                DelOperatorOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(operatorRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_Unit));

            DelCustomWebRequest<DO_Unit> unitRequest = new DelCustomWebRequest<DO_Unit>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelUnit,
                lastChangedAt,
                DelUnitOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(unitRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_ItemStyle));

            DelCustomWebRequest<DO_ItemStyle> itemStyleRequest = new DelCustomWebRequest<DO_ItemStyle>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelItemStyle,
                lastChangedAt,
                DelItemStyleOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(itemStyleRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_QuestionOption));

            DelCustomWebRequest<DO_QuestionOption> questionOptionRequest = new DelCustomWebRequest<DO_QuestionOption>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelQuestionOption,
                lastChangedAt,
                DelQuestionOptionOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(questionOptionRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_QuestionGroup));

            DelCustomWebRequest<DO_QuestionGroup> questionGroupRequest = new DelCustomWebRequest<DO_QuestionGroup>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelQuestionGroup,
                lastChangedAt,
                DelQuestionGroupOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(questionGroupRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_QuestionGroupOption));

            DelCustomWebRequest<DO_QuestionGroupOption> questionGroupOptionRequest = new DelCustomWebRequest<DO_QuestionGroupOption>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelQuestionGroupOption,
                lastChangedAt,
                DelQuestionGroupOptionOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(questionGroupOptionRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_Binary));

            // Binaries are listed by the library server rather than the checklist server, but they
            // still use the ChangedAt filter read from DO_Binary.
            DelCustomWebRequest<DO_Binary> binaryRequest = new DelCustomWebRequest<DO_Binary>(
                ServerConfig_Library.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Library.Instance.GetCurrentServerUrl() +
                ServerConfig_Library.Instance.GetDelBinaries,
                lastChangedAt,
                DelBinaryOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(binaryRequest);

            // The zone request sends an empty JSON object instead of a ChangedAt filter, because
            // DelZoneOnOK treats the response as the complete set of zones to keep.
            string allZones = "{}";
            DelCustomWebRequest<DO_Zone> zoneRequest = new DelCustomWebRequest<DO_Zone>(
                    ServerConfig_Blueprint.Instance.HttpClient,
                    HttpMethod.Get,
                    ServerConfig_Blueprint.Instance.GetCurrentServerUrl() +
                    ServerConfig_Blueprint.Instance.GetAllZones,
                    allZones,
                    DelZoneOnOK,
                    OnDeleteSyncRequestError);
                await RequestManager.Instance.CreateRequest(zoneRequest);

            // Templates go to DelTemplateOnOK, which may defer a template instead of deleting it.
            lastChangedAt = await GetLastChangedAt(typeof(DO_Template));

            DelCustomWebRequest<DO_Template> templateRequest = new DelCustomWebRequest<DO_Template>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelTemplate,
                lastChangedAt,
                DelTemplateOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(templateRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_TemplateZone));

            DelCustomWebRequest<DO_TemplateZone> templateZoneRequest = new DelCustomWebRequest<DO_TemplateZone>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelTemplateZone,
                lastChangedAt,
                DelTemplateZoneOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(templateZoneRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_TemplateBinary));

            DelCustomWebRequest<DO_TemplateBinary> templateBinaryRequest = new DelCustomWebRequest<DO_TemplateBinary>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelTemplateBinary,
                lastChangedAt,
                DelTemplateBinaryOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(templateBinaryRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_TemplateItem));

            DelCustomWebRequest<DO_TemplateItem> templateItemRequest = new DelCustomWebRequest<DO_TemplateItem>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelTemplateItem,
                lastChangedAt,
                DelTemplateItemOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(templateItemRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_TemplateHeaderItem));

            DelCustomWebRequest<DO_TemplateHeaderItem> templateHeaderItemRequest = new DelCustomWebRequest<DO_TemplateHeaderItem>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelTemplateHeaderItem,
                lastChangedAt,
                DelTemplateHeaderItemOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(templateHeaderItemRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_ItemBinary));
            DelCustomWebRequest<DO_ItemBinary> itemBinaryRequest = new DelCustomWebRequest<DO_ItemBinary>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelItemBinary,
                lastChangedAt,
                DelItemBinaryOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(itemBinaryRequest);


            // Callbacks may arrive in any order relative to the order of the requests.
            // RequestSemaphore serializes the success handlers, not their sequence.
            lastChangedAt = await GetLastChangedAt(typeof(DO_Item));

            DelCustomWebRequest<DO_Item> itemRequest = new DelCustomWebRequest<DO_Item>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelItem,
                lastChangedAt,
                DelItemOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(itemRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_Report));

            DelCustomWebRequest<DO_Report> reportRequest = new DelCustomWebRequest<DO_Report>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelReport,
                lastChangedAt,
                DelReportOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(reportRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_ReportHeaderItem));

            DelCustomWebRequest<DO_ReportHeaderItem> reportHeaderItemRequest = new DelCustomWebRequest<DO_ReportHeaderItem>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelReportHeaderItem,
                lastChangedAt,
                DelReportHeaderItemOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(reportHeaderItemRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_ReportItem));
            DelCustomWebRequest<DO_ReportItem> reportItemRequest = new DelCustomWebRequest<DO_ReportItem>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelReportItem,
                lastChangedAt,
                DelReportItemOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(reportItemRequest);

            lastChangedAt = await GetLastChangedAt(typeof(DO_ReportBinary));
            DelCustomWebRequest<DO_ReportBinary> reportBinaryRequest = new DelCustomWebRequest<DO_ReportBinary>(
                ServerConfig_Checklist.Instance.HttpClient,
                HttpMethod.Get,
                ServerConfig_Checklist.Instance.GetCurrentServerUrl() +
                ServerConfig_Checklist.Instance.GetDelReportBinaries,
                lastChangedAt,
                DelReportBinaryOnOK,
                OnDeleteSyncRequestError);
            await RequestManager.Instance.CreateRequest(reportBinaryRequest);

            // Completes when FinishUpdate sets the result: normally on the decrement that brings
            // RequestCount from 24 to zero, or earlier through a disconnect.
            await onDeleteElementsEnded.Task;;
            return true;
        }

        /// <summary>
        /// Each of the per-table success handlers in this class follows this pattern. It takes
        /// RequestSemaphore, decrements RequestCount, builds a quoted, comma-separated uid list
        /// from the response and runs one DELETE … IN (…) statement. The finally block checks for
        /// completion and releases the semaphore even when the delete throws, so a failing table
        /// still counts toward the 24.
        /// </summary>
        private async Task DelReportItemOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_ReportItem> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            //Add downloaded elements
            var uidToDeleteReport = "";
            foreach (var element in requestResult)
            {
                // Single quotes inside a uid are doubled so that the value stays one SQL literal:
                // a uid ab'c becomes 'ab''c',. A null uid yields '', because concatenating null
                // adds nothing.
                uidToDeleteReport += "'" + element.ReportItemUid?.Replace("'", "''") + "',";
            }

            // Drops only the trailing comma, so two uids a and b end up as 'a','b'. An empty
            // response leaves the list empty.
            uidToDeleteReport = uidToDeleteReport.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_ReportItem WHERE ReportItemUid IN ({uidToDeleteReport})");
            }
            finally
            {
                // Runs before Release, so the completion test sees this handler's own decrement
                // with no other success handler running in between.
                CheckIsCompletedDeleteSyncData();

                //Release the semaphore to let others do work
                RequestSemaphore.Release();
            }
        }
        
       

        /// <summary>
        /// Same pattern for DO_ReportBinary. Only the database rows are removed here; no file is
        /// touched by this handler.
        /// </summary>
        private async Task DelReportBinaryOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_ReportBinary> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            //Add downloaded elements
            var uidToDelete = "";
            foreach (var element in requestResult)
            {
                // Same quoting as in DelReportItemOnOK, applied to ReportBinaryUid.
                uidToDelete += "'" + element.ReportBinaryUid?.Replace("'", "''") + "',";
            }

            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_ReportBinary WHERE ReportBinaryUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                //Release the semaphore to let others do work
                RequestSemaphore.Release();
            }
        }
        
        /// <summary>
        /// Deletes the report header rows the server listed. It shares RequestCount with every
        /// other handler, so only CheckIsCompletedDeleteSyncData can tell whether this was the last
        /// callback.
        /// </summary>
        private async Task DelReportHeaderItemOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_ReportHeaderItem> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            //Add downloaded elements
            var uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'"+element.ReportHeaderItemUid?.Replace("'", "''") + "',";
            }

            uidToDelete = uidToDelete.TrimEnd(',');

            // The whole list goes into one statement, so all uids from this response are removed
            // by a single DELETE.
            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_ReportHeaderItem WHERE ReportHeaderItemUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                //Release the semaphore to let others do work
                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Removes DO_Report rows by ReportUid. Report items, header items and binaries have their
        /// own requests in DeleteSyncData.
        /// </summary>
        private async Task DelReportOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_Report> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            //Add downloaded elements
            var uidToDelete = "";
            foreach (var element in requestResult)
            {
                // For example, response uids r1 and r2 build 'r1','r2', before the trailing comma
                // is trimmed.
                uidToDelete += "'" + element.ReportUid?.Replace("'", "''") + "',";
            }

            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_Report WHERE ReportUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                //Release the semaphore to let others do work
                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Same pattern for DO_Item, keyed by ItemUid.
        /// </summary>
        private async Task DelItemOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_Item> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'"+element.ItemUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            // If ExecuteAsync throws, the finally block still checks for completion and releases
            // the semaphore, and the exception then propagates out of this task.
            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_Item WHERE ItemUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Same pattern for DO_ItemBinary, keyed by ItemBinaryUid.
        /// </summary>
        private async Task DelItemBinaryOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_ItemBinary> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'" + element.ItemBinaryUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_ItemBinary WHERE ItemBinaryUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Same pattern for DO_TemplateHeaderItem. These rows are removed independently of whether
        /// DelTemplateOnOK deferred their template.
        /// </summary>
        private async Task DelTemplateHeaderItemOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_TemplateHeaderItem> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'" + element.TemplateHeaderItemUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_TemplateHeaderItem WHERE TemplateHeaderItemUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Same pattern for DO_TemplateItem, keyed by TemplateItemUid.
        /// </summary>
        private async Task DelTemplateItemOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_TemplateItem> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'" + element.TemplateItemUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_TemplateItem WHERE TemplateItemUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }
        /// <summary>
        /// Same pattern for DO_TemplateBinary, keyed by TemplateBinaryUid.
        /// </summary>
        private async Task DelTemplateBinaryOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_TemplateBinary> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'" + element.TemplateBinaryUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_TemplateBinary WHERE TemplateBinaryUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Same pattern for DO_TemplateZone, keyed by TemplateZoneUid.
        /// </summary>
        private async Task DelTemplateZoneOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_TemplateZone> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'"+element.TemplateZoneUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_TemplateZone WHERE TemplateZoneUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }
        
        /// <summary>
        /// Unlike the other handlers, this one does not delete templates directly. For each
        /// template in the response, it asks DAO_Report whether deletion may go ahead and loads the
        /// local template. Templates that may go are collected; the others are recorded in
        /// TemplatesPendingToDelete together with their status. The collected uids are then passed
        /// to DeleteTemplateDataService along with the subset whose status matches one fixed
        /// StatusUid.
        /// </summary>
        private async Task DelTemplateOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_Template> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uids = "";
            string uidsFromChildrenCanRemoveByState = "";

            // Ensures that the pending table exists before any InsertOrReplaceAsync call below.
            await GlobalKeys.SyncDatabase.CreateTableAsync<TemplatesPendingToDelete>();

            requestResult.Reset();
            //CANCELAR BORRADO
            foreach(var template in requestResult)
            {
                // A true result puts the template in the delete list; a false result defers it.
                bool canDeleteTemplate = await DAO_Report.CheckIfTemplateHasReportInCourse(template.TemplateUid);
                // Loaded for its StatusUid. If the template is not stored locally this is null,
                // and the uid appended below becomes an empty literal ''.
                DO_Template _template = await DAO_Template.GetTemplateByUID(template.TemplateUid);
                if(canDeleteTemplate)
                {
                    uids += "'" + _template?.TemplateUid + "',";
                    // Templates with this one StatusUid are also added to a second list, so the
                    // delete service receives every deletable uid plus the subset that is in that
                    // state.
                    if(_template != null && _template.StatusUid.Equals("6EEFB93A-EB74-EA11-80F9-0050562E716F"))
                        uidsFromChildrenCanRemoveByState += "'" + _template?.TemplateUid + "',";
                }
                else
                {
                    // Stores the uid and status of a template that cannot be deleted now. Whether
                    // an existing row is replaced depends on the keys of TemplatesPendingToDelete.
                    await GlobalKeys.SyncDatabase.InsertOrReplaceAsync(new TemplatesPendingToDelete() { ToDeleteTemplateUid = _template?.TemplateUid, StateTemplate = _template?.StatusUid });
                }
            }
            
            uids = uids.TrimEnd(',');
            // Skips the service call when no template may be deleted, so a response where every
            // template is deferred deletes nothing here.
            if (!string.IsNullOrEmpty(uids))
            {
                await DeleteDataFromDB.DeleteTemplateDataService.DeleteDataFromTemplateUID(uids, uidsFromChildrenCanRemoveByState);
            }
            
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                //Release the semaphore to let others do work
                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Keeps only the zones that the server returned. Any local zone whose ZoneUid is missing
        /// from the response is deleted, and an empty response empties DO_Zone entirely.
        /// </summary>
        private async Task DelZoneOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_Zone> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            List<DO_Zone> currentZonesActive = new List<DO_Zone>();

            /***************************************************************************************************
            * Recorrer lista y recopilar todas los campus que llegaron del backend, los que llegaron son los que
            * se dejarán en la bd, el resto se elimina porque significa que fueron dados de baja por admin
            ***************************************************************************************************/
            foreach(DO_Zone zone in requestResult)
            {
                currentZonesActive.Add(zone);
            }
            // For example, with local zones A, B and C and a response of A and C, uids becomes 'B'
            // after trimming, so only B is deleted. When every local zone appears in the response,
            // an empty string is passed to DelZoneByUIDs.
            if(currentZonesActive.Count > 0)
            {
                List<DO_Zone> dbZones = await DAO_Zone.GetAllZones();
                string uids = "";

                foreach(DO_Zone dbZone in dbZones)
                {
                    // Runs a linear search for each local zone, so the cost grows with local zones
                    // times returned zones. The ZoneUid comparison is ordinal and case-sensitive.
                    if(currentZonesActive.Where(currentActiveZone => currentActiveZone.ZoneUid.Equals(dbZone.ZoneUid)).Count() == 0)
                        uids += "'" + dbZone.ZoneUid + "',";
                }

                uids = uids.TrimEnd(',');

                await DAO_Zone.DelZoneByUIDs(uids);
            }
            else
                await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_Zone ");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                //Release the semaphore to let others do work
                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Removes DO_Binary rows listed by the library server request, keyed by BinaryUid.
        /// </summary>
        private async Task DelBinaryOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_Binary> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            //Add downloaded elements
            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'" + element.BinaryUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_Binary WHERE BinaryUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                //Release the semaphore to let others do work
                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Same pattern for DO_QuestionGroupOption, keyed by QuestionGroupOptionUid.
        /// </summary>
        private async Task DelQuestionGroupOptionOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_QuestionGroupOption> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'" + element.QuestionGroupOptionUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_QuestionGroupOption WHERE QuestionGroupOptionUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }
        
        /// <summary>
        /// Same pattern for DO_QuestionGroup, keyed by QuestionGroupUid.
        /// </summary>
        private async Task DelQuestionGroupOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_QuestionGroup> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            //Add downloaded elements
            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'" + element.QuestionGroupUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_QuestionGroup WHERE QuestionGroupUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }
                    
        /// <summary>
        /// Same pattern for DO_QuestionOption, keyed by QuestionOptionUid.
        /// </summary>
        private async Task DelQuestionOptionOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_QuestionOption> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'" + element.QuestionOptionUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_QuestionOption WHERE QuestionOptionUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }
        
        /// <summary>
        /// Same pattern for DO_ItemStyle, keyed by ItemStyleUid.
        /// </summary>
        private async Task DelItemStyleOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_ItemStyle> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'"+element.ItemStyleUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_ItemStyle WHERE ItemStyleUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Same pattern for DO_Unit, keyed by UnitUid.
        /// </summary>
        private async Task DelUnitOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_Unit> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'"+element.UnitUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_Unit WHERE UnitUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Same pattern for DO_Operator, keyed by OperatorUid.
        /// </summary>
        private async Task DelOperatorOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_Operator> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'"+element.OperatorUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_Operator WHERE OperatorUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Same pattern for DO_Score, keyed by ScoreUid.
        /// </summary>
        private async Task DelScoreOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_Score> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'"+element.ScoreUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_Score WHERE ScoreUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Same pattern for DO_Status, keyed by StatusUid.
        /// </summary>
        private async Task DelStatusOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_Status> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'"+element.StatusUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_Status WHERE StatusUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }
        /// <summary>
        /// Same pattern for DO_ItemType, keyed by ItemTypeUid.
        /// </summary>
        private async Task DelItemTypeOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_ItemType> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                uidToDelete += "'"+element.ItemTypeUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_ItemType WHERE ItemTypeUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }
        /// <summary>
        /// Same pattern for DO_UnitGroup, keyed by UnitGroupUid.
        /// </summary>
        private async Task DelUnitGroupOnOK(IWebRequestData requestExecuted, JsonEnumerable<DO_UnitGroup> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            //Control the request
            RequestCount--;

            string uidToDelete = "";
            foreach (var element in requestResult)
            {
                
                uidToDelete += "'"+element.UnitGroupUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');

            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM DO_UnitGroup WHERE UnitGroupUid IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Generic form of the handler. The table name is typeof(T).Name, and the key column is the
        /// part of T's full name after its last underscore plus Uid. For T set to DO_OperatorGroup,
        /// the full name ends in DO_OperatorGroup, so the last split part is OperatorGroup and the
        /// statement becomes DELETE FROM DO_OperatorGroup WHERE OperatorGroupUid IN (…).
        /// </summary>
        private async Task DelOperatorGroupOnOK<T>(IWebRequestData requestExecuted, JsonEnumerable<T> requestResult)
        {
            //Wait until this method ends
            await RequestSemaphore.WaitAsync();
            try
            {
            var arrayTypeNameString = typeof(T).ToString().Split("_");
            String _uidString = arrayTypeNameString[arrayTypeNameString.Length - 1] +"Uid";

            //Control the request
            RequestCount--;

            string uidToDelete = "";
            // The elements are read as DO_OperatorGroup whatever T is. This matches the only call,
            // which uses T set to DO_OperatorGroup; any other T would need a matching cast and uid
            // property.
            foreach (var element in (IEnumerable<DO_OperatorGroup>)requestResult)
            {
                uidToDelete += "'" + element.OperatorGroupUid?.Replace("'", "''") + "',";
            }
            uidToDelete = uidToDelete.TrimEnd(',');
            await GlobalKeys.SyncDatabase.ExecuteAsync($"DELETE FROM {typeof(T).Name} WHERE {_uidString} IN ({uidToDelete})");
            }
            finally
            {
                CheckIsCompletedDeleteSyncData();

                RequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Failure callback shared by all 24 requests. It counts the failed request as done so that
        /// the total can still reach zero, but it deletes nothing and runs without
        /// RequestSemaphore. The error type, the request and the message are not read.
        /// </summary>
        private Task OnDeleteSyncRequestError(RequestErrorType requestErrorType, IWebRequestData requestExecuted, string errorGiven)
        {
            RequestCount--;
            CheckIsCompletedDeleteSyncData();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Public, so other code can trigger the check as well. It finishes the sync only when no
        /// requests remain and no disconnect has cancelled it; using &lt;= 0 means that extra
        /// decrements still finish the sync instead of skipping past zero.
        /// </summary>
        public void CheckIsCompletedDeleteSyncData()
        {
            if (RequestCount <= 0 && !syncCancelation)
            {
                FinishUpdate();
            }
        }

        /// <summary>
        /// async void, so callers do not wait for it. It completes the DeleteSyncData wait, reloads
        /// the selected zone by uid (an empty string when none is selected) so that the zone
        /// reflects any deletion, resets the sync flags and publishes the finished event.
        /// </summary>
        private async void FinishUpdate(){
            // The null-conditional call does nothing when no DeleteSyncData is pending. Clearing
            // the field afterwards makes a second FinishUpdate skip SetResult, which would throw
            // on a source that is already completed.
            onDeleteElementsEnded?.SetResult(true);
            onDeleteElementsEnded = null;
            //Actualiza la zona seleccionada
            Shared.Instance.ZoneSelected = await DAO_Zone.GetZoneByUID(Shared.Instance.ZoneSelected?.ZoneUid ?? string.Empty);
            // The flags are reset only after the zone reload has completed, so connectivity
            // changes during that await are still handled as part of the running sync.
            syncStarted = false;
            syncCancelation = false;
            // Subscribers receive the event on the UI thread, and FinishUpdate awaits the dispatch
            // of that push.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                OnFinishedSyncSubject.OnNext(true);
            });
        }

        /// <summary>
        /// Builds the JSON body for a delete request from the newest ChangedAt in the table named
        /// after masterType. For an empty table, MAX returns null and the body carries the fixed
        /// fallback moment formatted as yyyy-MM-dd HH:mm:ss.fff. The read goes through
        /// DatabaseManager with GlobalKeys.DBName rather than through GlobalKeys.SyncDatabase,
        /// which the handlers use.
        /// </summary>
        private async Task<string> GetLastChangedAt(Type masterType)
        {
            DateTime changedAtDate = new DateTime(1800, 1, 1);
            // Invariant culture keeps the separators fixed whatever the device language is.
            string changedAtResult = changedAtDate.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
            // The table name is concatenated from the type name, so masterType must have a table
            // of the same name with a ChangedAt column.
            string lastChangedAt = await DatabaseManager.GetDBConnection(GlobalKeys.DBName, false).ExecuteScalarAsync<string>("SELECT MAX(ChangedAt) FROM " + masterType.Name);

            if (string.IsNullOrWhiteSpace(lastChangedAt))
                return "{ \"ChangedAt\": \"" + changedAtResult.ToString() + "\"}";

            // A parsed value without zone information is treated as local time by ToUniversalTime:
            // on a device at UTC+2, a stored 10:00:00.000 is sent as 08:00:00.000. A value that
            // does not parse falls through to the fallback.
            if (DateTime.TryParse(lastChangedAt, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime lastChangedAtDate))
                return "{ \"ChangedAt\": \"" + lastChangedAtDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + "\"}";

            return "{ \"ChangedAt\": \"" + changedAtResult.ToString() + "\"}";
        }

        /// <summary>
        /// Request type used for every delete list. It only fills properties inherited from
        /// PerformanceListWebRequest and adds no behaviour of its own.
        /// </summary>
        public class DelCustomWebRequest<T> : PerformanceListWebRequest<T>
        {
            public DelCustomWebRequest(
                HttpClient httpClient,
                HttpMethod httpMethod,
                string url,
                string json,
                OnDone<JsonEnumerable<T>> onOk = null,
                OnError onError = null)
            {
                this.HttpClient = httpClient;
                this.HttpMethod = httpMethod;
                this.URL = url;
                this.JSON = json;

                // A new GUID for each request gives every instance its own ID, even when two
                // requests share a URL.
                this.ID = Guid.NewGuid().ToString();

                // Both callbacks default to null, but DeleteSyncData passes both for every one of
                // its requests.
                this.OnOK = onOk;
                this.OnFailed = onError;
            }
        }
    }
}
