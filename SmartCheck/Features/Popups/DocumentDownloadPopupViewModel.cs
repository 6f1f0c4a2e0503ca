/*
 * Drives a popup that downloads one document and then lets the user open it. The constructor
 * starts StartDownload without awaiting it. IsDownloading starts true and turns false only after a
 * successful download, which is also when FilePath is set and the caller's updateIcon callback
 * runs. If the download fails or there is no internet, an alert is shown and the top popup is
 * closed. OpenCommand closes the popup, then shows image files in an image viewer popup and hands
 * any other file to the system launcher.
 */
namespace SmartCheck.Features.Popups
{
    using AsyncAwaitBestPractices.MVVM;
    using MvvmHelpers;
    using Rg.Plugins.Popup.Services;
    using SmartCheck.Localization;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using Xamarin.Essentials;

    [SuppressMessage("Style", "IDE1006:Estilos de nombres", Justification = "<pendiente>")]
    public class DocumentDownloadPopupViewModel : ObservableObject
    {
        #region Fields
        private string documentName;

        public string DocumentName
        {
            get => documentName;
            set => SetProperty(ref documentName, value);
        }

        /// <summary>
        /// Starts true so the popup shows its downloading state from construction, before
        /// StartDownload runs.
        /// </summary>
        private bool isDownloading = true;

        public bool IsDownloading
        {
            get => isDownloading;
            set => SetProperty(ref isDownloading, value);
        }

        public IAsyncCommand OpenCommand { get; set; }
        public IAsyncCommand CloseCommand { get; set; }

        /// <summary>
        /// StartDownload sets this only after DownloadFileAsync completes without throwing; until
        /// then it is null.
        /// </summary>
        public string FilePath;
        #endregion

        #region Constructor
        /// <summary>
        /// StartDownload returns to this constructor at its first await, so OpenCommand and
        /// CloseCommand are assigned while the download may still be in progress.
        /// </summary>
        public DocumentDownloadPopupViewModel(string documentName, string documentUrl, string documentExt, string documentUid, System.Action updateIcon)
        {
            DocumentName = documentName;
            StartDownload(documentUrl, documentExt, documentUid, updateIcon);

            OpenCommand = new AsyncCommand(OpenDocument);
            CloseCommand = new AsyncCommand(async () => { await PopupNavigation.Instance.PopAsync(true); });
        }
        #endregion

        #region Methods
        public async void StartDownload(string documentUrl, string documentExt, string documentUid, System.Action updateIcon)
        {
            this.IsDownloading = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // The file is saved in the Template_Photos folder under app storage, named
                    // from the uid and extension, so uid "a1" and extension "pdf" give a1.pdf.
                    await weldeLix.Services.WebRequests.RequestManager
                        .Instance.DownloadFileAsync(ServerConfigs.ServerConfig_Library.Instance.HttpClient, documentUrl, SmartCheck.Services.Files.FileManager.Instance.GetAppStorage() + "/Template_Photos", documentUid + "." + documentExt);

                    // Rebuilds the same path the download wrote to, so OpenDocument can locate the
                    // file.
                    FilePath = SmartCheck.Services.Files.FileManager.Instance.GetAppStorage() + "/Template_Photos/" + documentUid + "." + documentExt;

                    updateIcon?.Invoke();

                    IsDownloading = false;
                }
                catch
                {
                    // Any exception from the download, the path or the callback lands here;
                    // IsDownloading is left true and the popup is closed after the alert.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Error"), AppResources.ResourceManager.GetString("txt_ErrorDownloading"), AppResources.ResourceManager.GetString("txt_Accept"));
                    await PopupNavigation.Instance.PopAsync(true);
                }
            }
            else
            {
                // The alert and the pop are queued on the main thread, so StartDownload returns
                // without waiting for them.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Error"), AppResources.ResourceManager.GetString("txt_NoInternetError"), AppResources.ResourceManager.GetString("txt_Accept"));
                    await PopupNavigation.Instance.PopAsync(true);
                });
            }
        }

        private async Task OpenDocument()
        {
            // The popup is closed before anything else, so the image viewer replaces it rather
            // than stacking on top.
            await PopupNavigation.Instance.PopAsync(true);

            // This is a substring match on the lowercased full path, so a path containing jpg,
            // jpeg or png anywhere, even in a folder name, takes the image viewer branch.
            if (FilePath.ToLower().Contains("jpg") || FilePath.ToLower().Contains("jpeg") || FilePath.ToLower().Contains("png"))
            {
                await PopupNavigation.Instance.PushAsync(new ImageViewerPopUp(FilePath, true), true);
            }
            else
            {
                await Launcher.OpenAsync(new OpenFileRequest
                {
                    File = new ReadOnlyFile(FilePath)
                });
            }
        }
        #endregion
    }
}
