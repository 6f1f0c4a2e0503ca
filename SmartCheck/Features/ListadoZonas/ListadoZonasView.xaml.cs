/*
 * Zone list page that builds its phone list items in code and passes appearing and disappearing on
 * to its header title view.
 */
using Xamarin.Forms;
using SmartCheck.Base;
using SmartCheck.Models;

namespace SmartCheck.Features.ListadoZonas
{
    public partial class ListadoZonasView : BaseContentPage<ListadoZonasViewModel>
    {

        public ListadoZonasView()
        {
            InitializeComponent();
            // The named collection view exists only after InitializeComponent loads the XAML, so
            // the template must be set here.
            ZonesCollectionViewPhone.ItemTemplate = new DataTemplate(CreateZoneItem);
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
