/*
 * Shows a modal confirmation popup with a title, a message, an OK button and an optional cancel
 * button, each text settable through bindable properties. Setting a property raises
 * OnPropertyChanged, which copies the new value onto the matching label or button, so the visible
 * controls follow their bindings. Button clicks run the Accepted or Cancelled delegates held in
 * bindable properties. The popup scales in and out from the center.
 */
using Rg.Plugins.Popup.Animations;
using System;
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;

namespace SmartCheck.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPopUp
    {
        /// <summary>
        /// Bound two-way by default with a null default, like the other three text properties. The
        /// constructor does not copy it, so the title label gets a value only once the property
        /// changes.
        /// </summary>
        public static readonly BindableProperty TitleTextProperty
        = BindableProperty.Create(
           nameof(TitleText),
           typeof(string),
           typeof(CustomPopUp), null,
           BindingMode.TwoWay);

        public static readonly BindableProperty MessageTextProperty
       = BindableProperty.Create(
          nameof(MessageText),
          typeof(string),
          typeof(CustomPopUp), null,
          BindingMode.TwoWay);

        public static readonly BindableProperty AcceptedTextProperty
       = BindableProperty.Create(
          nameof(AcceptedText),
          typeof(string),
          typeof(CustomPopUp), null,
          BindingMode.TwoWay);

        public static readonly BindableProperty CancelledTextProperty
       = BindableProperty.Create(
          nameof(CancelledText),
          typeof(string),
          typeof(CustomPopUp), null,
          BindingMode.TwoWay);

        /// <summary>
        /// Registered under the name Accepted rather than the field name, so change notifications
        /// for it carry Accepted. OnPropertyChanged has no branch for them, because the delegate is
        /// only read when the button is clicked.
        /// </summary>
        public static readonly BindableProperty OnAcceptedProperty =
        BindableProperty.Create(
            propertyName: nameof(Accepted),
            returnType: typeof(Action),
            declaringType: typeof(CustomPopUp),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: null);

        public static readonly BindableProperty OnCancelledProperty =
        BindableProperty.Create(
            propertyName: nameof(Cancelled),
            returnType: typeof(Action),
            declaringType: typeof(CustomPopUp),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: null);

        /// <summary>
        /// Defaults to false and binds one-way, so the cancel button stays hidden unless a caller
        /// turns it on.
        /// </summary>
        public static readonly BindableProperty EnableCancelButtonProperty =
       BindableProperty.Create("EnableCancelButton", typeof(bool), typeof(CustomPopUp), false, BindingMode.OneWay, null, null, null, null, null);

        public string TitleText
        {
            get => (string)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }

        public string MessageText
        {
            get => (string)GetValue(MessageTextProperty);
            set => SetValue(MessageTextProperty, value);
        }

        public string AcceptedText
        {
            get => (string)GetValue(AcceptedTextProperty);
            set => SetValue(AcceptedTextProperty, value);
        }

        public string CancelledText
        {
            get => (string)GetValue(CancelledTextProperty);
            set => SetValue(CancelledTextProperty, value);
        }

        public Action Accepted
        {
            get => (Action)GetValue(OnAcceptedProperty);
            set => SetValue(OnAcceptedProperty, value);
        }

        public Action Cancelled
        {
            get => (Action)GetValue(OnCancelledProperty);
            set => SetValue(OnCancelledProperty, value);
        }

        public bool EnableCancelButton
        {
            get => (bool)GetValue(EnableCancelButtonProperty);
            set => SetValue(EnableCancelButtonProperty, value);
        }

        public CustomPopUp()
        {
            InitializeComponent();

            // Copies the current values onto the buttons once. Later changes arrive only through
            // OnPropertyChanged, and SetValue raises that only when the value actually differs.
            // Leaving EnableCancelButton at false never reaches OnPropertyChanged, so this line is
            // what keeps the cancel button hidden.
            BtnPopUpOK.Text = AcceptedText;
            BtnPopUpCancel.Text = CancelledText;
            BtnPopUpCancel.IsVisible = EnableCancelButton;

            // Scales the popup from and to the center over 400 ms each way, easing linearly on the
            // way in and with CubicIn on the way out. The background is not animated.
            var animation = new ScaleAnimation
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center,
                DurationIn = 400,
                DurationOut = 400,
                EasingIn = Easing.Linear,
                EasingOut = Easing.CubicIn,
                HasBackgroundAnimation = false
            };

            this.Animation = animation;
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Matches on the registered name string. For example, setting EnableCancelButton to
            // true arrives here as EnableCancelButton and makes the cancel button visible. Each
            // text property updates exactly one control.
            if (propertyName == TitleTextProperty.PropertyName)
                LblPopUpTitle.Text = TitleText;

            if (propertyName == MessageTextProperty.PropertyName)
                lblPopUpMessage.Text = MessageText;

            if (propertyName == AcceptedTextProperty.PropertyName)
                BtnPopUpOK.Text = AcceptedText;

            if (propertyName == CancelledTextProperty.PropertyName)
                BtnPopUpCancel.Text = CancelledText;

            if (propertyName == EnableCancelButtonProperty.PropertyName)
                BtnPopUpCancel.IsVisible = EnableCancelButton;
        }

        /// <summary>
        /// Only forwards to the base class, as do the lifecycle and animation overrides below. They
        /// are places to extend the popup's behavior without changing it now.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        // ### Optional overrides ###

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
        }

        protected override void OnDisappearingAnimationEnd()
        {
            base.OnDisappearingAnimationEnd();
        }

        /// <summary>
        /// Returns the base task unchanged, so anything awaiting this step sees the same completion
        /// as without the override.
        /// </summary>
        protected override Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when a back button is pressed
            return base.OnBackButtonPressed();
        }

        // Invoked when a background is clicked
        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return base.OnBackgroundClicked();
        }

        /// <summary>
        /// Runs the Accepted delegate if one is set and does nothing when it is null. The popup is
        /// not closed here, so dismissing it is left to the delegate or to other code.
        /// </summary>
        private void BtnOK_Clicked(object sender, EventArgs e)
        {
            Accepted?.Invoke();
        }

        /// <summary>
        /// Same pattern for Cancelled. It can be clicked only while the cancel button is visible,
        /// which EnableCancelButton controls.
        /// </summary>
        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            Cancelled?.Invoke();
        }
    }
}
