/*
 * Represents one checklist report on the list screens. It is stored as a SQLite row keyed by
 * ReportUid, bound to the view, and exposes two commands. The constructor wires
 * ShowPopupInfoCommand to a popup that loads the template's documents, and GenerateQRCommand to QR
 * file creation followed by an alert. Both actions set the shared isBusy flag, but only
 * ShowPopupInfo checks it before starting.
 */
using AsyncAwaitBestPractices.MVVM;
using MvvmHelpers;
using static SmartCheck.Common.GlobalKeys;
using SmartCheck.Features.PopupInformation;
using SmartCheck.Localization;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Services.Files;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace SmartCheck.Models
{
    public class VDO_Checklist : ObservableObject
    {
        #region Properties
        [PrimaryKey]
        public string ReportUid { get; set; }
        public string TemplateUid { get; set; }
        public string TemplateName { get; set; }
        public string TemplateDescription { get; set; }
        public DateTime TemplateChangedAt { get; set; }
        public DateTime? ReportStartDate { get; set; }
        public bool HasDocuments { get; set; }

        private bool hasPhotosToDownload;
        public bool HasPhotosToDownload
        {
            get => hasPhotosToDownload;
            set => SetProperty(ref hasPhotosToDownload, value);
        }

        public bool IsSendedReport { get; set; }
        public bool IsPeriodic { get; set; }
        public string CompletedStatus { get; set; }
        public string StatusUid { get; set; }
        public bool IsFirstValueActivated { get; set; }
        public string FirstValue { get; set; }

        private DateTime? expectedDate;
        /// <summary>
        /// Setting a date also recolors it: red once the current time is past it, e.g. a date of
        /// yesterday, otherwise the default color. Setting null leaves ExpectedDateColor as it was.
        /// </summary>
        public DateTime? ExpectedDate
        {
            get => expectedDate;
            set
            {
                expectedDate = value;
                if (expectedDate.HasValue)
                {
                    ExpectedDateColor = DateTime.Compare(DateTime.Now, expectedDate.Value) > 0 ? Color.Red : Color.Default;
                }
            }
        }
        public Color ExpectedDateColor { get; set; }
        /// <summary>
        /// Excluded from the SQLite table, so a row read back keeps only the empty list from this
        /// initializer.
        /// </summary>
        [Ignore]
        public List<Report> ReportHeader { get; set; } = new List<Report>();
        public IAsyncCommand ShowPopupInfoCommand { get; set; }

        /// <summary>
        /// Computed once per instance from the logged-in user's checklist functionalities; a later
        /// change to those functionalities does not reach an existing instance.
        /// </summary>
        public bool CanGenerateQR { get; set; } = SmartCheck.Common.GlobalKeys.UserAuth.UserAuthServicios.Services.Checklist.Functionalities.Contains(Functionalities.AllowNestingReports);
        public IAsyncCommand GenerateQRCommand { get; set; }

        #endregion

        #region Constructor
        public VDO_Checklist()
        {
            ShowPopupInfoCommand = new AsyncCommand(ShowPopupInfo);
            GenerateQRCommand = new AsyncCommand(GenerateQR);
        }

        #endregion

        #region Methods
        /// <summary>
        /// While true, ShowPopupInfo returns at once, so repeated taps do not stack popups;
        /// GenerateQR also sets it, which blocks the popup during QR generation.
        /// </summary>
        private bool isBusy;
        public async Task ShowPopupInfo()
        {
            if (!isBusy)
            {
                isBusy = true;
                // Loads the documents attached to this template and wraps them in an observable
                // collection for the popup to bind.
                var listBinaryMaterials = await DAO_Binary.GetTemplateDocumentsDB(TemplateUid);

                var ObservableList = new ObservableCollection<DO_Binary>(listBinaryMaterials);

                var infoPopup = new InformationPopupView(TemplateName, TemplateDescription, GridLength.Auto, ObservableList) { CloseWhenBackgroundIsClicked = true };
                await PopupNavigation.Instance.PushAsync(infoPopup);
                isBusy = false;
            }
        }

        private async Task GenerateQR()
        {
            isBusy = true;
            // The image is named after the template, e.g. TemplateUid abc gives abc.png.
            var fileName = TemplateUid + ".png";
            var filePath = await FileManager.Instance.GenerateQR(fileName, TemplateUid);
            // A null, empty or whitespace path counts as failure; otherwise the success text is
            // followed directly by the saved file path.
            var resultMessage = string.IsNullOrWhiteSpace(filePath) ? AppResources.txt_QRGenerationError : AppResources.txt_QRGenerationOk + filePath;
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.txt_Information, resultMessage, AppResources.txt_Accept);
            isBusy = false;
        }

        #endregion
    }
}
