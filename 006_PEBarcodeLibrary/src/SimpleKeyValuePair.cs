/*
 * Pair whose key is set at construction and must not be null, while the value can be replaced
 * through SetValue. The accessors are virtual, so subclasses can override them.
 */
using System;

namespace PE.BarcodeLibrary
{
    public class SimpleKeyValuePair<K, V>
    {
        private readonly K _key;

        private V _value;

        public SimpleKeyValuePair(K key, V value)
        {
            if (key == null)
            {
                throw new ArgumentException("Key cannot be null");
            }

            _key = key;
            _value = value;
        }

        public virtual V GetValue()
        {
            return _value;
        }

        public virtual void SetValue(V value)
        {
            _value = value;
        }

        public virtual K GetKey()
        {
            return _key;
        }
    }
}
