/*
 * Hosts a XAML page tied through BaseContentPage to CheckListEnviadosViewModel, and tells its
 * header title view when the page appears or disappears.
 */
namespace SmartCheck.Features.CheckListEnviados
{
    using Xamarin.Forms;
    using SmartCheck.Base;

    public partial class CheckListEnviadosView : BaseContentPage<CheckListEnviadosViewModel>
    {
        public CheckListEnviadosView()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The header is told first, before the base page's own appearing handling runs.
            this.headerShellTitleView.Appearing(false);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.headerShellTitleView.Disappearing(false);
            base.OnDisappearing();
        }
    }
}
