using AsyncAwaitBestPractices;
using weldeLix.Models.Requests;
using weldeLix.Services.Synchronization;
using weldeLix.Services.WebRequests;
using Newtonsoft.Json.Serialization;
using SmartCheck.Base;
using SmartCheck.Common;
using SmartCheck.Localization;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Models.VDOs;
using SmartCheck.Services;
using SmartCheck.Services.ConfigurationServer;
using SmartCheck.Services.DownloadActBinaries;
using SmartCheck.Services.DownloadFile;
using SmartCheck.Services.Syncronization;
using SmartCheck.ServerConfigs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Connectivity = Xamarin.Essentials.Connectivity;

namespace SmartCheck.Features.Descarga
{
    public class DescargaViewModel : BaseTemplateViewModel
    {
        IDisposable typeDownloadedSubsriber, errorRetriesSubsriber, typeStartDownloadSubsriber;

        public enum DownloadState
        {
            Downloaded,
            Failed,
            NotDownloadedYet
        }

        public enum TypeDownloadDataState
        {
            Donwloaded,
            Failed,
            NotDownloaded
        }

        public int downloaded
        {
            get
            {
                return DownloadList.Count(x => x.Value.Equals(DownloadState.Downloaded));
            }
        }

        int currentIndex;

        bool downloadLayoutIsVisible, errorLayoutIsVisible;
        string porcentaje = "0%", textErrorInfo;

        double porcentajeBar;
        string textInfo;

        readonly SemaphoreSlim semaphoreDataDownloaded = new SemaphoreSlim(1);

        public List<string> ListMessages = new List<string>();

        public DescargaViewModel()
        {
            TryAgaintCommand = new Command(TryAgain);
        }

        public override async Task AppearingAsync()
        {
            PorcentajeBar = 0;
            Porcentaje = "0";
            DownloadList = new Dictionary<Type, DownloadState>();
            ListMessages = new List<string>();
            DownloadLayoutIsVisible = true;
            LoadListMessages();
            ConfigDefault();
        }
        private async void ConfigDefault()
        {
            SubscribeToDataSyncs();
            if (Preferences.Get("MasteriARisDownloaded", true))
            {
                Preferences.Set("DateLogin", DateTime.Now);
                await StartDownloadMasters();
            }
            else
            {
                await StartDownloadSyncData();
            }
        }
        private void LoadListMessages()
        {
            if (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "es")
            {
                //Traduciones de los inicios de sesión.
                ListMessages = new List<string>{
                "Conectando con el servidor...",
                "Descargando información...",
                "Sincronizando datos...",
                "Cargando contenido...",
                "Estableciendo conexión segura...",
                "Recuperando datos del servidor...",
                "Verificando credenciales...",
                "Configurando la interfaz...",
                "Obteniendo actualizaciones...",
                "Cargando recursos...",
                "Comprobando actualizaciones...",
                "Ajustando configuración...",
                "Descargando imágenes",
                "Estamos en ello...",
                "La descarga de imágenes puede tardar unos minutos"
                };
            }
            else if(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en")
            {
                //Traduciones de los inicios de sesión.
                ListMessages = new List<string>{
                "Connecting to the server...",
                "Downloading information...",
                "Synchronizing data...",
                "Loading content...",
                "Establishing a secure connection...",
                "Retrieving data from the server...",
                "Verifying credentials...",
                "Configuring the interface...",
                "Fetching updates...",
                "Loading resources...",
                "Checking for updates...",
                "Adjusting settings...",
                "Downloading images...",
                "We're on it...",
                "Image download may take a few minutes."
                };
            }
            else if(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr")
            {
                //Traduciones de los inicios de sesión.
                ListMessages = new List<string>{
                    "Connexion au serveur...",
                    "Téléchargement des informations...",
                    "Synchronisation des données...",
                    "Chargement du contenu...",
                    "Établissement d'une connexion sécurisée...",
                    "Récupération des données du serveur...",
                    "Vérification des identifiants...",
                    "Configuration de l'interface...",
                    "Récupération des mises à jour...",
                    "Chargement des ressources...",
                    "Vérification des mises à jour...",
                    "Réglage des paramètres...",
                    "Téléchargement des images...",
                    "Nous y travaillons...",
                    "Le téléchargement des images peut prendre quelques minutes."
                };
            }            
            else
            {
                ListMessages = new List<string>();
            }
        }
        private void ShowMessagesInfo()
        {
            currentIndex = 0;
            if (ListMessages.Count == 0)
            {
                return;
            }
            TextInfo = ListMessages[currentIndex];

            DateTime lastUpdateTime = DateTime.Now;
            TimeSpan changeInterval = TimeSpan.FromSeconds(5);

            double lastPercentageCheckpoint = 0;

            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                DateTime now = DateTime.Now;

                if (currentIndex >= ListMessages.Count - 1)
                {
                    return false; // Detenemos el temporizador al final de la lista
                }

                // Verifica si porcentajeBar subió en al menos 0.1 desde el último checkpoint
                if (PorcentajeBar >= (lastPercentageCheckpoint + 0.1))
                {
                    currentIndex++;

                    if (currentIndex >= ListMessages.Count)
                    {
                        currentIndex = 0; // Reinicia al inicio si llegamos al final
                    }

                    TextInfo = ListMessages[currentIndex];
                    lastUpdateTime = now;
                    lastPercentageCheckpoint = PorcentajeBar; // Actualiza el checkpoint
                }

                // Verifica si al menos cinco segundos han pasado desde el último cambio
                if (now - lastUpdateTime >= changeInterval)
                {
                    currentIndex++;

                    if (currentIndex >= ListMessages.Count)
                    {
                        currentIndex = 0; // Reinicia al inicio si llegamos al final
                    }

                    TextInfo = ListMessages[currentIndex];
                    lastUpdateTime = now;
                }

                return true;
            });
        }

