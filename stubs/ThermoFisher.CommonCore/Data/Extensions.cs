// Stand-in for the instrument vendor's data SDK (Data): small helper extensions, written from their callers
// (024 CreateXICs on lists, 003 RawFileReader and 007 ParametersDialog on strings).
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.Data
{
    public static class Extensions
    {
        /// <summary>True for a null or empty string.</summary>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>True for a null collection or one with no items.</summary>
        public static bool IsNullOrEmpty<T>(this ICollection<T> items)
        {
            return items == null || items.Count == 0;
        }
    }
}
