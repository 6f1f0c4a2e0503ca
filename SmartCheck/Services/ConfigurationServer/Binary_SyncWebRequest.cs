/*
 * Gathers binary identifiers from the data that unlocks each blocking request and, once at most
 * one blocking request remains, turns them into this request's JSON body. Template binaries and
 * item binaries give their BinaryUid, and items give their HighlightedDocumentUid; null or empty
 * values are skipped. The base Unlock always runs last, after JSON has been set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using weldeLix.Models;
using weldeLix.Models.Requests;
using weldeLix.Tools;
using Newtonsoft.Json;
using SmartCheck.Models.DOs;

namespace SmartCheck.Services.ConfigurationServer
{
    public class Binary_SyncWebRequest<T> : SyncWebRequest<T>
    {
        /// <summary>
        /// This list is shared by every Unlock call on the instance and is never cleared, so
        /// identifiers from earlier unlocks also appear in later JSON.
        /// </summary>
        List<string> uidsBinariesToDownload = new List<string>();
        public override Task<bool> Unlock<K>(WebRequest<K> request, K UnlockingRequestData)
        {
            // K is an unconstrained type parameter, so each match is cast through object; data of
            // any other type adds nothing but still reaches the base call.
            if(UnlockingRequestData as JsonEnumerable<DO_TemplateBinary> != null)
            {
                ((JsonEnumerable<DO_TemplateBinary>)(object)UnlockingRequestData).Reset();

                foreach (DO_TemplateBinary doObject in ((JsonEnumerable<DO_TemplateBinary>)(object)UnlockingRequestData))
                {
                    if (!string.IsNullOrEmpty(doObject.BinaryUid))
                    {
                        uidsBinariesToDownload.Add(doObject.BinaryUid);
                    }
                }
            }
            else if (UnlockingRequestData as JsonEnumerable<DO_ItemBinary> != null)
            {
                ((JsonEnumerable<DO_ItemBinary>)(object)UnlockingRequestData).Reset();

                foreach (DO_ItemBinary doObject in ((JsonEnumerable<DO_ItemBinary>)(object)UnlockingRequestData))
                {
                    if (!string.IsNullOrEmpty(doObject.BinaryUid))
                    {
                        uidsBinariesToDownload.Add(doObject.BinaryUid);
                    }
                }
            }
            else if (UnlockingRequestData as JsonEnumerable<DO_Item> != null)
            {
                ((JsonEnumerable<DO_Item>)(object)UnlockingRequestData).Reset();

                foreach (DO_Item doObject in ((JsonEnumerable<DO_Item>)(object)UnlockingRequestData))
                {
                    if (!string.IsNullOrEmpty(doObject.HighlightedDocumentUid))
                    {
                        uidsBinariesToDownload.Add(doObject.HighlightedDocumentUid);
                    }
                }
            }

            // Serialization waits until at most one blocking request is left; for example,
            // identifiers "a" and then "b" from two unlocks give {"BinaryUid":["a","b"]}.
            if (BlockingRequests.Count <= 1)
            {

                DataBinaryToSend uidData = new DataBinaryToSend
                {
                    BinaryUid = uidsBinariesToDownload
                };

                JSON = JsonConvert.SerializeObject(uidData);
            }

            return base.Unlock(request, UnlockingRequestData);
        }

        /// <summary>
        /// This struct sets the JSON shape: a single BinaryUid array property.
        /// </summary>
        struct DataBinaryToSend
        {
            public List<string> BinaryUid { get; set; }
        }
    }
}
