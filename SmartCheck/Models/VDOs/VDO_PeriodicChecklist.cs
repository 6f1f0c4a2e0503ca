/*
 * Row model for a periodic checklist that holds template data, report dates and display state.
 * Only HasPhotosToDownload raises change notifications; the other properties are plain and need
 * their values before binding. Both constructors create ShowPopupInfoCommand. That command reads
 * the template's attached documents from the local database and opens an information popup, with
 * an isBusy flag guarding against a second open at the same time.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using MvvmHelpers;
using Rg.Plugins.Popup.Services;
using SmartCheck.Features.PopupInformation;
using SmartCheck.Models.DAOs;
using Xamarin.Forms;

namespace SmartCheck.Models.VDOs
{
    public class VDO_PeriodicChecklist : ObservableObject
    {
        public string ReportUid { get; set; }
        public string TemplateUid { get; set; }
        public string TemplateName { get; set; }
        public string TemplateDescription { get; set; }
        public string TemplateCron { get; set; }
        public string CompletedStatus { get; set; }
        private bool hasPhotosToDownload;
        /// <summary>
        /// Notifies bindings, so the UI can change after the row is already shown.
        /// </summary>
        public bool HasPhotosToDownload
        {
            get { return hasPhotosToDownload; }
            set
            {
                SetProperty(ref hasPhotosToDownload, value);
            }
        }
        public DateTime? ReportStartDate { get; set; }
        public bool IsEnded { get; set; }
        public Color TextStartDateColor { get; set; }
        public DateTime? ExpectedDate { get; set; }
        public DateTime TemplateChangedAt { get; set; }
        public IAsyncCommand ShowPopupInfoCommand { get; set; }
        bool isBusy = false;

        public VDO_PeriodicChecklist()
        {
            ShowPopupInfoCommand = new AsyncCommand(ShowPopupInfo);
        }

        /// <summary>
        /// Fills the four template fields, while report dates, status and color keep their
        /// defaults.
        /// </summary>
        public VDO_PeriodicChecklist(string templateUID, string templateName, string templateDescription, string templateCron)
        {
            TemplateUid = templateUID;
            TemplateName = templateName;
            TemplateDescription = templateDescription;
            TemplateCron = templateCron;
            ShowPopupInfoCommand = new AsyncCommand(ShowPopupInfo);
        }

        public async Task ShowPopupInfo()
        {
            // A repeat call while the first is still loading documents or pushing the popup does
            // nothing.
            if (!isBusy)
            {
                isBusy = true;

                //Obtenemos los documentos anexos
                ObservableCollection<Models.DOs.DO_Binary> resourcesItems = new ObservableCollection<Models.DOs.DO_Binary>(await DAO_Binary.GetTemplateDocumentsDB(TemplateUid));
                //Creamos y mostramos el popup con la info de la plantilla
                InformationPopupView popup = new InformationPopupView(TemplateName, TemplateDescription, GridLength.Auto, resourcesItems)
                {
                    CloseWhenBackgroundIsClicked = true,
                };
                // The flag is cleared only after PushAsync returns.
                await PopupNavigation.Instance.PushAsync(popup);

                isBusy = false;
            }
        }
    }
}
