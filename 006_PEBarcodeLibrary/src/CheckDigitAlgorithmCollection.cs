/*
 * Maps each check-digit algorithm choice to a delegate that computes its check characters. The
 * static methods take the data and return the check characters as a string. One shared instance is
 * built when the type is first used and is reached through Enumerator; callers look up a delegate
 * by indexer and invoke it. The two-character variants chain two passes, feeding the first result
 * into the second, and MOD10103 builds on MOD10 and MOD103.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using PE.BarcodeLibrary.Encoders;

namespace PE.BarcodeLibrary
{
    sealed class CheckDigitAlgorithmCollection : IEnumerable<KeyValuePair<CymeNia.UDF.CheckDigitAlgorithm, CheckDigitAlgorithmHandle>>
    {
        Dictionary<CymeNia.UDF.CheckDigitAlgorithm, CheckDigitAlgorithmHandle> dictionary = new Dictionary<CymeNia.UDF.CheckDigitAlgorithm, CheckDigitAlgorithmHandle>();

        private CheckDigitAlgorithmCollection()
        {
            // None maps to null, so callers must check the result before invoking it. An enum
            // value with no entry makes the indexer throw KeyNotFoundException.
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.None, null);
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.MOD10, new CheckDigitAlgorithmHandle(MOD10));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.MOD103, new CheckDigitAlgorithmHandle(MOD103));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.MOD10103, new CheckDigitAlgorithmHandle(MOD10103));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.MOD11, new CheckDigitAlgorithmHandle(MOD11));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.MOD11IBM, new CheckDigitAlgorithmHandle(MOD11IBM));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.MOD10IBM, new CheckDigitAlgorithmHandle(MOD10IBM));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.MOD10Pattern212, new CheckDigitAlgorithmHandle(MOD10_212));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.BIMOD10IBM, new CheckDigitAlgorithmHandle(BIMOD10IBM));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.BIMOD11, new CheckDigitAlgorithmHandle(BIMOD11));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.MOD1110IBM, new CheckDigitAlgorithmHandle(MOD1110IBM));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.MOD43, new CheckDigitAlgorithmHandle(MOD43));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.MOD47, new CheckDigitAlgorithmHandle(MOD47));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.BIMOD47, new CheckDigitAlgorithmHandle(BIMOD47));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.POSTNET, new CheckDigitAlgorithmHandle(POSTNET));
            dictionary.Add(CymeNia.UDF.CheckDigitAlgorithm.CodablockF, new CheckDigitAlgorithmHandle(CodablockF));
        }

        static CheckDigitAlgorithmCollection instance = new CheckDigitAlgorithmCollection();
        
        public static CheckDigitAlgorithmCollection Enumerator
        {
            get { return instance; }
        }

        public IEnumerator<KeyValuePair<CymeNia.UDF.CheckDigitAlgorithm, CheckDigitAlgorithmHandle>> GetEnumerator()
        {
            return dictionary.GetEnumerator() as IEnumerator<KeyValuePair<CymeNia.UDF.CheckDigitAlgorithm, CheckDigitAlgorithmHandle>>;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return dictionary.GetEnumerator() as IEnumerator;
        }

        public CheckDigitAlgorithmHandle this[CymeNia.UDF.CheckDigitAlgorithm index]
        {
            get
            {
                return dictionary[index];
            }
        }

        internal static readonly string MOD43Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
        /// <summary>
        /// Four characters are added after the 43, so they take values 43 to 46 and the table has
        /// 47 entries.
        /// </summary>
        internal static readonly string MOD47Chars = MOD43Chars + "\x000B\x000C\x000D\x000E";
        /// <summary>
        /// Code 11's characters, each at the index of its value.
        /// </summary>
        internal static readonly string MOD11Chars = "0123456789-";

        public static string MOD10(string input)
        {
            // Weights alternate 3 and 1, because 1 ^ 2 is 3 and 3 ^ 2 is 1. The first weight is 3
            // for an odd input length and 1 for an even one. A sum of 37 gives 3, and a sum of 40
            // gives 0.
            int weight = ((input.Length % 2) == 0) ? 1 : 3;
            int result = 0;
            foreach (byte value in input.ToByteArray())
            {
                result += value * weight;
                weight ^= 2;                
            }
            result = (10 - (result % 10)) % 10;
            return result.ToString(CultureInfo.InvariantCulture);
        }
        public static string MOD10_212(string input)
        {
            int weight = 2 ;
            int result = 0;
            foreach (byte value in input.ToByteArray())
            {
                var product = value * weight;
                // The digits of each product are added, so 7·2 = 14 counts as 1 + 4 = 5; weights
                // run 2, 1, 2, … from the left.
                result += product / 10 + product % 10;
                weight = weight == 2 ? 1 : 2;
            }
            result = result % 10 == 0 ? 0 : (10 - (result % 10)) % 10;
            return result.ToString(CultureInfo.InvariantCulture);
        }

        public static string MOD10IBM(string input)
        {
            int result = 0;
            byte[] values = input.ToByteArray();
            for (int i = input.Length - 1; i >= 0; i--)
            {
                // For i = Length−1 the test gives 2, which is even, so the rightmost value is
                // doubled and so is every second value to its left. A doubled value has its digits
                // added, so 8 becomes 16, then 7.
                if ((input.Length - i + 1) % 2 == 0)
                {
                    result += values[i] * 2 / 10 + (values[i] * 2) % 10;

                }
                else
                {
                    result += values[i];
                }
            }
            uint check = (result % 10) == 0 ? 0U : (uint)(10 - (result % 10));
            return check.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Code 11's C check character: weights 1 to 10 from the right, then again from 1.
        /// </summary>
        public static string MOD11(string input)
        {
            return MOD11WithMaxWeight(input, 10);
        }

        /// <summary>
        /// Code 11's characters by value, the '-' counting 10, so a check worth 10 is written '-'.
        /// Any character outside them throws.
        /// </summary>
        private static string MOD11WithMaxWeight(string input, int maxWeight)
        {
            int weight = 1;
            int result = 0;
            for (int i = input.Length - 1; i >= 0; i--)
            {
                // For "12" the sum is 2·1 + 1·2 = 4, giving '4'.
                int value = MOD11Chars.IndexOf(input[i]);
                if (value < 0)
                    throw new ArgumentException("Input is invalid");
                result += weight * value;
                weight = (weight == maxWeight) ? 1 : weight + 1;
            }
            return MOD11Chars[result % 11].ToString(CultureInfo.InvariantCulture);
        }

        public static string MOD11IBM(string input)
        {
            int[] weights = new int[6] { 2, 3, 4, 5, 6, 7 };
            int result = 0;
            byte[] values = input.ToByteArray();
            for (int i = input.Length - 1; i >= 0; i--)
            {
                // Weights 2 to 7 repeat, starting at the rightmost value and moving left.
                var weight = weights[((input.Length - 1) - i) % 6];
                result = result + (int)values[i] * weight;
            }
            result = (11 - (result % 11)) % 11;
            // A check worth 10 yields an empty string, so no digit is returned: a sum of 1 gives
            // (11−1)%11 = 10.
            return ((result == 10) ? "" : result.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Code 11's C and K check characters: K is computed over the input with C appended, so it
        /// also covers C, with weights 1 to 9.
        /// </summary>
        public static string BIMOD11(string input)
        {
            string first = MOD11(input);
            string second = MOD11WithMaxWeight(input + first, 9);
            return first + second;
        }

        public static string BIMOD10IBM(string input)
        {
            // The second digit is computed over the data with the first appended, so it also
            // covers the first.
            string first = MOD10IBM(input);
            string second = MOD10IBM(input + first);
            return first + second;
        }

        public static string MOD1110IBM(string input)
        {
            // If MOD11IBM returns an empty string, the MOD10IBM digit covers the input alone and
            // the result is one character.
            string first = MOD11IBM(input);
            string second = MOD10IBM(input + first);
            return first + second;
        }

        public static string MOD43(string input)
        {
            // Upper-casing first lets lower-case letters count as their capitals; any other
            // character outside the table throws. "AB" sums 10 + 11 = 21, giving 'L'.
            input = input.ToUpper(CultureInfo.InvariantCulture);
            int result = 0;
            foreach (char value in input)
            {
                int index = MOD43Chars.IndexOf(value);
                if (index >= 0)
                {
                    result += index;
                }
                else throw new ArgumentException("Input is invaid");
            }
            result = result % 43;
            return (MOD43Chars[result]).ToString(CultureInfo.InvariantCulture);
        }

        public static string MOD47(string input)
        {
            return MOD47WithMaxWeight(input, 20);
        }

        public static string MOD47WithMaxWeight(string input, int maxWeight)
        {
            input = input.ToUpper(CultureInfo.InvariantCulture);
            var result = 0;
            var weight = 1;
            for (int i = input.Length - 1; i >= 0; i--)
            {
                var value = MOD47Chars.IndexOf(input[i]);

                if (value >= 0)
                {
                    result += (int)value * weight;
                    // Weights climb from 1 at the rightmost character up to maxWeight, then
                    // restart at 1.
                    weight = ((weight + 1) > maxWeight) ? 1 : ++weight;
                }
                else throw new ArgumentException("Input is invaid");
            }
            result = result % 47;
            return MOD47Chars[result].ToString(CultureInfo.InvariantCulture);
        }

        public static string BIMOD47(string input)
        {
            string first = MOD47WithMaxWeight(input, 20);
            // The second character runs over the data plus the first, with weights capped at 15
            // instead of 20.
            string second = MOD47WithMaxWeight(input + first, 15);
            return first + second;
        }

        public static string POSTNET(string input)
        {
            var result = 0;
            foreach (var value in input.ToByteArray())
            {
                result += value;
            }
            // A sum of 23 gives 7; a sum ending in 0 gives 0.
            result = 10 - (result % 10);
            if (result == 10)
            {
                result = 0;
            }
            return result.ToString(CultureInfo.InvariantCulture);
        }

        public static string MOD103(string input)
        {
            // Works on raw character codes. The first character counts once and each later one is
            // multiplied by its index. The result is the character whose code is the sum mod 103,
            // so codes {5, 1, 2} give 5 + 1 + 4 = 10. Empty input throws.
            int result = input[0];

            for (var i = 1; i < input.Length; i++)
            {
                int charValue = input[i];
                result += charValue * i;
            }
            result = result % 103;
            return ((char)result).ToString(CultureInfo.InvariantCulture);
        }

        public static string MOD10103(string input)
        {
            var result = "";
            var encodedResult = "";
            var character = input[0];
            int fncPos, astPos;
            // pos starts at 2 and is never reset, so each pass resumes where the previous scan
            // stopped.
            var pos = 2;
            var encodedPos = 0;

            while (true)
            {
                fncPos = input.IndexOf("\u0098");
                if (-1 != fncPos)
                    input = input.Substring(0, fncPos) + input.Substring(fncPos + 1);

                astPos = input.IndexOf("\u0099");
                // With no marker, only characters after the starting position contribute.
                if (fncPos == -1) fncPos = pos + 1;
                if (astPos == -1) astPos = input.Length;

                // The first character picks the starting mode: 'c' or any unlisted character gives
                // 'i', 'd' gives 'h', and 'e' gives 'g'. The same letters inside the scanned range
                // switch the mode.
                switch (input[0])
                {
                    case 'c':
                        character = 'i';
                        break;
                    case 'd':
                        character = 'h';
                        break;
                    case 'e':
                        character = 'g';
                        break;
                    default:
                        character = 'i';
                        break;
                }

                result = "";
                while (pos < astPos)
                {
                    if (input[pos] == 'c' && character != 'i')
                    {
                        character = 'i';
                    }
                    else if (input[pos] == 'd' && character != 'h')
                    {
                        character = 'h';
                    }
                    else if (input[pos] == 'e' && character != 'g')
                    {
                        character = 'g';
                    }
                    else
                    {
                        if (pos >= fncPos)
                        {
                            switch (character)
                            {
                                case ('g'): 
                                case ('h'): 
                                    {
                                        // In 'g' and 'h' mode, codes 16 to 25 become '0' to '9' by
                                        // adding 32, and other codes add nothing. In 'i' mode each
                                        // code is written as at least two decimal digits, so code
                                        // 5 gives "05".
                                        if ((input[pos] >= 16) && (input[pos] <= 25))
                                        { 
                                            result = result + (char)(input[pos] + 32);
                                        }
                                        break;
                                    }
                                case ('i'): 
                                    {
                                        result = result + ((int)input[pos]).ToString("D2");
                                        break;
                                    }
                            }
                        }
                    }
                    pos++;
                }

                // The MOD10 digit is shifted down by 32, so '0' becomes code 16; an empty digit
                // string gives code 16 directly.
                encodedResult = encodedResult + ((result != "") ? (char)(MOD10(result)[0] - 32) : '\x0010');

                if (input.IndexOf("\u0099") != -1)
                {
                    input = input.Substring(1, input.IndexOf('\u0099') - 1) + encodedResult[encodedPos] + input.Substring(input.IndexOf('\u0099') + 1); 
                }
                else
                {
                    input = input + encodedResult[encodedPos];
                }
                encodedPos++;
                if (input.IndexOf("\u0098") == -1)
                {
                    break;
                }
            }
            return encodedResult + MOD103(input);
        }

        public static string CodablockF(string input) 
        {
            // Two sums weight each character code, one by its 1-based position and one by its
            // 0-based position. Each sum is taken mod 86 and returned as a character with that
            // code: "AB" gives (65 + 132) % 86 = 25 and 66. The byte cast keeps only the low 8
            // bits of each character.
            long weight1 = 0, weight2 = 0;

            for (var i = 0; i < input.Length; i++)
            {
                var value = (byte)input[i];
                weight1 += value * (i + 1);
                weight2 += value * i;
            }

            weight1 = weight1 % 86;
            weight2 = weight2 % 86;

            return new string(new[] { (char)weight1, (char)weight2 });
        }
    }
}
