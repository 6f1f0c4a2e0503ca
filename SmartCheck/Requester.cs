/*
 * Fetches a URL with GET and deserializes the body from JSON into T. The result is a tuple of
 * status, value and error text. A new HttpClient is made for each call, and any headers given are
 * added to it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace SmartCheck
{
    public static class Requester
    {
        /// <summary>
        /// Milliseconds: 60000 is 60 seconds.
        /// </summary>
        private static int TimeOut = 60000;
        public static async Task<(HttpStatusCode StatusCode, T Response, string Error)> GetHttpAsync<T>(
                                                                          string url,
                                                                          Dictionary<string, string> headers = null
                                                                         )
        {
            HttpClient client = new HttpClient();
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    client.DefaultRequestHeaders.Add(h.Key, h.Value);
                }
            }
            var task = client.GetStringAsync(url);
            try
            {
                // Whichever finishes first wins; if the delay wins, the download isn't awaited and
                // RequestTimeout is returned with default T.
                if (await Task.WhenAny(task, Task.Delay(TimeOut)) == task)
                {
                    T value = JsonConvert.DeserializeObject<T>(await task);
                    return (HttpStatusCode.OK, value, null);
                }
                else
                {
                    return (HttpStatusCode.RequestTimeout, default(T), null);
                }
            }
            catch (HttpRequestException e)
            {
                // GetStringAsync throws on non-success HTTP statuses, so a 404 also ends up here
                // reported as InternalServerError.
                return (HttpStatusCode.InternalServerError, default(T), e.Message);
            }
        }
    }
}
