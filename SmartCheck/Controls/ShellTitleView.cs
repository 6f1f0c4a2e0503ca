/*
 * Title bar for shell pages: it shows a logo chosen by the current environment, a title and an
 * animated image, and routes taps to a user-info popup, the zones list, the actions list or the
 * flyout. The constructor creates its own view model and sets it as the binding context, so the
 * markup's bindings resolve against it. Host pages forward their appearing and disappearing events
 * through Appearing and Disappearing. Before navigating, the logo and actions taps push true into
 * two shared subjects so listeners can close open action or report details.
 */
using System;
using System.Reactive.Subjects;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using SmartCheck.Common;
using SmartCheck.Controls.ShellControls;
using SmartCheck.Features.Popups;
using SmartCheck.Services.Animations;
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public partial class ShellTitleView : ContentView
    {
        /// <summary>
        /// Created once in the constructor and used as BindingContext; Appearing and Disappearing
        /// both forward to this same instance.
        /// </summary>
        private ShellTitleViewModel viewModel;

        /// <summary>
        /// The change callback writes the value straight into the titleText label rather than
        /// through a binding.
        /// </summary>
        public static readonly BindableProperty TitleTextProperty =
            BindableProperty.Create(propertyName: "TitleText", returnType: typeof(string),
                declaringType: typeof(ShellTitleView), defaultValue: null, propertyChanged: OnTitleTextPropertyChanged);

        /// <summary>
        /// Defaults to true, so the animated image stays visible unless a page sets this to false.
        /// </summary>
        public static readonly BindableProperty ShowAnimaImageProperty =
            BindableProperty.Create(propertyName: "ShowAnimaImage", returnType: typeof(bool),
                                    declaringType: typeof(ShellTitleView), defaultValue: true, propertyChanged: OnShowAnimaImagePropertyChanged);

        private static void OnTitleTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ShellTitleView view_;
            view_ = (ShellTitleView)bindable;
            // Null clears the label; any other value goes through ToString.
            view_.titleText.Text = newValue == null ? null : newValue.ToString();
        }

        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        private static void OnShowAnimaImagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ShellTitleView view_;
            view_ = (ShellTitleView)bindable;
            view_.imageAnimed.IsVisible = (bool)newValue;
        }

        public bool ShowAnimaImage
        {
            get { return (bool)GetValue(ShowAnimaImageProperty); }
            set { SetValue(ShowAnimaImageProperty, value); }
        }

        public ShellTitleView()
        {
            InitializeComponent();
            viewModel = new ShellTitleViewModel();
            BindingContext = viewModel;

            SetLogoImageEnviroment();
        }

        private void SetLogoImageEnviroment()
        {
            // An environment not listed here leaves imgLogo with whatever source the markup gave
            // it.
            switch (AppSettings.CurrentEnviroment)
            {
                case AppSettings.Enviroment.DEV:
                    imgLogo.Source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.SmartCheck_dev_White.png");
                    break;

                case AppSettings.Enviroment.PRE:
                    imgLogo.Source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.SmartCheck_pre_White.png");
                    break;

                case AppSettings.Enviroment.PRO:
                    imgLogo.Source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.SmartCheck_White.png");
                    break;

                default:
                    break;
            }
        }

        public void Appearing(bool canListenEvents = false)
        {
            // When canListenEvents is true, the view model's appearing work is skipped entirely.
            if (!canListenEvents)
            {
                viewModel.AppearingAsync();
            }
        }

        public void Disappearing(bool isFromChecklist =false)
        {
            // When coming from the checklist, the view model's disappearing work is skipped, so
            // its state is kept.
            if (!isFromChecklist)
            {
                viewModel.Disappearing();
            }
        }

        private async void OnTappedUserIcon(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new InfoUserPopup());
        }

        private async void OnTapLogoApp(object sender, EventArgs e)
        {
            // The fade finishes before the close signals and the navigation run.
            await AnimationsClick.AnimFade(imgLogo);

            //Si estamos en detalle de action,observation,report-> primero vamos a la lista de actions
            Shared.Instance.OnCloseAction_Subject.OnNext(true);
            Shared.Instance.OnCloseReport_Subject.OnNext(true);

            // The leading "//" makes this an absolute shell route, replacing the current stack;
            // false turns off the transition animation.
            await Shell.Current.GoToAsync("//ContentApp/ZonesListTab/ZonesList", false);
        }

        private async void OnTapActions(object sender, EventArgs e)
        {
            Shared.Instance.OnCloseAction_Subject.OnNext(true);
            Shared.Instance.OnCloseReport_Subject.OnNext(true);

            await Shell.Current.GoToAsync("//ContentApp/ListActions", false);
        }

        private void OnTapFlyout(object sender, EventArgs e)
        {
            // Each tap toggles the flyout, so a second tap closes it.
            Shell.Current.FlyoutIsPresented = !Shell.Current.FlyoutIsPresented;
        }
    }
}
