/*
 * Drives the shell title bar: a sync button whose icon spins while a sync runs, an online/offline
 * mode icon, and the last sync date. AppearingAsync subscribes to three observables (retry
 * failures, the end of the whole sync process, online-mode changes) and Disappearing disposes
 * them, so the two are meant to be called in that order each time the view shows and hides. The
 * spinning state is kept both in Updating and in the global Shared.Instance.UpdatingRotation flag.
 * StartSync sets that flag and the completion handler clears it, so a view that appears later
 * picks up a sync already in progress.
 */
using System;
using System.Text;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SmartCheck.Helpers;
using SmartCheck.Base;
using SmartCheck.Common;
using SmartCheck.Localization;
using SmartCheck.Services.Syncronization;
using SmartCheck.Services.ConfigurationServer;
using weldeLix.Services.Synchronization;
using SmartCheck.Services;

namespace SmartCheck.Controls.ShellControls
{
    public class ShellTitleViewModel : BaseTemplateViewModel
    {
        IDisposable typeDownloadedSubscription;
        IDisposable errorDownload;
        IDisposable completedAllSyncProcess;
        IDisposable onOnlineModeSync;
        /// <summary>
        /// StartSync resets this to false before each manual sync.
        /// </summary>
        public bool isCancellationRequested { get; set; }
        bool updating = false;
        /// <summary>
        /// Bound to the sync icon animation and kept in step with Shared.Instance.UpdatingRotation,
        /// which is the flag that actually gates new syncs.
        /// </summary>
        public bool Updating
        {
            get { return updating; }
            set
            { 
                SetProperty(ref updating, value);
            }
        }
        Command syncCommand;
        public Command SyncCommand
        {
            get { return syncCommand; }
            set
            {
                SetProperty(ref syncCommand, value);
            }
        }

        string _updateIcon;
        public string UpdateIcon
        {
            get { return _updateIcon; }
            set
            {
                SetProperty(ref _updateIcon, value);
            }
        }

        /// <summary>
        /// Read straight from GlobalKeys with no backing field, so the view only refreshes it when
        /// OnPropertyChanged(nameof(DateLastSync)) is raised, as AppearingAsync and both observable
        /// handlers do.
        /// </summary>
        public string DateLastSync
        {
            get
            {
                return GlobalKeys.DateLastSync;
            }
        }

        CustomStreamImageSource modeIcon;
        public CustomStreamImageSource ModeIcon
        {
            get { return modeIcon; }
            set
            {
                SetProperty(ref modeIcon, value);
            }
        }

        public bool FlyoutIconVisible { get; set; }
        public string LogoColumn { get; set; }
        public string LogoColumnSpan { get; set; }

        public ShellTitleViewModel() : base()
        {
            SyncCommand = new Command(StartSync);

            // On iOS the flyout icon is hidden and the logo spans both columns (column "0", span
            // "2"); elsewhere the flyout icon shows and the logo sits alone in column 1.
            if (Device.RuntimePlatform == Device.iOS)
            {
                FlyoutIconVisible = false;
                LogoColumn = "0";
                LogoColumnSpan = "2";
            }
            else
            {
                FlyoutIconVisible = true;
                LogoColumn = "1";
                LogoColumnSpan = "1";
            }

            UpdateIcon = "SmartCheck.Resources.Images.sync.png";
        }

        public override Task AppearingAsync()
        {
            // Each appearance subscribes anew and relies on Disappearing to dispose the previous
            // subscriptions first.
            errorDownload = DataSyncManager.Instance.OnTypeRetriesFailed.Subscribe(OnRetryFailed);
            completedAllSyncProcess = SyncManagerAppProcces.Instance.OnFinishedSyncObserv.Subscribe(OnCompletedAllSyncProcess);
            onOnlineModeSync = Shared.Instance.OnOnlineModeSync_Observ.Subscribe(UpdateModeIcon);


            // Copies the global flag so the icon keeps spinning if a sync was started while this
            // view was hidden.
            Updating = Shared.Instance.UpdatingRotation; //Se pone el ícono de actualización según el estado de la propiedad global

            OnPropertyChanged(nameof(DateLastSync));

            // Sets the initial mode icon from GlobalKeys.Online; later changes arrive through
            // UpdateModeIcon.
            if (GlobalKeys.Online)
            {
                ModeIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.onlineModeIcon.png");
            }
            else
            {
                ModeIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.offlineModeIcon.png");
            }

            return Task.CompletedTask;
        }

