using System;
using System.Collections.Generic;
using System.Globalization;

namespace FenvoVex.Common.Util
{
    /// <summary>
    /// Reading navigation (query) parameters.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the value stored under key as T: default(T) when the key is missing or its value is null;
        /// the value itself when it already is a T; otherwise it is converted (an enum from its name or number,
        /// a number or bool to another primitive, e.g. a short passed where an int is read).
        /// Throws InvalidCastException or FormatException when the value cannot be converted.
        /// </summary>
        public static T GetValue<T>(this IDictionary<string, object> parameters, string key)
        {
            if (parameters == null || key == null || !parameters.TryGetValue(key, out var value) || value == null)
            {
                return default;
            }

            if (value is T typed)
            {
                return typed;
            }

            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
            {
                return (T)(value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value));
            }

            return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
