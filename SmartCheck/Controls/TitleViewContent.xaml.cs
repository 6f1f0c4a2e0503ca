using System;
using System.Windows.Input;
using SmartCheck.Services.Animations;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleViewContent : ContentView
    {
        #region Fields

        /// <summary>
        /// Shared by the back, delete, nested-report and switch handlers. While one fade is
        /// running, taps on the other images return at once.
        /// </summary>
        bool isBusy = false;

        #endregion

        #region Properties

        public static readonly BindableProperty DeleteCommandProperty =
            BindableProperty.Create(nameof(DeleteCommand),
                typeof(ICommand),
                typeof(TitleViewContent),
                default(ICommand),
                BindingMode.OneWay);

        public ICommand DeleteCommand
        {
            get => (ICommand)GetValue(DeleteCommandProperty);
            set => SetValue(DeleteCommandProperty, value);
        }


        public static readonly BindableProperty OpenNestedCommandProperty =
            BindableProperty.Create(nameof(OpenNestedCommand),
                typeof(ICommand),
                typeof(TitleViewContent),
                default(ICommand),
                BindingMode.OneWay);

        public ICommand OpenNestedCommand
        {
            get => (ICommand)GetValue(OpenNestedCommandProperty);
            set => SetValue(OpenNestedCommandProperty, value);
        }

        static void OnTitleTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as TitleViewContent).textTitle.Text = newValue?.ToString();
        }

        public static readonly BindableProperty TitleTextProperty =
            BindableProperty.Create(nameof(TitleText),
                typeof(String), typeof(TitleViewContent),
                default(String),
                BindingMode.OneWay,
                propertyChanged: OnTitleTextPropertyChanged);

        public string TitleText
        {
            get => (string)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }

        /// <summary>
        /// One flag shows or hides the back image, the delete image and the switch together.
        /// </summary>
        static void OnIsVisibleForChecklistPropertyChaged(BindableObject bindable, object oldValue, object newValue)
        {
            var box = bindable as TitleViewContent;
            var displayIsVisible = (bool)newValue;
            box.backImage.IsVisible = displayIsVisible;
            box.deleteImage.IsVisible = displayIsVisible;
            box.FirstValueSwitch.IsVisible = displayIsVisible;
        }

        public static readonly BindableProperty IsVisibleForChecklistProperty =
            BindableProperty.Create(nameof(IsVisibleForChecklist),
                typeof(bool),
                typeof(TitleViewContent),
                false,
                BindingMode.OneWay,
                propertyChanged: OnIsVisibleForChecklistPropertyChaged);

        public bool IsVisibleForChecklist
        {
            get => (bool)GetValue(IsVisibleForChecklistProperty);
            set => SetValue(IsVisibleForChecklistProperty, value);
        }

        /// <summary>
        /// Typed as Command rather than ICommand, unlike the other commands, so a binding must
        /// supply a Command.
        /// </summary>
        public static readonly BindableProperty ExecuteCommandProperty =
            BindableProperty.Create(nameof(ExecuteCommand),
                typeof(Command),
                typeof(TitleViewContent),
                default(Command),
                BindingMode.OneWay);

        public Command ExecuteCommand
        {
            get => (Command)GetValue(ExecuteCommandProperty);
            set => SetValue(ExecuteCommandProperty, value);
        }

        public static readonly BindableProperty FirstValueCommandProperty =
            BindableProperty.Create(nameof(FirstValueCommand),
                typeof(ICommand),
                typeof(TitleViewContent),
                null,
                BindingMode.OneWay);

        public ICommand FirstValueCommand
        {
            get => (ICommand)GetValue(FirstValueCommandProperty);
            set => SetValue(FirstValueCommandProperty, value);
        }

        /// <summary>
        /// TwoWay, so a toggle written here flows back to the bound source.
        /// </summary>
        public static BindableProperty IsFirstValueActivatedProperty =
            BindableProperty.Create(nameof(IsFirstValueActivated),
                typeof(bool),
                typeof(TitleViewContent),
                false,
                BindingMode.TwoWay);

        public bool IsFirstValueActivated
        {
            get => (bool)GetValue(IsFirstValueActivatedProperty);
            set => SetValue(IsFirstValueActivatedProperty, value);
        }

        #endregion

        public TitleViewContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The finally block resets isBusy and runs FirstValueCommand on every toggle, even when
        /// busy was already set.
        /// </summary>
        async void FirstValueToggled(object sender, ToggledEventArgs e)
        {
            try
            {
                if (!isBusy)
                {
                    isBusy = true;
                    IsFirstValueActivated = e.Value; // the switch (bound to the same value) has already turned it
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                isBusy = false;
                FirstValueCommand?.Execute(this);
            }
        }

        /// <summary>
        /// Pattern shared with DeleteChecklist and OpenNestedReport: drop taps while busy, fade the
        /// image, then clear busy and execute the command with this control as parameter.
        /// </summary>
        async void TapBackImage(object sender, System.EventArgs e)
        {
            if (isBusy)
                return;
            try
            {
                if (!isBusy)
                {
                    isBusy = true;
                    await AnimationsClick.AnimFade(backImage);
                }
            }
            catch (Exception)
            {
                // A return inside catch still runs finally, so the command executes even if the
                // animation throws.
                return;
            }
            finally
            {
                isBusy = false;
                // Runs after the fade has finished, so the command never overlaps the animation.
                ExecuteCommand?.Execute(this);
            }
        }

        async void DeleteChecklist(object sender, System.EventArgs e)
        {
            if (isBusy)
                return;
            try
            {
                if (!isBusy)
                {
                    isBusy = true;
                    await AnimationsClick.AnimFade(deleteImage);
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                isBusy = false;
                DeleteCommand?.Execute(this);
            }
        }

        async void OpenNestedReport(object sender, System.EventArgs e)
        {
            if (isBusy)
                return;
            try
            {
                if (!isBusy)
                {
                    isBusy = true;
                    await AnimationsClick.AnimFade(openNested);
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                isBusy = false;
                OpenNestedCommand?.Execute(this);
            }
        }
    }
}