        public override void Disappearing()
        {
            //La primera vez que se navega a esta página, no se ha suscrito a estos eventos, por lo que son vacíos y no se deben llamar a Dispose()
            typeDownloadedSubscription?.Dispose();
            errorDownload?.Dispose();
            completedAllSyncProcess?.Dispose();
            onOnlineModeSync?.Dispose();
        }

        /// <summary>
        /// Handles a type whose download retries ran out: logs the type name and asks the manager
        /// to stop retrying it.
        /// </summary>
        private async void OnRetryFailed((DataSyncManager.SyncProcess process, Type typeFailed, int RetryCount) obj)
        {
            Console.WriteLine(obj.typeFailed.ToString());
            await DataSyncManager.Instance.DontRetryFailedSyncType(obj.typeFailed); //Además de detener la descarga del tipo, se elimina de la lista de tipos descargables
        }

        /// <summary>
        /// Runs when the sync manager reports the end of the whole sync process; a false value
        /// leaves the icon spinning and does nothing else.
        /// </summary>
        private async void OnCompletedAllSyncProcess(bool isCompletedSyncProcces)
        {
            if (isCompletedSyncProcces)
            {
                // Clearing both the global flag and the local property lets StartSync accept the
                // next press.
                Shared.Instance.UpdatingRotation = Updating = false; //Se deja el icono de actualización quieto

                //Si se terminaron de descargar todos los pendientes por enviar y dentro de la sesión de actualizaron a online
                await SendReportManager.Instance.SendPendings();

                OnPropertyChanged(nameof(DateLastSync));
            }
        }

        /// <summary>
        /// Swaps the mode icon on each online/offline change and also refreshes the shown last sync
        /// date.
        /// </summary>
        private void UpdateModeIcon(bool onlineMode)
        {
            if (onlineMode)
            {
                ModeIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.onlineModeIcon.png");
            }
            else
            {
                ModeIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.offlineModeIcon.png");
            }

            OnPropertyChanged(nameof(DateLastSync));
        }

        /// <summary>
        /// Runs on the sync button. Without internet access it only shows an alert. With access and
        /// no sync in flight, it marks the sync as running, awaits the manual sync, then downloads
        /// templates for the selected zone if one is set. A press while the global flag is true is
        /// silently ignored.
        /// </summary>
        async void StartSync()
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                if (!Shared.Instance.UpdatingRotation)
                {
                    //Se borra la bandera por si se había cancelado
                    isCancellationRequested = false;

                    //Se anima el ícono de actualización
                    Updating = true;

                    //Se actualiza la bandera global
                    Shared.Instance.UpdatingRotation = true;

                    //Se lanza la sincronización manual
                    await DataSyncManager.Instance.StartManualSync();

                    //Se descargan las plantillas por la zona seleccionada
                    if (Shared.Instance.ZoneSelected != null)
                        await DownloadDataByZone.Instance.DownloadTemplatesByZone(Shared.Instance.ZoneSelected.ZoneUid);
                }
            }
            else
            {
                // The alert is posted to the main thread because DisplayAlert works on the UI.
                Device.BeginInvokeOnMainThread(() => {
                    Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Error"), AppResources.ResourceManager.GetString("txt_InternetConnectionIssues"), AppResources.ResourceManager.GetString("txt_Accept"));
                }
                );
            }
        }
    }
}
