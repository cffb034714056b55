/*
 * Wraps an inner Dictionary and takes a private lock around most of its members. Its copies clone
 * every value that implements ICloneable. The copy constructor, Clone and the explicit
 * ICloneable.Clone all produce such a copy, in which keys and any value that is not ICloneable are
 * shared with the source.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CymeNia.UDF
{
    public class TDictionary<T, K> : IDictionary<T, K>, ICloneable
    {
        private Dictionary<T, K> m_coll = new Dictionary<T, K>();
        /// <summary>
        /// Formatter-based deserialization does not run field initializers, so this recreates the
        /// lock object once a deserialized instance is populated.
        /// </summary>
        [OnDeserialized()]
        private void OnDeserializedMethod(StreamingContext context)
        {
            m_lock = new object();
        }
        private object m_lock = new object();

        #region constructors

        public TDictionary()
        {
        }

        /// <summary>
        /// Copies every entry of the source: a value that implements ICloneable is replaced by its
        /// Clone result cast back to K, and any other value, null included, is added as the same
        /// reference.
        /// </summary>
        public TDictionary(TDictionary<T, K> TDictionary)
        {
            foreach (KeyValuePair<T, K> kvp in TDictionary.m_coll)
            {
                if (kvp.Value is ICloneable)
                {
                    ICloneable cloneableType = (ICloneable)kvp.Value;
                    m_coll.Add(kvp.Key, (K)cloneableType.Clone());
                }
                else
                    m_coll.Add(kvp.Key, kvp.Value);
            }
        }

        public TDictionary<T, K> Clone()
        {
            return new TDictionary<T, K>(this);
        }


        #endregion


        #region IDictionary<T,K>

        /// <summary>
        /// Throws ArgumentException when the key is already present, as Dictionary.Add does; use
        /// the indexer to overwrite an existing entry.
        /// </summary>
        public void Add(T key, K value)
        {
            lock (m_lock)
            {
                m_coll.Add(key, value);
            }
        }

        public bool ContainsKey(T key)
        {
            lock (m_lock)
            {
                return m_coll.ContainsKey(key);
            }
        }

        /// <summary>
        /// Returns the inner dictionary's live key collection, which reflects later additions and
        /// removals.
        /// </summary>
        public ICollection<T> Keys
        {
            get { return m_coll.Keys; }
        }

        public bool Remove(T key)
        {
            lock (m_lock)
            {
                return m_coll.Remove(key);
            }
        }

        public bool TryGetValue(T key, out K value)
        {
            lock (m_lock)
            {
                return m_coll.TryGetValue(key, out value);
            }
        }

        public ICollection<K> Values
        {
            get
            {
                lock (m_lock)
                {
                    return m_coll.Values;
                }
            }
        }

        /// <summary>
        /// Getting a missing key throws KeyNotFoundException; setting either adds the key or
        /// overwrites its value.
        /// </summary>
        public K this[T key]
        {
            get
            {
                lock (m_lock)
                {
                    return m_coll[key];
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_coll[key] = value;
                }
            }
        }

        #endregion


        #region ICollection<KeyValuePair<T,K>>

        public void Add(KeyValuePair<T, K> item)
        {
            lock (m_lock)
            {
                ((ICollection<KeyValuePair<T, K>>)m_coll).Add(new KeyValuePair<T, K>(item.Key, item.Value));
            }
        }

        public void Clear()
        {
            lock (m_lock)
            {
                m_coll.Clear();
            }
        }

        /// <summary>
        /// Matches only when the key is present and its stored value equals item.Value under the
        /// default equality comparer for K.
        /// </summary>
        public bool Contains(KeyValuePair<T, K> item)
        {
            lock (m_lock)
            {
                return ((ICollection<KeyValuePair<T, K>>)m_coll).Contains(new KeyValuePair<T, K>(item.Key, item.Value));
            }
        }

        public void CopyTo(KeyValuePair<T, K>[] array, int arrayIndex)
        {
            lock (m_lock)
            {
                ((ICollection<KeyValuePair<T, K>>)m_coll).CopyTo(array, arrayIndex);
            }
        }

        public int Count
        {
            get
            {
                lock (m_lock)
                {
                    return m_coll.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return ((ICollection<KeyValuePair<T, K>>)m_coll).IsReadOnly; }
        }

        /// <summary>
        /// Removes the entry only when both key and value match; a matching key with a different
        /// value leaves the dictionary unchanged and returns false.
        /// </summary>
        public bool Remove(KeyValuePair<T, K> item)
        {
            lock (m_lock)
            {
                return ((ICollection<KeyValuePair<T, K>>)m_coll).Remove(new KeyValuePair<T, K>(item.Key, item.Value));
            }
        }

        #endregion


        #region IEnumerable<KeyValuePair<T,K>>

        /// <summary>
        /// Hands out the inner dictionary's enumerator directly; changing the dictionary during
        /// enumeration makes it throw InvalidOperationException, as Dictionary does.
        /// </summary>
        public IEnumerator<KeyValuePair<T, K>> GetEnumerator()
        {
            return m_coll.GetEnumerator();
        }

        #endregion


        #region IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_coll.GetEnumerator();
        }

        #endregion


        #region ICloneable Members

        /// <summary>
        /// Builds the same value-cloning copy as the copy constructor, but fills the new instance's
        /// inner dictionary directly and returns it as object.
        /// </summary>
        object ICloneable.Clone()
        {
            TDictionary<T, K> cloned = new TDictionary<T, K>();

            foreach (KeyValuePair<T, K> kvp in m_coll)
            {
                if (kvp.Value is ICloneable)
                {
                    ICloneable cloneableType = (ICloneable)kvp.Value;
                    cloned.m_coll.Add(kvp.Key, (K)cloneableType.Clone());
                }
                else
                    cloned.m_coll.Add(kvp.Key, kvp.Value);
            }

            return cloned;
        }

        #endregion

    }
}
