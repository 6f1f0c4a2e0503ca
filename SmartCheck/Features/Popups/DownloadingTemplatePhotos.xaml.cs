/*
 * A popup page that binds to itself to show a download message and offers two ways to call
 * DownloadFileAndGenerate.GenerateDocumentItem, both passing 1 as the last argument and returning
 * its string result.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SmartCheck.Models.DOs;
using SmartCheck.Services.DownloadFile;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadingTemplatePhotos : PopupPage
    {
        public string DownloadText { get; set; }

        public DownloadingTemplatePhotos(string downloadText)
        {
            DownloadText = downloadText;

            // The context is set before InitializeComponent, so XAML bindings to DownloadText
            // resolve against this page.
            this.BindingContext = this;

            InitializeComponent();
        }

        public async Task<string> DownloadPhotos(List<DO_Item> data = null)
        {
            return await DownloadFileAndGenerate.GenerateDocumentItem(data, 1);
        }

        public async Task<string> DownloadPhotos()
        {
            return await DownloadFileAndGenerate.GenerateDocumentItem(1);
        }
    }
}
