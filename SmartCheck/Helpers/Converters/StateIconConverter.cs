/*
 * Picks an icon for a bound state identifier string. Three fixed identifiers each map to their own
 * bundled icon. Any other value, including null or a non-string, gets the empty-state icon.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace SmartCheck.Helpers.Converters
{
    public class StateIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value becomes null here and so falls through to the default icon.
            var val = value as string;
            // The comparison is exact and case-sensitive, so the same identifier in lower case
            // would not match and would show the empty-state icon.
            if (val == "209104F5-FB85-EA11-80F9-0050562E716F")
                return ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.closedIcon.png");
            else if (val == "93BAEF72-93D9-EB11-80FB-0050562E716F")
                return ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.executingIcon.png");
            else if (val == "DB9DEC25-EB74-EA11-80F9-0050562E716F")
                return ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.openedIcon.png");
            else
                return ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.emptyStateIcon.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only display conversion is supported; converting back throws.
            throw new NotImplementedException();
        }
    }
}
