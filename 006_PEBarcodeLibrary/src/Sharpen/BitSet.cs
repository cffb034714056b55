using System.Collections;

namespace Sharpen
{
    /// <summary>A vector of bits, all clear at first, indexed from 0.
    ///     </summary>
    public class BitSet
    {
        private BitArray bits;

        public BitSet() : this(64)
        {
        }

        public BitSet(int nbits)
        {
            bits = new BitArray(nbits);
        }

        /// <summary>Sets the bit at <paramref name="index"/>; the set grows to hold it.
        ///     </summary>
        public void Set(int index, bool value)
        {
            if (index >= bits.Length)
                bits.Length = index + 1;
            bits.Set(index, value);
        }

        public void Set(int index)
        {
            Set(index, true);
        }

        /// <returns>The bit at <paramref name="index"/>; bits past the end are clear.
        ///     </returns>
        public bool Get(int index)
        {
            return index < bits.Length && bits.Get(index);
        }
    }
}
