using System.Collections;
using System.Collections.Generic;

namespace Sharpen
{
    /// <summary>A map that keeps its entries in the order their keys were first put in, and
    ///     enumerates them in that order.
    ///     </summary>
    public class LinkedHashMap<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();
        private readonly List<TKey> order = new List<TKey>();

        /// <summary>Maps the key to the value; a key already present keeps its place.
        ///     </summary>
        /// <returns>The value the key had, or the default.</returns>
        public TValue Put(TKey key, TValue value)
        {
            TValue previous;
            if (!values.TryGetValue(key, out previous))
                order.Add(key);
            values[key] = value;
            return previous;
        }

        public TValue Get(TKey key)
        {
            TValue value;
            values.TryGetValue(key, out value);
            return value;
        }

        public bool ContainsKey(TKey key)
        {
            return values.ContainsKey(key);
        }

        public int Count
        {
            get { return order.Count; }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (TKey key in order)
                yield return new KeyValuePair<TKey, TValue>(key, values[key]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
