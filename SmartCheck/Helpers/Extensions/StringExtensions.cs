/*
 * Formats nullable dates and doubles with placeholder text when they are empty, reads an enum
 * member's Description attribute, and supplies a XAML markup extension that looks up translated
 * text. The To_String overloads check Has_Value before formatting. Every TranslateExtension
 * instance shares one lazily built ResourceManager.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;

namespace SmartCheck.Helpers.Extensions
{
    public static class StringExtensions
    {
        public static string To_String(this DateTime? date, string format, string defaultValue = "-")
        {
            if (!date.Has_Value())
                return defaultValue;

            return date.Value.ToString(format);
        }
        public static string To_String(this DateTime? date, string format)
        {
            if (!date.Has_Value())
                return "-";

            return date.Value.ToString(format);
        }
        public static string To_String(this Double? item, string format = null)
        {
            // An empty double gives an empty string, not the "-" the date overloads use.
            if (!item.Has_Value())
                return "";

            return item.Value.ToString(format);
        }
        public static string To_String(this Double? item, CultureInfo format = null)
        {
            if (!item.Has_Value())
                return "";

            return item.Value.ToString(format);
        }
        public static string GetEnumDescription(this Enum value)
        {
            // The field is found by the name ToString returns, so only a single defined member
            // resolves; its first Description wins, otherwise the member name is returned.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            else
            {
                return value.ToString();
            }
        }
    }

	[ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		/// <summary>
		/// Base name of the resource set that the shared manager reads from this assembly when
		/// first used.
		/// </summary>
		private static string ResourceId = SmartCheck.Common.GlobalKeys.ResourceFilePath;

        //Instance of the resource manager
        static readonly Lazy<System.Resources.ResourceManager> resmgr = new Lazy<System.Resources.ResourceManager>(() => new System.Resources.ResourceManager(ResourceId, IntrospectionExtensions.GetTypeInfo(typeof(TranslateExtension)).Assembly));

		public string Text { get; set; }

        private static CultureInfo ci;

        public TranslateExtension()
        {
			ci = CultureInfo.CurrentCulture;
        }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
            if (Text == null)
                return string.Empty;

            // The culture is read again at lookup time instead of relying on the value the
            // constructor stored.
            ci = CultureInfo.CurrentCulture;

			// GetString falls back through parent cultures to the neutral resources, and gives
			// null only when the key is missing there as well.
			string translation = resmgr.Value.GetString(Text, ci);

			if (translation == null)
			{
				translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
			}
			return translation;
		}


	}
}
