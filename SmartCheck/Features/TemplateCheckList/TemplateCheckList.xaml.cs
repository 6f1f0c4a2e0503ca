/*
 * Xamarin.Forms page for template checklists; it relays its appearing and disappearing events to
 * the header title view.
 */
using SmartCheck.Base;


using Xamarin.Forms;

namespace SmartCheck.Features.TemplateCheckList
{
    public partial class TemplateCheckListView : BaseContentPage<TemplateCheckListViewModel>
    {
        public TemplateCheckListView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The header is notified before the base page's handler runs, and disappearing keeps
            // the same order.
            headerShellTitleView.Appearing();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            headerShellTitleView.Disappearing();
            base.OnDisappearing();
        }
    }
}
