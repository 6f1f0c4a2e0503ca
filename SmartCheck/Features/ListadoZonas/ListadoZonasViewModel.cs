/*
 * Presents the user's zones and acts on them: listing them, showing a zone's description, opening
 * it, and downloading its item photos. When the page appears, it loads zones from DAO_Zone and
 * subscribes to the sync manager's finished-sync stream, so each completed sync reloads the list.
 * Disappearing disposes that subscription. The selected zone and a reload callback are handed to
 * other code through the Shared singleton.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using SmartCheck.Base;
using AsyncAwaitBestPractices;
using SmartCheck.Models;
using SmartCheck.Models.DOs;
using SmartCheck.Models.DAOs;
using SmartCheck.Features.Popups;

using Rg.Plugins.Popup.Services;
using SmartCheck.Services.Syncronization;
using System.Reactive.Linq;
using SmartCheck.Localization;
using SmartCheck.Services.ExpiredToken;
using SmartCheck.Common;
using SmartCheck.Features.PopupInformation;

namespace SmartCheck.Features.ListadoZonas
{
    public class ListadoZonasViewModel : BaseTemplateViewModel
    {
        #region Commands

        public Command SelectedZoneCommand { get; set; }
        public Command InfoCommand { get; set; }
        public Command DownloadZonePhotosCommand { get; set; }

        #endregion Commands

        #region Members

        private IList<VDO_Zone> zonasList;
        private VDO_Zone selectedItem;
        #endregion

        #region Constructor

        public ListadoZonasViewModel()
        {            
            //Comandos
            SelectedZoneCommand = new Command<VDO_Zone>(SelectedZone);
            // The parameter is a VDO_Zone despite its name; the lambda just forwards it.
            InfoCommand = new Command<VDO_Zone>(zoneUid => InfoSelected(zoneUid));
            DownloadZonePhotosCommand = new Command<VDO_Zone>(DownloadZonePhotos);
            // Para evitar timming por mucho rato
            SyncManagerAppProcces.Instance.SubscribeToEvents();
            // Clears any zone chosen on an earlier visit so a stale selection is not carried over.
            Shared.Instance.ZoneSelected = null;
        }

        /// <summary>
        /// Registered as Shared.Instance.ReloadData, so other code can clear the download flag on
        /// every listed zone without reloading from storage.
        /// </summary>
        private void UpdatePhotoStatus()
        {
            foreach (var zone in ZonasList)
            {
                zone.HasPhotosToDownload = false;
            }
        }

        /// <summary>
        /// Re-registers the callback and resubscribes on each appearance; Disappearing disposes the
        /// subscription, so the two must stay paired.
        /// </summary>
        public override Task AppearingAsync()
        {
            Shared.Instance.ReloadData = UpdatePhotoStatus;
            Shared.Instance.ZoneSelected = null;
            SyncEndSubcription = SyncManagerAppProcces.Instance.OnFinishedSyncObserv.Subscribe(OnEndSyncDownloadProcess);
            CargarZonas().SafeFireAndForget();
            return base.AppearingAsync();
        }
        /// <summary>
        /// Only a true value (sync finished) triggers a reload; false notifications are ignored.
        /// </summary>
        private void OnEndSyncDownloadProcess(bool isFinished)
        {
            if (isFinished)
            {
                CargarZonas().SafeFireAndForget();
            }
        }

        public async Task CargarZonas()
        {
            // With an expired session nothing is loaded and the loading indicator is never
            // switched on.
            if (!ExpiredTokenService.IsExpiredSession)
            {
                IsRunningLoading = true;
                ZonasList = await DAO_Zone.GetUserZonesInfo();
                IsRunningLoading = false;
            }
        }

        #endregion

        #region Properties 

        public IList<VDO_Zone> ZonasList
        {
            get => zonasList;
            set => SetProperty(ref zonasList, value);
        }

        public VDO_Zone SelectedItem
        {
            get => selectedItem;
            // Any non-null assignment immediately re-enters the setter with null, so the list
            // never keeps a highlighted row; taps are handled through SelectedZoneCommand instead.
            set
            {
                selectedItem = value;
                if (SelectedItem != null)
                {
                    SelectedItem = null;
                }

                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        #endregion Properties 

        #region Navegation
        /// <summary>
        /// Stores the zone in shared state before navigating, then routes to the in-progress
        /// checklists without animation.
        /// </summary>
        public async void SelectedZone(VDO_Zone zone)
        {
            Shared.Instance.ZoneSelected = zone;
            await Shell.Current.GoToAsync("//ContentApp/ListChecklistEnCurso/EnCurso", false);
        }
        private async void InfoSelected(VDO_Zone zone)
        {
            // IsBusy blocks a second popup from repeated taps until the first push completes.
            if (!IsBusy)
            {
                IsBusy = true;
                InformationPopupView popup = new(zone.ZoneName, zone.ZoneDescription, GridLength.Auto)
                {
                    CloseWhenBackgroundIsClicked = true
                };
                await PopupNavigation.Instance.PushAsync(popup);
                IsBusy = false;
            }

        }
        #endregion Navegation

        #region Methos

        private async void DownloadZonePhotos(VDO_Zone zone)
        {
            // Items are fetched before asking the user, so the query runs even if they cancel.
            var items = await DAO_Zone.GetItemWithDocumentForZone(zone.ZoneUid);
            List<DO_Item> photosToDownload = items;
            // The alert and popups are shown from the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_DownloadPhotosPopupZone"), AppResources.ResourceManager.GetString("txt_Accept"), AppResources.ResourceManager.GetString("txt_Cancel")))
                {
                    DownloadingTemplatePhotos downloadPopup = new DownloadingTemplatePhotos(AppResources.ResourceManager.GetString("txt_DownloadPhotosZone") + zone.ZoneName);
                    await PopupNavigation.Instance.PushAsync(downloadPopup);
                    // The popup performs the download; its result string "OK" means success and
                    // anything else is treated as failure.
                    var downloadResult = await downloadPopup.DownloadPhotos(photosToDownload);
                    // The progress popup is removed before either outcome alert is shown.
                    await PopupNavigation.Instance.PopAsync();
                    if (!downloadResult.Equals("OK"))
                    {
                        // The {ZONENAME} placeholder in the localized message is replaced with the
                        // zone's name.
                        await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_ErrorDownloadPhotosPopupZone").Replace("{ZONENAME}", zone.ZoneName), AppResources.ResourceManager.GetString("txt_Accept"));
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_DownloadPhotosCompleted"), AppResources.ResourceManager.GetString("txt_Accept"));
                        // Only a successful download clears the flag; after a failure the zone
                        // stays marked as having photos to download.
                        zone.HasPhotosToDownload = false;
                    }
                }
            });
        }
        #endregion Methos
        #region BaseMethod Overrides

        public override void Disappearing()
        {
            // Null-conditional because Disappearing may run without a prior subscription.
            SyncEndSubcription?.Dispose();
        }
        #endregion BaseMethod Overrides
    }
}
