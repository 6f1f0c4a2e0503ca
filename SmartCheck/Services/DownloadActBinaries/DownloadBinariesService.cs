/*
 * Fetches the action binaries that the device does not yet hold. Each report binary's BinaryUid is
 * looked up locally. If any are missing and the device is online, their uids are posted in one
 * BinaryJSON body to the library server. The success callback stores every returned binary in the
 * sync database with insert-or-replace, and the error callback only logs.
 */
using weldeLix.Models.Requests;
using weldeLix.Services.WebRequests;
using weldeLix.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using static SmartCheck.Common.GlobalKeys;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.ServerConfigs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SmartCheck.Services.DownloadActBinaries
{
    public static class DownloadBinaries
    {
        /// <summary>
        /// Returns "OK" when offline, when nothing is missing, or after the request is created.
        /// Returns "errorDisplay" only when an exception is thrown during lookup or request
        /// creation.
        /// </summary>
        public static async Task<string> DownloadActionBinaries(List<DO_ReportBinary> rpb)
        {

            try
            {
                
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {

                    List<string> rpbUID = new List<string>();

                    foreach (var binaryResponse in rpb)
                    {
                        
                        var binary = await DAO_Binary.GetBinaryByUID(binaryResponse.BinaryUid);

                        // Only uids with no local row are requested.
                        if (binary == null)
                        {
                            rpbUID.Add(binaryResponse.BinaryUid);
                        }

                    }

                    if (rpbUID.Count > 0)
                    {
                        JsonSerializerSettings settings = new JsonSerializerSettings();
                        // Date format handed to the serializer; BinaryJSON has only a flag and a
                        // string list, so this body contains no dates it could affect.
                        settings.DateFormatString = "yyy-MM-dd HH:mm:ss.fff";

                        string binarys = JsonConvert.SerializeObject(new BinaryJSON { Enabled = true, BinaryUid = rpbUID}, settings);

                        SendReportManager.BinaryActionCustomWebRequest request = new SendReportManager.BinaryActionCustomWebRequest(ServerConfig_Library.Instance.HttpClient,
                                                                                                                            System.Net.Http.HttpMethod.Post,
                                                                                                                            ServerConfig_Library.Instance.GetCurrentServerUrl() + ServerConfig_Library.Instance.GetActionBinaries,
                                                                                                                            binarys);


                        request.OnOK = OnSendBinaryActionOK;
                        request.OnFailed = OnActionBinariesRequestError;

                        await RequestManager.Instance.CreateRequest(request);
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error en DownloadBinaries: " + ex.Message);
                return "errorDisplay";
            }

            return "OK";
        }

        private static async Task OnSendBinaryActionOK(IWebRequestData requestExecuted, JsonEnumerable<DO_Binary> requestResult)
        {

            Console.WriteLine("REQUEST OK [" + requestExecuted.URL + "] [" + requestExecuted.JSON + "]");

            // Insert-or-replace means a returned binary whose key is already stored overwrites
            // that row instead of failing as a duplicate.
            foreach (var dbinary in requestResult)
            {
                await SyncDatabase.InsertOrReplaceAsync(dbinary).ConfigureAwait(false);
            }
        }

        private static async Task OnActionBinariesRequestError(RequestErrorType requestErrorType, IWebRequestData requestExecuted, string errorGiven)
        {
            Console.WriteLine($"REQUEST ERROR [{requestExecuted.URL}] ERROR: [{errorGiven}] ERROR TYPE: [{requestErrorType}]");
        }



        /// <summary>
        /// Request body holding the uids to fetch and an Enabled flag written through
        /// JsonBooleanConverter.
        /// </summary>
        public class BinaryJSON
        {
            [JsonConverter(typeof(JsonBooleanConverter))]
            public bool Enabled { get; set; } = true;
            public List<string> BinaryUid { get; set; }
        }


    }
}
