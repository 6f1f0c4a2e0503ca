using Xamarin.Forms.Xaml;
using System.CodeDom.Compiler;
using SmartCheck.Controls;
using SmartCheck.Base;

namespace SmartCheck.Features.Acciones
{
    [XamlFilePath("Features/Acciones/ActionView.xaml")]
    public partial class ActionView : BaseContentPage<ActionViewModel>
    {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")] private ShellTitleView headerShellTitleView;

        public ActionView()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            headerShellTitleView.Appearing(false);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            headerShellTitleView.Disappearing(false);
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
