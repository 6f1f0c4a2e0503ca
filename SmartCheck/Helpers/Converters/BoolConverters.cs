/*
 * Converters for XAML bindings: a bool negation that works both as a converter and as a markup
 * extension, with a subclass that adds nothing, and a date-to-text converter whose format comes
 * from the binding parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Helpers.Converters
{
    /* bool -> !bool; tambien como extension de marcado {converters:NegateBoolConverter} */
    public class NegateBoolConverter : IValueConverter, IMarkupExtension
    {
        /// <summary>
        /// Null or any non-bool value counts as false, so it yields true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        /// <summary>
        /// Returning itself lets XAML use the converter inline, with no resource entry.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    public class InverseBoolConverter : NegateBoolConverter
    {
    }

    /* DateTime? -> texto (parametro: formato) */
    public class XAMLDateToStringFormat : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date)
                return date.ToString(parameter as string ?? "dd/MM/yyyy HH:mm", culture);
            // Null or any non-DateTime value, including a DateTime? with no value, shows as empty
            // text.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
