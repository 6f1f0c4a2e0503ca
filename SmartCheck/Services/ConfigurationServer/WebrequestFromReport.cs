/*
 * Builds the JSON request body as an object listing the ReportUid of every report in the unlocking
 * data, then hands over to the base Unlock.
 */
using weldeLix.Models;
using weldeLix.Models.Requests;
using weldeLix.Tools;
using SmartCheck.Models.DOs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SmartCheck.Services.ConfigurationServer
{
    public class WebrequestFromReport<T> : SyncWebRequest<T>
    {
        public async override Task<bool> Unlock<K>(WebRequest<K> request, K UnlockingRequestData)
        {
            try
            {
                // JSON is reassigned rather than appended to, so each call starts a new body.
                JSON = "{\"ReportUid\": [ ";
                if (UnlockingRequestData != null)
                {
                    var updatebleData = UnlockingRequestData as JsonEnumerable<DO_Report>;
                    if (updatebleData != null)
                    {
                        updatebleData.Reset();
                        foreach (var item in updatebleData)
                        {
                            JSON += "\"" + item.ReportUid + "\",";
                        }
                        // Drops the trailing comma. For UIDs a and b the body becomes
                        // {"ReportUid": [ "a","b"]}. With no items it removes the space after the
                        // bracket instead, giving {"ReportUid": []}.
                        JSON = JSON.Remove(JSON.Length - 1);
                        JSON += "]}";
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors while building the body are only logged, and the base Unlock still runs
                // afterwards.
                Console.WriteLine("EXCEPTION " + ex.Message);
            }
            return await base.Unlock(request, UnlockingRequestData);
        }


    }
}
