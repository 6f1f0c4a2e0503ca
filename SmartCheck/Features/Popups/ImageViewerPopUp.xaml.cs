/*
 * Shows a single image in a popup, loaded either from a base64 payload or from a file path. Each
 * constructor reads all the bytes into a memory stream, wraps it in a CustomStreamImageSource, and
 * binds the page to itself so the XAML can reach ImageToLoad and ClosePopupCommand. Closing pops
 * the top page off the shared popup stack.
 */
using AsyncAwaitBestPractices.MVVM;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SmartCheck.Helpers;
using SmartCheck.Models.DOs;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageViewerPopUp : PopupPage
    {
        private string name = "binary";
        public ImageViewerPopUp(DO_Binary binary)
        {
            InitializeComponent();
            // Malformed base64 makes this throw before any property is set.
            byte[] imageAsBytes = System.Convert.FromBase64String(binary.BinaryBase64);
            Stream streamImage = new MemoryStream(imageAsBytes);
            // A null name falls back to the same default as the field.
            this.name = binary.BinaryName ?? "binary";
            this.ImageToLoad = new CustomStreamImageSource()
            {
                Key = name,
                Stream = token => Task.FromResult(streamImage)
            };
            this.ClosePopupCommand = new AsyncCommand(ClosePopup);
            this.BindingContext = this;
        }

        public ImageViewerPopUp(string binary, bool isPhoto = true)
        {
            InitializeComponent();
            // The whole file is read into memory at once.
            Stream streamImage = new MemoryStream(File.ReadAllBytes(binary));
            this.ImageToLoad = new CustomStreamImageSource()
            {
                Key = binary,
                Stream = token => Task.FromResult(streamImage)
            };

            this.ClosePopupCommand = new AsyncCommand(ClosePopup);
            this.BindingContext = this;
        }
        public AsyncCommand ClosePopupCommand { get; set; }
        public CustomStreamImageSource ImageToLoad { get; set; }

        async Task ClosePopup()
        {
            // IsBusy stays set only while the animated pop is awaited.
            IsBusy = true;
            await PopupNavigation.Instance.PopAsync(true);
            IsBusy = false;
        }
    }
}
