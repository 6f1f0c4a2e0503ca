/*
 * Shows a popup page that loads its compiled XAML layout and binds it to the view model it is
 * given.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingaturePopUp : PopupPage
    {
        public SingaturePopUp(SignaturePopUpViewModel viewmodel)
        {
            InitializeComponent();
            // Set after InitializeComponent so that the bindings declared in the loaded XAML
            // resolve against this view model.
            BindingContext = viewmodel;
        }
    }
}
