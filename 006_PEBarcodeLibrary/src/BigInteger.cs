/*
 * Unsigned arbitrary-size integer stored as 32-bit limbs, least significant first. It supports
 * add, subtract, multiply, remainder and division by a 32-bit value, decimal parsing and
 * big-endian byte output. Each operator builds a new instance, and no member changes a value's
 * limbs after construction. Results are not trimmed, apart from one top zero limb that
 * multiplication drops, so a value can carry more limbs than it needs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PE.BarcodeLibrary
{
    class BigInteger
    {
        private readonly uint[] data;

        internal BigInteger(IEnumerable<uint> data)
        {
            // Takes the limbs as given, least significant first, without trimming high zero limbs.
            this.data = data.ToArray();
        }

        public BigInteger(ulong value)
        {
            // Zero becomes a single zero limb; a value above 32 bits gets a second limb, so 2^32
            // gives {0, 1}.
            if (value == 0UL)
            {
                data = new uint[1];
            }
            else
            {
                uint high = (uint)(value >> 32);
                if (high == 0)
                {
                    data = new[] { (uint)value };
                }
                else
                {
                    data = new[] { (uint)value, (uint)(value >> 32) };
                }
            }
        }

        public static BigInteger operator +(BigInteger x, BigInteger y)
        {
            var newData = new List<uint>();
            uint carryOut = 0;

            for (var i = 0; i < Math.Max(x.data.Length, y.data.Length); i++)
            {
                var x1 = (ulong)(i < x.data.Length ? x.data[i] : 0);
                var y1 = (ulong)(i < y.data.Length ? y.data[i] : 0);
                // Each limb sum is at most 2·(2^32−1)+1, so it fits in a ulong and the carry is 0
                // or 1; 0xFFFFFFFF + 1 gives {0, 1}.
                ulong result = x1 + y1 + carryOut;
                carryOut = (uint)(result >> 32);
                newData.Add((uint)result);
            }

            if (carryOut != 0)
            {
                newData.Add(carryOut);
            }  

            return new BigInteger(newData);
        }

        public static BigInteger operator -(BigInteger x, BigInteger y)
        {
            if (x.data.Length < y.data.Length)
            {
                throw new ArgumentException("y value is out of range");
            }

            if (x.data.Length == y.data.Length)
            {
                // With equal limb counts the limbs are compared from the top down; equal values
                // fall through and give an all-zero result of the same width.
                for (var i = x.data.Length - 1; i >= 0; i--)
                {
                    if (x.data[i] > y.data[i]) break;
                    if (x.data[i] < y.data[i]) throw new ArgumentException("y value is out of range");
                }
            }
                    
            var newData = new List<uint>();
            uint borrowOut = 0;
            long result = 0L;

            for (var i = 0; i < x.data.Length; i++)
            {
                long tmp = (long)x.data[i];
                long y1 = (i < y.data.Length ? (long)y.data[i] : 0);
                result = tmp - y1 - borrowOut;
                // A negative limb borrows 2^32 from the next one, so 0 − 1 becomes 0xFFFFFFFF with
                // borrow 1.
                if (result < 0)
                {
                    result += (long)uint.MaxValue + 1;
                    borrowOut = 1;
                }
                else
                {
                    borrowOut = 0;
                }
                newData.Add((uint)result);
            }
            return new BigInteger(newData);
        }

        public static uint operator %(BigInteger x, uint y)
        {
            ulong rem = 0;

            // Long division from the top limb: the remainder shifted up 32 bits plus the next limb
            // stays below y·2^32, so it fits a ulong. A y of zero throws DivideByZeroException.
            for (var i = x.data.Length - 1; i >= 0; i--)
            {
                ulong temp = (ulong)x.data[i] + (rem << 32);
                rem = temp % y;
            }

            return (uint)rem;
        }

        public static BigInteger operator *(BigInteger x, BigInteger y)
        {
            var newData = new List<uint>(new uint[x.data.Length + y.data.Length]);
            uint rem = 0;

            for (var i = 0; i < x.data.Length; i++)
            {
                var x1 = (ulong)x.data[i];
                rem = 0;

                for (int j = 0; j < y.data.Length; j++)
                {
                    var y1 = (ulong)y.data[j];

                    // (2^32−1)^2 plus two values below 2^32 is at most 2^64−1, so r cannot
                    // overflow.
                    ulong r = (x1 * y1) + newData[i + j] + rem;
                    rem = (uint)(r >> 32);
                    newData[i + j] = (uint)r;
                }

                newData[i + y.data.Length] = rem;
            }

            // Only one top zero limb is removed: {0,1}·{0,1} fills {0,0,1,0} and ends as {0,0,1}.
            if (newData.Count > 1 && newData[newData.Count - 1] == 0)
            {
                newData.RemoveAt(newData.Count - 1);
            }

            return new BigInteger(newData);
        }

        public static implicit operator BigInteger(ulong value)
        {
            return new BigInteger(value);
        }

        public static explicit operator uint(BigInteger value)
        {
            // Only the low limb is returned; higher bits are dropped.
            return value.data[0];
        }

        public static BigInteger Parse(string data)
        {
            BigInteger value = new BigInteger(0UL);
            int l = 9;

            // Reads up to nine digits at a time, which always fits an Int32, and multiplies the
            // total by 10 to the chunk length, so "1234567890" is 123456789·10 + 0. Empty input
            // gives zero, and text that Convert.ToInt32 rejects throws.
            for (int i = 0; i < data.Length; i += 9)
            {
                if (data.Length - i < 9) l = data.Length - i;
                UInt32 u = (UInt32)Convert.ToInt32(data.Substring(i, l), CultureInfo.CurrentCulture);
                value = (value * (BigInteger)((UInt64)Math.Pow(10, l))) + (BigInteger)u;
            }

            return value;
        }

        public List<byte> ToByteArray()
        {
            var result = new List<byte>();

            // Four bytes per limb, most significant first, leading zero bytes included: 0x0102
            // gives {0, 0, 1, 2}.
            for (var i = data.Length - 1; i >= 0; i--)
            {
                for (var j = 3; j >= 0; j--)
                {
                    result.Add((byte)(data[i] >> (8 * j)));
                }
            }

            return result;
        }

        public BigInteger DivRem(uint x, out uint rem)
        {
            ulong crem = 0;
            var result = new List<uint>();

            for (var i = data.Length - 1; i >= 0; i--)
            {
                ulong temp = (ulong)data[i] + (crem << 32);
                crem = temp % x;
                // Inserting at the front keeps the quotient least significant first, with as many
                // limbs as this value; {5} divided by 2 gives {2} with rem 1.
                result.Insert(0, (uint)(temp / x));
            }

            rem = (uint)crem;

            return new BigInteger(result);
        }
    }
}
