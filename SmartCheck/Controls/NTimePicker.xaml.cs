/*
 * Shows a time chosen with a time picker as label text in a Grid, backed by the nullable DateTime
 * bindable property SelectedValueDate. Tapping the label loads the picker with the stored time, or
 * the current time when none is stored, and focuses it. When the picker loses focus without a
 * prior cancel, its hours and minutes are put on today's date, stored, shown and passed to both
 * change commands. Deleting stores null and notifies the commands with null. Every change to
 * SelectedValueDate, from the control or a binding, runs SetStyleText, which writes the formatted
 * value or the placeholder into the label.
 */
using AsyncAwaitBestPractices.MVVM;
using SmartCheck.Helpers.Extensions;
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls
{
    public partial class NTimePicker : Grid
    {

        /// <summary>
        /// Label text used whenever no value is selected, both at construction and after the value
        /// becomes null.
        /// </summary>
        private string PlaceHolder = "__ : __";

        /// <summary>
        /// Two-way nullable DateTime whose change callback rewrites the label, so bound updates
        /// show without going through the picker.
        /// </summary>
        public static readonly BindableProperty SelectedValueDateProperty =
            BindableProperty.Create(
                propertyName: nameof(SelectedValueDate),
                returnType: typeof(DateTime?),
                declaringType: typeof(NTimePicker),
                defaultValue: default,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnSelectedValuePropertyChanged
            );
        public static readonly BindableProperty OnDateChangedCommandProperty =
            BindableProperty.Create(
                nameof(OnDateChangedCommand),
                typeof(Command<DateTime?>),
                typeof(NTimePicker),
                defaultValue: default(DateTime?),
                defaultBindingMode: BindingMode.TwoWay
            );

        public static readonly BindableProperty FilterTapCommandProperty =
         BindableProperty.Create(
             nameof(FilterTapCommand),
             typeof(ICommand),
             typeof(NTimePicker),
             defaultValue: default(DateTime?),
             defaultBindingMode: BindingMode.TwoWay
         );


        public static readonly BindableProperty OnDateChangedAsyncCommandProperty =
            BindableProperty.Create(
                nameof(OnDateChangedAsyncCommand),
                typeof(AsyncCommand<DateTime?>),
                typeof(NTimePicker),
                defaultValue: default(DateTime?),
                defaultBindingMode: BindingMode.OneWay
            );
        /// <summary>
        /// Optional format string; when it is null or whitespace, controledDateFormat falls back to
        /// "HH:mm".
        /// </summary>
        public static readonly BindableProperty DateFormatProperty =
            BindableProperty.Create(
                nameof(DateFormat),
                typeof(string),
                typeof(NTimePicker),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay
            );
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(
                nameof(TextColor),
                typeof(Color),
                typeof(NTimePicker),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay
            );
        public static readonly BindableProperty HorizontalTextAlignementProperty =
            BindableProperty.Create(
                nameof(HorizontalTextAlignement),
                typeof(TextAlignment),
                typeof(NTimePicker),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay
            );
        public NTimePicker()
        {
            InitializeComponent();

            dateLabel.Text = PlaceHolder;
            // The picker's Format is read once here, so a DateFormat assigned after construction
            // reaches the label text but not the picker's own format.
            datePicker.Format = controledDateFormat;
            // Cancel sets isCancelling, which stops OnUnFocused from storing a time while the flag
            // is set.
            datePicker.OnCancelEvent += OnCancelled;
            datePicker.Unfocused += OnUnFocused;

        }


        /// <summary>
        /// Example: DateFormat "hh:mm tt" is used as is, while "" or "   " gives "HH:mm".
        /// </summary>
        string controledDateFormat
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(DateFormat))
                    return DateFormat;
                return "HH:mm";
            }
        }

        bool isCancelling;
        /// <summary>
        /// Example: picker time 14:35 gives today's date at 14:35:00, with seconds always zero.
        /// </summary>
        void OnUnFocused(object sender, FocusEventArgs e)
        {
            if (!isCancelling)
            {
                var picker = (TimePicker)sender;
                var time = picker.Time;
                var year = DateTime.Now.Year;
                var month = DateTime.Now.Month;
                var day = DateTime.Now.Day;
                var TheDate = new DateTime(year, month, day, time.Hours, time.Minutes, 0);
                // Setting the property already runs SetStyleText, so the next line writes the same
                // formatted text a second time.
                SelectedValueDate = TheDate;
                dateLabel.Text = SelectedValueDate.To_String(controledDateFormat);
                // Either command, when bound, receives the newly stored value.
                OnDateChangedCommand?.Execute(SelectedValueDate);
                OnDateChangedAsyncCommand?.ExecuteAsync(SelectedValueDate);
            }
        }


        void OnDeleteTapped(object sender, EventArgs e)
        {
            // Setting null runs the change callback, which restores the placeholder text before
            // the commands are told about the null.
            SelectedValueDate = null;
            OnDateChangedCommand?.Execute(SelectedValueDate);
            OnDateChangedAsyncCommand?.ExecuteAsync(SelectedValueDate);
        }
        void OnDateLabelTapped(object sender, EventArgs e)
        {
            // Clears a flag left by an earlier cancel, so that this selection can be stored when
            // the picker loses focus.
            isCancelling = false;

            // The picker opens on the stored time of day, or on the current time when nothing is
            // selected.
            datePicker.Time = SelectedValueDate.Has_Value() ? SelectedValueDate.Value.TimeOfDay : DateTime.Now.TimeOfDay;
            datePicker.Focus();
        }
        void OnCancelled()
        {
            // The flag stays set until the next label tap resets it.
            isCancelling = true;
            dateLabel.IsVisible = true;
        }

        /// <summary>
        /// Runs for each change of SelectedValueDate, including null, and forwards to the instance
        /// to refresh the label.
        /// </summary>
        private static void OnSelectedValuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((NTimePicker)bindable).SetStyleText();
        }
        public DateTime? SelectedValueDate
        {
            get { return (DateTime?)GetValue(SelectedValueDateProperty); }
            set
            {
                SetValue(SelectedValueDateProperty, value);
            }
        }
        private void SetStyleText()
        {
            if (SelectedValueDate != null)
            {
                dateLabel.Text = SelectedValueDate.To_String(controledDateFormat);
            }
            else
            {
                dateLabel.Text = PlaceHolder;
            }
        }
        public Command<DateTime?> OnDateChangedCommand
        {
            get { return (Command<DateTime?>)GetValue(OnDateChangedCommandProperty); }
            set { SetValue(OnDateChangedCommandProperty, value); }
        }
        public ICommand FilterTapCommand
        {
            get { return (ICommand)GetValue(FilterTapCommandProperty); }
            set { SetValue(FilterTapCommandProperty, value); }
        }
        public AsyncCommand<DateTime?> OnDateChangedAsyncCommand
        {
            get { return (AsyncCommand<DateTime?>)GetValue(OnDateChangedAsyncCommandProperty); }
            set { SetValue(OnDateChangedAsyncCommandProperty, value); }
        }
        public string DateFormat
        {
            get { return (string)GetValue(DateFormatProperty); }
            set { SetValue(DateFormatProperty, value); }
        }
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }
        public TextAlignment HorizontalTextAlignement
        {
            get { return (TextAlignment)GetValue(HorizontalTextAlignementProperty); }
            set { SetValue(HorizontalTextAlignementProperty, value); }
        }
    }
}
