/*
 * Shows a tappable date label that opens a date picker and, once a date is confirmed, stores it in
 * the bindable SelectedValueDate and reports it through an optional synchronous command, an
 * optional async command, or both. A tap on the label seeds the picker and focuses it, and losing
 * focus ends the selection. A cancel signal from the picker sets a flag so that the focus loss
 * that follows does not commit a date. A delete tap clears the value back to null. Every change to
 * SelectedValueDate, whether from the user or from a binding, goes through one callback that
 * rewrites the label as the formatted date or the placeholder.
 */
using SmartCheck.Helpers.Extensions;
using System;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public partial class NDatePicker : Grid
    {
        #region Private members
        /// <summary>
        /// flag used to stop the algorithm if date selection was cancelled
        /// </summary>
        private bool isCancelling;

        /// <summary>
        /// the place holder is displayed until the user select a date
        /// </summary>
        private string PlaceHolder = "__ /__ /__";
        #endregion
        #region Constructors
        /// <summary>
        /// Event wiring here must happen once per instance, because the picker's cancel and unfocus
        /// events are the only points where a selection ends.
        /// </summary>
        public NDatePicker()
        {
            InitializeComponent();

            // Until a date is chosen or bound, the label shows the placeholder, because the
            // property's default value is null and Xamarin raises no changed callback for a
            // default.
            dateLabel.Text = PlaceHolder;

            // The date format for the control is the DateFormat property or yyyy-MM-dd HH:mm by default
            datePicker.Format = controledDateFormat;

            // handle escape event
            // inform this control that cancel was pressed
            datePicker.OnCancelEvent += OnCancelled;

            // handle the end of the date selection
            datePicker.Unfocused += OnUnFocused;
        }
        #endregion
        #region Private computed properties
        /// <summary>
        /// A blank or whitespace DateFormat falls back to the built-in pattern: DateFormat "dd/MM"
        /// gives "dd/MM", while "" or "  " gives "yyyy-MM-dd HH:mm".
        /// </summary>
        private string controledDateFormat => string.IsNullOrWhiteSpace(DateFormat) ? "yyyy-MM-dd HH:mm" : DateFormat;
        #endregion
        #region Event handlers
        /// <summary>
        /// Runs when the picker closes. It commits the picker's date unless OnCancelled set the
        /// flag first, so it relies on the cancel event arriving before the unfocus.
        /// </summary>
        private void OnUnFocused(object sender, FocusEventArgs e)
        {
            if (!isCancelling)
            {
                // Setting the bindable property pushes the date back through the TwoWay binding
                // and fires OnSelectedValuePropertyChanged.
                SelectedValueDate = ((DatePicker)sender).Date;
                // The label is also written here, so it shows the formatted date even when the
                // chosen date equals the current value and the changed callback does not run.
                dateLabel.Text = SelectedValueDate.To_String(controledDateFormat);
                OnDateChangedCommand?.Execute(SelectedValueDate);

                // Both commands may be set, and each is invoked with the same value.
                if (OnDateChangedAsyncCommand != null)
                    OnDateChangedAsyncCommand.ExecuteAsync(SelectedValueDate);
            }
        }

        /// <summary>
        /// Handle Tap event on the delete image. SelectedValueDate is reset to null ->
        /// dateLabel.Text will display the PlaceHolder
        /// Command OnDateChangedCommand is executed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeleteTapped(object sender, EventArgs e)
        {
            // Null makes the changed callback show the placeholder. The commands then receive
            // null, so their handlers must accept a missing date.
            SelectedValueDate = null;
            OnDateChangedCommand?.Execute(SelectedValueDate);

            if (OnDateChangedAsyncCommand != null)
                OnDateChangedAsyncCommand.ExecuteAsync(SelectedValueDate);
        }

        /// <summary>
        /// Handle Tap event on the date label
        /// display a DatePicker with date = actual date (SelectedValueDate) 
        /// else today.
        /// Display the date picker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDateLabelTapped(object sender, EventArgs e)
        {
            // Each new tap clears the flag, so a cancel from an earlier session does not block
            // this one.
            isCancelling = false;
            // With no current value the picker opens on today. With a stored date of, say, 12
            // March, it reopens on 12 March.
            datePicker.Date = SelectedValueDate.Has_Value() ? SelectedValueDate.Value : DateTime.Now;
            datePicker.Focus();
        }

        /// <summary>
        /// mark that the date selection was cancelled
        /// </summary>
        private void OnCancelled()
        {
            // Set before the picker loses focus, so OnUnFocused skips committing the date.
            isCancelling = true;
            dateLabel.IsVisible = true;
        }
        #endregion
        #region Methods
        // refresh the displayed text when the selected value changes
        private static void OnSelectedValuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Single point where the label text follows the property, covering bound values as
            // well as user picks.
            NDatePicker currentControl = bindable as NDatePicker;
            currentControl.SetStyeText();
        }
        #endregion
        #region Properties
        /// <summary>
        /// dependency property
        /// value of the DatePicker control
        /// </summary>
        public DateTime? SelectedValueDate
        {
            get => (DateTime?)GetValue(SelectedValueDateProperty);
            set => SetValue(SelectedValueDateProperty, value);
        }

        /// <summary>
        /// The TwoWay default lets a page's bound source receive dates the user picks, without
        /// declaring the mode in XAML.
        /// </summary>
        public static readonly BindableProperty SelectedValueDateProperty = BindableProperty.Create(
            propertyName: "SelectedValueDate",
            returnType: typeof(DateTime?),
            declaringType: typeof(NDatePicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnSelectedValuePropertyChanged
        );
        #endregion
        #region FontSize (size of selected date text) dependency property
        /// <summary>
        /// Dependency property bind to the date label
        /// </summary>
        public double FontSizeNDatePicker
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }
        /// <summary>
        /// The default comes from the platform's default label size. A changed callback runs only
        /// when a different value is set, and it forwards the size to the inner label.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            propertyName: "FontSizeNDatePicker",
            returnType: typeof(double),
            declaringType: typeof(NDatePicker),
            defaultValue: Device.GetNamedSize(NamedSize.Default, typeof(Label)), defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnFontSizePropertyChanged);

        // when the value of FontSize has been changed
        private static void OnFontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as NDatePicker)?.OnFontSizeChanged((double)oldValue, (double)newValue);
        }
        /// <summary>
        /// Only the inner date label takes the new size; the picker itself keeps its own.
        /// </summary>
        private void OnFontSizeChanged(double oldValue, double newValue)
        {
            // font size has changed for the internal date label
            dateLabel.FontSize = newValue;
        }
        /// <summary>
        /// Shows the placeholder for null, and otherwise the date formatted with DateFormat or its
        /// fallback pattern at the moment of the call.
        /// </summary>
        private void SetStyeText()
        {
            if (SelectedValueDate != null)
                dateLabel.Text = SelectedValueDate.To_String(controledDateFormat);
            else
                dateLabel.Text = PlaceHolder;
        }
        #endregion
        #region Dependency Proprerties
        /// <summary>
        /// Executed with the new value after a confirmed pick or a delete, and null in the delete
        /// case.
        /// </summary>
        public Command<DateTime?> OnDateChangedCommand
        {
            get => (Command<DateTime?>)GetValue(OnDateChangedCommandProperty);
            set => SetValue(OnDateChangedCommandProperty, value);
        }

        public static readonly BindableProperty OnDateChangedCommandProperty = BindableProperty.Create(
            propertyName: "OnDateChangedCommand",
            returnType: typeof(Command<DateTime?>),
            declaringType: typeof(NDatePicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay
        );

        public ICommand FilterTapCommand
        {
            get => (ICommand)GetValue(FilterTapCommandProperty);
            set => SetValue(FilterTapCommandProperty, value);
        }

        public static readonly BindableProperty FilterTapCommandProperty = BindableProperty.Create(
            propertyName: "FilterTapCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(NDatePicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay
        );

        /// <summary>
        /// Called alongside OnDateChangedCommand with the same value. OneWay binding means the
        /// control only reads the command from its source.
        /// </summary>
        public AsyncCommand<DateTime?> OnDateChangedAsyncCommand
        {
            get => (AsyncCommand<DateTime?>)GetValue(OnDateChangedAsyncCommandProperty);
            set => SetValue(OnDateChangedAsyncCommandProperty, value);
        }

        public static readonly BindableProperty OnDateChangedAsyncCommandProperty = BindableProperty.Create(
            propertyName: "OnDateChangedAsyncCommand",
            returnType: typeof(AsyncCommand<DateTime?>),
            declaringType: typeof(NDatePicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay
        );

        /// <summary>
        /// Read through controledDateFormat each time the label is formatted. The picker's own
        /// Format is assigned once, in the constructor.
        /// </summary>
        public string DateFormat
        {
            get => (string)GetValue(DateFormatProperty);
            set => SetValue(DateFormatProperty, value);
        }

        public static readonly BindableProperty DateFormatProperty = BindableProperty.Create(
            propertyName: "DateFormat",
            returnType: typeof(string),
            declaringType: typeof(NDatePicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay
        );

        /// <summary>
        /// OneWay, so the value flows from the binding source into the control only.
        /// </summary>
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            propertyName: "TextColor",
            returnType: typeof(Color),
            declaringType: typeof(NDatePicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay
        );

        public TextAlignment HorizontalTextAlignement
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignementProperty);
            set => SetValue(HorizontalTextAlignementProperty, value);
        }

        public static readonly BindableProperty HorizontalTextAlignementProperty = BindableProperty.Create(
            propertyName: "HorizontalTextAlignement",
            returnType: typeof(TextAlignment),
            declaringType: typeof(NDatePicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay
        );
        #endregion
    }
}
