/*
 * Backs a checklist question that is answered with a signature. A signature popup returns the
 * signer's name and an image stream, which become a PNG file in the app's
 * Pictures/SmartCheckPhotos folder and a DO_Binary row in the reports database. TakeSignature runs
 * the flow under the shared busy flag, CreatePhotoDocument writes the file and builds the record,
 * and SaveData stores both the image link and the signer's name as the answer. DeleteSignature
 * removes the binary row and clears both values, and ShowSignature shows the current document in a
 * popup.
 */
using weldeLix.Models.Requests;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SmartCheck.Common;
using SmartCheck.Features.Popups;
using SmartCheck.Models.DOs;
using SmartCheck.Services.Files;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Reactive.Linq;
using SmartCheck.Models.DAOs;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using SmartCheck.ServerConfigs;
using Newtonsoft.Json;
using weldeLix.Services.WebRequests;
using AsyncAwaitBestPractices.MVVM;

namespace SmartCheck.Models.VDOs


{
    public class VDO_ChecklistItemSignature : VDO_ChecklistItem
    {

        /// <summary>
        /// The current signature binary; null means the question has no signature.
        /// </summary>
        DO_Binary document;

        /// <summary>
        /// A passed-in binary restores a saved signature, which counts as answered only when its
        /// BinaryUid is non-empty.
        /// </summary>
        public VDO_ChecklistItemSignature(DO_Binary doc = null)
        {
            document = doc;
            SignatureName = document?.BinaryName;
            IsQuestionToAnswer = true;
            IsAnswered = !string.IsNullOrEmpty(document?.BinaryUid);
            OnSignClicked = new AsyncCommand(TakeSignature);
            OnDeleteClicked = new AsyncCommand(DeleteSignature);
            OnShowSignatureClicked = new AsyncCommand(ShowSignature);
        }
        string signatureName;
        public string SignatureName { get => signatureName; set => SetProperty(ref signatureName, value); }
        public IAsyncCommand OnSignClicked { get; set; }
        /// <summary>
        /// Does nothing while another report action is busy; the flag is released in finally.
        /// Unlike the photo flow, OnAnswered reports the signer's name as this item's value.
        /// </summary>
        public async Task TakeSignature()
        {
            if (!Shared.Instance.IsBusyFromReportActions)
            {
                Shared.Instance.IsBusyFromReportActions = true;
                try
                {
                (string userName, MemoryStream photoStream) photoBinary = await SignaturePopUpViewModel.GetSignature();


                string userName = photoBinary.userName;
                MemoryStream photoStream = photoBinary.photoStream;


                // A null stream from the popup leaves the existing signature unchanged.
                if (photoStream != null)
                {
                    // Runs synchronously, writing the PNG to disk and replacing document before
                    // the database insert that follows.
                    CreatePhotoDocument(photoStream, userName);

                    IsAnswered = true;
                    SignatureName = userName;
                    OnAnswered?.Invoke(TemplateItemUid, SignatureName);
                    await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(document);

                    await SaveData();
                    photoStream.Close();

                }
                }
                finally
                {
                Shared.Instance.IsBusyFromReportActions = false;
                }
            }
        }
        /// <summary>
        /// Saves the image under Pictures/SmartCheckPhotos in app storage and creates the folder on
        /// first use. The file is named "&lt;binaryUid&gt;_&lt;userName&gt;.png", so for the signer
        /// "Signer" it becomes "&lt;GUID&gt;_Signer.png", while BinaryName is just "Signer.png".
        /// The GUID prefix keeps two signatures with the same name from sharing a path.
        /// </summary>
        public void CreatePhotoDocument(MemoryStream photoStream, string userName)
        {

            byte[] bytes = photoStream.ToArray();
            string photoBase64 = Convert.ToBase64String(bytes);
            string binaryUid = Guid.NewGuid().ToString().ToUpper();

            var externalMedia = FileManager.Instance.GetAppStorage();
            var fileLocation = System.IO.Path.Combine(externalMedia, "Pictures", "SmartCheckPhotos");

            if (!new DirectoryInfo(fileLocation).Exists)
                Directory.CreateDirectory(fileLocation);


            string fileName = userName + ".png";

            string guardarImagenRD = fileLocation + "/" + binaryUid + "_" + fileName;

            File.WriteAllBytes(guardarImagenRD, bytes);

            string binaryExt = "png";


            document = new DO_Binary()
            {
                BinaryUid = binaryUid,
                BinaryExt = binaryExt,
                BinaryMime = $"@file/{binaryExt}",
                Enabled = true,
                BinaryName = fileName,
                BinaryBase64 = photoBase64,
                BinaryPath = guardarImagenRD,
                CreatedAt = DateTime.Now,
                ChangedAt = DateTime.Now
            };
        }


