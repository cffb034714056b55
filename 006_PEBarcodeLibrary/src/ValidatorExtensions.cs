/*
 * Guard extensions that return nothing and throw when a string fails a check: null or empty, any
 * character above code 127, or length beyond a limit. CheckForNonASCII and LengthLessThan expect a
 * non-null string. LengthLessThan accepts a string exactly at the limit, so 4296 allows 4296
 * characters.
 */
using System;
using System.Linq;
using System.Security;

namespace PE.BarcodeLibrary
{
    public static class ValidatorExtensions
    {
        public static void NullOrEmpty(this string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            if (input.Length == 0)
            {
                throw new ArgumentException("input must not be empty.");
            }
        }

        public static void CheckForNonASCII(this string value)
        {
            if (value.ToCharArray().Any(character => Convert.ToInt32(character) > 127))
            {
                throw new ArgumentException("input contains invalid symbol");
            }
        }

        public static void LengthLessThan(this string input, int length)
        {
            if (input.Length > length)
            {
                throw new ArgumentException("input too long");
            }
        }
    }
}
