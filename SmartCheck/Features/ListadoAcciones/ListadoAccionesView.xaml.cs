/*
 * Code-behind for a page that shows a list of actions: it loads its XAML, sets the list's item
 * template in code, and tells the header title view when the page appears or disappears.
 */
using SmartCheck.Base;
using Xamarin.Forms;


namespace SmartCheck.Features.ListadoAcciones
{
    public partial class ListadoAccionesView : BaseContentPage<ListadoAccionesViewModel>
    {
        public ListadoAccionesView()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because the named ListViewActions element
            // exists only after the XAML is loaded.
            ListViewActions.ItemTemplate = CreateActionItemTemplate();
        }

        protected override void OnAppearing()
        {
            // The header is told before the base handler runs.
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
