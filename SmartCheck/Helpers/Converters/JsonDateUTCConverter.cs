/*
 * Newtonsoft.Json converter for nullable dates that writes them in UTC and reads them back in
 * local time. It uses the serializer's DateFormatString when set and a millisecond pattern
 * otherwise.
 */
using System;
using System.Globalization;

using Newtonsoft.Json;

using SmartCheck.Helpers.Extensions;

namespace SmartCheck.Helpers.Converters
{
    public class JsonDateUTCConverter : JsonConverter<DateTime?>
    {
        public override void WriteJson(JsonWriter writer, DateTime? value, JsonSerializer serializer)
        {
            // Values are shifted to UTC before formatting, so the written text represents UTC
            // time.
            var val = value.Has_Value() ? new DateTime?(value.Value.ToUniversalTime()) : new DateTime?();
            var format = !string.IsNullOrEmpty(serializer.DateFormatString)
                             ? serializer.DateFormatString
                             : "yyyy-MM-dd HH:mm:ss.fff";
            writer.WriteValue(val.To_String(format));
        }

        public override DateTime? ReadJson(JsonReader reader, Type objectType, DateTime? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            DateTime? res = null;
            var format = !string.IsNullOrEmpty(serializer.DateFormatString)
                             ? serializer.DateFormatString
                             : "yyyy-MM-dd HH:mm:ss.fff";
            // When the reader has already produced a DateTime through Json.NET's own date parsing,
            // it is only converted to local time.
            if (reader?.Value is DateTime parsed)
            {
                res = parsed.ToLocalTime();
            }
            else if (DateTime.TryParseExact(reader?.Value?.ToString(), new[] { "yyyy-MM-dd HH:mm:ss.fff", format }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                res = date.ToLocalTime();
            }

            // A null token, or text that matches neither pattern, returns null.
            return res;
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
