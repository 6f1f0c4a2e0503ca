/*
 * Generic page base that creates its own view model, binds to it and forwards appearing and
 * disappearing to it, so a page only picks the view model type.
 */
using Xamarin.Forms;

namespace SmartCheck.Base
{
    public class BaseContentPage<TViewModel> : ContentPage where TViewModel : BaseTemplateViewModel, new()
    {
        public TViewModel ViewModel { get; }

        public BaseContentPage()
        {
            ViewModel = new TViewModel();
            BindingContext = ViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ViewModel.AppearingAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.Disappearing();
        }
    }
}
