/*
 * Small extensions: an action on every item, and an object's property read by name as text.
 */
using System;
using System.Collections.Generic;

namespace Utilities.ExtensionHelpers
{
    public static class ExtensionHelpers
    {
        public static void Foreach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>The named property's value as text, or null when there is none.</summary>
        public static string Value(this object source, string propertyName)
        {
            return source.GetType().GetProperty(propertyName)?.GetValue(source)?.ToString();
        }
    }
}
