/*
 * A WebRequest whose constructor requires both callbacks; unlike BasicWebRequest it assigns no ID,
 * so the caller sets ID before the request is hashed or named in another request's blocking list.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using weldeLix.Models.DOs;

namespace weldeLix.Models.Requests {
    public class ExtraWebRequest<T> : WebRequest<T> {
        public ExtraWebRequest(HttpClient httpClient, HttpMethod httpMethod, String url, string json, OnDone<T> onDone, OnError onError) {
            this.HttpClient = httpClient;
            this.HttpMethod = httpMethod;
            this.OnOK = onDone;
            this.OnFailed = onError;
            this.URL = url;
            this.JSON = json;

        }

    }


}
