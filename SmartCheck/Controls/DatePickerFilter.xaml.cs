/*
 * Wraps a date picker named PickerField so that its date, placeholder, font size and allowed range
 * follow bindable properties. Property changes flow into PickerField through OnPropertyChanged.
 * The user's choice flows back into SelectedDate when the picker loses focus, unless the picker
 * raised its cancel event after the last focus. The three handlers wired in the constructor share
 * the isCancelling flag and copy it onto PickerField.IsCancelling. Both a non-cancelled unfocus
 * and the clear tap raise DateFilterCompleted.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public partial class DatePickerFilter : ContentView
    {
        public static readonly BindableProperty ImageProperty = BindableProperty.Create("Image", typeof(string), typeof(DatePickerFilter), string.Empty, propertyChanged: null);

        public static BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(DatePickerFilter), null, BindingMode.TwoWay);

        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create("SelectedDate", typeof(DateTime?), typeof(CustomDatePicker), null, BindingMode.TwoWay);

        public static readonly BindableProperty MinDateProperty = BindableProperty.Create("MinDate", typeof(DateTime?), typeof(DatePickerFilter), null, BindingMode.TwoWay);

        public static readonly BindableProperty MaxDateProperty = BindableProperty.Create("MaxDate", typeof(DateTime?), typeof(DatePickerFilter), null, BindingMode.TwoWay);

        public static BindableProperty DateClearedProperty = BindableProperty.Create("DateCleared", typeof(bool), typeof(DatePickerFilter), false, BindingMode.TwoWay);

        public static readonly BindableProperty TextFontSizeProperty = BindableProperty.Create("TextFontSize", typeof(int), typeof(DatePickerFilter), 0, BindingMode.TwoWay);

        private bool isCancelling;

        public event EventHandler DateClearedEvent;

        public event EventHandler DateFilterCompleted;

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }


        public DateTime? MinDate
        {
            get => (DateTime?)GetValue(MinDateProperty);
            set => SetValue(MinDateProperty, value);
        }

        public DateTime? MaxDate
        {
            get => (DateTime?)GetValue(MaxDateProperty);
            set => SetValue(MaxDateProperty, value);
        }

        public bool DateCleared
        {
            get => (bool)GetValue(DateClearedProperty);
            set => SetValue(DateClearedProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public int TextFontSize
        {
            get => (int)GetValue(TextFontSizeProperty);
            set => SetValue(TextFontSizeProperty, value);
        }

        /// <summary>
        /// Dispatches on the changed property's name. Assigning SelectedDate inside this class runs
        /// the SelectedDate branch here again.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == PlaceholderProperty.PropertyName)
            {
                PickerField.PlaceHolder = Placeholder;
            }
            else if (propertyName == SelectedDateProperty.PropertyName)
            {
                // For a null date, IsDeleting is raised only around CleanDate. The placeholder is
                // then put back, because an empty picker would otherwise show no hint.
                if (SelectedDate == null)
                {
                    PickerField.IsDeleting = true;
                    PickerField.CleanDate();
                    PickerField.IsDeleting = false;
                    PickerField.PlaceHolder = Placeholder;
                }
                else
                {
                    PickerField.NullableDate = SelectedDate;
                    PickerField.AssignValue();
                }
                // Gray marks the placeholder state and black marks a chosen date, for either
                // branch above.
                PickerField.TextColor = SelectedDate == null ? Color.Gray : Color.Black;
            }
            else if (propertyName == DateClearedProperty.PropertyName)
            {
                // Runs on any change of DateCleared, whether to true or false. It copies the
                // picker's resulting date into SelectedDate while IsDeleting is still true, so the
                // nested SelectedDate branch also runs in deleting mode.
                PickerField.IsDeleting = true;
                PickerField.CleanDate();
                SelectedDate = PickerField.NullableDate;
                PickerField.IsDeleting = false;
            }
            else if (propertyName == TextFontSizeProperty.PropertyName)
            {
                PickerField.FontSize = TextFontSize;
            }
            else if (propertyName == MinDateProperty.PropertyName)
            {
                // A null minimum falls back to 1 January 1900, so clearing MinDate widens the
                // range instead of keeping the old limit.
                PickerField.MinimumDate = MinDate == null ? new DateTime(1900, 01, 01) : MinDate.Value;
            }
            else if (propertyName == MaxDateProperty.PropertyName)
            {
                // A null maximum likewise falls back to 31 December 2100.
                PickerField.MaximumDate = MaxDate == null ? new DateTime(2100, 12, 31) : MaxDate.Value;
            }
        }

        public DatePickerFilter()
        {
            InitializeComponent();

            // SelectedDate is still at its default here, so the picker starts gray.
            PickerField.TextColor = SelectedDate == null ? Color.Gray : Color.Black;
            // Marks this session as cancelled so the Unfocused handler leaves SelectedDate
            // untouched.
            PickerField.OnCancelEvent += (s, a) =>
            {
                isCancelling = true;
                PickerField.IsCancelling = isCancelling;
            };
            // Each new focus starts a session that is not cancelled, so a cancel in an earlier
            // session does not block the next choice.
            PickerField.Focused += (s, a) =>
            {
                isCancelling = false;
                PickerField.IsCancelling = isCancelling;
            };
            PickerField.Unfocused += (s, a) =>
            {
                // For example, the user opens the picker, changes the date and then cancels. The
                // cancel event sets the flag, so SelectedDate keeps its old value and
                // DateFilterCompleted is not raised.
                if (!isCancelling)
                {
                    SelectedDate = PickerField.NullableDate;
                    if (!PickerField.NullableDate.HasValue)
                    {
                        PickerField.PlaceHolder = Placeholder;
                    }
                    DateFilterCompleted?.Invoke(this, a);
                }
            };
        }


        /// <summary>
        /// Setting SelectedDate to null clears the picker through OnPropertyChanged. IsDeleting
        /// stays true until the DateFilterCompleted handlers have run.
        /// </summary>
        private void Close_Tapped(object sender, EventArgs e)
        {
            PickerField.IsDeleting = true;
            SelectedDate = null;
            DateFilterCompleted?.Invoke(this, e);
            PickerField.IsDeleting = false;
        }

        /// <summary>
        /// Focusing the picker starts a selection session, and the Focused handler resets the
        /// cancel flag.
        /// </summary>
        private void Calendar_Tapped(object sender, EventArgs e)
        {
            PickerField.Focus();
        }
    }
}
