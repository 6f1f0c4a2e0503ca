/*
 * Page for the periodic checklists, bound to its view model through the base page. The header view
 * is told of appearing and disappearing before the view model is.
 */
using SmartCheck.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.CheckListPeriodicos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckListPeriodicosView : BaseContentPage<CheckListPeriodicosViewModel>
    {
        public CheckListPeriodicosView()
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
            headerShellTitleView.Disappearing(false);
            base.OnDisappearing();
        }
    }
}
