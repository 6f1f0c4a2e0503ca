/*
 * Page compiled from XAML and typed to CheckLitsEnCursoViewModel through BaseContentPage; it tells
 * its header title view when the page appears or disappears, before the base page handling runs.
 */
using SmartCheck.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.CheckListEnCurso
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckListEnCursoView : BaseContentPage<CheckLitsEnCursoViewModel>
    {
        public CheckListEnCursoView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            headerShellTitleView.Appearing(false);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Mirrors OnAppearing: the header is told first, with the same false argument.
            headerShellTitleView.Disappearing(false);
            base.OnDisappearing();
        }
    }
}
