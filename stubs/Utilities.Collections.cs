// Stand-in for the product's utilities (VALNEVIK.Huxley.Utilities.Collections).
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Utilities.Collections
{
    public class ImmutableDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _items;

        public ImmutableDictionary(IDictionary<TKey, TValue> items)
        {
            _items = new Dictionary<TKey, TValue>(items);
        }

        public TValue this[TKey key]
        {
            get { return _items[key]; }
        }
    }
}
