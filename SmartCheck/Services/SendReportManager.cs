using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Linq;
using SmartCheck.Models;
using SmartCheck.ServerConfigs;
using weldeLix.Models;
using weldeLix.Models.Requests;
using weldeLix.Services.WebRequests;
using weldeLix.Tools;
using Newtonsoft.Json;
using SmartCheck.Models.DOs;
using SmartCheck.Common;
using SmartCheck.Models.DAOs;
using SmartCheck.Services.DeleteDataFromDB;
using Xamarin.Forms;
using System.Net.Http;
using System.IO;
using SQLite;
using System.Reactive.Linq;
using SmartCheck.Localization;

namespace SmartCheck.Services
{
    /// <summary>
    /// Singleton. Reports are posted to the checklist server and their binaries to the library
    /// server, with each report held back until its uploads complete.
    /// </summary>
    public class SendReportManager
    {
        /// <summary>
        /// Request body used to ask the checklist server for a report's current binaries.
        /// </summary>
        public class ReportBinaryJSON
        {
            public string ReportUid { get; set; }

            //Boolean baja lógica
            [JsonConverter(typeof(JsonBooleanConverter))]
            public bool Enabled { get; set; } = true;
        }
        
        /// <summary>
        /// Emits a ReportUid only after the report's success handling has finished.
        /// </summary>
        public Subject<string> OnSendedReportOkSubject = new Subject<string>();
        public IObservable<string> OnSendedReportOkObserv => OnSendedReportOkSubject;

        static SendReportManager()
        {
            Instance = new SendReportManager();
        }

        private SendReportManager() { }

        public static SendReportManager Instance { get; }

        /// <summary>
        /// The three groups are queued in this order: ended, in-course pending, then active
        /// pending.
        /// </summary>
        public async Task SendPendings()
        {
            //Forzado de envoi de informes ya finalizados (solo sacar fotos y meter datos)
            List<DO_Report> unfinishedReports = await DAO_Report.GetEndedReports();
            foreach (var report in unfinishedReports)
            {
                await SendReport(report);
            }


            //Reanudación de informes en curso
            List<DO_Report> enCursoReports = await DAO_Report.GetEnCursoPendingReports();
            foreach (var report in enCursoReports)
            {
                await SendReport(report);
            }

            //Proceso de envio de informes finalizados
            List<DO_Report> activoPendingReports = await DAO_Report.GetActivoPendingReports();
            foreach (var report in activoPendingReports)
            {
                await SendReport(report);
            }
        }

