using System;
using System.Numerics;
using System.Text;

namespace CymeNia.UDF.Databinding.SerializedData
{
    /// <summary>
    /// A number written in the symbols of a base sequence: "0123456789" counts 0, 1, … 9, 10;
    /// "0123456789ABCDEF" is hexadecimal. A sequence that does not start with '0' has no zero
    /// digit and counts like spreadsheet columns: with "A…Z", A is 1, Z is 26 and AA is 27.
    /// </summary>
    internal class NumericValue
    {
        private readonly string _baseSequence;
        private readonly bool _hasZero;
        private BigInteger _value;

        public NumericValue(string value, string baseSequence)
        {
            if (!StringMath.IsValidBase(baseSequence))
                throw new InvalidBaseSequenceException(baseSequence);
            if (value == null)
                throw new ArgumentNullException("value");

            _baseSequence = baseSequence;
            _hasZero = baseSequence[0] == '0';

            int notationBase = baseSequence.Length;
            BigInteger result = BigInteger.Zero;
            foreach (char symbol in value)
            {
                int index = baseSequence.IndexOf(symbol);
                if (index < 0)
                    throw new InvalidArgumentException(value, baseSequence);

                result = result * notationBase + (_hasZero ? index : index + 1);
            }

            _value = result;
        }

        public void Add(int increment)
        {
            _value += increment;
        }

        /// <summary>
        /// Wraps the value around into the range from <paramref name="minValue"/> to
        /// <paramref name="maxValue"/>, both included, and returns how many times it went around.
        /// With 1 to 9, the value 11 becomes 2 and 1 is returned; 0 becomes 9 and 1 is returned.
        /// </summary>
        public int TrimToRange(NumericValue minValue, NumericValue maxValue)
        {
            BigInteger min = BigInteger.Min(minValue._value, maxValue._value);
            BigInteger max = BigInteger.Max(minValue._value, maxValue._value);
            BigInteger range = max - min + 1;

            BigInteger offset = _value - min;
            BigInteger turns = BigInteger.DivRem(offset, range, out BigInteger remainder);
            if (remainder < 0)
            {
                remainder += range;
                turns -= 1;
            }

            _value = min + remainder;
            return (int)BigInteger.Abs(turns);
        }

        public string GetStringValue()
        {
            if (_value < 0)
                throw new NegativeResultException();

            int notationBase = _baseSequence.Length;
            var builder = new StringBuilder();
            BigInteger value = _value;

            if (_hasZero)
            {
                do
                {
                    builder.Insert(0, _baseSequence[(int)(value % notationBase)]);
                    value /= notationBase;
                }
                while (value > 0);
            }
            else
            {
                while (value > 0)
                {
                    value -= 1;
                    builder.Insert(0, _baseSequence[(int)(value % notationBase)]);
                    value /= notationBase;
                }
            }

            return builder.ToString();
        }

        public static int Compare(NumericValue first, NumericValue second)
        {
            if (first._baseSequence != second._baseSequence)
                throw new DifferentNotationsException();

            return first._value.CompareTo(second._value);
        }
    }
}
