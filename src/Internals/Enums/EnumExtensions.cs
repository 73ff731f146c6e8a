/*
 * Converts enums to and from names. Any member whose name starts with "_Undefined" stands in for
 * values that have no name of their own.
 */
using System;
using System.Linq;

namespace Basler.Pylon.Internals.Enums
{
    internal static class EnumExtensions
    {
        public static string ToString<T>(this T value) where T : Enum
        {
            return Enum.GetName(typeof(T), value) ?? GetUndefinedValue<T>() ?? string.Empty;
        }

        public static T? ToEnum<T>(this string name) where T : struct, Enum
        {
            // The parse ignores case, and a numeric string such as "7" also parses.
            if (Enum.TryParse(typeof(T), name, true, out var value))
                return value.ToString()!.Equals(GetUndefinedValue<T>()) ? null : (T?) value;

            return null;
        }

        private static string GetUndefinedValue<T>()
        {
            return Enum.GetNames(typeof(T)).FirstOrDefault(n => n.StartsWith("_Undefined"));
        }
    }
}
