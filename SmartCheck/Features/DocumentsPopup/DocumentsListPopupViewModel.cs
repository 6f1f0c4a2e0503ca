/*
 * Lets the user attach camera photos, gallery images, picked files and a comment to a report item
 * or to an action, and hands the changes back to whoever opened the popup. A caller first invokes
 * ManageDocuments (report mode) or ManageDocumentsActions (action mode). Each call resets the
 * added and removed collections, creates a fresh TaskCompletionSource and rebinds the document
 * command. Add and delete commands update BinaryList, AddedDocuments and RemovedDocuments. Close
 * completes the source that matches IsReport, then pops the popup. Each user action is guarded by
 * IsBusy so it cannot run twice at once.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using SmartCheck.Base;
using SmartCheck.Common;
using SmartCheck.Features.Popups;
using SmartCheck.Helpers;
using SmartCheck.Localization;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Models.VDOs;
using SmartCheck.Services.AgregateFile;
using SmartCheck.Services.Files;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;
using System.ComponentModel.Design;
using System.Text;
using AsyncAwaitBestPractices.MVVM;
using System.Diagnostics.Tracing;
using SmartCheck.Services.CameraPhoto;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;

namespace SmartCheck.Features.DocumentsPopup
{
    /// <summary>
    /// Backs the documents popup; one instance serves both report items and actions, switched by
    /// IsReport.
    /// </summary>
    public class DocumentsListPopupViewModel : BaseTemplateViewModel
    {
        /// <summary>
        /// Chooses which completion source Close completes: the three-part report result when true,
        /// the two-part action result when false.
        /// </summary>
        private bool isReport;
        public bool IsReport
        {
            get { return isReport; }
            set { SetProperty(ref isReport, value); }
        }

        /// <summary>
        /// True once the report item is answered or already has an action, as computed in
        /// ManageDocuments.
        /// </summary>
        private bool isActionActivated;
        public bool IsActionActivated
        {
            get { return isActionActivated; }
            set { SetProperty(ref isActionActivated, value); }
        }

        private bool showIcons;
        public bool ShowIcons
        {
            get { return showIcons; }
            set { SetProperty(ref showIcons, value); }
        }

        /// <summary>
        /// Suffix for AddedDocuments keys of gallery images picked in action mode.
        /// </summary>
        string actionSelectedUid { get; set; }

        /// <summary>
        /// Completed by Close in report mode; null until ManageDocuments runs, hence the
        /// null-conditional call in Close.
        /// </summary>
        TaskCompletionSource<(Dictionary<string, DO_Binary> Added, List<DO_Binary> Removed, string comment)> taskCompletionSource;

        /// <summary>
        /// Completed by Close in action mode; created only by ManageDocumentsActions.
        /// </summary>
        TaskCompletionSource<(Dictionary<string, DO_Binary> Added, List<DO_Binary> Removed)> taskActionCompletionSource;

        /// <summary>
        /// Defaults are report mode, hidden icons and a disabled action icon.
        /// AgregateDocumentCommand starts as the file picker until a Manage method rebinds it.
        /// </summary>
        public DocumentsListPopupViewModel()
        {
            CancelarCommand = new Xamarin.Forms.Command(() => CerrarPopup());

            TakePhotoCommand = new Xamarin.Forms.Command(() => TakePhoto());

            AgregateDocumentCommand = new Xamarin.Forms.Command(() => AgregateDocument());

            AgregateImageCommand = new Xamarin.Forms.Command(() => AgregateImage());

            AgregateCommentCommand = new Xamarin.Forms.Command(() => AgregateComment());

            AgregateActionCommand = new AsyncCommand(AgregateAction);

            ShowCommand = new Xamarin.Forms.Command<DO_Binary>((binary) => ShowDocumentSelected(binary));

            DeleteCommand = new Xamarin.Forms.Command<DO_Binary>((binary) => Delete(binary));

            CommentImageSource = "SmartCheck.Resources.Images.comment64.png".GetStreamForResource();

            ActionImageSource = "SmartCheck.Resources.Images.notEnabledActionIcon.png".GetStreamForResource();

            ShowIcons = false;

            IsReport = true;

            IsActionActivated = false;
        }

        private ObservableCollection<DO_Binary> binaryList;
        public ObservableCollection<DO_Binary> BinaryList
        {
            get { return binaryList; }
            set { SetProperty(ref binaryList, value); }
        }

        private CustomStreamImageSource commentImageSource;
        public CustomStreamImageSource CommentImageSource
        {
            get => commentImageSource;
            set
            {
                SetProperty(ref commentImageSource, value);
            }
        }

        private CustomStreamImageSource actionImageSource;
        public CustomStreamImageSource ActionImageSource
        {
            get => actionImageSource;
            set
            {
                SetProperty(ref actionImageSource, value);
            }
        }

        public string ItemUid { get; set; }

        public string UserUid { get; set; }

        public string ReportItemUid { get; set; }

        public string TemplateItemUid { get; set; }

        public string ReportUid { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Documents added in this session, keyed as BinaryUid + "_" + owner uid, for example
        /// "3F2A..._A1B2...". A Manage method must run first so that the dictionary exists before
        /// any add or delete touches it.
        /// </summary>
        Dictionary<string, DO_Binary> AddedDocuments { get; set; }

        /// <summary>
        /// Holds only binaries that were already in the list when the session began; removals of
        /// this session's additions never land here.
        /// </summary>
        public List<DO_Binary> RemovedDocuments { get; set; }

        /// <summary>
        /// Starts a report-mode session. The returned task completes only when Close runs, carrying
        /// the additions, the removals and the final comment.
        /// </summary>
        public Task<(Dictionary<string, DO_Binary> Added, List<DO_Binary> Removed, string comment)> ManageDocuments(ObservableCollection<DO_Binary> binaryList, string reportItemUid, string previousComment, bool isAnswered, bool hasAction)
        {
            IsReport = true;
            ShowIcons = true;
            BinaryList = binaryList;
            this.ReportItemUid = reportItemUid;

            IsActionActivated = isAnswered || hasAction;

            // hasAction takes precedence over isAnswered. When both are false, the current icon is
            // kept.
            if (hasAction)
                ActionImageSource = "SmartCheck.Resources.Images.actionCompletedIcon.png".GetStreamForResource();
            else if (isAnswered)
                ActionImageSource = "SmartCheck.Resources.Images.agregarActionIcon.png".GetStreamForResource();

            // A missing item uid is replaced by a new GUID, so AddedDocuments keys always carry a
            // suffix.
            if (this.ReportItemUid == null)
            {
                this.ReportItemUid = Guid.NewGuid().ToString();
            }

            this.Comment = previousComment;

            // Shows the filled comment icon only when a comment is present; null and empty both
            // count as no comment.
            CommentImageSource = (String.IsNullOrEmpty(this.Comment)) ? "SmartCheck.Resources.Images.comment64.png".GetStreamForResource() : "SmartCheck.Resources.Images.comment_withContent64.png".GetStreamForResource();

            this.AddedDocuments = new Dictionary<string, DO_Binary>();

            this.RemovedDocuments = new List<DO_Binary>();

            this.taskCompletionSource = new TaskCompletionSource<(Dictionary<string, DO_Binary> Added, List<DO_Binary> Removed, string comment)>();

            // Rebinding is needed because ManageDocumentsActions may have pointed this command at
            // the gallery picker.
            AgregateDocumentCommand = new Xamarin.Forms.Command(() => AgregateDocument());

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Starts an action-mode session. Comment and ReportItemUid are left as they are, and the
        /// task completes only when Close runs.
        /// </summary>
        public Task<(Dictionary<string, DO_Binary> Added, List<DO_Binary> Removed)> ManageDocumentsActions(ObservableCollection<DO_Binary> binaryList, string actionUid)
        {
            IsReport = false;
            ShowIcons = true;
            BinaryList = binaryList;
            this.AddedDocuments = new Dictionary<string, DO_Binary>();

            this.actionSelectedUid = actionUid;

            this.RemovedDocuments = new List<DO_Binary>();

            this.taskActionCompletionSource = new TaskCompletionSource<(Dictionary<string, DO_Binary> Added, List<DO_Binary> Removed)>();

            // In action mode the document button opens the image gallery instead of the file
            // picker.
            AgregateDocumentCommand = new Xamarin.Forms.Command(() => AgregateImage());

            return taskActionCompletionSource.Task;
        }

        /// <summary>
        /// Sends back the modifications to the documents and closes the popup.
        /// </summary>
        public Command CancelarCommand { get; set; }

        /// <summary>
        /// Closes the popup.
        /// </summary>
        public bool CerrarPopup()
        {
            // Close runs synchronously until its first pending await, so the returned flag is true
            // while the pop is still in progress. If no popup was open, Close finishes first and
            // false is returned. If a close was already underway, Close does nothing and true is
            // returned.
            Close();
            return IsBusy;
        }
        private async void Close()
        {
            try
            {
                // A second tap while closing is ignored, so the result is delivered once.
                if (!IsBusy)
                {
                    IsBusy = true;
                    Shared.Instance.IsBusyFromReportActions = true;

                    // The result is set before popping, so an awaiting caller gets the lists even
                    // if the pop fails. TrySetResult ignores a second completion of the same
                    // source.
                    if (this.IsReport)
                        taskCompletionSource?.TrySetResult((this.AddedDocuments, this.RemovedDocuments, this.Comment));
                    else
                        taskActionCompletionSource?.TrySetResult((this.AddedDocuments, this.RemovedDocuments));

                    // Popping only when the stack is non-empty avoids an exception when the popup
                    // was already dismissed elsewhere.
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync();
                    }
                    Shared.Instance.IsBusyFromReportActions = false;
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public Command TakePhotoCommand { get; set; }

        /// <summary>
        /// Method to take a photo based on the device data
        /// and add it into the application.
        /// </summary>
        public async void TakePhoto()
        {
            if (!IsBusy)
            {
                IsBusy = true;

                var (file, photoStream) = await PhotoManager.TakePhoto("Foto", "SmartCheckPhotos",50);

                // A null stream means no photo was produced, and nothing is added.
                if (photoStream != null)
                {
                    var binary = await CreatePhotoDocument(file, photoStream);
                    // The stream is closed only after CreatePhotoDocument has copied its bytes.
                    photoStream.Close();
                    // Inserting at index 0 keeps the newest attachment at the top of the list.
                    BinaryList.Insert(0, binary);

                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds a document from the captured photo, records it as added for the report item,
        /// stores it in the database and saves it to the gallery. The extension is fixed to "png"
        /// whatever the file is.
        /// </summary>
        public async Task<DO_Binary> CreatePhotoDocument(MediaFile file, MemoryStream photoStream)
        {
            byte[] image = photoStream.ToArray();

            var binaryDataFile = Convert.ToBase64String(image);

            string UID_Binary = Guid.NewGuid().ToString().ToUpper();
            string[] paths = file.Path.Split("/");

            // The name is the last "/" segment of the path, for example "/storage/Pics/Foto_1.jpg"
            // gives "Foto_1.jpg".
            string fullName = paths[paths.Length - 1];
            var fileExt = "png";
            var document = new DO_Binary
            {
                BinaryUid = UID_Binary,
                BinaryExt = fileExt,
                BinaryMime = "@file/" + fileExt,
                Enabled = true,
                BinaryName = fullName,
                BinaryBase64 = binaryDataFile,
                BinaryPath = file.Path,
                CreatedAt = DateTime.Now,
                ChangedAt = DateTime.Now
            };

            AddedDocuments.Add(UID_Binary + "_" + ReportItemUid, document);

            // Because of ConfigureAwait(false), SaveToGallery runs on whichever thread completed
            // the insert.
            await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(document).ConfigureAwait(false);
            FileManager.Instance.SaveToGallery(fullName, image);


            return document;
        }

        public Command AgregateImageCommand { get; set; }


        /// <summary>
        /// Method for adding the image from the device's gallery
        /// </summary>
        public async void AgregateImage()
        {
            if (!IsBusy)
            {
                IsBusy = true;

                try
                {
                    var pickResult = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium
                    });

                    if (pickResult != null)
                    {
                        var binary = await PickImageFromGallery(pickResult);
                        // PickImageFromGallery returns null both for a duplicate and for a caught
                        // failure, and both show the same "already added" alert.
                        if (binary != null)
                        {
                            BinaryList.Insert(0, binary);
                        }
                        else
                        {
                            // The alert is marshalled to the main thread because the preceding
                            // awaits may have resumed elsewhere.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErrorFileIsAdded, AppResources.txt_Accept);
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error al agregar la imagen: " + ex.Message);
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErrorLoadingImage, AppResources.txt_Accept);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        public Command AgregateDocumentCommand { get; set; }
        /// <summary>
        /// Executes added document requeriments.
        /// </summary>
        public async void AgregateDocument()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                var (filename, fileStream) = await AgregateFileManager.TakeFile();

                if (fileStream != null)
                {
                    DO_Binary binary = await CreateDocument(filename, fileStream);
                    // The stream is closed after CreateDocument has copied its bytes into base64.
                    fileStream.Close();

                    if (binary != null)
                    {
                        BinaryList.Insert(0, binary);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErrorFileIsAdded, AppResources.txt_Accept);
                        });
                    }
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Turns a picked gallery image into a new document unless an identical image is already in
        /// BinaryList. Invalid types and any other failure are caught and reported as null.
        /// </summary>
        public async Task<DO_Binary> PickImageFromGallery(MediaFile pickResult)
        {
            try
            {
                // Verifica si es una imagen válida
                string fileName = Path.GetFileName(pickResult.Path);
                // The comparison is case-insensitive: "IMG.JPG" yields "jpg" and passes, while
                // "scan.pdf" throws and ends in the catch below.
                string fileExt = Path.GetExtension(fileName).ToLower().TrimStart('.');
                if (!new[] { "jpg", "jpeg", "png", "gif" }.Contains(fileExt))
                {
                    // Lanza una excepción
                    throw new ArgumentException("El archivo seleccionado no es una imagen válida.");
                }

                // Lee los datos de la imagen en un arreglo de bytes
                byte[] data;
                using (var memoryStream = new MemoryStream())
                {
                    pickResult.GetStream().CopyTo(memoryStream);
                    data = memoryStream.ToArray();
                }

                var binaryDataFile = Convert.ToBase64String(data);
                DO_Binary? document = null;
                // The hash is taken over the base64 text rather than the raw bytes, matching how
                // CreateDocument hashes, so hashes from both paths are comparable.
                var hash = ComputeSha256Hash(binaryDataFile);

                // Items whose base64 is loaded are re-hashed; the others are compared by their
                // stored hash. Any match makes the pick a duplicate.
                var binaryInList = BinaryList.LastOrDefault(p => p.BinaryBase64 != null ? ComputeSha256Hash(p.BinaryBase64) == hash
                                                : p.BinarySha256 == hash);

                await DAO_Binary.GetBinaryByHash(hash);

                // On a duplicate, document stays null and null is returned.
                if (binaryInList == null)
                {
                    var UID_Binary = Guid.NewGuid().ToString().ToUpper();
                    document = new DO_Binary
                    {
                        BinaryUid = UID_Binary,
                        BinaryExt = fileExt,
                        BinaryMime = "image/" + fileExt,
                        Enabled = true,
                        BinaryName = fileName,
                        BinaryBase64 = binaryDataFile,
                        BinarySha256 = hash,
                        CreatedAt = DateTime.Now,
                        ChangedAt = DateTime.Now

                    };
                    // Unlike CreateDocument, nothing is written to the database here; the new
                    // image exists only in AddedDocuments and BinaryList until the caller acts on
                    // the result.
                    AddedDocuments.Add(UID_Binary + "_" + actionSelectedUid, document);
                }
                return document;
            }
            catch (Exception ex)
            {
                // Handle the exception
                Console.WriteLine("Error al seleccionar la imagen desde la galería: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates or reuses a document for a picked file. It returns null when the same content is
        /// already shown in BinaryList, reuses a stored binary with the same hash, and otherwise
        /// inserts a new one.
        /// </summary>
        public async Task<DO_Binary> CreateDocument(string fileName, MemoryStream fileStream)
        {
            //Obtain the File data on base64
            var binaryDataFile = Convert.ToBase64String(fileStream.ToArray());
            var path = FileManager.Instance.GetAppStorage();
            string filepath = System.IO.Path.Combine(path, fileName);
            string UID_Binary = Guid.NewGuid().ToString().ToUpper();
            string[] Name_Ext = fileName.Split(".");
            // The extension is the text after the last dot: "report.final.pdf" gives "pdf", and a
            // name without a dot gives the whole name.
            string fileExt = Name_Ext[Name_Ext.Length - 1];
            var hash = ComputeSha256Hash(binaryDataFile);
            List<DO_Binary> binaryListDB = await DAO_Binary.GetBinaryByHash(hash);
            DO_Binary? document = null;
            DO_Binary? binaryPicked = null;

            // Only the stored BinarySha256 is compared here, unlike the gallery path. If several
            // items match, the last one wins.
            foreach(DO_Binary listedBinary in BinaryList)
            {
                if(listedBinary.BinarySha256 == hash){
                    binaryPicked = listedBinary;
                }
            }

            if (binaryPicked is null)
            {
                // No stored binary has this hash, so a new record is created, recorded as added
                // and inserted into the database.
                if (binaryListDB.Count == 0)
                {
                    document = new DO_Binary
                    {
                        BinaryUid = UID_Binary,
                        BinaryExt = fileExt,
                        BinaryMime = "@file/" + fileExt,
                        Enabled = true,
                        BinaryName = fileName,
                        BinaryBase64 = binaryDataFile,
                        BinaryPath = filepath,
                        BinarySha256 = hash,
                        CreatedAt = DateTime.Now,
                        ChangedAt = DateTime.Now

                    };
                    
                    AddedDocuments.Add(UID_Binary + "_" + ReportItemUid, document);

                    await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(document).ConfigureAwait(false);


                }
                else //Si ya tenemos un binario que es exactamente igual al que quiere subir
                {
                    // Identical content already exists in storage, so the first stored record is
                    // reused under its own uid instead of inserting a copy.
                    document = binaryListDB[0];
                    AddedDocuments.Add(document.BinaryUid + "_" + ReportItemUid, document);
                }
            }

            return document;
        }

        /// <summary>
        /// Returns the SHA-256 of the string's UTF-8 bytes as 64 lowercase hex characters.
        /// </summary>
        static private string ComputeSha256Hash(string rawData)
        {
            using (System.Security.Cryptography.SHA256 sha256Hash = System.Security.Cryptography.SHA256.Create())
            {
                // Calcula el hash como un byte array
                byte[] bytes = sha256Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(rawData));

                // Convierte el valor hash de un byte array a una cadena hexadecimal
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // "x2" writes each byte as two lowercase hex digits, for example 0x0A becomes
                    // "0a" and 255 becomes "ff".
                    builder.Append(bytes[i].ToString("x2"));
                }

                return builder.ToString();
            }
        }

        public Command AgregateCommentCommand { get; set; }
        /// <summary>
        /// Add commentary to the report item.
        /// </summary>
        public async void AgregateComment()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                // ConfigureAwait(false) means the lines after this await may run off the UI
                // thread.
                var comment = await CommentPopup.GetCommentaries(this.Comment, true).ConfigureAwait(false);
                this.Comment = comment;

                CommentImageSource = (String.IsNullOrEmpty(this.Comment)) ? "SmartCheck.Resources.Images.comment64.png".GetStreamForResource() : "SmartCheck.Resources.Images.comment_withContent64.png".GetStreamForResource();

                IsBusy = false;
            }
        }

        /// <summary>
        /// Show the file when you tap on it
        /// </summary>
        /// <param name="binary"></param>
        public Command ShowCommand { get; set; }
        /// <summary>
        /// Opens a document. A remote URL goes to the file viewer. Common image types open in the
        /// in-app image viewer, and everything else goes to the system "open with" chooser using
        /// the local path.
        /// </summary>
        private async void ShowDocumentSelected(DO_Binary binary)
        {
            if (binary.BinaryUrl != null)
            {
                string fileUrl = binary.BinaryUrl;

                FileManager.Instance.ViewFile(fileUrl);
            }
            else
            {
                // Storage read permission is checked, and requested only if not already granted,
                // before a local file is touched.
                var statusReading = await CheckStatusAsync<StorageRead>();
                if (!PermissionStatus.Granted.Equals(statusReading))
                {
                    statusReading = await RequestAsync<StorageRead>();
                }
                if (binary.BinaryExt.ToLower().Equals("jpg") || binary.BinaryExt.ToLower().Equals("jpeg") || binary.BinaryExt.ToLower().Equals("png") || binary.BinaryExt.ToLower().Equals("gif"))
                {
                    await PopupNavigation.Instance.PushAsync(new ImageViewerPopUp(binary));
                }
                else
                {
                    // Xamarin.Essentials requires these experimental flags to be enabled before
                    // ShareFile and OpenFileRequest can be used.
                    ExperimentalFeatures.Enable("ShareFileRequest_Experimental");
                    ExperimentalFeatures.Enable("OpenFileRequest_Experimental");

                    var file = new ShareFile(binary.BinaryPath);

                    await Launcher.OpenAsync(new OpenFileRequest(AppResources.txt_OpenWith, file));
                }
            }
        }

        public Command DeleteCommand { get; set; }
        /// <summary>
        /// Delete a selected file from the list
        /// </summary>
        /// <param name="binary"></param>
        public async void Delete(DO_Binary binary)
        {
            if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.txt_DeleteDocument, "", AppResources.txt_Accept, AppResources.txt_Cancel))
            {
                DeleteDocument(binary);
                // The item is removed from the visible list after the change has been recorded, so
                // the bookkeeping sees the same object.
                BinaryList.Remove(binary);
            }
        }

        /// <summary>
        /// An addition from this session is simply dropped, so it is never reported. A pre-existing
        /// document is recorded in RemovedDocuments instead. Matching is by BinaryUid against the
        /// dictionary values.
        /// </summary>
        public void DeleteDocument(DO_Binary binary)
        {
            var docReferenceAdded = AddedDocuments.FirstOrDefault(doc => doc.Value?.BinaryUid == binary.BinaryUid);

            // A default KeyValuePair has a null Value, which is how "not added this session" is
            // detected.
            if (docReferenceAdded.Value != null)
            {
                AddedDocuments.Remove(docReferenceAdded.Key);
            }
            else
            {
                RemovedDocuments.Add(binary);
            }
        }

        public IAsyncCommand AgregateActionCommand { get; set; }
        /// <summary>
        /// Hands the current report item to the action page through Shared.Instance, closes the
        /// popup and then navigates.
        /// </summary>
        private async Task AgregateAction()
        {
            try
            {
                Shared.Instance.IsBusyFromReportActions = false;
                Shared.Instance.ReportItemUidSelected = ReportItemUid;
                Shared.Instance.FromTemplate = true;

                //Contamos si el elemento seleccionado ya tiene alguna acción
                var action = await DAO_Action.GetActionByReportItemUid(ReportItemUid);
                // An existing action for this item is handed over; otherwise the selection is
                // cleared, so no earlier action carries over.
                if(action != null)
                    Shared.Instance.VDOActionSelected = action;
                else
                    Shared.Instance.VDOActionSelected = null;

                // Closing first completes the caller's task with the current changes before the
                // shell navigation starts.
                CerrarPopup();
                await Xamarin.Forms.Shell.Current.GoToAsync("//ContentApp/Action", false);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
