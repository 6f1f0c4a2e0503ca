/*
 * Backs a checklist question that is answered with a photo. A captured image becomes a DO_Binary
 * record, can be stamped with the device's GPS position, is stored in the reports database and is
 * linked to the question's report item row. TakePhoto drives the flow: under the shared busy flag
 * it captures the picture, calls CreatePhotoDocument to build the record and save a gallery copy,
 * stores the binary and then calls SaveData. DeletePhoto undoes this, and for watermarked photos
 * with a server URL it also sends an HTTP delete. The private document field is the state all of
 * these methods share.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SmartCheck.Common;
using SmartCheck.Features.Popups;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Reactive.Linq;
using SmartCheck.Models.DAOs;
using FFImageLoading.Work;
using Xamarin.Essentials;
using Plugin.Media.Abstractions;
using SmartCheck.Services.Files;
using weldeLix.Models.Requests;
using weldeLix.Services.WebRequests;
using System.Collections.Generic;
using FFImageLoading.Forms;
using SmartCheck.Models.DOs;
using SmartCheck.ServerConfigs;
using AsyncAwaitBestPractices.MVVM;
using Newtonsoft.Json;

namespace SmartCheck.Models.VDOs
{
    /// <summary>
    /// Holds at most one photo at a time: document is replaced on each new capture and set to null
    /// on delete, and SaveData copies its BinaryUid into the report item.
    /// </summary>
    public class VDO_ChecklistItemPhoto : VDO_ChecklistItem
    {
        /// <summary>
        /// Set once in the constructor; when true, new photos are GPS-stamped and flagged with
        /// BinaryGeolocation, and deletion may also call the server.
        /// </summary>
        private bool addWatermark;
        private string photoName;
        /// <summary>
        /// True only while AddGPSWatermark runs inside CreatePhotoDocument, which can include a
        /// location wait of up to 60 seconds.
        /// </summary>
        private bool isAddingWatermark;
        DO_Binary document;
        /// <summary>
        /// A passed-in binary restores an existing answer, which counts as answered only when its
        /// BinaryUid is non-empty; with no binary, PhotoName stays null and IsAnswered is false.
        /// </summary>
        public VDO_ChecklistItemPhoto(DO_Binary doc = null, bool addWatermark = false)
        {
            document = doc;
            PhotoName = document?.BinaryName;
            IsQuestionToAnswer = true;
            IsAnswered = !string.IsNullOrEmpty(document?.BinaryUid);

            OnPhotoClicked = new AsyncCommand(TakePhoto);
            OnDeleteClicked = new AsyncCommand(DeletePhoto);
            OnShowPhotoClicked = new AsyncCommand(ShowPhoto);
            Console.WriteLine("Adding watermark: "+addWatermark.ToString());
            this.addWatermark = addWatermark;

            isAddingWatermark = false;
        }
        public string PhotoName
        {
            get { return photoName; }
            set
            {
                SetProperty(ref photoName, value);
            }
        }
        public bool IsAddingWatermark
        {
            get { return isAddingWatermark ; }
            set
            {
                SetProperty(ref isAddingWatermark, value);
            }
        }
        public IAsyncCommand OnPhotoClicked  { get; set; }
        /// <summary>
        /// Does nothing while another report action holds IsBusyFromReportActions; the finally
        /// block releases the flag even if capture, creation or saving throws.
        /// </summary>
        public async Task TakePhoto()
        {
            if (!Shared.Instance.IsBusyFromReportActions)
            {
                Shared.Instance.IsBusyFromReportActions = true;
                try
                {
                (MediaFile file, MemoryStream photoStream) photoBinary = await SmartCheck.Services.CameraPhoto.PhotoManager.TakePhoto("Foto", "SmartCheckPhotos", 50);

                MediaFile file = photoBinary.file;
                MemoryStream photoStream = photoBinary.photoStream;

                // A null stream leaves the current photo and answer untouched.
                if (photoStream != null)
                {
                    await CreatePhotoDocument(file, photoStream);
                    PhotoName = document?.BinaryName;

                    IsAnswered = true;
                    // The binary row is stored first; SaveData then writes its BinaryUid into the
                    // report item's image link.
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
        /// Builds a new DO_Binary from the captured bytes and assigns it to document, replacing any
        /// previous one, but does not persist it; TakePhoto does that. The description and the
        /// gallery file name depend on the style of the template's first item.
        /// </summary>
        public async Task CreatePhotoDocument(MediaFile file, MemoryStream photoStream)
        {

            byte[] bytes = photoStream.ToArray();
            string FotoExternalSharepointName = "";
            DateTime currentTime = DateTime.Now;
            // The watermark step returns the original bytes whenever stamping is not possible, so
            // bytes is never left empty by this branch.
            if (addWatermark)
            {
                IsAddingWatermark = true;
                bytes = await AddGPSWatermark(bytes);
                IsAddingWatermark = false;
            }
            // Reads the first item of the currently selected template; its ItemStyleUid decides
            // whether a descriptive name is composed.
            SmartCheck.Models.DAOs.DAO_Template.ItemWithTemplateItemUid templateItem = await SmartCheck.Models.DAOs.DAO_Template.GetFirstTemplateItem(Common.Shared.Instance.VDOTemplateSelected.TemplateUid);
            Console.WriteLine("Is valid for watermark: " + templateItem.ItemStyleUid.Equals("55B066D3-1873-EA11-80F9-0050562E716F"));
            // Only a first item with this fixed style UID triggers the naming; otherwise
            // FotoExternalSharepointName stays empty and the description is blank.
            if (templateItem.ItemStyleUid.Equals("55B066D3-1873-EA11-80F9-0050562E716F"))
            {
                DO_ReportItem firstQuestion = await TryGetItemWriteData(templateItem).ConfigureAwait(false);
                // A missing stored flag falls back to "0", so the flag counts as off.
                bool isExternalSharepoint = (await SecureStorage.GetAsync("ExternalSharepoint") ?? "0").Equals("1");
                // When the first question has no stored answer and the flag is on, an alert naming
                // that item is queued on the main thread; the method still goes on and builds the
                // name.
                if (firstQuestion==null&isExternalSharepoint)
                {
                    //error: no hay respuesta a crear nombre
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.Current.MainPage.DisplayAlert(Localization.AppResources.txt_Alert, Localization.AppResources.txt_Error_No_Code.Replace("?", templateItem.ItemName), Localization.AppResources.txt_Accept);
                    });
                }
                // For answer "A12" and ItemName "Door" the result is "A12_" followed by day,
                // month, year, 12-hour hour, minute and second separated by spaces, then "_Door";
                // a null answer makes the name start with "_".
                FotoExternalSharepointName = firstQuestion?.AnswerValue + "_" + currentTime.ToString("dd MM yyyy hh mm ss") + "_" + ItemName;
                Console.WriteLine("name of ipar: "+ FotoExternalSharepointName);
            }
            string photoBase64 = Convert.ToBase64String(bytes);
            // An upper-case GUID becomes the binary's key and is later stored in the report item.
            string binaryUid = Guid.NewGuid().ToString().ToUpper();
            // The file name is the last "/" segment of the capture path, so
            // ".../SmartCheckPhotos/IMG_1.jpg" gives "IMG_1.jpg".
            var x = file.Path.Split("/");
            string name = x[x.Length - 1];
            // The extension and MIME type are fixed to jpg, whatever the captured file's own
            // extension is.
            string binaryExt = "jpg";


            document = new DO_Binary()
            {
                BinaryUid = binaryUid,
                BinaryExt = binaryExt,
                BinaryMime = $"@image/{binaryExt}",
                Enabled = true,
                BinaryName = name,
                BinaryBase64 = photoBase64,
                BinaryPath = file.Path,
                BinaryDescription = FotoExternalSharepointName,
                BinaryGeolocation = addWatermark,
                CreatedAt = currentTime,
                ChangedAt = currentTime
            };


            // The gallery copy is named after the composed description with newlines removed plus
            // ".jpg", or after the capture's file name when no description was built.
            FileManager.Instance.SaveToGallery(string.IsNullOrEmpty(FotoExternalSharepointName) ? name: FotoExternalSharepointName.Replace("\n", "")+".jpg", bytes);
        }
        /// <summary>
        /// Finds this report's stored answer row for the given template item, matching ReportUid
        /// and TemplateItemUid through bound parameters; it yields null when no row matches.
        /// </summary>
        private Task<DO_ReportItem> TryGetItemWriteData(DAO_Template.ItemWithTemplateItemUid item)
        {
            string queryUpdateStringAnswer = "SELECT * FROM DO_ReportItem WHERE ReportUid = ? AND TemplateItemUid = ? ";
            return Common.GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_ReportItem>(queryUpdateStringAnswer, ReportUid, item.TemplateItemUid);
        }
        /// <summary>
        /// Returns the original bytes unchanged when there is no registered platform watermark
        /// service, when location permission is denied, when no location fix arrives, or when any
        /// exception occurs during lookup or stamping (the last case also alerts the user).
        /// Otherwise the platform service draws the latitude and longitude onto the image.
        /// </summary>
        private async Task<byte[]> AddGPSWatermark(byte[] bytesImage)
        {
            var watermarkService = DependencyService.Get<Services.Watermark.IAddWatermark>();

            if (watermarkService == null)
            {
                return bytesImage;
            }
            // Permission is checked first and requested only if it is not already granted.
            PermissionStatus locationWhenInUseStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            if (locationWhenInUseStatus != PermissionStatus.Granted)
            {
                locationWhenInUseStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            if (locationWhenInUseStatus == PermissionStatus.Granted)
            {
                try
                {
                    // Get one location update (requesting higher accuracy).
                    var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(60));
                    // Full accuracy is requested explicitly; both the request timeout and the
                    // cancellation token end the wait after 60 seconds.
                    request.RequestFullAccuracy = true;
                    var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(60));
                    Task<Location> locationRequest = Geolocation.GetLocationAsync(request, cts.Token);

                    var currentLocation = await locationRequest;
                    if (currentLocation == null)
                    {
                        return bytesImage;
                    }

                    return watermarkService.AddWatermark(bytesImage, currentLocation.Latitude, currentLocation.Longitude);

                }
                catch (Exception e)
                {
                    await App.Current.MainPage.DisplayAlert(Localization.AppResources.txt_Alert, Localization.AppResources.txt_Error_No_GPS, Localization.AppResources.txt_Accept);
                    Console.WriteLine($"Hemos encontrado un problema añadiendo la marca de agua!\n{e.Message}");
                    return bytesImage;
                }
            }
            // Reached when location permission is still not granted after the request.
            return bytesImage;
        }



        public IAsyncCommand OnShowPhotoClicked { get; set; }
        /// <summary>
        /// Asks for storage read permission when needed, but opens the viewer popup with the
        /// current document whatever the outcome.
        /// </summary>
        async Task ShowPhoto()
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
        /// Nothing changes unless the user confirms the dialog.
        /// </summary>
        public async Task DeletePhoto()
        {
            bool result = await App.Current.MainPage.DisplayAlert(Localization.AppResources.txt_Attention, Localization.AppResources.txt_DeleteDocument, Localization.AppResources.txt_Accept, Localization.AppResources.txt_Cancel);
            if (result)
            {
                await GlobalKeys.ReportsDatabase.DeleteAsync(document);
                // The local capture file is deleted only if it still exists at BinaryPath.
                if (File.Exists(document.BinaryPath))
                {
                    File.Delete(document.BinaryPath);
                }
                // Server deletion is attempted only for binaries that have a server URL, were made
                // with watermarking on and carry a composed description.
                if (!string.IsNullOrEmpty(document.BinaryUrl) && addWatermark && !string.IsNullOrEmpty(document.BinaryDescription))
                {
                    SmartCheck.Models.DAOs.DAO_Template.ItemWithTemplateItemUid templateItem = await SmartCheck.Models.DAOs.DAO_Template.GetFirstTemplateItem(Common.Shared.Instance.VDOTemplateSelected.TemplateUid);
                    await TryGetItemWriteData(templateItem); ;
                    document.BinaryGeolocation = addWatermark;
                    // Sends the serialized DO_Binary as the body of an HTTP DELETE to the current
                    // server's binary-delete endpoint; the response is discarded.
                    var requestData = new BasicWebRequest<List<DO_Binary>>(ServerConfig_Library.Instance.HttpClient, HttpMethod.Delete,
                        ServerConfig_Library.Instance.GetCurrentServerUrl() + ServerConfig_Library.Instance.DeleteBinary, JsonConvert.SerializeObject(document),
                        null, null);
                    _ = await RequestManager.Instance.CreateRequest(requestData);
                }
                // Setting document to null before SaveData makes it write a NULL image link.
                document = null;
                IsAnswered = false;
                PhotoName = null;
                await SaveData();
            }
        }
        /// <summary>
        /// On the first save ReportItemUid is null, so a new row is inserted under
        /// temporalReportItemUID or a fresh GUID. Later saves update only ChangedAt and the image
        /// link. AnswerValue stays null, because for photos the linked binary is the answer.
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
                    AnswerValue = null,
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
                    // ChangedAt is written inline in the sortable "s" format
                    // (yyyy-MM-ddTHH:mm:ss), while the row key is passed as a bound parameter.
                    await GlobalKeys.ReportsDatabase.ExecuteAsync($"UPDATE DO_ReportItem SET " +
                    $"    {nameof(DO_ReportItem.ChangedAt)}='{DateTime.UtcNow:s}'," +
                    $"    ReportItemBinaryImageUid= NULL" +
                    $" WHERE ReportItemUid=?", ReportItemUid).ConfigureAwait(false);
                }
                else
                {
                    await GlobalKeys.ReportsDatabase.ExecuteAsync($"UPDATE DO_ReportItem SET " +
                    $"    {nameof(DO_ReportItem.ChangedAt)}='{DateTime.UtcNow:s}'," +
                    $"    ReportItemBinaryImageUid=?" +
                    $" WHERE ReportItemUid=?", binaryUid, ReportItemUid).ConfigureAwait(false);
                }

            }

        }
    }
}
