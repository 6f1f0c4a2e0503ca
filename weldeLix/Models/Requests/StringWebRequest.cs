/*
 * A WebRequest whose answer is the response body as raw text; like BasicWebRequest it takes
 * optional callbacks and gives itself a new GUID as ID.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace weldeLix.Models.Requests {
    public class StringWebRequest : WebRequest<String> {
        public StringWebRequest(HttpClient httpClient, HttpMethod httpMethod, String url, string json, OnDone<String> onOk=null, OnError onError=null) {
            this.HttpClient = httpClient;
            this.HttpMethod = httpMethod;
            this.URL = url;
            this.JSON = json;
            this.ID = Guid.NewGuid().ToString();
            this.OnOK = onOk;
            this.OnFailed = onError;
        }

        /// <summary>
        /// Reads from the stream's current position to its end, wrapping the reading Task in a
        /// ValueTask, with no JSON step.
        /// </summary>
        public override ValueTask<string> ParseData(MemoryStream memoryStream) {
            using (var sr = new StreamReader(memoryStream)) {
                return new ValueTask<string>(sr.ReadToEndAsync());
            }
            
        }
    }
}
