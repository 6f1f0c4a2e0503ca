/*
 * Removes a report and its child rows from the local reports database, either locally only or by
 * first asking the checklist server to delete each row. The local path collects the report's item
 * binaries and deletes them and their binaries with parameterized IN lists. It then deletes header
 * items, items and the report itself. The server path runs five Send steps in a fixed order, each
 * firing one DELETE request per row and awaiting a TaskCompletionSource that the callbacks
 * complete once the shared pending counter reaches zero. A success callback deletes the first
 * returned row locally, and any failure turns the shared flag false.
 */
using weldeLix.Models.Requests;
using weldeLix.Services.WebRequests;
using Newtonsoft.Json;
using static SmartCheck.Common.GlobalKeys;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.ServerConfigs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SmartCheck.Services.DeleteDataFromDB
{
    public static class DeleteReportDataService
    {
        /// <summary>
        /// Completed by the callbacks of the current Send step; each Send method replaces it before
        /// issuing requests, so steps must run one after another.
        /// </summary>
        static TaskCompletionSource<bool> sendResult;
        /// <summary>
        /// Requests of the current step still awaiting a callback; set to the row count before
        /// sending and decremented by every success or failure callback.
        /// </summary>
        private static int deletePetitions = 0;
        /// <summary>
        /// Result of the current step: reset to true by each Send method and set false by any
        /// failed request or failed local delete.
        /// </summary>
        private static bool todoOK;
        /// <summary>
        /// Deletes only local rows and makes no server calls. Returns true once all five deletes
        /// have run, and false, after logging the message, if any of them throws.
        /// </summary>
        public static async Task<bool> DeleteReportDataRecursiveByUID(string reportUID)
        {
            try
            {
                var listReportBinary = await DAO_ReportItemBinary.GetReportsItemBinaryByReportUid(reportUID, ReportsDatabase);
                // Both lists get one '?' per item binary, so with three rows each becomes '?,?,?'
                // once the trailing comma is trimmed, matching the three values in the argument
                // lists.
                var uIdsReportBinary = "";
                var binariesToDelete = "";
                var reportBinaryArgs = new List<object>();
                var binaryArgs = new List<object>();
                foreach (var reportBinary in listReportBinary)
                {
                    uIdsReportBinary += "?,";
                    reportBinaryArgs.Add(reportBinary.ReportItemBinaryUid);
                    binariesToDelete += "?,";
                    binaryArgs.Add(reportBinary.BinaryUid);
                }
                uIdsReportBinary = uIdsReportBinary.TrimEnd(',');
                binariesToDelete = binariesToDelete.TrimEnd(',');
                // Item-binary links go first, then the binaries they point to, then header items
                // and items by report uid, and finally the report row by its key.
                var deletedDOReportBinaries = await ReportsDatabase.ExecuteAsync("DELETE FROM DO_ReportItemBinary WHERE ReportItemBinaryUid IN (" + uIdsReportBinary + ") ", reportBinaryArgs.ToArray());
                Console.WriteLine($"Borrados {deletedDOReportBinaries} DO_ReportItemBinary");
                await ReportsDatabase.ExecuteAsync("DELETE FROM DO_Binary WHERE BinaryUid IN (" + binariesToDelete + ") ", binaryArgs.ToArray());
                await ReportsDatabase.ExecuteAsync("DELETE FROM DO_ReportHeaderItem WHERE ReportUid = ? ", reportUID);
                await ReportsDatabase.ExecuteAsync("DELETE FROM DO_ReportItem WHERE ReportUid = ? ", reportUID);
                await ReportsDatabase.DeleteAsync<DO_Report>(reportUID);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes the report through the server step by step: item binaries, header items, items,
        /// action binaries, then the report. Each step is awaited before the next is read and sent,
        /// because all steps share the static completion state. The first step that returns false
        /// stops the chain and leaves later rows in place, and any exception also yields false.
        /// </summary>
        public static async Task<bool> DeleteReportDataInProgressRecursiveByUID(string reportUID)
        {
            try
            {
                var rireportItemBinary = await DAO_ReportItemBinary.GetReportsItemBinaryByReportUid(reportUID, ReportsDatabase);

                if (!await SendDeleteReportBinarys(rireportItemBinary))
                    return false;

                var riReportHItems = await DAO_ReportHeaderItem.GetReportHeaderItems(reportUID, ReportsDatabase);
                if (!await SendDeleteReportHeaderItems(riReportHItems))
                    return false;


                var riReportItems = await DAO_ReportItem.GetReportItems(reportUID, ReportsDatabase);
                if (!await SendDeleteReportItems(riReportItems))
                    return false;

                var riReportActionBinaries = await DAO_ActionBinary.GetActionsBinaryByReportUid(reportUID, ReportsDatabase);
                if (!await SendDeleteReportActionBinarys(riReportActionBinaries))
                    return false;

                var rReport = await DAO_Report.GetReportByUid(reportUID, ReportsDatabase);
                if (!await SendDeleteReport(rReport))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one DELETE per item binary, with the uid appended to the endpoint path, and waits
        /// until every request has called back. The result is false if any request or local delete
        /// failed.
        /// </summary>
        private static async Task<bool> SendDeleteReportBinarys(List<DO_ReportItemBinary> reportItemBinarys)
        {
            sendResult = new TaskCompletionSource<bool>();
            todoOK = true;
            var baseUrl = ServerConfig_Checklist.Instance.GetCurrentServerUrl();
            deletePetitions = reportItemBinarys.Count;

            foreach (var reportItemBinary in reportItemBinarys)
            {
                var url = baseUrl + ServerConfig_Checklist.DeleteReportItemBinary + reportItemBinary.ReportItemBinaryUid;
                
                var request = new BasicWebRequest<List<DO_ReportItemBinary>>(ServerConfig_Checklist.Instance.HttpClient, System.Net.Http.HttpMethod.Delete, url, "", OnReporItemBinaryOK, OnFail);
                // Completion is tracked through the callbacks and deletePetitions, not by this
                // loop.
                await RequestManager.Instance.CreateRequest(request);
            } 

            // With an empty list no callback will ever complete sendResult, so the step returns
            // true without waiting.
            if (deletePetitions == 0)
            {
                return await Task.FromResult<bool>(true);
            }

            return await sendResult.Task;
        }
        /// <summary>
        /// Deletes the first row of the server response from the local database. Whatever happens,
        /// it counts this request as done and completes the step when it is the last one.
        /// </summary>
        private static async Task OnReporItemBinaryOK(IWebRequestData requestExecuted, List<DO_ReportItemBinary> requestResult)
        {
            try
            {
                await ReportsDatabase.DeleteAsync(requestResult[0]);
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("EXCEPTION DELETING REPORT ITEM BINARY " + ex.Message);
                todoOK = false;
            }
            finally
            {
                deletePetitions--;
                // The <= test means an extra callback still completes the step, and TrySetResult
                // ignores any completion after the first.
                if (deletePetitions <= 0)
                {
                    sendResult.TrySetResult(todoOK);    
                }
                
            }
        }
        
        /// <summary>
        /// Same counted pattern as the item-binary step, applied to header items with
        /// OnReportHeaderItemOK as the success callback.
        /// </summary>
        private static async Task<bool> SendDeleteReportHeaderItems(List<DO_ReportHeaderItem> reportHeaderItems)
        {
            sendResult = new TaskCompletionSource<bool>();
            todoOK = true;
            var baseUrl = ServerConfig_Checklist.Instance.GetCurrentServerUrl();
            deletePetitions = reportHeaderItems.Count;

            foreach (var reportHeader in reportHeaderItems)
            {
                var url = baseUrl + ServerConfig_Checklist.DeleteReportHeaderItem + reportHeader.ReportHeaderItemUid;
                var request = new BasicWebRequest<List<DO_ReportHeaderItem>>(ServerConfig_Checklist.Instance.HttpClient, System.Net.Http.HttpMethod.Delete, url, "", OnReportHeaderItemOK, OnFail);

                await RequestManager.Instance.CreateRequest(request);
            }

            if (deletePetitions == 0)
            {
                return await Task.FromResult<bool>(true);
            }

            return await sendResult.Task;
        }
        private static async Task OnReportHeaderItemOK(IWebRequestData requestExecuted, List<DO_ReportHeaderItem> requestResult)
        {
            try
            {
                await ReportsDatabase.DeleteAsync(requestResult[0]);

            }
            catch (Exception ex)
            {
                Console.WriteLine("EXCEPTION DELETING REPORT HEADER ITEM " + ex.Message);
                todoOK = false;
            }
            finally{
                deletePetitions--;

                if (deletePetitions <= 0)
                {
                    sendResult.TrySetResult(todoOK);
                }


            }
        }

        /// <summary>
        /// Before each item delete, an item whose image binary is flagged BinaryGeolocation also
        /// gets a DELETE to the library server, with the serialized binary as the body. That
        /// request has no callbacks and is not counted in deletePetitions, so only the item deletes
        /// decide the step's result.
        /// </summary>
        private static async Task<bool> SendDeleteReportItems(List<DO_ReportItem> reportItems)
        {
            sendResult = new TaskCompletionSource<bool>();
            todoOK = true;
            var baseUrl = ServerConfig_Checklist.Instance.GetCurrentServerUrl();
            deletePetitions = reportItems.Count;

            foreach (var reportItem in reportItems)
            {
                if (!string.IsNullOrEmpty(reportItem.ReportItemBinaryImageUid))
                {
                    var binary = await DAO_Binary.GetBinaryByUID(reportItem.ReportItemBinaryImageUid);
                    if (binary.BinaryGeolocation)
                    {
                        var urlBinary = ServerConfig_Library.Instance.GetCurrentServerUrl() + ServerConfig_Library.Instance.DeleteBinary;
                        var request = new BasicWebRequest<List<DO_Binary>>(ServerConfig_Library.Instance.HttpClient, System.Net.Http.HttpMethod.Delete, urlBinary, JsonConvert.SerializeObject(binary));
                        await RequestManager.Instance.CreateRequest(request);
                    }
                }


            


            // Item delete on the checklist server, counted and completed through OnReportItemOK or
            // OnFail.
            var url = baseUrl + ServerConfig_Checklist.DeleteReportItem + reportItem.ReportItemUid;
                var request2 = new BasicWebRequest<List<DO_ReportItem>>(ServerConfig_Checklist.Instance.HttpClient, System.Net.Http.HttpMethod.Delete, url, "", OnReportItemOK, OnFail);

                await RequestManager.Instance.CreateRequest(request2);
            }
          

            if (deletePetitions == 0)
            {
                return await Task.FromResult<bool>(true);
            }

            return await sendResult.Task;
        }
        private static async Task OnReportItemOK(IWebRequestData requestExecuted, List<DO_ReportItem> requestResult)
        {
            try
            {
                
                await ReportsDatabase.DeleteAsync(requestResult[0]);
            }
            catch (Exception ex)
            {
                Console.WriteLine("EXCEPTION DELETING REPORT ITEM " + ex.Message);
                todoOK = false;
            }
            finally
            {
                deletePetitions--;

                if (deletePetitions <= 0)
                {
                    sendResult.TrySetResult(todoOK);
                }
            }
        }

        /// <summary>
        /// Sends the single report DELETE. deletePetitions is set to 1 so that OnFail, which
        /// decrements it, drops it to 0 and completes the step with false.
        /// </summary>
        private static async Task<bool> SendDeleteReport(DO_Report report)
        {
            sendResult = new TaskCompletionSource<bool>();
            
            todoOK = true;
            deletePetitions = 1;
            var url = ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.DeleteReport + report.ReportUid;
            var request = new BasicWebRequest<List<DO_Report>>(ServerConfig_Checklist.Instance.HttpClient, System.Net.Http.HttpMethod.Delete, url, "", OnReportOK, OnFail);

            await RequestManager.Instance.CreateRequest(request);

            return await sendResult.Task;
        }
        /// <summary>
        /// Completes the step directly: true after the local report row is deleted, false if that
        /// delete throws.
        /// </summary>
        private static async Task OnReportOK(IWebRequestData requestExecuted, List<DO_Report> requestResult)
        {
            try
            {

                await ReportsDatabase.DeleteAsync(requestResult[0]);
                sendResult.TrySetResult(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("EXCEPTION DELETING REPORT " + ex.Message);
                sendResult.TrySetResult(false);
            }

        }


        /// <summary>
        /// Deletes the report's action binaries on the server with the same counted pattern. Unlike
        /// the other steps, it is public and turns any exception while sending into false.
        /// </summary>
        public static async Task<bool> SendDeleteReportActionBinarys(List<DO_ReportBinary> reportBinarys)
        {
            try
            {

                sendResult = new TaskCompletionSource<bool>();
                todoOK = true;
                deletePetitions = reportBinarys.Count;

                var baseUrl = ServerConfig_Checklist.Instance.GetCurrentServerUrl();

                foreach (var reportBinary in reportBinarys)
                {
                    var url = baseUrl + ServerConfig_Checklist.DeleteReportBinary + reportBinary.ReportBinaryUid;
                    var request = new BasicWebRequest<List<DO_ReportBinary>>(ServerConfig_Checklist.Instance.HttpClient, System.Net.Http.HttpMethod.Delete, url, "", OnReporBinaryOK, OnFail);
                    await RequestManager.Instance.CreateRequest(request);
                }
                
                if (deletePetitions == 0)
                {
                    return await Task.FromResult<bool>(true);
                }

                return await sendResult.Task;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Success callback for action binaries: deletes the first returned row locally and counts
        /// the request as done.
        /// </summary>
        private static async Task OnReporBinaryOK(IWebRequestData requestExecuted, List<DO_ReportBinary> requestResult)
        {
            try
            {

                await ReportsDatabase.DeleteAsync(requestResult[0]);

            }
            catch (Exception ex)
            {
                Console.WriteLine("EXCEPTION DELETING REPORT ITEM BINARY " + ex.Message);
                todoOK = false;
            }
            finally
            {
                deletePetitions--;

                if (deletePetitions <= 0)
                {
                    sendResult.TrySetResult(todoOK);
                }

            }
        }

       

        /// <summary>
        /// Shared failure callback for every counted step. It logs the error with the request URL
        /// and body, marks the step failed and counts the request as done, completing the step when
        /// none remain.
        /// </summary>
        private static Task OnFail(RequestErrorType requestErrorType, IWebRequestData requestExecuted, string errorGiven)
        {
            Console.WriteLine("ERROR : " + errorGiven + "\nURL : " + requestExecuted.URL + "\nJSON : " + requestExecuted.JSON);
            todoOK = false;
            deletePetitions--;
            if (deletePetitions <= 0)
            {
                sendResult.TrySetResult(todoOK);
            }
            return Task.CompletedTask;
        }
    }
}
