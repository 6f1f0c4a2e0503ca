/*
 * A WebRequest that takes its client, method, URL, JSON body and optional callbacks in one
 * constructor and gives itself a new GUID string as ID, the value other requests' blocking lists
 * refer to.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using weldeLix.Models.DOs;

namespace weldeLix.Models.Requests {
    public class BasicWebRequest<T> : WebRequest<T> {
        public BasicWebRequest(HttpClient httpClient, HttpMethod httpMethod, String url, string json, OnDone<T> onOk=null, OnError onError=null) {
            this.HttpClient = httpClient;
            this.HttpMethod = httpMethod;
            this.URL = url;
            this.JSON = json;
            this.ID = Guid.NewGuid().ToString();
            this.OnOK = onOk;
            this.OnFailed = onError;
        }


    }
}
