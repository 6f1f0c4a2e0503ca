/*
 * Base request type: holds what is needed to send an HTTP call and turns the response stream into
 * a T with ParseData, which subclasses override for other answer shapes. The pipeline drives it
 * through the explicitly implemented IWebRequestData members: TryParseData checks that a response
 * parses, OnExecutedOK parses and hands the result to OnOK, OnExecutedError forwards to OnFailed,
 * and ProcessUnlock passes this request's parsed answer to the requests waiting on it. A request
 * waits while BlockingRequests lists IDs, and each change to that list runs under the per-instance
 * semaphore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using weldeLix.Models.Requests;

namespace weldeLix.Models {
    public class WebRequest<T> : IWebRequestData {
        public HttpClient HttpClient { get; set; }

        public HttpMethod HttpMethod { get; set; }

        public String TokenJwt { get; set; }

        public string ID { get; set; }

        public string ApiToken { get; set; }

        public string JSON { get; set; }

        public String URL { get; set; }

        public object Parameters { get; set; }

        public RequestStatus Status { get; set; }

        public List<string> BlockingRequests { get; set; }

        public OnDone<T> OnOK { get; set; }

        public OnError OnFailed { get; set; }

        SemaphoreSlim IWebRequestData.RequestSemaphore { get; set; } = new SemaphoreSlim(1, 1);

        [Obsolete("IgnoreFields is deprecated")]
        public bool IgnoreFields { get; set; } 

        
        /// <summary>
        /// Drops the finished request's ID from this request's blockers and reports whether none
        /// remain. Example: blockers A and B; Unlock from A leaves B and returns false, a repeat
        /// from A changes nothing, and Unlock from B then returns true.
        /// </summary>
        public virtual async Task<bool> Unlock<K>(WebRequest<K> request, K UnlockingRequestData) {
            await this.RequestSemaphore().WaitAsync();
            if (BlockingRequests.Contains(request.ID)) {
                BlockingRequests.Remove(request.ID);
            }
            bool retBool = BlockingRequests.Count == 0;
            this.RequestSemaphore().Release();
            return retBool;
        }

        public virtual async Task UnlockAlreadySentBlocking(List<string> uids) {
            await this.RequestSemaphore().WaitAsync();
            foreach(var uid in uids) {
                if (BlockingRequests.Contains(uid))
                    BlockingRequests.Remove(uid); 
            }
            this.RequestSemaphore().Release(); ;
        }


        /// <summary>
        /// Deserializes the whole stream with Json.NET; disposing the reader also disposes the
        /// memory stream, so a stream passed here cannot be read again.
        /// </summary>
        public virtual ValueTask<T> ParseData(MemoryStream memoryStream) {
            using (var sr = new StreamReader(memoryStream)) {
                using (var reader = new JsonTextReader(sr)) {
                    var data = new JsonSerializer().Deserialize<T>(reader);
                    return new ValueTask<T>(data);
                }
            }
        }

        public override string ToString() {
            return $"[WebRequest: ID={ID}, JSON={JSON}, URL={URL}, Status{Status}, BlockingRequests: {BlockingRequests?.Count ?? 0}]";
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        /// <summary>
        /// The answer is parsed once and the same value goes to every waiting request; only those
        /// for which this was the last blocker are returned to be sent.
        /// </summary>
        async Task<List<IWebRequestData>> IWebRequestData.ProcessUnlock(List<IWebRequestData> unlocked, MemoryStream stream) {
            var parsedData = await this.ParseData(stream).ConfigureAwait(false);
            var unlockedToSend = new List<IWebRequestData>();
            foreach (var item in unlocked) {
                if (await item.Unlock<T>(this, parsedData)) {
                    unlockedToSend.Add(item);
                }
            }
            return unlockedToSend;
        }

        async Task IWebRequestData.OnExecutedOK(MemoryStream stream) {
            T parsedData = await this.ParseData(stream).ConfigureAwait(false);
            this.OnOK?.Invoke(this, parsedData);
        }

        void IWebRequestData.OnExecutedError(RequestErrorType error, string errorData) {
            this.OnFailed?.Invoke(error, this, errorData);
        }

        /// <summary>
        /// The test parse runs on a copy because ParseData disposes what it reads; the copy starts
        /// at the caller stream's current position, and the caller's stream is left at its end. Any
        /// exception while parsing becomes false.
        /// </summary>
        async Task<bool> IWebRequestData.TryParseData(MemoryStream stream) {
            var clone = new MemoryStream();
            await stream.CopyToAsync(clone).ConfigureAwait(false);
            clone.Seek(0, SeekOrigin.Begin);
            try {
                await this.ParseData(clone).ConfigureAwait(false);
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// The copy shares HttpClient, callbacks and other references with this request but gets
        /// its own blocker list and semaphore, so unlocking one neither changes nor locks the
        /// other.
        /// </summary>
        IWebRequestData IWebRequestData.Clone() {
            var retRequest = (WebRequest<T>)this.MemberwiseClone();
            retRequest.BlockingRequests = new List<string>();
            ((IWebRequestData)retRequest).RequestSemaphore = new SemaphoreSlim(1, 1);
            foreach (var innerID in BlockingRequests) {
                retRequest.BlockingRequests.Add(innerID);
            }
            return retRequest;
        }

    }
}
