/*
 * Runs requests through the RequestManager singleton against a loopback server made for each test.
 * A request blocked by another waits for its reply and gets its data through Unlock, and a success
 * without a token still reaches OnOK. Errors reach the error callback with their kind, and
 * requests queued while the network drops still run exactly once. Request wraps a BasicWebRequest
 * whose OK and error callbacks complete one task, so each test awaits either the parsed Item or an
 * (error type, message) tuple.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using weldeLix.Models;
using weldeLix.Models.Requests;
using weldeLix.Services.WebRequests;
using Xamarin.Essentials;
using Xunit;

namespace SmartCheck.Tests.WeldeLix
{
    /// <summary>
    /// Shape of the JSON bodies the server sends back.
    /// </summary>
    public class Item
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }

    /// <summary>A request that takes its body from the data of the request that blocked it, as the app's requests do.</summary>
    class FollowUpRequest : BasicWebRequest<Item>
    {
        /// <summary>
        /// The blocker is named by its request ID, and the body starts empty and is filled only in
        /// Unlock.
        /// </summary>
        public FollowUpRequest(HttpClient client, string url, string blocker) : base(client, HttpMethod.Post, url, "")
        {
            BlockingRequests = new List<string> { blocker };
        }

        /// <summary>
        /// Called with the data of a blocking request once it completes; the body is set before the
        /// base Unlock runs.
        /// </summary>
        public override async Task<bool> Unlock<K>(WebRequest<K> request, K data)
        {
            // Data of any other type leaves the body empty.
            if (data is Item item) JSON = "{\"Parent\":\"" + item.Name + "\"}";
            return await base.Unlock(request, data);
        }
    }

    // switches the phone's network as the login tests do, so never beside them
    [Collection("Login")]
    public class RequestManagerTests : IDisposable
    {
        /// <summary>
        /// One client serves every test and request, while each test gets its own server, disposed
        /// after it.
        /// </summary>
        static readonly HttpClient client = new HttpClient();
        readonly LoopbackServer server;

        public RequestManagerTests()
        {
            TestPlatform.Init();
            server = new LoopbackServer(async (path, body) =>
            {
                switch (path)
                {
                    // The delay makes the parent's reply arrive late, so a child sent without
                    // waiting would show in the log first; it also keeps many requests in flight
                    // together in the queue test.
                    case "parent": await Task.Delay(200); return (200, "{\"Name\":\"first\",\"Value\":1}");
                    case "child": return (200, "{\"Name\":\"second\",\"Value\":2}");
                    case "notoken": return (200, "{\"Name\":\"plain\",\"Value\":3}");
                    // Both error bodies come with HTTP 200, so the error is read from the Error
                    // object in the body, not from the status.
                    case "handled": return (200, "{\"Error\":{\"error\":\"E1\",\"title\":\"Bad\",\"status\":\"400\",\"detail\":\"Not allowed\"}}");
                    case "expired": return (200, "{\"Error\":{\"error\":\"E2\",\"title\":\"Token\",\"status\":\"401\",\"detail\":\"Expired\"}}");
                    case "broken": return (200, "{\"Name\":");
                    default: return (500, "boom");
                }
            });
        }

        public void Dispose() => server.Dispose();

        static (BasicWebRequest<Item> request, Task<object> result) Request(string url)
        {
            // RunContinuationsAsynchronously keeps the test's continuation from running inline on
            // the manager's callback, and TrySetResult ignores any second completion.
            var done = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            var request = new BasicWebRequest<Item>(client, HttpMethod.Get, url, "",
                (r, data) => { done.TrySetResult(data); return Task.CompletedTask; },
                (type, r, error) => { done.TrySetResult((type, error)); return Task.CompletedTask; });
            // The 20-second bound makes a request that is never answered fail the test instead of
            // hanging it.
            return (request, done.Task.WaitAsync(TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public async Task BlockedRequestWaitsForItsBlockerAndGetsItsData()
        {
            var (parent, parentDone) = Request(server.Url + "parent");
            var childDone = new TaskCompletionSource<Item>(TaskCreationOptions.RunContinuationsAsynchronously);
            var child = new FollowUpRequest(client, server.Url + "child", parent.ID) { OnOK = (r, d) => { childDone.TrySetResult(d); return Task.CompletedTask; } };

            // The child is queued before its parent, so only the blocking rule, not queue order,
            // holds it back until the parent's reply.
            await RequestManager.Instance.CreateRequest(child);
            await RequestManager.Instance.CreateRequest(parent);

            var parentItem = Assert.IsType<Item>(await parentDone);
            Assert.Equal(("first", 1), (parentItem.Name, parentItem.Value));
            Assert.Equal("second", (await childDone.Task.WaitAsync(TimeSpan.FromSeconds(20))).Name);
            // The child's body was built in Unlock from the parent's Item name.
            Assert.Equal("{\"Parent\":\"first\"}", server.LastBody["child"]);
            var log = new List<string>(server.Log);
            Assert.True(log.IndexOf("<parent") < log.IndexOf(">child"));
            // TokenJwt on the parent is taken from its response; the notoken case shows it stays
            // null when none comes back.
            Assert.Equal("jwt-parent", parent.TokenJwt);
        }

        [Fact]
        public async Task SuccessWithoutTokenHeaderStillReachesOk()
        {
            var (request, done) = Request(server.Url + "notoken");
            await RequestManager.Instance.CreateRequest(request);
            Assert.Equal("plain", Assert.IsType<Item>(await done).Name);
            Assert.Null(request.TokenJwt);
        }

        [Fact]
        public async Task FailuresReachTheErrorCallbackWithTheirKind()
        {
            var expired = new List<IWebRequestData>();
            // Only the body reporting status 401 is expected on OnExpiredTokenJWT.
            using var subscription = RequestManager.Instance.OnExpiredTokenJWT.Subscribe(r => expired.Add(r));
            var cases = new Dictionary<string, RequestErrorType>
            {
                [server.Url + "handled"] = RequestErrorType.ServerHandledError,
                [server.Url + "expired"] = RequestErrorType.ServerHandledError,
                [server.Url + "missing"] = RequestErrorType.InternalServerError,
                [server.Url + "broken"] = RequestErrorType.ParseError,
                ["http://127.0.0.1:" + LoopbackServer.FreePort() + "/"] = RequestErrorType.Unreachable,
            };
            foreach (var (url, expected) in cases)
            {
                var (request, done) = Request(url);
                await RequestManager.Instance.CreateRequest(request);
                var (type, error) = Assert.IsType<(RequestErrorType, string)>(await done);
                Assert.Equal(expected, type);
                // For a handled error, the message includes the body's detail text.
                if (url.EndsWith("handled")) Assert.Contains("Not allowed", error);
            }
            var onlyExpired = Assert.Single(expired);
            Assert.EndsWith("expired", onlyExpired.URL);
        }

        [Fact]
        public async Task RequestsStillQueuedWhenTheConnectionDropsAndReturnsRunOnce()
        {
            var done = new List<Task<object>>();
            // Twelve requests to the slow parent endpoint, each queued as soon as it is made.
            for (int i = 0; i < 12; i++)
            {
                var (request, result) = Request(server.Url + "parent");
                await RequestManager.Instance.CreateRequest(request);
                done.Add(result);
            }
            // ten run at once: the other two wait in the queue while the connection drops and comes back
            await Task.Run(async () => { while (server.Log.Count(entry => entry == ">parent") < 10) await Task.Delay(10); }).WaitAsync(TimeSpan.FromSeconds(20));
            // Access is dropped and restored while two requests still wait; exactly twelve must
            // reach the server, none lost and none sent twice.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            await Task.WhenAll(done);
            // The extra second gives any repeated send time to reach the log before counting.
            await Task.Delay(1000);
            Assert.Equal(12, server.Log.Count(entry => entry == ">parent"));
        }
    }
}
