/*
 * Newtonsoft.Json converter for string properties that hold numbers. On write, a parsable value is
 * emitted as a zero-padded decimal string with one fractional digit, and anything else is written
 * as null.
 */
using System;
using System.Globalization;

using Newtonsoft.Json;

using SmartCheck.Helpers.Extensions;

namespace SmartCheck.Helpers.Converters
{
    public class JsonStringToDoubleConverter : JsonConverter<string>
    {
        private CultureInfo culture = new CultureInfo("en-US");

        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            decimal decValue;
            // Parsing uses the current culture while output uses the en-US field, so under a
            // comma-decimal culture "12,34" parses and is written as "…00012.3".
            if (decimal.TryParse(value, out decValue))
            {
                writer.WriteValue(decValue.ToString("00000000000000000000000000000000000.0", culture));
            }
            else
            {
                // Null, empty or non-numeric text is written as JSON null.
                writer.WriteValue((string)null);
            }

        }

        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Reading returns existingValue without consulting the reader.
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
