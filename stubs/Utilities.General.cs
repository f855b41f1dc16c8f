// Stand-in for the product's utilities (VALNEVIK.Huxley.Utilities.General).
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.Utilities.General
{
    public static class GeneralExtensions
    {
        public static HashSet<T> ToSet<T>(this IEnumerable<T> items)
        {
            return new HashSet<T>(items);
    }

        /// <summary>Whether the value is one of the values given.</summary>
        public static bool In<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }

        public static bool IsNotEmpty<T>(this IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>Reads a row version (big-endian bytes) as a number.</summary>
        public static ulong ToUlong(this byte[] rowVersion)
        {
            return rowVersion == null ? 0UL : rowVersion.Aggregate(0UL, (value, b) => (value << 8) | b);
        }
    }
}
