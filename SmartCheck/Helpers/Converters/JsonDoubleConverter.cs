/*
 * Newtonsoft.Json converter that writes nullable doubles as zero-padded decimal strings with one
 * fractional digit, and leaves reading to the value passed in.
 */
using System;
using System.Globalization;

using Newtonsoft.Json;

using SmartCheck.Helpers.Extensions;

namespace SmartCheck.Helpers.Converters
{
    public class JsonDoubleConverter : JsonConverter<double?>
    {
        private CultureInfo culture = new CultureInfo("en-US");

        public override void WriteJson(JsonWriter writer, double? value, JsonSerializer serializer)
        {
            if (value.Has_Value())
            {
                // Casting to decimal lets the custom format pad with leading zeros and round to
                // one decimal, so 12.34 becomes "…00012.3". The cast throws OverflowException for
                // NaN, infinities or magnitudes beyond decimal's range, and the en-US culture
                // fixes the dot separator.
                writer.WriteValue(((decimal)value.Value).ToString("00000000000000000000000000000000000.0", culture));
            }
            else
            {
                // A null value is written as an empty string rather than as JSON null.
                writer.WriteValue("");
            }
        }

        public override double? ReadJson(JsonReader reader, Type objectType, double? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // The reader's token is not examined; the result is whatever existingValue the
            // serializer supplies.
            return existingValue;
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override bool CanRead
        {
            get { return true; }
        }
    }
}
