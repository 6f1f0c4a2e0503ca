/*
 * Row model for a finished checklist report. Its two async commands share one isBusy flag.
 * ShowPopupInfo reads the template's attached documents from the local database and opens an
 * information popup. GenerateQR writes a PNG for the report uid and reports the outcome in an
 * alert. CanGenerateQR is fixed for each instance from the signed-in user's checklist
 * functionalities at creation.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using weldeLix.Tools;
using MvvmHelpers;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using SmartCheck.Features.PopupInformation;
using SmartCheck.Localization;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Services.Files;
using Xamarin.Forms;
using ZXing;

namespace SmartCheck.Models.VDOs
{
    public class VDO_ChecklistEnded
    {
        public string ReportUid { get; set; }
        public string TemplateUid { get; set; }
        public string TemplateName { get; set; }
        public string TemplateDescription { get; set; }
        public DateTime? ReportEndDate { get; set; }
        public bool IsSendedReport { get; set; }
        /// <summary>
        /// True only when the functionality list contains AllowNestingReports. It is evaluated once
        /// per instance, so later changes to the list do not reach existing rows.
        /// </summary>
        public bool CanGenerateQR { get; set; } = SmartCheck.Common.GlobalKeys.UserAuth.UserAuthServicios.Services.Checklist.Functionalities.Contains(SmartCheck.Common.GlobalKeys.Functionalities.AllowNestingReports);
        public IAsyncCommand ShowPopupInfoCommand { get; set; }
        public IAsyncCommand GenerateQRCommand { get; set; }
        /// <summary>
        /// Shared by both commands. ShowPopupInfo skips while it is set, including while a QR is
        /// being generated.
        /// </summary>
        bool isBusy = false;

        public VDO_ChecklistEnded()
        {
            ShowPopupInfoCommand = new AsyncCommand(ShowPopupInfo);
            GenerateQRCommand = new AsyncCommand(GenerateQR);
        }

        public async Task ShowPopupInfo()
        {
            // A second tap while the first call is still loading or pushing the popup does
            // nothing.
            if (!isBusy)
            {
                isBusy = true;

                //Obtenemos los documentos anexos
                ObservableCollection<DO_Binary> resourcesItems = new ObservableCollection<DO_Binary>(await DAO_Binary.GetTemplateDocumentsDB(TemplateUid));
                //Creamos y mostramos el popup con la info de la plantilla
                InformationPopupView popup = new InformationPopupView(TemplateName, TemplateDescription, GridLength.Auto, resourcesItems)
                {
                    CloseWhenBackgroundIsClicked = true,
                };
                await PopupNavigation.Instance.PushAsync(popup);

                // Reached only after PushAsync returns, so the flag stays set while the popup is
                // being pushed.
                isBusy = false;
            }
        }

        private async Task GenerateQR()
        {
            // GenerateQR does not check the flag, it only sets it, so it can start while the popup
            // is loading.
            isBusy = true;
            // A ReportUid of "abc" gives the file name "abc.png", and the uid itself is passed as
            // the second argument.
            string qrName = ReportUid + ".png";
            string qrPath = await FileManager.Instance.GenerateQR(qrName, ReportUid);
            // A null, empty or whitespace path selects the error text. Otherwise the success text
            // is followed directly by the path.
            string messageQR = string.IsNullOrWhiteSpace(qrPath) ? AppResources.ResourceManager.GetString("txt_QRGenerationError") : AppResources.ResourceManager.GetString("txt_QRGenerationOk") + qrPath;
            await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Information"), messageQR, AppResources.ResourceManager.GetString("txt_Accept"));
            isBusy = false;
        }
    }
}
