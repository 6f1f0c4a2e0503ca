/*
 * Extends DatePicker with a nullable date: NullableDate holds the chosen value, and while it is
 * null the Format is replaced by the escaped PlaceHolder text, so the control shows that text
 * instead of a date. OnPropertyChanged ties the parts together. A change of Date, or losing focus,
 * copies the picked day plus the current time into NullableDate unless IsCancelling or IsDeleting
 * is set. A non-null NullableDate is pushed back into Date, and a null one triggers CleanDate. Any
 * assignment to SavedDate is replaced by the current NullableDate.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public class CustomDatePicker : DatePicker
    {
        /// <summary>
        /// Has no change callback, so a new placeholder shows only the next time UpdateDate runs.
        /// </summary>
        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create("PlaceHolder", typeof(string), typeof(CustomDatePicker), default(string), BindingMode.OneWay);


        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create("NullableDate", typeof(DateTime?), typeof(CustomDatePicker), default(DateTime?), BindingMode.TwoWay);

        public static readonly BindableProperty SavedDateProperty = BindableProperty.Create("SavedDate", typeof(DateTime?), typeof(CustomDatePicker), default(DateTime?), BindingMode.TwoWay);

        /// <summary>
        /// IsCancelling blocks AssignValue in OnPropertyChanged. IsDeleting also blocks it and
        /// skips the UpdateDate after NullableDate is copied into Date.
        /// </summary>
        public static readonly BindableProperty IsCancellingProperty = BindableProperty.Create("IsCancelling", typeof(bool), typeof(CustomDatePicker), false, BindingMode.OneWay);

        public static readonly BindableProperty IsDeletingProperty = BindableProperty.Create("IsDeleting", typeof(bool), typeof(CustomDatePicker), false, BindingMode.OneWay);

        public Action ShowPicker;
        /// <summary>
        /// Captured in OnBindingContextChanged. It acts as a flag in UpdateDate and as the format
        /// for the day comparison in OnPropertyChanged.
        /// </summary>
        public string _originalFormat;
        public delegate void OnCancel(object sender, EventArgs e);
        public event OnCancel OnCancelEvent;

        public CustomDatePicker()
        {
            // Both setters call UpdateDate even though the values stay null. With a null
            // PlaceHolder that sets Format to null, which the next line overwrites.
            SavedDate = null;
            NullableDate = null;
            // PlaceHolder is read before any XAML attribute or binding can set it, so it still has
            // its null default.
            Format = PlaceHolder == null ? "yyyy-MM-dd" : "";
            Margin = new Thickness(0);
        }

        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set { SetValue(PlaceHolderProperty, value); }
        }

        public DateTime? NullableDate
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            // Bindings write through SetValue and skip this setter, so for bound updates only the
            // OnPropertyChanged path runs.
            set { SetValue(NullableDateProperty, value);UpdateDate(); }
        }

        public DateTime? SavedDate
        {
            get { return (DateTime?)GetValue(SavedDateProperty); }
            set { SetValue(SavedDateProperty, value); UpdateDate();  }
        }

        public bool IsCancelling
        {
            get => (bool)GetValue(IsCancellingProperty);
            set => SetValue(IsCancellingProperty, value);
        }

        public bool IsDeleting
        {
            get => (bool)GetValue(IsDeletingProperty);
            set => SetValue(IsDeletingProperty, value);
        }

        private void UpdateDate()
        {
            if (NullableDate.HasValue)
            {
                // Until a binding context has set _originalFormat, a date leaves the current
                // Format untouched. The format written is the fixed string, not _originalFormat
                // itself.
                if (_originalFormat != null)
                {
                    // return the format to the original state
                    Format = "yyyy-MM-dd";
                }
            }
            else
            {
                // With no PlaceHolder, Format becomes null.
                Format = PlaceHolder == null ? PlaceHolder : formattedPlaceHolder(PlaceHolder);
            }
        }

        private string formattedPlaceHolder(string ph)
        {
            string formatted = string.Empty;
            // Each listed character is a custom DateTime format specifier. Prefixing it with a
            // backslash makes the formatter print it literally. For example, "Select date" becomes
            // "Selec\t \da\te".
            string[] notAllowed = { "'", "d", "f", "F", "g", "h", "H", "K", "m", "M", "s", "t", "y", "z", ":" };

            foreach (var c in ph)
            {
                if (notAllowed.Where(x => x == c.ToString()).Any())
                {
                    formatted += string.Concat("\\", c.ToString());
                }
                else
                {
                    formatted += c.ToString();
                }
            }

            return formatted;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A null context is skipped, so _originalFormat keeps its earlier value.
            if(BindingContext != null)
            {
                // save the format the date that is bound to the control
                _originalFormat = Format;
                UpdateDate();
            }
        }


        protected override void OnPropertyChanged(string propertyName = null)
        {

            base.OnPropertyChanged(propertyName);
            // The focus branch has no HasValue test, so closing the picker commits the shown Date
            // even when no date was set. The HasValue test on the Date branch stops CleanDate's
            // own Date assignment from refilling NullableDate.
            if((propertyName == DateProperty.PropertyName && !IsDeleting && NullableDate.HasValue) || (propertyName == IsFocusedProperty.PropertyName && !IsFocused))
            {
                if (!IsCancelling)
                {
                    AssignValue();
                }
            }
            if(propertyName == SavedDateProperty.PropertyName)
            {
                // The reassignment raises this change once more, but the second assignment sets an
                // equal value, so the loop stops.
                SavedDate = NullableDate;
            }
            if(propertyName == NullableDateProperty.PropertyName)
            {

                if (NullableDate.HasValue)
                {
                    Date = NullableDate.Value;
                    // only change the visual if device and native dates are the same
                    if (Date.ToString(_originalFormat) == NullableDate.Value.Date.ToString(_originalFormat))
                    {
                        if (!IsDeleting)
                        {
                            UpdateDate();
                        }
                    }
                }
            }
            if(propertyName == NullableDateProperty.PropertyName)
            {
                if (!NullableDate.HasValue)
                {
                    // When called from here, NullableDate is already null, so CleanDate's first
                    // assignment raises no further change.
                    CleanDate();
                }
            }
        }

        public void CleanDate()
        {
            NullableDate = null;
            SavedDate = null;
            // Date is set only after NullableDate is cleared, so the Date change it raises fails
            // the HasValue test in OnPropertyChanged.
            UpdateDate();
            //Hack, i dont actually know why it works but it does, this force the actual date displayed 
            //to be todays daytime, when assigning the already changed DateTime.Now the date doesnt trigger property change
            Date = DateTime.Now;
        }

        public void AssignValue()
        {
            if (!IsDeleting)
            {
                // Keeps the picked day and replaces its time with the current hour, minute and
                // second. For example, a day picked at 14:05:09 is stored at 14:05:09, with
                // milliseconds dropped.
                NullableDate = Date.Date.Add(new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
                UpdateDate();
            }
        }

        public void OnCancelled(object sender, EventArgs e)
        {
            // Passes sender and args on unchanged, and does nothing when there are no subscribers.
            OnCancelEvent?.Invoke(sender, e);
        }
    }
}
