/*
 * Provides a single navigation helper over Xamarin.Forms that creates pages through their
 * parameterless constructors. It can hand the page's BindingContext view model to a setup action,
 * then push the page onto the main page's stack, show it modally, or replace
 * Application.Current.MainPage outright. The static constructor builds the only instance, which
 * listens for display changes and raises IsLandscapeChanged when the orientation differs from the
 * last one seen.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using XamarinPage = Xamarin.Forms.Page;

namespace SmartCheck.Services
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Cached orientation, compared in DeviceDisplay_MainDisplayInfoChanged so other
        /// display-info changes such as density do not raise IsLandscapeChanged.
        /// </summary>
        DisplayOrientation lastDisplaOrientation;
        /// <summary>
        /// Reads the live display each time instead of the cached orientation.
        /// </summary>
        public bool IsLandscapeMode => DeviceDisplay.MainDisplayInfo.Orientation.Equals(DisplayOrientation.Landscape);
        public static NavigationService Instance { get; }

        public event EventHandler IsLandscapeChanged;

        static NavigationService()
        {
            Instance = new NavigationService();
        }

        /// <summary>
        /// Private, so Instance is the only object, and its display subscription lasts as long as
        /// that instance.
        /// </summary>
        NavigationService()
        {
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
            lastDisplaOrientation = DeviceDisplay.MainDisplayInfo.Orientation;
        }

        /// <summary>
        /// Resolved on each use, so after Restart or PushMasterDetail swaps MainPage, later calls
        /// navigate the new page.
        /// </summary>
        INavigation FormsNavigation => Application.Current.MainPage.Navigation;
        public async Task PopAsync()
        {
            await FormsNavigation.PopAsync();
        }

        public async Task PushAsync<TView, TViewModel>(Action<TViewModel> initialize = null, bool keepCurrent = true, bool animated = true) where TView : XamarinPage where TViewModel : Base.BaseTemplateViewModel
        {
            var view = CreateAndInitializeView<TView, TViewModel>(initialize);
            await PushAsync(view, keepCurrent);
        }

        /// <summary>
        /// Runs the push on the UI thread, so callers on background threads can navigate.
        /// </summary>
        public Task PushAsyncPage(XamarinPage view, bool keepCurrent = true)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                await PushAsync(view, keepCurrent);
            });
        }

        public async Task PushAsync<TView>(bool keepCurrent = true, bool animated = true) where TView : XamarinPage
        {
            // Activator.CreateInstance requires a public parameterless constructor on TView and
            // throws otherwise.
            TView view = Activator.CreateInstance<TView>();
            await PushAsync(view, keepCurrent);
        }

        public async Task PushAsync<TView>(Action<TView> initialize, bool keepCurrent = true, bool animated = true) where TView : Xamarin.Forms.Page
        {
            TView view = Activator.CreateInstance<TView>();
            // Here initialize is required and receives the page itself rather than its view model.
            initialize(view);
            await PushAsync(view, keepCurrent);
        }

        public async Task PushModalAsync<TView, TViewModel>(Action<TViewModel> initialize = null, bool keepCurrent = true, bool animated = true) where TView : XamarinPage where TViewModel : Base.BaseTemplateViewModel
        {
            var view = CreateAndInitializeView<TView, TViewModel>(initialize);

            await FormsNavigation.PushModalAsync(view);
        }

        /// <summary>
        /// Discards the whole navigation history and roots a fresh NavigationPage at the new view,
        /// without running any initializer.
        /// </summary>
        public void Restart<TView, TViewModel>() where TView : XamarinPage where TViewModel : class
        {
            var view = CreateAndInitializeView<TView, TViewModel>();
            Application.Current.MainPage = new NavigationPage(view);
        }

        public void PushMasterDetail<MView, MViewModel, DView, DViewModel>(Action<DViewModel> initialize = null, bool isGestureEnabled = false)
            where MView : Xamarin.Forms.Page
            where MViewModel : Base.BaseTemplateViewModel
            where DView : Xamarin.Forms.Page
            where DViewModel : Base.BaseTemplateViewModel
        {
            // The flyout stays bare, while the detail is wrapped in a NavigationPage so it has its
            // own stack and bar.
            var master = CreateAndInitializeView<MView, MViewModel>();
            var detailView = CreateAndInitializeView<DView, DViewModel>(initialize);
            var detail = new NavigationPage(detailView)
            {
                BarTextColor = Xamarin.Forms.Color.Black,
                BackgroundColor = Color.White
            };

            var masterDetail = new FlyoutPage
            {
                Flyout = master,
                Detail = detail,
                IsGestureEnabled = isGestureEnabled,
                BackgroundColor = Color.Black
            };

            Application.Current.MainPage = masterDetail;
        }

        /// <summary>
        /// The initializer runs only when the page's constructor has set a BindingContext of type
        /// TViewModel. Otherwise it is skipped silently and the page is returned as built.
        /// </summary>
        TView CreateAndInitializeView<TView, TViewModel>(Action<TViewModel> initialize = null) where TView : XamarinPage where TViewModel : class
        {
            var view = Activator.CreateInstance<TView>();
            if (initialize != null && view.BindingContext is TViewModel viewModel)
            {
                initialize(viewModel);
            }

            return view;
        }

        async Task PushAsync<TView>(TView view, bool keepCurrent = true, bool animated = true) where TView : XamarinPage
        {
            if (keepCurrent)
            {
                await FormsNavigation.PushAsync(view, animated);
            }
            else
            {
                // Replaces the top page instead of stacking on it. The new page is inserted
                // beneath the top page, which is then popped without animation, leaving no back
                // entry to it; for example, stack [A, B] with view C becomes [A, C, B], then [A,
                // C].
                var previous = FormsNavigation.NavigationStack.LastOrDefault();

                // With an empty stack there is nothing to replace, so a plain push is used.
                if (previous == null)
                {
                    await FormsNavigation.PushAsync(view, animated);
                }
                else
                {
                    FormsNavigation.InsertPageBefore(view, previous);

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Task.Delay(150);
                    }

                    // The old top page is removed unanimated, so the page inserted beneath it
                    // appears directly.
                    await FormsNavigation.PopAsync(false);
                }
            }
        }

        void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            var newOrientation = e.DisplayInfo.Orientation;
           
            // Updating the cache before invoking ensures handlers reading the orientation see the
            // change only once.
            if(lastDisplaOrientation != newOrientation)
            {
                lastDisplaOrientation = newOrientation;
                IsLandscapeChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Evaluated from Device.Idiom on each access.
        /// </summary>
        public bool IsTabletDevice => Device.Idiom.Equals(TargetIdiom.Tablet);
    }
}
