/*
 * Runs web requests through a TPL Dataflow pipeline that holds each request back until the
 * requests it depends on have succeeded, then sends it, parses the response and reports the
 * result. A request enters through MakeRequest. EnqueueRequest marks it Waiting or Blocked.
 * Waiting requests are sent over HTTP when there is internet access, or parked in offlineDropped
 * until the connection returns. Successful responses are parsed, recorded as executed in a SQLite
 * table, and broadcast both to the success callback and to UnlockRequests, which feeds freed
 * dependents back into the entry block. Each request's RequestSemaphore orders status changes
 * between execution and cancellation.
 */
using weldeLix.Models.Requests;
using weldeLix.Services.DatabaseConnection;
using weldeLix.Services.InternetConnection;
using weldeLix.Services.Logger;
using weldeLix.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace weldeLix.Services.WebRequests
{
    public class HttpClientRequestExecutor
    {
        /// <summary>
        /// SQLite file holding the ids of requests that completed successfully; it is emptied in
        /// the constructor, so executed history lasts only for the life of one instance.
        /// </summary>
        private const string ExecutedRequestsDatabase = "ExecutedRequests.db";

        /// <summary>
        /// Dictionary of current request that are being executed in the pipes, or that are ready to get executed. RequestDictBlocked contains requests that are not to be executed yet because they are blocked by other requests
        /// </summary>
        public ConcurrentDictionary<string, IWebRequestData> RequestDict { get; private set; }

        /// <summary>
        /// Dictionary of current request that are not to be executed yet because they are blocked by other requests
        /// </summary>
        public ConcurrentDictionary<string, IWebRequestData> RequestDictBlocked { get; private set; }

        //Pipes and blocks
        /// <summary>
        /// Block that starts chain data
        /// </summary>
        protected TransformBlock<IWebRequestData, IWebRequestData> sendRequests;

        /// <summary>
        /// To check changes in connection
        /// </summary>
        protected bool connected;

        /// <summary>
        /// Database access
        /// </summary>
        protected readonly SQLite.SQLiteAsyncConnection databaseConnection;

        /// <summary>
        /// Requests that were ready to execute but were dropped because there was no internet access
        /// </summary>
        private readonly ConcurrentDictionary<string, IWebRequestData> offlineDropped = new ConcurrentDictionary<string, IWebRequestData>();

        /// <summary>
        /// Orders the executed history lookup against the unlock of blocked requests
        /// </summary>
        private readonly System.Threading.SemaphoreSlim executedLock = new System.Threading.SemaphoreSlim(1, 1);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parallelPool"></param>
        public HttpClientRequestExecutor(int parallelPool = 10)
        {
            RequestDict = new ConcurrentDictionary<string, IWebRequestData>();

            RequestDictBlocked = new ConcurrentDictionary<string, IWebRequestData>();

            databaseConnection = DatabaseManager.GetDBConnection(ExecutedRequestsDatabase, false);
            // Table creation and the wipe below run synchronously, so the constructor blocks until
            // the database is ready.
            databaseConnection.CreateTableAsync<ExecutedWebRequest>().GetAwaiter().GetResult();

            // Clearing every ExecutedWebRequest row means a dependent enqueued later waits for its
            // blockers to run again rather than matching a record left from an earlier instance.
            databaseConnection.DeleteAllAsync<ExecutedWebRequest>().GetAwaiter().GetResult();


            // Starting value for Instance_OnConnectionChangedEvent, which resends dropped requests
            // only on a change from disconnected to connected.
            connected = InternetConnectionManager.Instance.Connected;

            // The pipeline must exist before the connection event is subscribed, because the
            // handler posts to sendRequests.
            CreatePipeline(parallelPool);

            InternetConnectionManager.Instance.OnConnectionChangedEvent += Instance_OnConnectionChangedEvent;
        }


        /// <summary>
        /// If request with specified id exists, returns it
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public IWebRequestData GetRequest(string uid)
        {
            // Unblocked requests are checked before blocked ones; null is returned when the ID is
            // in neither, for example after a success or an execution error has removed it.
            if (RequestDict.TryGetValue(uid, out IWebRequestData request))
            {
                return request;
            }

            if (RequestDictBlocked.TryGetValue(uid, out IWebRequestData requestB))
            {
                return requestB;
            }

            return null;
        }

        /// <summary>
        /// Get all requests stored
        /// </summary>
        /// <returns></returns>
        public List<IWebRequestData> GetRequests()
        {
            // Snapshot list with unblocked requests first, then blocked ones; ToList copies the
            // entries, so later dictionary changes do not affect it.
            return RequestDict.Values.Concat(RequestDictBlocked.Values).ToList();
        }

        /// <summary>
        /// Adds blocked by to blockList and updates pipeline
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public Task<List<IWebRequestData>> RemoveBlockedBy(string uid)
        {
            // Cancels, recursively, every blocked request that waits on uid and returns them; the
            // request with uid itself is not touched.
            return RemoveBloquedBy(uid);
        }

        /// <summary>
        /// Download files
        /// </summary>
        /// <param name="httpClient">httpClient send by reqeust</param>
        /// <param name="url">Url to download the file</param>
        /// <param name="filepath">file path</param>
        /// <param name="filename">file name</param>
        public async Task DownloadFileAsync(HttpClient httpClient, string url, string filepath, string filename)
        {
            // The path is built as filepath + "/" + filename, and File.Create truncates an
            // existing file of that name; the copy finishes before both streams are disposed.
            using (var stream = await (await httpClient.GetAsync(url).ConfigureAwait(false)).Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (var file = File.Create(filepath + "/" + filename))
                await stream.CopyToAsync(file);
        }

        /// <summary>
        /// Forgets that the request with this id was executed, so that the requests it blocks wait for its next execution
        /// </summary>
        public Task ForgetExecuted(string uid) => databaseConnection.DeleteAsync<ExecutedWebRequest>(uid);

        /// <summary>
        /// Make a request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task MakeRequest(IWebRequestData request)
        {
            // Completes once the entry block accepts the request, not when it is executed; results
            // come back through the request's OnExecutedOK and OnExecutedError callbacks.
            await sendRequests.SendAsync(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Try remove a request from pipe awaiting execution, or if it is actual executing, try to cancel without destroying 
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public async Task<(bool success, List<IWebRequestData> blockedRemoved)> TryRemoveRequest(string uid)
        {
            // Stays empty unless a cancellation goes through, so callers always get a list, never
            // null.
            List<IWebRequestData> requestsBlocked = new List<IWebRequestData>();

            if (RequestDict.TryGetValue(uid, out IWebRequestData requestToRemove))
            {
                // Sent is set by Execute under the request's semaphore; once the HTTP call has
                // started it cannot be withdrawn, so removal fails.
                if (requestToRemove.Status == RequestStatus.Sent)
                {
                    return (false, requestsBlocked);
                }

                // The quick check above is repeated under the semaphore because Execute may mark
                // the request Sent between the first check and acquiring it.
                await requestToRemove.RequestSemaphore.WaitAsync().ConfigureAwait(false);

                if (requestToRemove.Status != RequestStatus.Sent)
                {
                    // The request stays in RequestDict; when it reaches the execute block, Execute
                    // sees Cancelled and routes it to ProcessErrorExecution, which removes it. If
                    // it is parked in offlineDropped, it is discarded on reconnect because its
                    // status is no longer Waiting.
                    requestToRemove.Status = RequestStatus.Cancelled;

                    // Dependents of a cancelled request can only be unlocked by its success, which
                    // will not happen, so they are cancelled too.
                    requestsBlocked = await RemoveBloquedBy(requestToRemove.ID).ConfigureAwait(false);

                    requestToRemove.RequestSemaphore.Release();

                    return (true, requestsBlocked);
                }
                else
                {
                    requestToRemove.RequestSemaphore.Release();

                    return (false, requestsBlocked);
                }
            }

            // A blocked request has not entered the execute block, so it is removed from
            // RequestDictBlocked directly and needs no Sent check.
            if (RequestDictBlocked.TryRemove(uid, out requestToRemove))
            {
                await requestToRemove.RequestSemaphore.WaitAsync().ConfigureAwait(false);

                requestToRemove.Status = RequestStatus.Cancelled;

                requestsBlocked = await RemoveBloquedBy(requestToRemove.ID).ConfigureAwait(false);

                requestToRemove.RequestSemaphore.Release();

                return (true, requestsBlocked);
            }

            // Unknown ID, or an ID already finished or removed.
            return (false, requestsBlocked);
        }

        #region PIPELINE

        /// <summary>
        /// Creates pipeline chain
        /// </summary>
        /// <param name="parallelPool"></param>
        protected void CreatePipeline(int parallelPool = 10)
        {
            // Fetching, error handling and parsing run up to parallelPool requests at once;
            // unlocking of dependents is limited to one at a time.
            var executeDataFlowOption = new ExecutionDataflowBlockOptions
            {
                MaxDegreeOfParallelism = parallelPool
            };

            var notParallelDataFlowOption = new ExecutionDataflowBlockOptions
            {
                MaxDegreeOfParallelism = 1
            };


            // Entry block with default options, so EnqueueRequest handles one request at a time
            // and keeps input order.
            var enqueueRequestBlock = new TransformBlock<IWebRequestData, IWebRequestData>(EnqueueRequest);

            var executeAction = new TransformBlock<IWebRequestData, (IWebRequestData request, MemoryStream stream, RequestErrorType error, Exception exception)>(Execute, executeDataFlowOption);
            var executeErrorProcess = new ActionBlock<(IWebRequestData request, MemoryStream stream, RequestErrorType error, Exception exception)>(ProcessErrorExecution, executeDataFlowOption);

            var cleanParameters = new TransformBlock<(IWebRequestData request, MemoryStream stream, RequestErrorType error, Exception exception), (IWebRequestData request, MemoryStream stream)>(CleanParameters, executeDataFlowOption);
            var trySerializeObject = new TransformBlock<(IWebRequestData request, MemoryStream stream), (IWebRequestData request, bool parseOK, MemoryStream stream)>(TryParseData, executeDataFlowOption);
            var parseErrorProcess = new ActionBlock<(IWebRequestData request, bool parseOK, MemoryStream stream)>(ProcessErrorParsing, executeDataFlowOption);

            // BroadcastBlock calls CloneRequest for each linked target it offers to, so
            // executeDataOk and processRequests each get their own MemoryStream and can rewind and
            // read it independently.
            var cloneRequest = new BroadcastBlock<(IWebRequestData request, bool parseOK, MemoryStream stream)>(CloneRequest, executeDataFlowOption);
            var processRequests = new TransformManyBlock<(IWebRequestData request, bool parseOK, MemoryStream stream), IWebRequestData>(UnlockRequests, notParallelDataFlowOption);
            var executeDataOk = new ActionBlock<(IWebRequestData request, bool parseOK, MemoryStream stream)>(ProcessExecutionOK);

            // Links are tried in the order they were made. Waiting requests go to execution while
            // Xamarin.Essentials reports internet access; otherwise they are stored in
            // offlineDropped by ID, to be resent on reconnect.
            enqueueRequestBlock.LinkTo(executeAction, x => x.Status == RequestStatus.Waiting && Connectivity.NetworkAccess == NetworkAccess.Internet);
            enqueueRequestBlock.LinkTo(new ActionBlock<IWebRequestData>(r => { offlineDropped[r.ID] = r; }), x => x.Status == RequestStatus.Waiting);
            // Blocked requests match neither predicate, so the null target discards them from the
            // block and they remain only in RequestDictBlocked. Without this link, an unmatched
            // message would sit at the head of the output and stall every message behind it.
            enqueueRequestBlock.LinkTo(DataflowBlock.NullTarget<IWebRequestData>());


            // Any error, including Cancelled, ends in ProcessErrorExecution; only responses with
            // no error continue to parsing.
            executeAction.LinkTo(executeErrorProcess, x => x.error != RequestErrorType.None);

            executeAction.LinkTo(cleanParameters, x => x.error == RequestErrorType.None);
            cleanParameters.LinkTo(trySerializeObject);

            // A successful parse drives both the success callback and the unlocking of dependents;
            // a parse failure does neither.
            trySerializeObject.LinkTo(cloneRequest, x => x.parseOK);

            trySerializeObject.LinkTo(parseErrorProcess, x => !x.parseOK);


            cloneRequest.LinkTo(executeDataOk);
            cloneRequest.LinkTo(processRequests);
            // Loop back: requests freed by UnlockRequests re-enter EnqueueRequest, which re-checks
            // their BlockingRequests before they are executed.
            processRequests.LinkTo(enqueueRequestBlock);

            // MakeRequest and the reconnect handler post here.
            sendRequests = enqueueRequestBlock;

        }



        /// <summary>
        /// Searches for a request in the history of executed
        /// </summary>
        /// <param name="blocking"></param>
        /// <returns>list of resuest uid that were blocking that are already executed</returns>
        protected async Task<List<string>> SearchExecuted(List<string> blocking)
        {
            List<string> executed = null;

            // One ? placeholder per id, bound in order from blocking; for ["a","b"] the query ends
            // in IN (?,?). This method is only called with a non-empty list, since EnqueueRequest
            // returns early when BlockingRequests is empty.
            string query = "SELECT * FROM ExecutedWebRequest WHERE Uid IN (" + String.Join(",", blocking.Select(_ => "?")) + ")";
            var executedRequests = await databaseConnection.QueryAsync<ExecutedWebRequest>(query, blocking.Cast<object>().ToArray()).ConfigureAwait(false);

            // Returns null rather than an empty list when nothing matched; EnqueueRequest relies
            // on that null check.
            if (executedRequests?.Count > 0)
            {
                executed = new List<string>();
                executed.AddRange(executedRequests.Select(x => x.Uid));
            }

            return executed;
        }


        /// <summary>
        /// Removes request from current alive requests  and from Bloquedby of actual requests
        /// </summary>
        /// <param name="uid"></param>
        /// <returns>List of requests removed that were blocking removed request</returns>
        protected async Task<List<IWebRequestData>> RemoveBloquedBy(string uid)
        {
            List<IWebRequestData> blockedBySearchTree = new List<IWebRequestData>();
            List<IWebRequestData> blockedDeletedResult = new List<IWebRequestData>();

            // The ids are collected first, so the dictionary is not changed while this query is
            // still enumerating it.
            List<string> idsToRemove = RequestDictBlocked.Where(blocked => blocked.Value.BlockingRequests.Contains(uid)).Select(blocked => blocked.Value.ID).ToList();

            foreach (string currentRequest in idsToRemove)
            {
                // TryRemove fails if another caller has already removed the request; such requests
                // are skipped and not reported twice.
                if (RequestDictBlocked.TryRemove(currentRequest, out IWebRequestData blockedDeleted))
                {
                    // Status is changed under the request semaphore, as in TryRemoveRequest and
                    // Execute.
                    await blockedDeleted.RequestSemaphore.WaitAsync().ConfigureAwait(false);

                    blockedDeleted.Status = RequestStatus.Cancelled;

                    blockedBySearchTree.Add(blockedDeleted);
                    blockedDeletedResult.Add(blockedDeleted);

                    blockedDeleted.RequestSemaphore.Release();
                }
            }

            // Recursion starts only after the whole level is removed. For A blocking B and B
            // blocking C, RemoveBloquedBy(A) removes B, the recursive call on B removes C, and the
            // result is [B, C].
            foreach (IWebRequestData request in blockedBySearchTree)
            {
                blockedDeletedResult.AddRange(await RemoveBloquedBy(request.ID).ConfigureAwait(false));
            }
            return blockedDeletedResult;
        }


        /// <summary>
        /// Adds the request to the pipe or to blocked requests list
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected async Task<IWebRequestData> EnqueueRequest(IWebRequestData request)
        {
            // A null or empty BlockingRequests list means the request can go straight to
            // execution.
            if ((request.BlockingRequests?.Count ?? 0) == 0)
            {
                request.Status = RequestStatus.Waiting;
                // AddOrUpdate replaces any existing entry with the same ID by this request object.
                RequestDict.AddOrUpdate(request.ID, request, (arg1, arg2) => arg2 = request);
                return request;
            }


            // UnlockRequests records an execution and snapshots RequestDictBlocked under the same
            // lock. So either this search sees the executed record, or the request is already in
            // RequestDictBlocked when that snapshot is taken. Without the lock, a dependent could
            // miss its blocker's completion and stay blocked.
            await executedLock.WaitAsync().ConfigureAwait(false);
            try
            {
                List<string> actualExecutedFound = await SearchExecuted(request.BlockingRequests).ConfigureAwait(false);
                if (actualExecutedFound != null)
                {
                    // UnlockAlreadySentBlocking is given the ids already executed; the count is
                    // read again afterwards, and the request is released only if that call leaves
                    // BlockingRequests empty.
                    await request.UnlockAlreadySentBlocking(actualExecutedFound).ConfigureAwait(false);

                    if ((request.BlockingRequests?.Count ?? 0) == 0)
                    {
                        request.Status = RequestStatus.Waiting;
                        RequestDict.AddOrUpdate(request.ID, request, (arg1, arg2) => arg2 = request);
                        return request;
                    }

                }

                // Blocked requests leave the entry block through the null-target link and wait in
                // RequestDictBlocked for UnlockRequests.
                request.Status = RequestStatus.Blocked;
                RequestDictBlocked.AddOrUpdate(request.ID, request, (arg1, arg2) => arg2 = request);
                return request;
            }
            finally
            {
                executedLock.Release();
            }
        }



        #region REQUEST WITH NO ERROR


        #region EXECUTE

        /// <summary>
        /// Tries to execute a request. In cases where no exception is thrown and the server states there is no problem, the exception is not returned
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected async Task<(IWebRequestData request, MemoryStream stream, RequestErrorType error, Exception exception)> Execute(IWebRequestData request)
        {
            // The semaphore is held through the status check and until a result is known, so
            // TryRemoveRequest cannot cancel in between; every return path below releases it once.
            await request.RequestSemaphore.WaitAsync().ConfigureAwait(false);

            if (request.Status != RequestStatus.Cancelled)
            {
                // From here on, TryRemoveRequest reports failure for this request.
                request.Status = RequestStatus.Sent;
                try
                {
                    StringContent content = new StringContent(request.JSON, System.Text.Encoding.UTF8, "application/json");
                    HttpRequestMessage requestHttp = new HttpRequestMessage(request.HttpMethod, request.URL) { Content = content };

                    // ResponseHeadersRead returns once the headers arrive; the body is then read
                    // in full below.
                    HttpResponseMessage response = await request.HttpClient.SendAsync(requestHttp, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

                    using (Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // memoryStream is disposed when its using block ends, so a second copy is
                        // kept for the later pipeline stages; memoryStream itself is only read
                        // here for error checking.
                        MemoryStream memoryStreamtoSend = new MemoryStream();

                        await stream.CopyToAsync(memoryStream).ConfigureAwait(false);
                        memoryStream.Seek(0, SeekOrigin.Begin);

                        await memoryStream.CopyToAsync(memoryStreamtoSend).ConfigureAwait(false);
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        memoryStreamtoSend.Seek(0, SeekOrigin.Begin);

                        using (StreamReader streamReader = new StreamReader(memoryStream))
                        using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                // CheckIfError reads the buffered body; its serverError,
                                // expiredJWT and message results decide whether a 2xx response is
                                // treated as a failure.
                                var checkData = memoryStream.CheckIfError(jsonTextReader, streamReader);

                                if (!checkData.serverError)
                                {
                                    request.RequestSemaphore.Release();

                                    // Only the first TokenJwt header value is kept; the request's
                                    // token is left unchanged when the header is absent.
                                    if (response.Headers.TryGetValues("TokenJwt", out var tokenJwt))
                                        request.TokenJwt = tokenJwt.FirstOrDefault();

                                    return (request, memoryStreamtoSend, RequestErrorType.None, null);
                                }
                                else
                                {
                                    if (checkData.expiredJWT)
                                    {
                                        // The request is pushed to RequestManager's
                                        // onExpiredTokenJWT stream and still fails here with
                                        // ServerHandledError.
                                        RequestManager.Instance.onExpiredTokenJWT.OnNext(request);
                                    }

                                    request.RequestSemaphore.Release();

                                    return (request, null, RequestErrorType.ServerHandledError, new Exception(checkData.message));
                                }
                            }

                            // Non-2xx status: the body copy is passed on so that
                            // ProcessErrorExecution can include it in the error text.
                            request.RequestSemaphore.Release();

                            return (request, memoryStreamtoSend, RequestErrorType.InternalServerError, new Exception("Request status error: " + response.StatusCode.ToString()));
                        }
                    }
                }
                catch (HttpRequestException ex)
                {
                    request.RequestSemaphore.Release();

                    // HttpRequestException is reported as Unreachable; any other exception becomes
                    // UnhandledException.
                    return (request, null, RequestErrorType.Unreachable, ex);
                }
                catch (Exception ex)
                {
                    request.RequestSemaphore.Release();

                    return (request, null, RequestErrorType.UnhandledException, ex);

                }
            }

            request.RequestSemaphore.Release();

            // Cancelled requests are never sent and go to ProcessErrorExecution with no stream and
            // no exception.
            return (request, null, RequestErrorType.Cancelled, null);
        }

        /// <summary>
        /// Manages requests that got some kind of error in execute phase
        /// </summary>
        /// <param name="executionData"></param>
        /// <returns></returns>
        protected async Task ProcessErrorExecution((IWebRequestData request, MemoryStream stream, RequestErrorType error, Exception exception) executionData)
        {
            var (request, stream, error, exception) = executionData;

            // Built as the body, a tab, then the exception message; a NotFound response with body
            // {} gives "{}\tRequest status error: NotFound". A Cancelled result gives an empty
            // string.
            string errorData = "";

            if (stream != null)
            {
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(stream))
                {
                    errorData += await reader.ReadToEndAsync().ConfigureAwait(false);
                }
            }

            if (exception != null)
            {
                errorData += "\t" + exception.Message;
            }

            // Requests blocked by this one are neither unlocked nor cancelled here and remain in
            // RequestDictBlocked.
            RequestDict.TryRemove(request.ID, out IWebRequestData _);

            // The callback is queued on the UI thread with Device.BeginInvokeOnMainThread, and
            // this block does not wait for it.
            Device.BeginInvokeOnMainThread(() => request.OnExecutedError(error, errorData));
        }


        #endregion

        #region PARSE


        /// <summary>
        /// Rewinds the stream and keeps only the request and its data
        /// </summary>
        /// <param name="executionData"></param>
        /// <returns></returns>
        protected (IWebRequestData, MemoryStream) CleanParameters((IWebRequestData request, MemoryStream stream, RequestErrorType error, Exception exception) executionData)
        {
            (IWebRequestData request, MemoryStream stream, RequestErrorType error, Exception exception) = executionData;

            // Only results with RequestErrorType.None arrive here, and on that path Execute always
            // supplies a stream, so it is never null.
            stream.Seek(0, SeekOrigin.Begin);

            return (request, stream);
        }



        /// <summary>
        /// If parameter algorithms are present and are too slow, you may need an extra block and not use this one
        /// downside is then the object and stream will te passed to another thread so you may need some type of more complex data structure or semaphores depending on your code
        /// </summary>
        /// <param name="executionData"></param>
        /// <returns></returns>
        protected async Task<(IWebRequestData request, bool parseOK, MemoryStream stream)> TryParseData((IWebRequestData request, MemoryStream stream) executionData)
        {
            (IWebRequestData request, MemoryStream stream) = executionData;

            stream.Seek(0, SeekOrigin.Begin);


            // The request's own TryParseData decides parseOK; the same stream is passed on, so
            // later blocks rewind it before reading.
            bool resultParse = await request.TryParseData(stream).ConfigureAwait(false);  //Custom deserializer

            return (request, resultParse, stream);
        }


        /// <summary>
        /// Happens if the deserialization of the result from the server fails
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected async Task ProcessErrorParsing((IWebRequestData request, bool, MemoryStream stream) obj)
        {
            (IWebRequestData request, _, MemoryStream stream) = obj;
            // The raw body is appended directly after this prefix, with no separator. Unlike the
            // execution-error path, the request is not removed from RequestDict, and its
            // dependents stay blocked.
            string errorData = "Error parsing data";
            if (stream != null)
            {
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(stream))
                {
                    errorData += await reader.ReadToEndAsync().ConfigureAwait(false);
                }
            }

            Device.BeginInvokeOnMainThread(() => request.OnExecutedError(RequestErrorType.ParseError, errorData));
        }

        #endregion

        #region REQUEST WITH PARSABLE DATA

        /// <summary>
        /// Cloning function for the BroadcastBlock, called once per target. It rewinds the shared
        /// source and copies it into a new MemoryStream, which is left positioned at its end, so
        /// each consumer seeks to 0 before reading.
        /// </summary>
        protected (IWebRequestData, bool, MemoryStream) CloneRequest((IWebRequestData request, bool parseOK, MemoryStream stream) obj)
        {
            (IWebRequestData request, _, MemoryStream stream) = obj;

            stream.Seek(0, SeekOrigin.Begin);

            MemoryStream returnStream = new MemoryStream();
            stream.CopyTo(returnStream);

            return (request, true, returnStream);
        }

        /// <summary>
        /// Success handler: removes the request, records it as executed, and gives the callback its
        /// own rewound copy of the body.
        /// </summary>
        protected async Task ProcessExecutionOK((IWebRequestData request, bool parseOK, MemoryStream stream) obj)
        {
            (IWebRequestData request, _, MemoryStream stream) = obj;

            RequestDict.TryRemove(request.ID, out IWebRequestData _);

            // UnlockRequests writes the same record; InsertOrReplace leaves a single row whichever
            // write comes first.
            await databaseConnection.InsertOrReplaceAsync(new ExecutedWebRequest(request.ID)).ConfigureAwait(false);

            stream.Seek(0, SeekOrigin.Begin);

            // The async lambda runs on the UI thread without being awaited here, so this block
            // does not wait for OnExecutedOK to finish.
            Device.BeginInvokeOnMainThread(async () => await request.OnExecutedOK(stream).ConfigureAwait(false));
        }


        /// <summary>
        /// Gets all requests that are blocked by the completed one and returns them for execution ir required
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected async Task<IEnumerable<IWebRequestData>> UnlockRequests((IWebRequestData request, bool parseOK, MemoryStream stream) obj)
        {
            (IWebRequestData request, _, MemoryStream stream) = obj;


            List<IWebRequestData> requestList;
            await executedLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await databaseConnection.InsertOrReplaceAsync(new ExecutedWebRequest(request.ID)).ConfigureAwait(false);
                // Only requests that list this ID among their BlockingRequests are candidates.
                requestList = RequestDictBlocked.Where(blocked => blocked.Value.BlockingRequests.Contains(request.ID)).Select(blocked => blocked.Value).ToList();
            }
            finally
            {
                executedLock.Release();
            }

            stream.Seek(0, SeekOrigin.Begin);

            // ProcessUnlock receives the candidates and the response body and returns the ones to
            // send now.
            var requestToSendListTask = request.ProcessUnlock(requestList, stream).ConfigureAwait(false);

            var requestToSendList = await requestToSendListTask;

            List<IWebRequestData> returnList = new List<IWebRequestData>();

            foreach (var requestSend in requestToSendList)
            {
                // TryRemove skips any candidate cancelled or already moved since the snapshot, so
                // each request is returned at most once.
                if (RequestDictBlocked.TryRemove(requestSend.ID, out IWebRequestData _))
                {
                    // Waiting is set here, but EnqueueRequest re-evaluates the status when the
                    // request re-enters the pipeline.
                    requestSend.Status = RequestStatus.Waiting;
                    returnList.Add(requestSend);
                }
            }

            return returnList;
        }



        #endregion

        #endregion




        /// <summary>
        /// Processes internet connection change
        /// </summary>
        /// <param name="currentlyConnected"></param>
        protected async void Instance_OnConnectionChangedEvent(bool currentlyConnected)
        {
            //If we reconnect resend requests
            if (connected != currentlyConnected)
            {
                // Only a change from disconnected to connected triggers resending; repeated
                // notifications with the same value do nothing.
                if (currentlyConnected)
                {
                    foreach (IWebRequestData request in offlineDropped.Values)
                    {
                        // TryRemove ensures each dropped request is resent once even if handlers
                        // overlap; requests cancelled while offline are removed without being
                        // sent.
                        if (offlineDropped.TryRemove(request.ID, out IWebRequestData _) && request.Status == RequestStatus.Waiting)
                        {
                            await sendRequests.SendAsync(request).ConfigureAwait(false);
                        }
                    }
                }
            }

            // Updated only after the resend loop has finished.
            connected = currentlyConnected;
        }

        /// <summary>
        /// Writes the current hierarchy of requests in the plumbing
        /// </summary>
        /// <returns></returns>
        public async Task<string> PrintHierarchy()
        {
            // Debug text. Each unblocked request is printed first with the tree of requests
            // waiting on it, then blocked requests whose ID has not already appeared in an earlier
            // tree.
            string returnTree = "%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%\nPRINTING ACTUAL REQUESTS HIERARCHY\n%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%\n";

            List<string> idsIn = new List<string>();

            returnTree += "\n\n-------------------------\nUNLOCKED HIERARCHY\n-------------------------\n";

            foreach (var req in RequestDict)
            {
                var (returnList, listRequestsNames) = await GetTree(req.Key).ConfigureAwait(false);

                returnTree += new Node(req.Key, returnList).ToString() + "\n-------------------------\n";

                // idsIn collects every ID already printed, so blocked requests shown under an
                // unblocked root are not printed again as separate roots.
                idsIn.AddRange(listRequestsNames);
            }

            returnTree += "\n-------------------------\n-------------------------\n-------------------------\n";

            returnTree += "\n\n-------------------------\nBLOCKED BY NONE HIERARCHY\n-------------------------\n";

            List<Node> phantomBlocked = new List<Node>();
            // This order only decides ties after the NodeCount sort below, since OrderByDescending
            // is a stable sort.
            var blockedRequests = RequestDictBlocked.OrderByDescending(x => x.Value.BlockingRequests.Count);

            foreach (var req in blockedRequests)
            {
                var (returnList, listRequestsNames) = await GetTree(req.Key).ConfigureAwait(false);

                phantomBlocked.Add(new Node(req.Key, returnList));
            }

            // With NodeCount descending, a larger tree is printed first, and the IDs it contains
            // suppress their own smaller trees later.
            phantomBlocked = phantomBlocked.OrderByDescending(x => x.NodeCount()).ToList();

            foreach (var bnone in phantomBlocked)
            {
                if (!idsIn.Contains(bnone.Name))
                {
                    idsIn.AddRange(bnone.NodeNames());
                    returnTree += bnone.ToString() + "\n-------------------------\n";
                }
            }

            returnTree += "-------------------------\nEND OF BLOCKED BY NONE\n-------------------------\n";

            returnTree += "\n\n-------------------------\n-------------------------\n-------------------------\n";

            return returnTree;
        }

        /// <summary>
        /// Retrieve the blocking tree for the given uid
        /// </summary>
        /// <param name="uid"></param>
        /// <returns>A list containing all the Nodes of blocking requests and the list of request ID already printed</returns>
        private async Task<(List<Node>, List<string>)> GetTree(string uid)
        {
            // Recursive: each direct dependent of uid becomes a Node holding its own subtree. For
            // A blocking B and B blocking C, GetTree(A) returns [Node(B, [Node(C, [])])] together
            // with the IDs [A, B, C].
            List<string> blocked = RequestDictBlocked.Where(blocked => blocked.Value.BlockingRequests.Contains(uid)).Select(blocked => blocked.Value.ID).ToList();

            List<Node> returnTree = new List<Node>();

            List<string> idsIn = new List<string>() { uid };

            foreach (string block in blocked)
            {
                (var returnList, var listRequestsNames) = await GetTree(block).ConfigureAwait(false);

                returnTree.Add(new Node(block, returnList));

                idsIn.AddRange(listRequestsNames);
            }

            return (returnTree, idsIn);
        }


        #endregion
    }
}
