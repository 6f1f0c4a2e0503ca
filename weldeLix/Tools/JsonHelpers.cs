/*
 * Two Json.NET helpers: a converter that accepts several spellings of a boolean, and a resolver
 * that maps every property name to lower case.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace weldeLix.Tools {
    /// <summary>
    /// Reads a bool written as true/false, 1/0 or "1"/"0" (also "true"/"false"), writes true/false
    /// </summary>
    public class JsonBooleanConverter : JsonConverter {
        public override bool CanConvert(Type objectType) => objectType == typeof(bool) || objectType == typeof(bool?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            switch (reader.TokenType) {
                case JsonToken.Null:
                    // A JSON null becomes null only for bool?; a plain bool gets false instead of
                    // an exception.
                    return objectType == typeof(bool?) ? null : (object)false;
                case JsonToken.Boolean:
                    return (bool)reader.Value;
                case JsonToken.Integer:
                    // Any nonzero integer reads as true, so 2 gives true and 0 gives false.
                    return Convert.ToInt64(reader.Value) != 0;
                case JsonToken.String:
                    string text = ((string)reader.Value).Trim();
                    // After the Trim, bool.TryParse ignores case, so " TRUE " reads true. "1"
                    // falls through to the number parse and reads true, while "yes" or a float
                    // token ends in the exception below.
                    if (bool.TryParse(text, out bool parsed)) return parsed;
                    if (long.TryParse(text, out long number)) return number != 0;
                    break;
            }
            throw new JsonSerializationException("Can not read " + reader.Value + " as a boolean");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            writer.WriteValue((bool?)value);
        }
    }

    /// <summary>
    /// Writes and reads property names in lower case
    /// </summary>
    public class LowercaseContractResolver : DefaultContractResolver {
        /// <summary>
        /// "UserName" becomes "username"; the invariant culture gives the same result whatever the
        /// device language.
        /// </summary>
        protected override string ResolvePropertyName(string propertyName) => propertyName.ToLowerInvariant();
    }
}
