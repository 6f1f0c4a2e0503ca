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
            InfoUserPopupViewModel ModelPage = new InfoUserPopupViewModel();
            BindingContext = ModelPage;
            InitializeComponent();
        }
    }
}
