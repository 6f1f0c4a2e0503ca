/*
 * Nullable DateTime and double helpers that report whether a value is present; the To_String
 * formatters depend on them.
 */
using System;

namespace SmartCheck.Helpers.Extensions
{
    public static class BoolExtensions
    {
        public static bool Has_Value(this DateTime? date)
        {
            return date != null && date.HasValue;
        }
        public static bool Has_Value(this Double? item)
        {
            return item != null && item.HasValue;
        }
    }
}
