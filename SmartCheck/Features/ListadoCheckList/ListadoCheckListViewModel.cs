/*
 * Lists the checklist templates of the currently selected zone and starts a new report from the
 * one the user taps. AppearingAsync subscribes to menu-change and sync-finished notifications, and
 * either can trigger a reload; Disappearing disposes both subscriptions, so it relies on
 * AppearingAsync having run first. Loading fetches the zone's templates and then flags each one
 * for attached documents and for document items without a local path. Selecting a template may
 * first offer to download those photos through a popup. It then gives the template a new report
 * id, stores it in shared state and navigates to the checklist page.
 */
using AsyncAwaitBestPractices;
using Rg.Plugins.Popup.Services;
using SmartCheck.Base;
using SmartCheck.Common;
using SmartCheck.Features.Popups;
using SmartCheck.Localization;
using SmartCheck.Models;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Services.ExpiredToken;
using SmartCheck.Services.Syncronization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartCheck.Features.ListadoCheckList
{
    public class ListadoCheckListViewModel : BaseTemplateViewModel
    {
        /// <summary>
        /// Assigned only in AppearingAsync and disposed in Disappearing without a null check, so
        /// Disappearing must not run before AppearingAsync.
        /// </summary>
        IDisposable menuListChangedSubscription;

        VDO_Zone zonaSelected;
        public VDO_Zone ZonaSelected
        {
            get => zonaSelected;
            set => SetProperty(ref zonaSelected, value);
        }
        string zoneSelectedName;
        public string ZoneSelectedName
        {
            get => zoneSelectedName;
            set => SetProperty(ref zoneSelectedName, value);
        }

        IList<VDO_Checklist> checkLists;
        public IList<VDO_Checklist> CheckLists
        {
            get => checkLists;
            set => SetProperty(ref checkLists, value);
        }

        string tabSelectedText;
        public string TabSelectedText
        {
            get => tabSelectedText;
            set => SetProperty(ref tabSelectedText, value);
        }

        public ListadoCheckListViewModel()
        {
            SelectedChecklistCommand = new Command<VDO_Checklist>(SelectedChecklist);

            // Starts on the Plantillas tab, the same name OnMenuListChanged compares against.
            TabSelectedText = Shared.SelectedTabType.Plantillas.ToString();
        }

        public override Task AppearingAsync()
        {
            menuListChangedSubscription = Shared.Instance.OnMenuListChangedSubject.Subscribe(OnMenuListChanged);
            SyncEndSubcription = SyncManagerAppProcces.Instance.OnFinishedSyncObserv.Subscribe(OnEndSyncDownloadProcess);

            LoadUIDataPage();

            ZoneSelectedName = Shared.Instance.ZoneSelected.ZoneName;

            cargarChecklist().SafeFireAndForget();
            // Registers UpdatePhotoStatus as the shared reload callback, so other code can clear
            // the download flags on this page's list.
            Shared.Instance.ReloadData = new Action(UpdatePhotoStatus);
            return base.AppearingAsync();
        }

        /// <summary>
        /// Clears the photo-download flag on every loaded template; CheckLists must already be
        /// loaded, since the loop does not check for null.
        /// </summary>
        private void UpdatePhotoStatus()
        {
            foreach(VDO_Checklist vdoChecklist in CheckLists)
            {
                vdoChecklist.HasPhotosToDownload = false;
            }
        }

        /// <summary>
        /// A false result from the sync notification is ignored and leaves the list as it is.
        /// </summary>
        void OnEndSyncDownloadProcess(bool isFinished)
        {
            if(isFinished)
            {
                LoadUIDataPage();
            }
        }

        /// <summary>
        /// Reloads only when the Plantillas entry is chosen and the shared zone name differs from
        /// the one shown, for example after switching from zone A to zone B.
        /// </summary>
        void OnMenuListChanged(string namePage)
        {
            if (namePage.Equals("Plantillas"))
            {
                if (ZoneSelectedName != Shared.Instance.ZoneSelected?.ZoneName)
                {
                    LoadUIDataPage();
                }
            }
        }

        /// <summary>
        /// async void so subscribers can fire it without awaiting. With an expired session it does
        /// nothing, leaving the loading indicator and the list untouched.
        /// </summary>
        async void LoadUIDataPage()
        {
            if (!ExpiredTokenService.IsExpiredSession)
            {
                IsRunningLoading = true;

                ZoneSelectedName = Shared.Instance.ZoneSelected?.ZoneName;

                await cargarChecklist();

                IsRunningLoading = false;
            }
        }

        /// <summary>
        /// Replaces CheckLists, then runs two sequential queries per template. A document count
        /// above zero sets HasDocuments, and any item with an empty DocumentPath sets
        /// HasPhotosToDownload. Both flags are only ever set to true here, never cleared.
        /// </summary>
        public async Task cargarChecklist()
        {
            var checks =  await DAO_CheckListPlantillas.GetZoneCheckList(Shared.Instance.ZoneSelected?.ZoneUid);
            CheckLists = checks;

            foreach(VDO_Checklist vdoChecklist in CheckLists)
            {
                if(await DAO_CheckListPlantillas.GetCountZoneCheckListDocuments(vdoChecklist.TemplateUid) > 0)
                {
                    vdoChecklist.HasDocuments = true;
                }

                var itemWithDocument = await DAO_Template.GetItemWithDocumentForTemplate(vdoChecklist.TemplateUid);
                if (itemWithDocument.Any(x => string.IsNullOrEmpty(x.DocumentPath)))
                {
                    vdoChecklist.HasPhotosToDownload = true;
                }
            }
        }

        public Command SelectedChecklistCommand { get; set; }
        /// <summary>
        /// Uses the same empty-path test as cargarChecklist to decide whether to offer a photo
        /// download. Declining the download falls through to the ordinary create-report
        /// confirmation.
        /// </summary>
        public async void SelectedChecklist(VDO_Checklist vdoCheckListTemplate)
        {
            var itemWithDocument = await DAO_Template.GetItemWithDocumentForTemplate(vdoCheckListTemplate.TemplateUid);

            if (itemWithDocument.Any(x => string.IsNullOrEmpty(x.DocumentPath)))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_DownloadPhotosPopupTemplate, AppResources.txt_Accept, AppResources.txt_Cancel))
                    {
                        DownloadingTemplatePhotos downloadPopup = new DownloadingTemplatePhotos(AppResources.txt_DownloadPhotosTemplate + vdoCheckListTemplate.TemplateName);
                        await PopupNavigation.Instance.PushAsync(downloadPopup);

                        var downloadResult = await downloadPopup.DownloadPhotos(itemWithDocument);
                        await PopupNavigation.Instance.PopAsync();

                        // Any result other than "OK" shows an error and leaves the user on this
                        // page without a report id or navigation.
                        if (!downloadResult.Equals("OK"))
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErrorDownloadPhotosPopupTemplate, AppResources.txt_Accept);
                        }
                        else
                        {
                            // A successful download gets a new upper-case GUID as its report id.
                            // Clearing the flag stops the list from marking this template as
                            // missing photos.
                            vdoCheckListTemplate.ReportUid = Guid.NewGuid().ToString().ToUpper();
                            vdoCheckListTemplate.HasPhotosToDownload = false;
                            Shared.Instance.VDOTemplateSelected = vdoCheckListTemplate;
                            await Shell.Current.GoToAsync("//ContentApp/ChecklistTemplates/TemplateChecklist", false);
                        }
                    }
                    else
                    {
                        GenerateChecklist(vdoCheckListTemplate);
                    }
                });
            }
            else
            {
                GenerateChecklist(vdoCheckListTemplate);
            }
        }

        /// <summary>
        /// Shows the confirmation on the main thread; on cancel the template and shared state are
        /// left unchanged.
        /// </summary>
        private static void GenerateChecklist(VDO_Checklist vdoCheckListTemplate)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_CreateReport, AppResources.txt_Accept, AppResources.txt_Cancel))
                {
                    vdoCheckListTemplate.ReportUid = Guid.NewGuid().ToString().ToUpper();
                    Shared.Instance.VDOTemplateSelected = vdoCheckListTemplate;
                    await Shell.Current.GoToAsync("//ContentApp/ChecklistTemplates/TemplateChecklist", false);
                }
            });
        }

        /// <summary>
        /// Disposing both subscriptions stops a hidden page from reloading on later menu changes or
        /// syncs.
        /// </summary>
        public override void Disappearing()
        {
            menuListChangedSubscription.Dispose();
            SyncEndSubcription?.Dispose();
        }
    }
}
