/*
 * Shows binary documents in a popup with phone and tablet lists, both fed the caller's collection,
 * which the bound view model also holds. The comment overload reveals the comments button.
 */
using Rg.Plugins.Popup.Services;
using SmartCheck.Models.DOs;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.DocumentsPopup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentsPopupView : Rg.Plugins.Popup.Pages.PopupPage
    {
        DocumentsPopupViewModel viewModel = new DocumentsPopupViewModel("", "", "", "", "", null);
        public string Comment { get; set; }

        public DocumentsPopupView(ObservableCollection<DO_Binary> binaryList)
        {
            InitializeComponent();
            ButtonComents.IsVisible = false;
            // Both lists share one collection instance, so changes to it appear in both.
            CollectionPhone.ItemsSource = binaryList;
            CollectionTablet.ItemsSource = binaryList;
            viewModel.BinaryList = binaryList;
            BindingContext = viewModel;
        }

        /// <summary>
        /// Chains to the list constructor first, so the button it hides is then shown here.
        /// </summary>
        public DocumentsPopupView(ObservableCollection<DO_Binary> binaryList, string comment): this(binaryList)
        {
            ButtonComents.IsVisible = true;
            Comment = comment;
        }

        protected override bool OnBackButtonPressed()
        {
            // Closes every open popup with animation; the call isn't awaited, so the method
            // returns before they close.
            PopupNavigation.Instance.PopAllAsync(true);
            return false;
        }
    }
}
