/*
 * Prepares the documents attached to template items. Each item is linked to its binary's metadata
 * and to a local path under Template_Photos named by binary uid, and missing image files are
 * downloaded from the library server. Failures of the download pass are retried while online, with
 * the attempt count carried through the list overload. Results are string codes: "OK",
 * "errorInternet" or "errorDisplay". MigrateData moves image files saved under the storage root by
 * binary name into the uid-named layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using weldeLix.Services.WebRequests;
using static SmartCheck.Common.GlobalKeys;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.ServerConfigs;
using Xamarin.Essentials;
using SmartCheck.Services.Files;
using System.IO;

namespace SmartCheck.Services.DownloadFile
{
    public static class DownloadFileAndGenerate
    {

        /// <summary>
        /// Retry ceiling. The first call uses attempt 1 and retries run with 2, 3 and 4; a failure
        /// at 4 exceeds 3 and returns "errorDisplay", so DownloadFiles runs at most four times.
        /// </summary>
        static int MaxAttempts = 3;
        /// <summary>
        /// Loads the items with a document once, and retries reuse that list through the overload
        /// instead of querying again. A failure while offline returns "errorInternet" at once
        /// without retrying.
        /// </summary>
        public static async Task<string> GenerateDocumentItem(int attempt=1)
        {
            var itemWithDocument = await DAO_Template.GetItemWithDocument();
            try
            {
                return await DownloadFiles(itemWithDocument).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error en DownloadFileAndGenerate/GenerateDocumentItem: " + ex.Message);
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return "errorInternet";    
                } else 
                {
                    if (attempt <= MaxAttempts)
                    {
                        return await GenerateDocumentItem(itemWithDocument, ++attempt);
                    } else
                    {
                        return "errorDisplay";
                    }
                }
            }

        }
        /// <summary>
        /// Same retry rules as above, applied to a given item list.
        /// </summary>
        public static async Task<string> GenerateDocumentItem(List<DO_Item> data, int attempt = 1)
        {
            try
            {
                return await DownloadFiles(data).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error en DownloadFileAndGenerate/GenerateDocumentItem: " + ex.Message);
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)

                {
                    return "errorInternet";
                }
                else
                {
                    if (attempt <= MaxAttempts)
                    {
                        return await GenerateDocumentItem(data, ++attempt);
                    }
                    else
                    {
                        return "errorDisplay";
                    }
                }
            }

        }
        /// <summary>
        /// Updates and saves every item whose document binary exists locally, then downloads the
        /// image files not yet on disk. Only png, jpg and jpeg need the network: at the first such
        /// item found offline it returns "errorInternet", and items processed before it stay saved.
        /// The HashSet queues each binary uid once even when several items share it.
        /// </summary>
        private static async Task<string> DownloadFiles(List<DO_Item> itemWithDocument)
        {
            HashSet<string> itemsDocuments = new HashSet<string>();
            List<DownloadData> dataToDownload = new List<DownloadData>();
            var localStorage = FileManager.Instance.GetAppStorage();
            var TemplateStorage = localStorage + "/Template_Photos";

            if(!Directory.Exists(TemplateStorage))
                Directory.CreateDirectory(TemplateStorage);

            foreach (var item in itemWithDocument)
            {
                var documentData = await DAO_Binary.GetBinaryByUID(item.HighlightedDocumentUid);
                if (documentData != null) 
                {
                    // The path is Template_Photos/<BinaryUid>.<BinaryExt>, so items sharing a
                    // binary share one file.
                    var itemPath = TemplateStorage + "/" + documentData.BinaryUid + "." + documentData.BinaryExt;
                    item.DocumentPath = itemPath;
                    item.DocumentExt = documentData.BinaryExt;
                    item.DocumentName = documentData.BinaryName;
                    item.DocumentUrl = documentData.BinaryUrl;
                    await SyncDatabase.InsertOrReplaceAsync(item).ConfigureAwait(false);
                    if (documentData.BinaryExt == "png" || documentData.BinaryExt == "jpg" || documentData.BinaryExt == "jpeg")
                    {
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            if (!itemsDocuments.Contains(documentData.BinaryUid))
                            {
                                itemsDocuments.Add(documentData.BinaryUid);
                                // Files already present are not fetched again.
                                if (!File.Exists(item.DocumentPath))
                                {
                                    var toDownload = new DownloadData();
                                    toDownload.url = documentData.BinaryUrl;
                                    toDownload.name = $"{documentData.BinaryUid}.{documentData.BinaryExt}";
                                    dataToDownload.Add(toDownload);
                                }
                            }
                        }
                        else
                        {
                            return "errorInternet";
                        }
                    }
                }
            }
            var downloadingData = true;
            var pass = 0;
            // Downloads run in batches of up to 15 concurrent requests, and each batch finishes
            // before the next starts. For example, 40 files go as 15, 15 and 10, and the loop
            // returns "OK" when a take finds nothing left.
            if (dataToDownload.Count > 0) 
            {
                Console.WriteLine($"Total to download: {dataToDownload.Count}");
                while (downloadingData)
                {
                    var files = dataToDownload.Take(15);
                    Console.WriteLine($"Downloading {files.Count()} files");
                    if (files.Count() == 0)
                        return "OK";
                    Task[] tasks = new Task[files.Count()];
                    var i = 0;
                    foreach (var f in files)
                    {
                        tasks[i] = RequestManager.Instance.DownloadFileAsync(ServerConfig_Library.Instance.HttpClient, f.url, TemplateStorage, f.name); ;
                        i++;
                    }
                    await Task.WhenAll(tasks);
                    pass++;
                    dataToDownload.RemoveAll(x => files.Contains(x));
                }

            }
            
            return "OK";
        }

        /// <summary>
        /// Moves files from &lt;storage&gt;/&lt;BinaryName&gt;.&lt;BinaryExt&gt; to the uid-named
        /// path. The match counts items whose stored DocumentName equals this item's, before it is
        /// overwritten. With exactly one match, the item is updated and the file moved. With
        /// several, the item's current file is deleted and its path cleared, and the old file stays
        /// where it is. An item with a null DocumentName matches neither branch.
        /// </summary>
        public static async Task MigrateData() 
        {
            var itemWithDocument = await DAO_Template.GetItemWithDocument();
            var localStorage = FileManager.Instance.GetAppStorage();
            var TemplateStorage = localStorage + "/Template_Photos";

            if (!Directory.Exists(TemplateStorage))
                Directory.CreateDirectory(TemplateStorage);
            foreach (var item in itemWithDocument)
            {
                var documentData = await DAO_Binary.GetBinaryByUID(item.HighlightedDocumentUid);
                if (documentData != null)
                {
                    var path = localStorage + "/" + documentData.BinaryName + "." + documentData.BinaryExt;
                    var itemPath = TemplateStorage + "/" + documentData.BinaryUid + "." + documentData.BinaryExt;
                    if (File.Exists(path) && itemWithDocument.Count(x => x.DocumentName?.Equals(item.DocumentName) == true) == 1)
                    {
                        item.DocumentPath = itemPath;
                        item.DocumentExt = documentData.BinaryExt;
                        item.DocumentName = documentData.BinaryName;
                        item.DocumentUrl = documentData.BinaryUrl;
                        await SyncDatabase.InsertOrReplaceAsync(item).ConfigureAwait(false);
                        File.Move(path, itemPath);
                    }
                    else if (File.Exists(path) && itemWithDocument.Count(x => x.DocumentName?.Equals(item.DocumentName) == true) > 1) 
                    {
                        if (File.Exists(item.DocumentPath)) 
                        {
                            File.Delete(item.DocumentPath);
                        }
                        item.DocumentPath = string.Empty;
                        item.DocumentExt = documentData.BinaryExt;
                        item.DocumentName = documentData.BinaryName;
                        item.DocumentUrl = documentData.BinaryUrl;
                        await SyncDatabase.InsertOrReplaceAsync(item).ConfigureAwait(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One queued download: the source URL and the file name &lt;BinaryUid&gt;.&lt;BinaryExt&gt;,
    /// saved under Template_Photos.
    /// </summary>
    public class DownloadData { 
        public string url;
        public string name;
    }
}
