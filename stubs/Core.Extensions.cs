// Stand-in for the product's collection extensions (VALNEVIK.Huxley.Core.Extensions).
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>The keys that only one of the items has.</summary>
        public static IList<TKey> SelectUniqueKeys<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key)
        {
            return items.GroupBy(key).Where(g => g.Count() == 1).Select(g => g.Key).ToList();
        }
    }
}
