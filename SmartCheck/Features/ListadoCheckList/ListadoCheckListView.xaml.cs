/*
 * Shows a checklist page for one zone. The constructors pass the chosen zone to the bound view
 * model, and the appear and disappear events go to the header title view before the base page
 * handles them.
 */
using SmartCheck.Base;
using SmartCheck.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.ListadoCheckList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListadoCheckListView : BaseContentPage<ListadoCheckListViewModel>
    {
        public ListadoCheckListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a zone that carries only the given name, so its other fields keep their defaults.
        /// </summary>
        public ListadoCheckListView(string nameZone)
        {
            InitializeComponent();

            // If the binding context is not this view model type, the zone is dropped without any
            // error.
            if (BindingContext is ListadoCheckListViewModel oListadoCheckListViewModel)
            {
                oListadoCheckListViewModel.ZonaSelected = new VDO_Zone() { ZoneName = nameZone };
            }
        }

        public ListadoCheckListView(VDO_Zone zonaSelected)
        {
            InitializeComponent();

            if (BindingContext is ListadoCheckListViewModel oListadoCheckListViewModel)
            {
                oListadoCheckListViewModel.ZonaSelected = zonaSelected;
            }
        }

        protected override void OnAppearing()
        {
            // The header is told before the base page runs its appearing handling, and the
            // disappearing path below uses the same order.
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
