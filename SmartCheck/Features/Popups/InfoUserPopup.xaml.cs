/*
 * Popup page whose compiled XAML binds to a new InfoUserPopupViewModel created for each instance.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using SmartCheck.Common;
using Rg.Plugins.Popup.Extensions;

namespace SmartCheck.Features.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoUserPopup : PopupPage
    {
        public InfoUserPopup()
        {
            // The view model is set first, so it is already the binding context when
            // InitializeComponent builds the XAML elements.
            BindingContext = new InfoUserPopupViewModel();
            InitializeComponent();
        }
    }
}