        /// <summary>
        /// Lee los datos del informe pasado como parametro y genera la petición para ir al server y meterlos en sistema
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public async Task<ReportCompleted> SendReport(DO_Report report)
        {
            //Se crea el entorno completo para poder modificar y enviar posteriormente las reglas
            ReportCompleted reportCompleted = new ReportCompleted
            {
                ReportUid = report.ReportUid,
                ChangedAt = report.ChangedAt,
                Enabled = report.Enabled,
                ReportName = report.ReportName,
                ReportDescription = report.ReportDescription,
                ReportStartDate = report.ReportStartDate,
                ReportExpectedDate = report.ReportExpectedDate,
                ReportEndDate = report.ReportEndDate,
                StatusUid = report.StatusUid,
                UserUid = report.UserUid,
                TemplateUid = report.TemplateUid,
                ReportRelatedElement = report.ReportRelatedElement,
                ZoneUid = report.ZoneUid,
                IsAction = report.IsAction
            };
            // The lists always exist, even with no rows, so Unlock and DeleteWriteDB can loop over
            // them without null checks.
            reportCompleted.ReportItems = new List<DO_ReportItem>();
            reportCompleted.ReportHeaderItems = new List<DO_ReportHeaderItem>();
            reportCompleted.ReportItemBinarys = new List<DO_ReportItemBinary>();
            reportCompleted.ReportBinarys = new List<DO_ReportBinary>();

            //Variables locales
            List<DO_Binary> binaryToSend = new List<DO_Binary>();
            // Holds BinaryUids. They match the IDs given to the upload requests below, which links
            // each upload to the report request it blocks.
            List<string> blockingRequests = new List<string>();

            //Obtenemos la lista de HEADER, ITEMS, ITEMSBINARY y BINARY
            var itemList = await DAO_ReportHeaderItem.GetReportHeaderItems(reportCompleted.ReportUid,
                GlobalKeys.ReportsDatabase);
           
            foreach (var item in itemList)
            {
                reportCompleted.ReportHeaderItems.Add(item);
            }

            var reportItemsList = await DAO_ReportItem.GetReportItems(reportCompleted.ReportUid, GlobalKeys.ReportsDatabase);

            string debugItemBinary = "";
            
            foreach (var reportItem in reportItemsList)
            {
                reportCompleted.ReportItems.Add(reportItem);
                
                //se recogen los itemsbinary para añadir a la lista de completed
                foreach (var itemBinary in await DAO_ReportItemBinary.GetReportItemsBinaryWriteDB(reportItem.ReportItemUid))
                {
                    reportCompleted.ReportItemBinarys.Add(itemBinary);
                    debugItemBinary += $"[{itemBinary.ReportItemBinaryUid}]";
                    DO_Binary binary = await DAO_Binary.GetBinaryByUIDReportDB(itemBinary.BinaryUid);

                    if (binary != null)
                    {
                        //Si se encuentra en server y si ya están en la lista no se añaden de nuevo

                        if(binary.BinaryUrl == null)
                        {
                            DO_Binary binaryAux = null;
                            foreach (DO_Binary tempBinary in binaryToSend)
                            {
                                if(tempBinary.BinaryUid == binary.BinaryUid)
                                {
                                    binaryAux = tempBinary;
                                }
                            }
                            if(binaryAux == null)
                            {
                                binaryToSend.Add(binary);
                                blockingRequests.Add(binary.BinaryUid);
                            }
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(reportItem.ReportItemBinaryImageUid))
                {
                    DO_Binary itemBinaryImage = await DAO_Binary.GetBinaryByUIDReportDB(reportItem.ReportItemBinaryImageUid);
                    if(itemBinaryImage != null)
                    {
                        if(itemBinaryImage.BinaryUrl == null)
                        {
                            DO_Binary binaryAux = null;
                            foreach (DO_Binary tempBinary in binaryToSend)
                            {
                                if (tempBinary.BinaryUid == itemBinaryImage.BinaryUid)
                                {
                                    binaryAux = tempBinary;
                                }
                            }
                            if (binaryAux == null)
                            {
                                binaryToSend.Add(itemBinaryImage);
                                blockingRequests.Add(itemBinaryImage.BinaryUid);
                            }
                        }
                    }
                }
            }

            // Action binaries are collected only for action reports.
            if (reportCompleted.IsAction)
            {
                foreach (var reportBinary in await DAO_ActionBinary.GetActionsBinaryByReportUid(report.ReportUid, GlobalKeys.ReportsDatabase))
                {
                    reportCompleted.ReportBinarys.Add(reportBinary);

                    debugItemBinary += $"[{reportBinary.ReportBinaryUid}]";

                    var reportBinaryTemp = await DAO_Binary.GetBinaryByUIDReportDB(reportBinary.BinaryUid);

                    if (reportBinaryTemp != null)
                    {
                        //Si se encuentra en server y si ya están en la lista no se añaden de nuevo
                        if(reportBinaryTemp.BinaryUrl == null)
                        {
                            DO_Binary binaryAux = null;
                            foreach (DO_Binary tempBinary in binaryToSend)
                            {
                                if (tempBinary.BinaryUid == reportBinaryTemp.BinaryUid)
                                {
                                    binaryAux = tempBinary;
                                }
                            }
                            if (binaryAux == null)
                            {
                                binaryToSend.Add(reportBinaryTemp);
                                blockingRequests.Add(reportBinaryTemp.BinaryUid);
                            }
                        }

                    }
                }
			}

            var serializerSettings = new JsonSerializerSettings();
            // Every payload in this class uses this format, including the JSON that Unlock
            // rebuilds.
            serializerSettings.DateFormatString = "yyy-MM-dd HH:mm:ss.fff";
            string json = JsonConvert.SerializeObject(reportCompleted, serializerSettings);

            RequestCustomWebRequest request = new RequestCustomWebRequest(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Post, 
                                                                 ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.PostReportFull,
                                                                 json) { OnOK = OnSendReportRequestOK, OnFailed = OnSendReportRequestError };
            // The report request waits until every upload listed here has finished, and Unlock
            // rewrites the JSON with the uids those uploads return.
            request.BlockingRequests = blockingRequests;

            // The report request is queued before the uploads it depends on, so its blocking list
            // has to be complete at this point.
            await RequestManager.Instance.CreateRequest(request);

            //SEND BINARYS
            foreach (var binaryInfo in binaryToSend)
            {
                string jsonBinary = JsonConvert.SerializeObject(binaryInfo, serializerSettings);

                var binaryUploadRequest = new BinaryCustomWebRequest(ServerConfig_Library.Instance.HttpClient, HttpMethod.Post, binaryInfo, reportCompleted, ServerConfig_Library.Instance.GetCurrentServerUrl() + ServerConfig_Library.Instance.PostCreateBinary, jsonBinary)
                {
                    OnOK = OnBinaryUploadOK,
                    OnFailed = OnSendReportRequestError,
                    ID = binaryInfo.BinaryUid
                };

                await RequestManager.Instance.CreateRequest(binaryUploadRequest);
            }
            Console.WriteLine("REPORT COMPLETED: " + debugItemBinary);

            return reportCompleted;
        }

        /// <summary>
        /// Rebuilds only the upload list from the database. The header, items and report fields are
        /// reused from reportCompleted as they stand.
        /// </summary>
        public async Task<ReportCompleted> RetryReportCompleted(ReportCompleted reportCompleted)
        {
            List<DO_Binary> binaryToSend = new List<DO_Binary>();
            List<string> blockingRequests = new List<string>();

            foreach (DO_ReportItem reportItem in reportCompleted.ReportItems)
            {
                foreach (var itemBinary in await DAO_ReportItemBinary.GetReportItemsBinaryWriteDB(reportItem.ReportItemUid))
                {
                    DO_Binary binary = await DAO_Binary.GetBinaryByUIDReportDB(itemBinary.BinaryUid);
                    // Binaries that are missing or already uploaded are skipped.
                    if (binary == null || binary.BinaryUrl != null)
                    {
                        continue;
                    }
                    DO_Binary binaryAux = null;
                    foreach (DO_Binary tempBinary in binaryToSend)
                    {
                        if (tempBinary.BinaryUid == binary.BinaryUid)
                        {
                            binaryAux = tempBinary;
                        }
                    }
                    if(binaryAux == null)
                    {
                        binaryToSend.Add(binary);
                        blockingRequests.Add(binary.BinaryUid);
                    }
                }

                if (!string.IsNullOrWhiteSpace(reportItem.ReportItemBinaryImageUid))
                {
                    DO_Binary itemBinaryImage = await DAO_Binary.GetBinaryByUIDReportDB(reportItem.ReportItemBinaryImageUid);
                    if(itemBinaryImage != null)
                    {
                        if (itemBinaryImage.BinaryUrl == null)
                        {
                            DO_Binary binaryAux = null;
                            foreach (DO_Binary tempBinary in binaryToSend)
                            {
                                if (tempBinary.BinaryUid == itemBinaryImage.BinaryUid)
                                {
                                    binaryAux = tempBinary;
                                }
                            }
                            if (binaryAux == null)
                            {
                                binaryToSend.Add(itemBinaryImage);
                                blockingRequests.Add(itemBinaryImage.BinaryUid);
                            }
                        }
                    }
                }
            }

            var serializerSettings = new JsonSerializerSettings();
            serializerSettings.DateFormatString = "yyy-MM-dd HH:mm:ss.fff";

            if (reportCompleted.IsAction)
            {
                foreach (var reportBinary in await DAO_ActionBinary.GetActionsBinaryByReportUid(reportCompleted.ReportUid, GlobalKeys.ReportsDatabase))
                {
                    DO_Binary reportBinaryTemp = await DAO_Binary.GetBinaryByUIDReportDB(reportBinary.BinaryUid);
                    if (reportBinaryTemp != null && reportBinaryTemp.BinaryUrl == null && !binaryToSend.Any(x => x.BinaryUid == reportBinaryTemp.BinaryUid))
                    {
                        binaryToSend.Add(reportBinaryTemp);
                        blockingRequests.Add(reportBinaryTemp.BinaryUid);
                    }
                }
            }

            // Matching is by substring. A report request already queued for this ReportUid to
            // PostReportFull is not queued again, but its binaries are still queued below.
            if (!RequestManager.Instance.GetRequests().Any(x => x.JSON.Contains(reportCompleted.ReportUid) && x.URL.Contains(ServerConfig_Checklist.Instance.PostReportFull)))
            {
                string json = JsonConvert.SerializeObject(reportCompleted, serializerSettings);
                RequestCustomWebRequest request = new RequestCustomWebRequest(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Post,
                                                                 ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.PostReportFull,
                                                                 json) { OnOK = OnSendReportRequestOK, OnFailed = OnSendReportRequestError };
                request.BlockingRequests = blockingRequests;

                Console.WriteLine("Blockingrequest of " + request.ID + "List:\n");
                foreach (var b in blockingRequests)
                {
                    Console.WriteLine(b.ToString() + "\n");
                }

                await RequestManager.Instance.CreateRequest(request);
            }
            //SEND BINARYS
            foreach (var binaryInfo in binaryToSend)
            {
                string jsonBinary = JsonConvert.SerializeObject(binaryInfo, serializerSettings);

                var binaryUploadRequest = new BinaryCustomWebRequest(ServerConfig_Library.Instance.HttpClient, HttpMethod.Post, binaryInfo, reportCompleted, ServerConfig_Library.Instance.GetCurrentServerUrl() + ServerConfig_Library.Instance.PostCreateBinary, jsonBinary)
                {
                    OnOK = OnBinaryUploadOK,
                    OnFailed = OnSendReportRequestError,
                    ID = binaryInfo.BinaryUid
                };

                await RequestManager.Instance.CreateRequest(binaryUploadRequest);
            }

            return reportCompleted;
        }
        public async Task OnBinaryUploadOK(IWebRequestData requestExecuted, JsonEnumerable<DO_Binary> requestResult)
        {
            Console.WriteLine($"REQUEST OK [{requestExecuted.URL}] [{requestExecuted.JSON}]");

            try
            {
                //Borrado del fichero local una vez subido para liberar espacio y evitar crecimiento dispara
                foreach (DO_Binary binaryResponse in requestResult)
                {
                    // The request body is the uploaded binary. It is the same for every response
                    // element.
                    DO_Binary reqExecutedBinary = JsonConvert.DeserializeObject<DO_Binary>(requestExecuted.JSON);
                    
                    DO_Binary doBinary = await GlobalKeys.ReportsDatabase.Table<DO_Binary>().Where(x => x.BinaryUid.Equals(reqExecutedBinary.BinaryUid)).FirstOrDefaultAsync();

                    if(doBinary != null)
                    {
                        // The server response lacks these local fields. They are copied from the
                        // local row so InsertOrReplace does not blank them.
                        binaryResponse.BinaryPath = doBinary.BinaryPath;
                        binaryResponse.BinaryBase64 = doBinary.BinaryBase64;
                        binaryResponse.BinaryGeolocation = doBinary.BinaryGeolocation;
                        binaryResponse.BinaryDescription = doBinary.BinaryDescription;
                    }

                    //Si el binary actual es distinto al que se envió, es que era un nuevo placeholder. Por tanto hay que actualizar y marcar la UID de esta response
                    //Ya que realmente el server ya tenía ese campo y ha generado uno nuevo.
                    if (reqExecutedBinary.BinaryUid != binaryResponse.BinaryUid)
                    {
                        await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(binaryResponse); //Se actualiza en base de datos de informes el binary

                        //Como el UID del DO_Binary es cambiado por server hay que realizar un updateo en TODAS las entidades que tengan relacionado el BinaryUID
                        string query = @"UPDATE DO_ReportBinary SET BinaryUid=? WHERE BinaryUid=?";

                        await GlobalKeys.ReportsDatabase.ExecuteAsync(query, binaryResponse.BinaryUid, reqExecutedBinary.BinaryUid).ConfigureAwait(false);
                        await GlobalKeys.ReportsDatabase.DeleteAsync(reqExecutedBinary); //Eliminamos el placeholder que se creó y se actualizó (ahora tendre el nuevo creado)
                    }
                    else
                    {
                        await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(binaryResponse); //Si fue igual solo se actualiza
                    }

                    //Actualizamos la tabla de informes enviados del dia
                    await GlobalKeys.SyncDatabase.InsertOrReplaceAsync(binaryResponse).ConfigureAwait(false);


                    //Mirar si el binary a borrar es el mapa de illas y no borrar si ya está sincronizado
                    if (((SendReportManager.BinaryCustomWebRequest)requestExecuted).ReportCompleted.StatusUid != "93BAEF72-93D9-EB11-80FB-0050562E716F")
                    {
                        //Borrar el fichero temporal local una vez subido, para no abusar del almacenamiento
                        DO_Binary binaryToDelete = ((SendReportManager.BinaryCustomWebRequest)requestExecuted).Binary;
                        if (binaryToDelete != null)
                        {
                            // File.Exists returns false for a null path, so binaries without a
                            // local file are skipped.
                            if (File.Exists(binaryToDelete.BinaryPath))
                            {
                                File.Delete(binaryToDelete.BinaryPath);
                            }
                        }

                        //Cuando el binary es sincronizado, borramos el binary de nuestra base de datos de informes
                        await DAO_Binary.DeleteBinaryReportByUID(binaryResponse.BinaryUid).ConfigureAwait(false);
                    }

                    //Lanzamos la petición para obtener los posibles binarios que se hayan creado desde la finalización de este report
                    DO_Binary currentBinary = await DAO_Binary.GetBinaryByUID(binaryResponse.BinaryUid);

                    // Only a binary that is found here triggers the follow-up request. Its results
                    // are saved to SyncDatabase by OnSendBinaryActionOK.
                    if (currentBinary != null)
                    {
                        var serializerSettings = new JsonSerializerSettings();
                        serializerSettings.DateFormatString = "yyy-MM-dd HH:mm:ss.fff";
                        string json = JsonConvert.SerializeObject(new DownloadActBinaries.DownloadBinaries.BinaryJSON { Enabled = true, BinaryUid = new List<string> { currentBinary.BinaryUid } }, serializerSettings);

                        var getActionsBinary = new BinaryActionCustomWebRequest(ServerConfig_Library.Instance.HttpClient, HttpMethod.Post,
                            ServerConfig_Library.Instance.GetCurrentServerUrl() + ServerConfig_Library.Instance.GetActionBinaries, json)
                        {
                            OnOK = OnSendBinaryActionOK,
                            OnFailed = OnSendReportRequestError
                        };

                        await RequestManager.Instance.CreateRequest(getActionsBinary);

                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error controlado en SendReportManager/OnBinaryUploadOK: " + e.Message + " \n Trace " + e.StackTrace);
            }
        }

        /// <summary>
        /// Order matters: copy to SyncDatabase, refresh action binaries, delete from the write
        /// database, then notify. Index 0 assumes the server returned at least one report.
        /// </summary>
        public async Task OnSendReportRequestOK(IWebRequestData requestExecuted, ReportCompleted[] requestResult)
        {
            Console.WriteLine($"REQUEST OK [{requestExecuted.URL}] [{requestExecuted.JSON}]");

            //Realizar el proceso previo de Insertar en la DB de Backups y dependencias previo al ańadido en base de datos consulta/sync
            //por si falla no se elimina de base de datos de creación, para poder realizar consistencias en caso de problemas gordos....
            await CreateReportSyncDB(requestResult[0]);

            //Es necesario realizar un update de los reportbinarys (acciones) ya que una vez creado el informe puede que se creen acciones sobre este informe y se
            //necesita indicar en el sync/consultas que se encuentra este report actualmente enviado (pero además con los ReportBinary actualizados)
            await UpdateReportBinaries(requestResult[0].ReportUid);
            // The request's own JSON is used because it lists the local header, item and binary
            // uids that DeleteWriteDB must remove.
            ReportCompleted originalReport = JsonConvert.DeserializeObject<ReportCompleted>(requestExecuted.JSON);

            //si el informe se está finalizando se borra para que esté siempre en la tabla de reports y no se vuelva a enviar
            if ((JsonConvert.DeserializeObject<ReportCompleted>(requestExecuted.JSON)).StatusUid != "93BAEF72-93D9-EB11-80FB-0050562E716F")
            {
                //llamada al metodo que borra de la tabla
                await DeleteWriteDB(originalReport);
                // DeleteTemplateLogic is async void and is not awaited. It runs alongside the
                // notification below, and its exceptions do not reach this handler.
                DeleteTemplateLogic(requestResult[0].TemplateUid, requestResult[0].StatusUid);
            }

            //Esto siempre lo último para notificar que este report ya está subido correctamente en informes y poder borrar los placeholders que se insertan de imagenes maps de zonas)
            OnSendedReportOkSubject.OnNext(requestResult[0].ReportUid);
        }

        public async Task OnSendBinaryActionOK(IWebRequestData requestExecuted, JsonEnumerable<DO_Binary> requestResult)
        {
            Console.WriteLine($"REQUEST OK [{requestExecuted.URL}] [{requestExecuted.JSON}]");

            foreach (DO_Binary reportBinary in requestResult)
            {
                await GlobalKeys.SyncDatabase.InsertOrReplaceAsync(reportBinary).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Mira los Informes que están pendientes de borrar y si lo está, lo borra
        /// </summary>
        /// <param name="templateUID"></param>
        private async void DeleteTemplateLogic(string templateUID, string statusTemplateUID)
        {
            //Si no existe la tabla de plantillas pendientes de borrar la ha de crear porque es la primera vez que se accede
            await GlobalKeys.SyncDatabase.CreateTableAsync<TemplatesPendingToDelete>(CreateFlags.None);


            //Cogemos las Plantillas pendientes de borrar
            List<TemplatesPendingToDelete> templates = await GlobalKeys.SyncDatabase.QueryAsync<TemplatesPendingToDelete>("SELECT * FROM TemplatesPendingToDelete");


            //Si la plantilla ha sido borrada para ser eliminada del sincro y tambien la plantilla de informes (DO_Template y DO_Reports) para que deje de mostrarse
            if (templates.Where(templateToDelete => templateToDelete.ToDeleteTemplateUid.Equals(templateUID)).Count() == 1) //Si hay 1 plantilla pendiente de borrado en DDBB
            {
                // A true result allows the template data to be deleted.
                bool canDeleteTemplate = await DAO_Report.CheckIfTemplateHasReportInCourse(templateUID);
                if (canDeleteTemplate)
                {
                    if (statusTemplateUID.Equals( "6EEFB93A-EB74-EA11-80F9-0050562E716F"))
                    {
                        // The uid is passed wrapped in single quotes. The second argument is given
                        // only for this StatusUid.
                        await DeleteTemplateDataService.DeleteDataFromTemplateUID("'" + templateUID + "'", "'" + templateUID + "'");
                    }
                    else
                    {
                        await DeleteTemplateDataService.DeleteDataFromTemplateUID("'" + templateUID + "'", null);
                    }
                    //Eliminar de TemplatesPendingToDelete
                    await GlobalKeys.SyncDatabase.DeleteAsync(new TemplatesPendingToDelete() { ToDeleteTemplateUid = templateUID });
                }
            }
        }
		
		/// <summary>
        /// Este proceso es necesario realizarlo al actualizar un report, para saber si despues de subir todo, se generaron nuevas acciones que solo se updatearon en base de datos pending
        /// y ahora debemos solicitar al server la última version de todos los ReportBinarys añadiendo add/update/delete para poder mostrar todos los reportes (los que ya estan subidos)
        /// </summary>
        /// <param name="reportUid"></param>
        private async Task UpdateReportBinaries(string reportUid)
        {
            var serializerSettings = new JsonSerializerSettings();
            serializerSettings.DateFormatString = "yyy-MM-dd HH:mm:ss.fff";

            var jsonToSend = new ReportBinaryJSON { Enabled = true, ReportUid = reportUid };

            //Serializamos los datos y los enviamos/salvamos en DDBB
            string json = JsonConvert.SerializeObject(jsonToSend, serializerSettings);

            //Request que obtiene la lista actual de ReportBinarys que exiisten en el informe
            string url = ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllActionsBinaries;

            // The uid is sent as a JSON body on a GET request.
            var request = new BasicWebRequest<List<DO_ReportBinary>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, url, json, DelReportBinaryOnOK, OnSendReportRequestError);
            await RequestManager.Instance.CreateRequest(request);
        }

        /// <summary>
        /// Se actualizan los nuevos binarios que se crearon desde el uso de la app, fuera de un report activo, y por tanto no fueron solicitados en anteriores cargas, añadiendolos aqui
        /// </summary>
        /// <param name="requestExecuted"></param>
        /// <param name="requestResult"></param>
        /// <returns></returns>
        private async Task DelReportBinaryOnOK(IWebRequestData requestExecuted, List<DO_ReportBinary> requestResult)
        {
            // One "?" per uid, with ReportUid last for the final placeholder. For example, three
            // binaries give "?,?,?" and arguments [u1, u2, u3, ReportUid].
            string uids = ""; //Lista de las uids que actualmente tiene el informe para ser eliminadas, las que no estén, fuera
            List<object> args = new List<object>();

            var reqExecutedReportBinary = JsonConvert.DeserializeObject<ReportBinaryJSON>(requestExecuted.JSON);


            // An empty server list takes the other branch, which deletes every DO_ReportBinary row
            // for the report.
            if (requestResult.Count > 0)
            {
                foreach (var reportBinary in requestResult)
                {
                    uids += "?,";
                    args.Add(reportBinary.ReportBinaryUid);
                    await GlobalKeys.SyncDatabase.InsertOrReplaceAsync(reportBinary);
                }
                //Elimino la última coma
                uids = uids.TrimEnd(',');
                args.Add(reqExecutedReportBinary.ReportUid);

                //Se borrarán todas las acciones que no estén en la lista de UIDs recibida (las eliminadas)
                string sql = $@"DELETE FROM DO_ReportBinary WHERE DO_ReportBinary.ReportBinaryUid NOT IN ({uids}) AND DO_ReportBinary.ReportUid = ?";

                await GlobalKeys.SyncDatabase.ExecuteAsync(sql, args.ToArray());
            }
            else
            {
                //Si no se reciben acciones es que se habrán eliminado todas las que existían para este report por la gestión de acciones
                string sql = @"DELETE FROM DO_ReportBinary WHERE   DO_ReportBinary.ReportUid  = ?";

                await GlobalKeys.SyncDatabase.ExecuteAsync(sql, reqExecutedReportBinary.ReportUid);
            }
        }

        /// <summary>
        /// Each delete uses a new object that carries only the key. An exception stops the
        /// remaining deletes, including the DO_Report row.
        /// </summary>
        private async Task DeleteWriteDB(ReportCompleted reportCompleted)
        {
            try
            {
                //primero se borra de la tabla HeaderItem
                if (reportCompleted.ReportHeaderItems.Count > 0)
                {
                    foreach (var headerItem in reportCompleted.ReportHeaderItems)
                    {
                        await GlobalKeys.ReportsDatabase.DeleteAsync(new DO_ReportHeaderItem() { ReportHeaderItemUid = headerItem.ReportHeaderItemUid }).ConfigureAwait(false);
                    }
                }

                //luego se borra de la tabla Item
                if (reportCompleted.ReportItems.Count > 0)
                {
                    foreach (var reportItem in reportCompleted.ReportItems)
                    {
                        await GlobalKeys.ReportsDatabase.DeleteAsync(new DO_ReportItem() { ReportItemUid = reportItem.ReportItemUid }).ConfigureAwait(false);
                    }
                }

                //luego se borra de la tabla ItemBinary
                if (reportCompleted.ReportItemBinarys.Count > 0)
                {
                    foreach (var reportItemBinary in reportCompleted.ReportItemBinarys)
                    {
                        await GlobalKeys.ReportsDatabase.DeleteAsync(new DO_ReportItemBinary() { ReportItemBinaryUid = reportItemBinary.ReportItemBinaryUid }).ConfigureAwait(false);
                    }
                }

                //luego se borra de la tabla Binary
                if (reportCompleted.ReportBinarys.Count > 0)
                {
                    foreach (var reportBinary in reportCompleted.ReportBinarys)
                    {
                        await GlobalKeys.ReportsDatabase.DeleteAsync(new DO_ReportBinary() { ReportBinaryUid = reportBinary.ReportBinaryUid }).ConfigureAwait(false);
                    }
                }

                await GlobalKeys.ReportsDatabase.DeleteAsync(new DO_Report() { ReportUid = reportCompleted.ReportUid }).ConfigureAwait(false);
            }
            catch (Exception e) //Error controlado por si algún report es finalizado y no sincronizado porque se borró de dat
            {
                Console.WriteLine("Excepción controlada en SendReportManager: " + e.Message +  " \n Trace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Insertar en fichero de consulta y en la base de datos de sincro para diario y para no ser borrado por MAX_REPORT_SAVE
        /// </summary>
        /// <param name="reportCompleted"></param>
        private async Task CreateReportSyncDB(ReportCompleted reportCompleted)
        {
            var originalReport = await DAO_Report.GetReportByUid(reportCompleted.ReportUid, GlobalKeys.ReportsDatabase);
            await GlobalKeys.SyncDatabase.InsertOrReplaceAsync(originalReport).ConfigureAwait(false);

            var reportItems = await DAO_ReportItem.GetReportItemsAux(reportCompleted.ReportUid, GlobalKeys.ReportsDatabase);

            foreach (var reportItem in reportItems)
            {
                await GlobalKeys.SyncDatabase.InsertOrReplaceAsync(reportItem).ConfigureAwait(false);
            }

            var itemList = await DAO_ReportHeaderItem.GetReportHeaderItems(reportCompleted.ReportUid,
                      GlobalKeys.ReportsDatabase);

            foreach (var item in itemList)
            {
                await GlobalKeys.SyncDatabase.InsertOrReplaceAsync(item).ConfigureAwait(false);
            }
            
            // Rows are copied from ReportsDatabase to SyncDatabase before DeleteWriteDB removes
            // them from the write database.
            var reportBinaries = await DAO_ActionBinary.GetActionsBinaryByReportUid(reportCompleted.ReportUid, GlobalKeys.ReportsDatabase);

            foreach (var reportBinary in reportBinaries)
            {
                await GlobalKeys.SyncDatabase.InsertOrReplaceAsync(reportBinary).ConfigureAwait(false);
            };
        }

        /// <summary>
        /// Error en la solicitud, ver tipo de error
        /// </summary>
        /// <param name="requestErrorType"></param>
        /// <param name="requestExecuted"></param>
        /// <param name="errorGiven"></param>
        /// <returns></returns>
        public async Task OnSendReportRequestError(RequestErrorType requestErrorType, IWebRequestData requestExecuted, string errorGiven)
        {
            Console.WriteLine($"REQUEST ERROR [{requestExecuted.URL}] ERROR: [{errorGiven}] ERROR TYPE: [{requestErrorType}]");

            //En caso de no haberse conseguido enviar el informe se muestra un mensaje de error para que vuelva a intentarse de nuevo mientras no haya problemas

            string json = requestExecuted.JSON;
            ReportCompleted reportCompleted = JsonConvert.DeserializeObject<ReportCompleted>(json);
            // Only report posts and binary uploads prompt for a retry. Other failed requests are
            // just logged.
            if (!(requestExecuted is RequestCustomWebRequest) && !(requestExecuted is BinaryCustomWebRequest))
                return;
            // An upload's JSON is the binary, so the report is taken from the request object
            // instead.
            if (requestExecuted is BinaryCustomWebRequest)
                reportCompleted = ((BinaryCustomWebRequest)requestExecuted).ReportCompleted;
            if (await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Error"),
                AppResources.ResourceManager.GetString("txt_RetrySendChecklist")
                + " \""
                + reportCompleted.ReportName 
                + " (" 
                + reportCompleted.ReportEndDate?.ToLocalTime().ToString() 
                + ")\"", 
                AppResources.ResourceManager.GetString("txt_Retry"), 
                AppResources.ResourceManager.GetString("txt_CancelRetry")))
            {
                // A retry that fails reaches this handler again and prompts again.
                await RetryReportCompleted(reportCompleted);
            }
        }
        /// <summary>
        /// Carries the uploaded binary and its owning report so Unlock can rewrite references to
        /// it.
        /// </summary>
        public class BinaryCustomWebRequest : PerformanceListWebRequest<DO_Binary>
        {
            public DO_Binary Binary { get; set; }
            public ReportCompleted ReportCompleted { get; set; }

            public BinaryCustomWebRequest(HttpClient httpClient, HttpMethod httpMethod, DO_Binary binary,
                ReportCompleted report, string url, string json, OnDone<JsonEnumerable<DO_Binary>> onOk = null, OnError onError = null)
            {
                HttpClient = httpClient;
                HttpMethod = httpMethod;
                Binary = binary;
                ReportCompleted = report;
                URL = url;
                JSON = json;
                // Callers in this class replace this ID with the BinaryUid.
                ID = Guid.NewGuid().ToString();
                OnOK = onOk;
                OnFailed = onError;
            }
        }

        public class BinaryActionCustomWebRequest : PerformanceListWebRequest<DO_Binary>
        {
            public DO_Binary Binary { get; set; }
            public ReportCompleted ReportCompleted { get; set; }

            public BinaryActionCustomWebRequest(HttpClient httpClient, HttpMethod httpMethod,
                string url, string json, OnDone<JsonEnumerable<DO_Binary>> onOk = null, OnError onError = null)
            {
                HttpClient = httpClient;
                HttpMethod = httpMethod;
                URL = url;
                JSON = json;
                ID = Guid.NewGuid().ToString();
                OnOK = onOk;
                OnFailed = onError;
            }
        }
        public class RequestCustomWebRequest : BasicWebRequest<ReportCompleted[]>
        {
            public string JSONBase { get; set; }
            public RequestCustomWebRequest(HttpClient httpClient, HttpMethod httpMethod, string url, string json, OnDone<ReportCompleted[]> onOk = null, OnError onError = null) : base(httpClient, httpMethod, url, json, onOk, onError)
            {

            }
            /// <summary>
            /// Called when a blocking request finishes, with that request's result. For a binary
            /// upload, every reference to the uploaded BinaryUid is changed to the uid the server
            /// returned, and the report JSON is rebuilt so the report is posted with server uids.
            /// For example, if placeholder "P" comes back as "S", every ReportItemBinaryImageUid,
            /// item BinaryUid and report BinaryUid equal to "P" becomes "S" before the report
            /// request runs.
            /// </summary>
            public override Task<bool> Unlock<K>(WebRequest<K> request, K UnlockingRequestData)
            {
                if ((object)request is SendReportManager.BinaryCustomWebRequest binaryRequest)
                {
                    if ((object)UnlockingRequestData is JsonEnumerable<DO_Binary> list)
                    {
                        list.Reset();
                        List<DO_Binary> binaries = new List<DO_Binary>();

                        foreach (var binary in list)
                        {
                            binaries.Add(binary);
                        }

                        foreach (var itemBinary in binaryRequest.ReportCompleted.ReportItemBinarys)
                        {
                            if (itemBinary.BinaryUid == binaryRequest.Binary.BinaryUid)
                            {
                                // Uses the first element of the upload result; an empty result
                                // throws ArgumentOutOfRangeException.
                                itemBinary.BinaryUid = binaries[0].BinaryUid;
                                // UpdateAsync is not awaited. The JSON below is rebuilt from the
                                // in-memory objects whether or not these writes have finished.
                                GlobalKeys.ReportsDatabase.UpdateAsync(itemBinary);
                            }
                        }
                        foreach (var reportItem in binaryRequest.ReportCompleted.ReportItems)
                        {
                            if (reportItem.ReportItemBinaryImageUid == binaryRequest.Binary.BinaryUid)
                            {
                                reportItem.ReportItemBinaryImageUid = binaries[0].BinaryUid;
                                GlobalKeys.ReportsDatabase.UpdateAsync(reportItem);
                            }
                        }
                        foreach (var reportBinary in binaryRequest.ReportCompleted.ReportBinarys)
                        {
                            if (reportBinary.BinaryUid == binaryRequest.Binary.BinaryUid)
                            {
                                reportBinary.BinaryUid = binaries[0].BinaryUid;
                                GlobalKeys.ReportsDatabase.UpdateAsync(reportBinary);
                            }
                        }
                        var serializerSettings = new JsonSerializerSettings();
                        serializerSettings.DateFormatString = "yyy-MM-dd HH:mm:ss.fff";
                        JSON = JsonConvert.SerializeObject(binaryRequest.ReportCompleted, serializerSettings);
                    }
                }
                return base.Unlock(request, UnlockingRequestData);
            }

        }
    }
}
