/*
 * Describes one character set used to pack a string into bits. GetBytesHandle turns the input into
 * values, and Encode takes them in groups of up to MaxIndex, treating each group as digits in Base
 * with the first value as the lowest digit. Each group becomes a fixed-width field, most
 * significant bit first, whose width BitLengthArray gives by group size, and the fields are joined
 * in order. Validate only matches the input against Pattern.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PE.BarcodeLibrary.TwoDimensional
{
    internal class Charset
    {
        public int Base;
        public int MaxIndex;
        public string Pattern;
        public int[] BitLengthArray;
        public GetBytes GetBytesHandle;
        public BitArray FormatID;
        public delegate byte[] GetBytes(string input);
        internal bool Validate(string input)
        {
            return Regex.IsMatch(input, Pattern);
        }

        internal BitArray Encode(string input)
        {
            var array = GetBytesHandle(input);
            List<BitArray> list = [];
            for (int i = 0; i < array.Length;)
            {
                var underlyingBit = EncodationEquation(array, i, out var readedCount);
                i += readedCount;
                list.Add(underlyingBit);
            }

            return CombineBits(list);
        }

        /// <summary>
        /// Example with Base 10, MaxIndex 3 and values 1, 2, 3: underlying = 1 + 2·10 + 3·100 =
        /// 321, written in BitLengthArray[2] bits. A last group holding one value uses
        /// BitLengthArray[0].
        /// </summary>
        private BitArray EncodationEquation(byte[] array, int startIndex, out int readedCount)
        {
            var underlying = 0;
            readedCount = 0;
            for (int i = 0; i < MaxIndex; i++)
            {
                var value = 0;
                if (array.Length > startIndex + i)
                {
                    value = array[startIndex + i];
                    readedCount++;
                    underlying += value * (int)System.Math.Pow(Base, i);
                }
            }

            var bitLength = BitLengthArray[readedCount - 1];
            var bits = new BitArray(bitLength);
            for (int i = 0; i < bitLength; i++)
                bits.Set(bitLength - i - 1, ((underlying >> i) & 1) != 0);

            return bits;
        }

        /// <summary>
        /// Joins the arrays in list order into one array whose length is the sum of theirs.
        /// </summary>
        internal static BitArray CombineBits(List<BitArray> list)
        {
            var length = 0;
            foreach (var item in list)
                length += item.Length;

            var bits = new BitArray(length);
            var count = 0;
            foreach (var item in list)
                for (int i = 0; i < item.Length; i++)
                    bits.Set(count++, item.Get(i));

            return bits;
        }
    }
}
