/*
 * Value converter that shows a bound DateTime as a date-only string whose field order follows the
 * binding culture, and passes any other value through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SmartCheck.Helpers.Converters
{
    public class DateToCultureFormat : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {

                var date = (DateTime)value;

                // Any culture name beginning with "en", en-GB included, puts the month first; the
                // invariant culture has an empty name and gets day first.
                if (culture.Name.StartsWith("en"))
                {
                    return date.ToString("MM/dd/yyyy");
                }
                else
                {
                    return date.ToString("dd/MM/yyyy");
                }
            }
            else {
                return value;
            }
        }



        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
