/*
 * Shows a popup with a title, information text and an optional binary list, all passed to a view
 * model that serves as the page's binding context.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SmartCheck.Features.PopupInformation;
using SmartCheck.Models.DOs;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.PopupInformation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformationPopupView : PopupPage
    {

        InformationPopupViewModel viewModel;
     
        public InformationPopupView(string titleInformation, string information, GridLength infoHeight, ObservableCollection<DO_Binary> binaryList = null)
        {
            InitializeComponent();
            viewModel = new InformationPopupViewModel(titleInformation, information, infoHeight, binaryList);
            BindingContext = viewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            // Closes every popup on the stack with animation, not only this one.
            PopupNavigation.Instance.PopAllAsync(true);
            // Returning false leaves the back press unhandled, so the platform's default back
            // behaviour still runs.
            return false;
        }
    }
}
