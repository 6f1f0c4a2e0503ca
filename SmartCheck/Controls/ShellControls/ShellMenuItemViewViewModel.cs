/*
 * Backs a menu item's online/offline switch. The bound OnlineLoginActivated property starts from
 * GlobalKeys.Online, and ToggleCommand runs OnlineSwitchToggled, which compares the switch with
 * that global flag. After a confirmation dialog it either runs a manual sync before going online
 * or goes offline directly. GlobalKeys.Online changes, and the new value is pushed through
 * Shared.Instance.OnOnlineModeSync_Subject, only after a successful sync or a confirmed switch to
 * offline. On cancel or failure the switch is set back to match the global state.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using SmartCheck.Base;
using SmartCheck.Common;
using SmartCheck.Localization;
using weldeLix.Services.Synchronization;

namespace SmartCheck.Controls.ShellControls
{
    public class ShellMenuItemViewViewModel : BaseTemplateViewModel
    {
        string[] rowIndex;
        bool onlineLoginActivated;

        public ShellMenuItemViewViewModel() : base()
        {
            // OnlineSwitchToggled reads OnlineLoginActivated as the requested state, so the
            // command relies on that property already holding the switch's new value when it runs.
            ToggleCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnlineSwitchToggled);

            // Seeds the switch from the global flag, so OnlineSwitchToggled sees no difference
            // until the user moves it.
            OnlineLoginActivated = GlobalKeys.Online;

            rowIndex = new string[] { "3", "5", "6", "7", "7", "8", "9" };
        }


        public override async Task AppearingAsync()
        {
            await base.AppearingAsync();
        }

        public string[] RowIndex
        {
            get { return rowIndex; }
            set
            {
                SetProperty(ref rowIndex, value);
            }
        }

        public bool OnlineLoginActivated
        {
            get
            {
                return onlineLoginActivated;
            }
            set
            {
                // Writing the value the property already has raises no PropertyChanged, so
                // re-aligning the switch with an unchanged state is silent.
                if(onlineLoginActivated != value)
                {
                    onlineLoginActivated = value;

                    OnPropertyChanged(nameof(OnlineLoginActivated));
                }
            }
        }

        public AsyncAwaitBestPractices.MVVM.AsyncCommand ToggleCommand { get; set; }

        /// <summary>
        /// Método que se manda llamar cuando el usuario cambia el toogleOnline a online u offline
        /// </summary>
        public async Task OnlineSwitchToggled()
        {
            // Only a difference between the switch and GlobalKeys.Online is acted on; once the
            // switch has been set back to the global value, a later run finds nothing to do.
            if (GlobalKeys.Online != OnlineLoginActivated)
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    // True here means the user asked to go online from offline.
                    if (OnlineLoginActivated)
                    {
                        // DisplayAlert with two buttons returns true for the accept button and
                        // false for cancel.
                        if (await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_OnlineMode"), AppResources.ResourceManager.GetString("txt_Accept"), AppResources.ResourceManager.GetString("txt_Cancel")))
                        {
                            // Going online depends on the manual sync finishing with NoError; the
                            // mode changes only in that case.
                            var syncError = await DataSyncManager.Instance.StartManualSync();
                            if (syncError == DataSyncManager.SyncError.NoError)
                            {
                                // The last-sync time is stored as a local-time string, which
                                // ShellTitleViewModel displays through its DateLastSync property.
                                GlobalKeys.DateLastSync = DateTime.Now.ToString();

                                GlobalKeys.Online = true;

                                // ShellTitleViewModel subscribes to the matching observable and
                                // swaps its mode icon from this value.
                                Shared.Instance.OnOnlineModeSync_Subject.OnNext(GlobalKeys.Online);
                            }
                            else if (syncError == DataSyncManager.SyncError.InternetConnectionError)
                                ShowErrorNoInternet();
                            else
                                ShowErrorOtherError();

                            // Re-aligns the switch with the global flag for every sync result:
                            // true after NoError, otherwise still false, because the flag was
                            // offline when online was requested.
                            OnlineLoginActivated = GlobalKeys.Online;
                        }
                        else //Si el usuario cancela la operación se vuelve a dejar el switch en false
                        {
                            OnlineLoginActivated = false;
                        }
                    }
                    else
                    {
                        // Going offline needs no sync, only confirmation.
                        if (await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_OfflineMode"), AppResources.ResourceManager.GetString("txt_Accept"), AppResources.ResourceManager.GetString("txt_Cancel")))
                        {
                            GlobalKeys.Online = false;

                            Shared.Instance.OnOnlineModeSync_Subject.OnNext(GlobalKeys.Online);
                        }
                        else //Si el usuario cancela la operación se vuelve a dejar el switch en true
                        {
                            OnlineLoginActivated = true;
                        }
                    }
                }
                else
                {
                    // Without internet, a request to go online is refused at once: the switch is
                    // turned back off and a notice is queued on the main thread without being
                    // awaited.
                    if (OnlineLoginActivated)
                    {
                        OnlineLoginActivated = false;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_NoInternetChange"), AppResources.ResourceManager.GetString("txt_Accept"));
                        }
                        );
                    }
                    else
                    {
                        // Going offline without internet follows the same confirm-or-revert steps
                        // as the connected case.
                        if (await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_OfflineMode"), AppResources.ResourceManager.GetString("txt_Accept"), AppResources.ResourceManager.GetString("txt_Cancel")))
                        {
                            GlobalKeys.Online = false;

                            Shared.Instance.OnOnlineModeSync_Subject.OnNext(GlobalKeys.Online);
                        }
                        else //Si el usuario cancela la operación se vuelve a dejar el switch en true
                        {
                            OnlineLoginActivated = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used when the sync reports InternetConnectionError; the dialog is queued on the main
        /// thread and the method returns and logs without waiting for it.
        /// </summary>
        void ShowErrorNoInternet()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_NoInternetError"), AppResources.ResourceManager.GetString("txt_Accept"));
            }
            );
            Console.WriteLine($"No hay conexión a Internet, no se pueden descargar datos");
        }

        /// <summary>
        /// Fallback for any sync result other than NoError or InternetConnectionError; like
        /// ShowErrorNoInternet, it returns without waiting for the dialog.
        /// </summary>
        void ShowErrorOtherError()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_ErrorDownloading"), AppResources.ResourceManager.GetString("txt_Accept"));
            }
            );
        }
    }
}
