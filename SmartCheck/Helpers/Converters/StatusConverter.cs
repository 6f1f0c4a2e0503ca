/*
 * Shows a bound DateTime as local time in day-month-year hour:minute form; null becomes an empty
 * string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SmartCheck.Helpers.Converters
{
    public class DateUTCtoLocalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            DateTime dt = (DateTime)value;
            // ToLocalTime treats an Unspecified kind as UTC and leaves a Local kind unchanged; in
            // a UTC+2 zone, 14:05 UTC shows as 16:05.
            return dt.ToLocalTime().ToString("dd-MM-yyyy HH:mm");

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
