/*
 * Shows a popup for downloading one document, passing its details and an optional icon-update
 * callback to a view model that backs the page.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentDownloadPopup : PopupPage
    {
        public DocumentDownloadPopup(string documentName, string documentUrl, string documentExt, string documentUid, Action UpdateIcon = null)
        {
            BindingContext = new DocumentDownloadPopupViewModel(documentName, documentUrl, documentExt, documentUid, UpdateIcon);
            InitializeComponent();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the back button does not close this
        /// popup.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