        public IAsyncCommand OnShowSignatureClicked { get; set; }
        /// <summary>
        /// Requests storage read permission if needed, then shows the current document whatever the
        /// permission result.
        /// </summary>
        async Task ShowSignature()
        {
            PermissionStatus permissionStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (!permissionStatus.Equals(PermissionStatus.Granted))
            {
                permissionStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            }
            await PopupNavigation.Instance.PushAsync(new ImageViewerPopUp(document), true);
        }

        public IAsyncCommand OnDeleteClicked { get; set; }
        /// <summary>
        /// After confirmation, only the binary's database row is deleted; then the name and link
        /// are cleared and saved.
        /// </summary>
        public async Task DeleteSignature()
        {
            bool result = await App.Current.MainPage.DisplayAlert(Localization.AppResources.txt_Attention, Localization.AppResources.txt_DeleteDocument, Localization.AppResources.txt_Accept, Localization.AppResources.txt_Cancel);
            if (result)
            {
                await GlobalKeys.ReportsDatabase.DeleteAsync(document);
                document = null;
                IsAnswered = false;
                SignatureName = null;
                await SaveData();
            }
        }
        /// <summary>
        /// Stores SignatureName as AnswerValue next to the image link; on updates a null name is
        /// written as an empty string.
        /// </summary>
        public async override Task SaveData()
        {
            if (ReportItemUid == null)
            {
                ReportItemUid = temporalReportItemUID ?? System.Guid.NewGuid().ToString();

                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(new DO_ReportItem
                {
                    ReportItemUid = ReportItemUid,
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                    Enabled = true,
                    ReportItemComment = "",
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    ReportUid = this.ReportUid,
                    TemplateItemUid = this.TemplateItemUid,
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                    AnswerValue = SignatureName,
                    ReportItemBinaryImageUid = document == null ? null : document?.BinaryUid,
                    IsConditional = IsConditional,
                    ConditionalParentUID = ConditionalParentUID,
                    ConditionalParentValue = ConditionalParentValue
                }).ConfigureAwait(false);
            }
            else
            {
                string binaryUid = document == null ? null : document?.BinaryUid;
                if (binaryUid == null)
                {
                    await GlobalKeys.ReportsDatabase.ExecuteAsync($"UPDATE DO_ReportItem SET " +
                    $"    {nameof(DO_ReportItem.ChangedAt)}='{DateTime.UtcNow:s}'," +
                    $"    ReportItemBinaryImageUid= NULL," +
                    $"    AnswerValue = ?" +
                    $" WHERE ReportItemUid=?", SignatureName ?? "", ReportItemUid).ConfigureAwait(false);
                }
                else
                {
                    await GlobalKeys.ReportsDatabase.ExecuteAsync($"UPDATE DO_ReportItem SET " +
                    $"    {nameof(DO_ReportItem.ChangedAt)}='{DateTime.UtcNow:s}'," +
                    $"    ReportItemBinaryImageUid=?," +
                    $"    AnswerValue = ?" +
                    $" WHERE ReportItemUid=?", binaryUid, SignatureName ?? "", ReportItemUid).ConfigureAwait(false);
                }

            }
        }
    }
   
}
