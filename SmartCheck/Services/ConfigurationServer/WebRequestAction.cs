using weldeLix.Models.Requests;
using weldeLix.Models;
using SmartCheck.Models.DOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace SmartCheck.Services.ConfigurationServer
{
    /// <summary>
    /// Class for Action WebRequest 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class WebRequestAction<T> : BasicWebRequest<T>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="httpClient"></param>
        /// <param name="httpMethod"></param>
        /// <param name="url"></param>
        /// <param name="json"></param>
        /// <param name="onOk"></param>
        /// <param name="onError"></param>
        public WebRequestAction(HttpClient httpClient, HttpMethod httpMethod, string url, string json, OnDone<T> onOk = null, OnError onError = null) : base(httpClient, httpMethod, url, json, onOk, onError)
        {
        }

        /// <summary>
        /// Unlock the webrequest and send the data to the server
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <param name="request"></param>
        /// <param name="UnlockingRequestData"></param>
        /// <returns></returns>
        public async override Task<bool> Unlock<K>(WebRequest<K> request, K UnlockingRequestData)
        {
            try
            {
                if (UnlockingRequestData != null)
                {
                    // Only a List<DO_Report> changes the body. Other data types leave JSON as it
                    // is.
                    var updatebleData = UnlockingRequestData as List<DO_Report>;
                    if (updatebleData != null)
                    {
                        //caso que este vacio meto a Json vacio
                        if (updatebleData != null && updatebleData.Count <= 0)
                            JSON += "{}";
                        else
                            JSON += "{\"ReportUid\": [\"" + String.Join("\",\"", updatebleData.Select(x => x.ReportUid)) + "\"]}";
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; base.Unlock still runs with whatever JSON was built.
                Console.WriteLine("EXCEPTION " + ex.Message);
            }
            return await base.Unlock(request, UnlockingRequestData);
        }

        

    }



}