        private void SubscribeToDataSyncs()
        {
            typeDownloadedSubsriber = DataSyncManager.Instance.OnTypeDownloaded.Subscribe(OnTypeDownloaded);
            errorRetriesSubsriber = DataSyncManager.Instance.OnTypeRetriesFailed.Subscribe(OnErrorMaxRetries);
            typeStartDownloadSubsriber = DataSyncManager.Instance.OnDownloadProcessStarted.Subscribe(OnTypeStartDownload);
        }

        public Command TryAgaintCommand { get; set; }

        private async void TryAgain(object obj)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                MustShowDownloadBar(true);
                CalculatePercent();
#pragma warning disable CS0728
                if (DownloadList.All(x => x.Value.Equals(DownloadState.Downloaded)))
                {
                    string isDocumentGeneratedOk = "OK";
                    if(Shared.DownloadPhotos)
                     isDocumentGeneratedOk = await DownloadFileAndGenerate.GenerateDocumentItem(1); //Descargar todas las fotos antes de continuar

                    string donwloadBinariesState = await DownloadActionBinaries();
                    if (isDocumentGeneratedOk.Equals("OK") && donwloadBinariesState.Equals("OK"))
                    {
                        CheckDataDownload();
                    }
                    else if (isDocumentGeneratedOk.Equals("errorInternet"))
                    {
                        ShowErrorNoInternet();
                    }
                    else
                    {
                        ShowErrorDisplay();
                    }
                    return;
                }
                {
                    //No todos están descargados, en vez de reintentar todos, solo aquellos que pudieron fallar
                    if (DownloadList.All(data => data.Value.Equals(DownloadState.NotDownloadedYet)))
                    {
                        //La descarga no llegó a comenzar: se vuelve a lanzar desde el principio
                        DownloadList.Clear();
                        if (Preferences.Get("MasteriARisDownloaded", true))
                            await StartDownloadMasters();
                        else
                            await StartDownloadSyncData();
                        return;
                    }
                    foreach (var item in DownloadList.Where(data => data.Value.Equals(DownloadState.Failed)))
                    {
                        DataSyncManager.Instance.RetryFailedMasterType(item.Key).SafeFireAndForget();
                    }
                }
#pragma warning restore CS0728
            }
            else
            {
                MustShowDownloadBar(false);
            }
        }

        public bool DownloadLayoutIsVisible
        {
            get
            {
                return downloadLayoutIsVisible;
            }
            set
            {
                SetProperty(ref downloadLayoutIsVisible, value);
            }
        }

        public bool ErrorLayoutIsVisible
        {
            get
            {
                return errorLayoutIsVisible;
            }
            set
            {
                SetProperty(ref errorLayoutIsVisible, value);
            }
        }

        public string TextErrorInfo
        {
            get
            {
                return textErrorInfo;
            }
            set
            {
                SetProperty(ref textErrorInfo, value);
            }
        }

        public string Porcentaje
        {
            get
            {
                return porcentaje;
            }
            set
            {
                SetProperty(ref porcentaje, value + "%");
            }
        }
        
        public double PorcentajeBar
        {
            get
            {
                return porcentajeBar;
            }
            set
            {
                SetProperty(ref porcentajeBar, value);
            }
        }

        public string TextInfo
        {
            get
            {

                return textInfo;

            }
            set
            {
                SetProperty(ref textInfo, value);
            }
        }

        /*progreso insercion bd*/
        double documentProgress, binariesProgress = 0;
        System.Timers.Timer internetCheckTimer;

        async Task<string> DownloadActionBinaries()
        {
            var listActions = await DAO_Action.GetAllActionsAux();
            foreach (var action in listActions)
            {
                var binaries = await DAO_ActionBinary.GetActionsBinaryByReportUid(action.ReportUid, GlobalKeys.SyncDatabase);
                var state = await DownloadBinaries.DownloadActionBinaries(binaries);
                if (!state.Equals("OK"))
                {
                    return state;
                }
            }
            return "OK";
        }

        Dictionary<Type, DownloadState> DownloadList { get; set; }

        public override void Disappearing()
        {
            if (internetCheckTimer != null)
            {
                internetCheckTimer.Elapsed -= OnInternetCheckTime;
                internetCheckTimer.AutoReset = false;
                internetCheckTimer.Enabled = false;
            }

#pragma warning disable CS0728
            typeDownloadedSubsriber.Dispose();
            errorRetriesSubsriber.Dispose();
            typeStartDownloadSubsriber.Dispose();
#pragma warning restore CS0728
        }
        void OnInternetCheckTime(object sender, ElapsedEventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                ShowErrorNoInternet();
                internetCheckTimer.Elapsed -= OnInternetCheckTime;
                internetCheckTimer.AutoReset = false;
                internetCheckTimer.Enabled = false;
            }
        }
        private async Task StartDownloadMasters()
        {
            ShowMessagesInfo();
            foreach (var item in DataSyncManager.Instance.GetMasterTypes().ToList())
            {
                DownloadList.Add(item, DownloadState.NotDownloadedYet);
            }
            var result = await DataSyncManager.Instance.StartMasterDownload();

            //Si hay conexión a Internet la descarga comienza de manera automática. Así que se controla que no tengamos error de "no hay conexión"
            //Sin embargo, existe otro error que no podemos controlar, que es que la conexión a Internet a veces "dice" que viene bien
            //pero la petición falla igualmente. Para ello se ha añadido una tarea basada en Timer que cada 10 segundos comprobará si todavía hay conexión a Internet
            //para lanzar este error.
            if (result == DataSyncManager.SyncError.NoError)
            {
                //Todo correcto, nada que hacer de momento hasta que termine de descargar todos los masters
                MustShowDownloadBar(true);
            }
            else if (result == DataSyncManager.SyncError.NoInternetConnection)
            {
                //No hay conexión a internet
                MustShowDownloadBar(false);
                ShowErrorNoInternet();
            }
            else
            {
                //Otro error desconocido
                ShowErrorOtherError();
                MustShowDownloadBar(false);
            }
        }
        /// <summary>
        /// Descarga de los datos que apretan para el webService sync
        /// </summary>
        private async Task StartDownloadSyncData()
        {
            ShowMessagesInfo();
            foreach (var item in DataSyncManager.Instance.GetSyncTypes().ToList())
            {
                DownloadList.Add(item, DownloadState.NotDownloadedYet);
            }

            var result = await DataSyncManager.Instance.StartManualSync();

            //Si hay conexión a Internet la descarga comienza de manera automática. Así que se controla que no tengamos error de "no hay conexión"
            //Sin embargo, existe otro error que no podemos controlar, que es que la conexión a Internet a veces "dice" que viene bien
            //pero la petición falla igualmente. Para ello se ha añadido una tarea basada en Timer que cada 10 segundos comprobará si todavía hay conexión a Internet
            //para lanzar este error.
            if (result == DataSyncManager.SyncError.NoError)
            {
                GlobalKeys.DateLastSync = DateTime.Now.ToString();
                //Todo correcto, nada que hacer de momento hasta que termine de descargar todos los masters
                MustShowDownloadBar(true);
                
            }
            else if (result == DataSyncManager.SyncError.NoInternetConnection)
            {
                //No hay conexión a internet
                MustShowDownloadBar(false);
                ShowErrorNoInternet();
            }
            else
            {
                //Otro error desconocido
                ShowErrorOtherError();
                MustShowDownloadBar(false);
            }
        }

        /*Control de la download para comprobar que sigue habiendo internet*/
        private void OnTypeStartDownload(DataSyncManager.SyncProcess obj)
        {
            internetCheckTimer = new System.Timers.Timer(10000);
            internetCheckTimer.Elapsed += OnInternetCheckTime;
            internetCheckTimer.AutoReset = true;
            internetCheckTimer.Enabled = true;

        }

        private async void OnTypeDownloaded((Type, int) obj)
        {
            await semaphoreDataDownloaded.WaitAsync().ConfigureAwait(false);
            try
            {
                var isParsed = DownloadList.TryGetValue(obj.Item1, out DownloadState value);
                if (isParsed)
                {
                    DownloadList[obj.Item1] = DownloadState.Downloaded;
                }
                System.Console.WriteLine("Downloaded: " + obj.Item1.Name + " With count: " + obj.Item2);
                CalculatePercent();
                if (obj.Item1.Name.Equals(typeof(DO_Zone).Name))//Cuando se obtiene la zona, se pueden sacar las plantillas de la zona, que corresponden a las DANOS
                {
                    DownloadDataByZone.Instance.DownloadTemplatesByZone();
                }
                if (PorcentajeBar >= 0.8)
                {
                    CheckExternalSharepoint();
                    var isDocumentGeneratedOk = "OK";

                    //Si la operación de migrar los ficheros ya se ha realizado y ha sido satisfactoria o por el contrario no hace falta migrarlos porque se trata de una instalación nueva.
                    //Se ejecutará la comprobación de si hay que descargar las fotos
                    if (Shared.MigrateFiles)
                    {
                        await DownloadFileAndGenerate.MigrateData();

#if DEBUG 
                        Debug.WriteLine("OnTypeDownloaded");
#endif
                        Shared.MigrateFiles = false;
                    }

                    if (Shared.DownloadPhotos)
                        isDocumentGeneratedOk = await DownloadFileAndGenerate.GenerateDocumentItem(1);

                    UpdateProgress(0.05);
                    var donwloadBinariesState = await DownloadActionBinaries();

                    UpdateProgress(0.05);
                    if (isDocumentGeneratedOk.Equals("OK") && donwloadBinariesState.Equals("OK"))
                    {
                        CheckDataDownload();
                    }
                    else if (isDocumentGeneratedOk.Equals("errorInternet"))
                    {
                        ShowErrorNoInternet();
                    }
                    else
                    {
                        ShowErrorDisplay();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error en DescargaViewModel/OnTypeDownloaded. Message {e.Message}. StackTrace: {e.StackTrace}");
            }
            finally
            {
                semaphoreDataDownloaded.Release();
            }
        }

        private void CheckExternalSharepoint()
        {
            BasicWebRequest<DO_Sharepoint> request = new BasicWebRequest<DO_Sharepoint>(
                ServerConfig_Library.Instance.HttpClient,
                HttpMethod.Get,
                $"{ServerConfig_Library.Instance.GetCurrentServerUrl()}{ServerConfig_Library.Instance.GetExternalSharepoint}",
                string.Empty,
                OnDoneExternalSharepoint,
                OnErrorExternalSharepoint
                );
            RequestManager.Instance.CreateRequest(request);
        }
        private async Task OnErrorExternalSharepoint(RequestErrorType requestErrorType, IWebRequestData requestExecuted, string errorGiven)
        {
            await Task.Delay(400);
            BasicWebRequest<DO_Sharepoint> request = new BasicWebRequest<DO_Sharepoint>(
                ServerConfig_Library.Instance.HttpClient,
                HttpMethod.Get,
                $"{ServerConfig_Library.Instance.GetCurrentServerUrl()}{ServerConfig_Library.Instance.GetExternalSharepoint}",
                string.Empty,
                OnDoneExternalSharepoint,
                OnErrorExternalSharepoint
                );
            RequestManager.Instance.CreateRequest(request);
        }
        private async Task OnDoneExternalSharepoint(IWebRequestData requestExecuted, DO_Sharepoint requestResult)
        {
            bool isExternalUser = requestResult != null && !String.IsNullOrEmpty(requestResult.OrganizationUid) && requestResult.OrganizationUid.Equals(GlobalKeys.UserAuth?.UserAuthServicios?.OrganizationUid ?? String.Empty);
            await SecureStorage.SetAsync("ExternalSharepoint", isExternalUser ? "1" : "0");
        }

        private void UpdateProgress(double increment)
        {
            PorcentajeBar += increment;
            PorcentajeBar = PorcentajeBar > 1 ? 1 : porcentajeBar;
            Porcentaje = ((int)(PorcentajeBar * 100)).ToString();
        }

        private async void CheckDataDownload()
        {
            bool allOk = true;
#pragma warning disable CS0728
            foreach (var data in DownloadList.ToList())
            {
                if (data.Value != DownloadState.Downloaded)
                {
                    allOk = false;
                }
            }
#pragma warning restore CS0728
            if (allOk)
            {
                //Quitamos el parámetro que inicializa la primera descarga
                Preferences.Set("MasteriARisDownloaded", false);
                //Enviamos los informes pendientes de la primera descarga 
                await SendReportManager.Instance.SendPendings();
                //Actualizamos el progreso de la barra
                UpdateProgress(0.1);
                await SyncManagerAppProcces.Instance.DeleteSyncData();
                GoToMainShell();
            }
            else if (CheckIfFailedDownloadData())
            {
                ShowErrorDisplay();
            }
        }
        private bool CheckIfFailedDownloadData()
        {
            bool showError = false;
            bool allFailed = true;
#pragma warning disable CS0728
            foreach (var data in DownloadList.ToList())
            {
                if (data.Value == DownloadState.NotDownloadedYet)
                {
                    allFailed = false;
                }
            }
#pragma warning restore CS0728
            if (allFailed)
            {
                showError = true;
            }
            return showError;
        }
        private void ShowErrorDisplay()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MustShowDownloadBar(false);
                TextErrorInfo = AppResources.ResourceManager.GetString("txt_ErrorDownloading");
            });
        }

        private void MustShowDownloadBar(bool show)
        {
            ErrorLayoutIsVisible = !show;
            DownloadLayoutIsVisible = show;
        }

        private async void OnErrorMaxRetries((DataSyncManager.SyncProcess, Type, int) obj)
        {
            System.Console.WriteLine("Downloaded Failed: " + obj.Item2.Name);

            var isParsed = DownloadList.TryGetValue(obj.Item2, out DownloadState value);
            if (isParsed)
            {
                DownloadList[obj.Item2] = DownloadState.Failed;
            }

            //Los tipos que esperan a uno fallido no se descargan hasta reintentarlo: si solo quedan esos, también es un fallo
            if (CheckIfFailedDownloadData() || RequestManager.Instance.GetRequests().All(request => request.Status == RequestStatus.Blocked))
            {
                ShowErrorDisplay();
            }
        }

        private void CalculatePercent()
        {
            double divisionPart = ((double)downloaded/(double)DownloadList.Count);
            var datePart = 0.8;
            var documentPart = 0.1;
            var fotosPart = 0.1;

            PorcentajeBar = (divisionPart * datePart) + (documentProgress * documentPart) + binariesProgress*fotosPart;

            Porcentaje =  ((int)(PorcentajeBar * 100)).ToString();
        }

        private void ShowErrorNoInternet()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MustShowDownloadBar(false);
                TextErrorInfo = AppResources.ResourceManager.GetString("txt_NoInternetError");
                Console.WriteLine("No hay conexión a Internet, no se pueden descargar datos");
            });
        }

        private void ShowErrorOtherError()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MustShowDownloadBar(false);
                TextErrorInfo = AppResources.ResourceManager.GetString("txt_ErrorDownloading");
            });
        }

        private void GoToMainShell()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    Application.Current.MainPage = new AppShell();
                    await Shell.Current.GoToAsync("//ContentApp/ZonesListTab/ZonesList");
                }
                else if (Device.RuntimePlatform.Equals("iOS"))
                {
                    //Lo tenemos que hacer distinto porque si no no introduce ningún registros en el ZonesListViewModel
                    //En el Tabs de Android salta automáticamente el evento del mensaje messagingCenter, pero en el iOS no.
                    //Por esa razón se tiene que cambiar el page que coja el mensaje
                    Application.Current.MainPage = new AppShellAux();
                }
            });
        }
    }
}
