using System;
using System.Collections.Generic;
using PE.BarcodeLibrary.Encoders;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using System.Linq;
using CymeNia.Logging;
using CymeNia.UDF;
using Sharpen;

namespace PE.BarcodeLibrary.Encoders
{
   /// <summary>
   ///   Barcode class.
   /// </summary>
   public abstract class Encoder
   {
      /// <summary>
      /// Calculate the encode barcode model.
      /// </summary>
      /// <param name="input">Input.</param>
      /// <param name="algorithm">Check digit algorithm.</param>
      /// <returns>Encoded data in BarcodeModel object.</returns>
      internal abstract BarcodeModel Encode(String input, CheckDigitAlgorithmHandle algorithm);

      /// <summary>
      /// Check if specified data can be encoded and remove optional data.
      /// </summary>
      /// <param name="input">Input data to validate</param>
      /// <returns>Validated data.</returns>
      internal abstract String Validate(String input);

      /// <summary>
      /// Default check digit algorithm.
      /// </summary>
      private readonly CheckDigitAlgorithm _defaultAlgorithm;

      /// <summary>
      /// Enumeration of supported algorithms.
      /// </summary>
      private readonly IEnumerable<CheckDigitAlgorithm> _supportedAlgorithms;

      /// <summary>
      /// The supported list is stored without copying, and Encode calls Contains on it every time,
      /// so it must stay non-null and readable for the life of the encoder.
      /// </summary>
      protected internal Encoder(CheckDigitAlgorithm defaultAlgorithm, IEnumerable<CheckDigitAlgorithm> supportedAlgorithms)
      {
         _defaultAlgorithm = defaultAlgorithm;
         _supportedAlgorithms = supportedAlgorithms;
      }

      /// <summary>
      /// The supported algorithms listed one by one.
      /// </summary>
      protected internal Encoder(CheckDigitAlgorithm defaultAlgorithm, params CheckDigitAlgorithm[] supportedAlgorithms)
         : this(defaultAlgorithm, (IEnumerable<CheckDigitAlgorithm>)supportedAlgorithms)
      {
      }

      /// <summary>
      /// The default barcode check digit algorithm.
      /// </summary>
      /// <returns>Default check digit algoritms.</returns>
      public virtual CheckDigitAlgorithm GetDefaultAlgorithm()
      {
         return _defaultAlgorithm;
      }

      /// <summary>
      /// The barcode supported check digit algoritms.
      /// </summary>
      /// <returns>Enumerable of supported check digit algoritms.</returns>
      public IEnumerable<CheckDigitAlgorithm> SupportedAlgorithms => _supportedAlgorithms;

      /// <summary>
      /// Get Barcode model from the input.
      /// </summary>
      /// <param name="input">Data to encode.</param>
      /// <returns>Encoded data in BarcodeModel object.</returns>
      /// <exception cref="ArgumentException">If input is not valid to use.</exception>
      public virtual BarcodeModel Encode(String input)
      {
         return Encode(input, CheckDigitAlgorithm.Default);
      }

      /// <summary>
      /// Get barcode model from the input following the specified check digit algorithm.
      /// </summary>
      /// <param name="input">Data to encode.</param>
      /// <param name="algorithm">algorithm to use for the check digit calculation.</param>
      /// <returns></returns>
      /// <exception cref="ArgumentException">If input is not valid to use.</exception>
      /// <exception cref="ArgumentNullException">If algorithm is null.</exception>
      public virtual BarcodeModel Encode(String input, CheckDigitAlgorithm algorithm)
      {
         // The input is validated before the algorithm is checked, so bad input is reported even
         // when the algorithm is also undefined.
         var validInput = Validate(input);

         // This rejects enum values outside the defined set, such as a cast integer. The exception
         // type is ArgumentNullException, not ArgumentException.
         if (!Enum.IsDefined(typeof(CheckDigitAlgorithm), algorithm))
         {
            throw new ArgumentNullException(nameof(algorithm), "Check digit algorithm not defined");
         }

         CheckDigitAlgorithmHandle handler = null;

         //check if a specific algoritm is supported by the barcode
         var algo = CheckDigitAlgorithm.Default;
         // An explicit algorithm always overrides the encoder default. Default is replaced by the
         // encoder's own default only when the encoder does not list Default as supported.
         if (algorithm != CheckDigitAlgorithm.Default)
         {
            algo = algorithm;
         }
         else if (!_supportedAlgorithms.Contains(CheckDigitAlgorithm.Default))
         {
            algo = _defaultAlgorithm;
         }

         // A null handler tells the concrete encoder to use its built-in check digit handling.
         if (algo != CheckDigitAlgorithm.Default)
         {
            if (!_supportedAlgorithms.Contains(algo))
            {
               // This also fires when the encoder's own default algorithm is missing from its
               // supported list.
               throw new ArgumentException("Check digit algorithm not supported");
            }
            // The indexer throws if the algorithm has no registered handler.
            handler = CheckDigitAlgorithmCollection.Enumerator[algo];
         }

         return Encode(validInput, handler);
      }

      private double _density = 0.001;

      /// <summary>Returns density value for barcode.</summary>
      public virtual double GetDensity() => _density;

      /// <summary>Set density value for barcode.</summary>
      public virtual void SetDensity(double density) => _density = density;
   }

   /// <summary>
   /// Barcode Extensions
   /// </summary>
   public static class Extensions
   {
      /// <summary>
      /// Enumeration of escape sequences to consider.
      /// </summary>
      public static readonly LinkedHashMap < string, string > EscapeSequenceDictionary;

      /// <summary>
      /// Static constructor.
      /// </summary>
      static Extensions()
      {
         // Entries are replaced in insertion order, so the order here matters. The brace-delimited
         // keys do not overlap, and {STARTA} is not touched by {START} because it lacks the
         // closing brace straight after START.
         EscapeSequenceDictionary = new LinkedHashMap < string, string >();
         EscapeSequenceDictionary.Put("{NUL}", ((char)0).ToString());
         EscapeSequenceDictionary.Put("{SOH}", ((char)1).ToString());
         EscapeSequenceDictionary.Put("{STX}", ((char)2).ToString());
         EscapeSequenceDictionary.Put("{ETX}", ((char)3).ToString());
         EscapeSequenceDictionary.Put("{EOT}", ((char)4).ToString());
         EscapeSequenceDictionary.Put("{ENQ}", ((char)5).ToString());
         EscapeSequenceDictionary.Put("{ACK}", ((char)6).ToString());
         EscapeSequenceDictionary.Put("{BEL}", ((char)7).ToString());
         EscapeSequenceDictionary.Put("{BS}", ((char)8).ToString());
         EscapeSequenceDictionary.Put("{HT}", ((char)9).ToString());
         EscapeSequenceDictionary.Put("{LF}", ((char)10).ToString());
         EscapeSequenceDictionary.Put("{VT}", ((char)11).ToString());
         EscapeSequenceDictionary.Put("{FF}", ((char)12).ToString());
         EscapeSequenceDictionary.Put("{CR}", ((char)13).ToString());
         EscapeSequenceDictionary.Put("{SO}", ((char)14).ToString());
         EscapeSequenceDictionary.Put("{SI}", ((char)15).ToString());
         EscapeSequenceDictionary.Put("{DLE}", ((char)16).ToString());
         EscapeSequenceDictionary.Put("{DC1}", ((char)17).ToString());
         EscapeSequenceDictionary.Put("{DC2}", ((char)18).ToString());
         EscapeSequenceDictionary.Put("{DC3}", ((char)19).ToString());
         EscapeSequenceDictionary.Put("{DC4}", ((char)20).ToString());
         EscapeSequenceDictionary.Put("{NAK}", ((char)21).ToString());
         EscapeSequenceDictionary.Put("{SYN}", ((char)22).ToString());
         EscapeSequenceDictionary.Put("{ETB}", ((char)23).ToString());
         EscapeSequenceDictionary.Put("{CAN}", ((char)24).ToString());
         EscapeSequenceDictionary.Put("{EM}", ((char)25).ToString());
         EscapeSequenceDictionary.Put("{SUB}", ((char)26).ToString());
         EscapeSequenceDictionary.Put("{ESC}", ((char)27).ToString());
         EscapeSequenceDictionary.Put("{FS}", ((char)28).ToString());
         EscapeSequenceDictionary.Put("{GS}", ((char)29).ToString());
         EscapeSequenceDictionary.Put("{RS}", ((char)30).ToString());
         EscapeSequenceDictionary.Put("{US}", ((char)31).ToString());
         EscapeSequenceDictionary.Put("{DEL}", ((char)127).ToString());

         // Values from 0xFF00 upward stand in for non-character symbols such as shifts and
         // function codes, keeping them apart from the ASCII control range.
         EscapeSequenceDictionary.Put("{SHIFT}", ((char)0xFF00).ToString());

         EscapeSequenceDictionary.Put("{FNC1}", ((char)0xFF01).ToString());
         EscapeSequenceDictionary.Put("{FNC2}", ((char)0xFF02).ToString());
         EscapeSequenceDictionary.Put("{FNC3}", ((char)0xFF03).ToString());
         EscapeSequenceDictionary.Put("{FNC4}", ((char)0xFF04).ToString());

         EscapeSequenceDictionary.Put("{START}", ((char)0xFF98).ToString());
         EscapeSequenceDictionary.Put("{STOP}", ((char)0xFF99).ToString());

         EscapeSequenceDictionary.Put("{STARTA}", ((char)0xFF05).ToString());
         EscapeSequenceDictionary.Put("{STARTB}", ((char)0xFF06).ToString());
         EscapeSequenceDictionary.Put("{STARTC}", ((char)0xFF07).ToString());

         EscapeSequenceDictionary.Put("{SWITCHA}", ((char)0xFF08).ToString());
         EscapeSequenceDictionary.Put("{SWITCHB}", ((char)0xFF09).ToString());
         EscapeSequenceDictionary.Put("{SWITCHC}", ((char)0xFF0A).ToString());
      }

      /// <summary>
      /// Throws <see cref="ArgumentNullException"/> if input is null or <see cref="ArgumentException"/> if input is an empty string.
      /// </summary>
      /// <param name="input">Input to check if is null or empty.</param>
      /// <exception cref="ArgumentNullException">When input is null.</exception>
      /// <exception cref="ArgumentException">When input is an empty string.</exception>
      public static void NullOrEmpty(this string input)
      {
         if (input == null)
            throw new ArgumentNullException(nameof(input));

         if (input.Length == 0)
            throw new ArgumentException("Input must be not empty.", nameof(input));
      }

      /// <summary>
      /// Replace all escape sequences ({XXX}) inside the specified string.
      /// </summary>
      /// <param name="input">String to use.</param>
      /// <returns>String without escape sequences.</returns>
      public static string ReplaceEscapeSequences(this string input)
      {
         var output = new System.Text.StringBuilder(input);

         foreach (var entry in EscapeSequenceDictionary)
         {
            // Every occurrence is replaced. Unknown brace text is left unchanged.
            output.Replace(entry.Key, entry.Value);
         }

         return output.ToString();
      }

      /// <summary>
      /// Remove all escape sequences ({XXX}) inside the specified string.
      /// </summary>
      /// <param name="input">String to use.</param>
      /// <returns>String without escape sequences.</returns>
      public static string RemoveEscapeSequences(this string input)
      {
         var output = new System.Text.StringBuilder(input);

         foreach (var entry in EscapeSequenceDictionary)
         {
            // This removes the replaced characters, not the brace sequences. For example,
            // "A{FNC1}" must be expanded first to become "A".
            output.Replace(entry.Value, string.Empty);
         }
         return output.ToString();
      }

      /// <summary>
      ///   Reverse a bit array.
      /// </summary>
      /// <param name="input">The <see cref="BitArray" />  object to be reversed.</param>
      /// <returns>Reversed <see cref="BitArray" /></returns>
      public static System.Collections.BitArray Reverse(this System.Collections.BitArray input)
      {
         // Bit i of the result is bit Length-1-i of the input. For example, 1100 becomes 0011.
         var reversed = new System.Collections.BitArray(input.Length);

         for (int i = 0; i < input.Length; i++)
         {
            reversed.Set(i, input.Get(input.Length - i - 1));
         }

         return reversed;
      }

      /// <summary>
      /// Converts an integer to a bit array.
      /// </summary>
      /// <param name="input">Array to be transformed</param>
      /// <param name="value">Value to store into the array</param>
      /// <param name="bytesCount">The lenth of the bit array</param>
      /// <returns>Bit Array with input value</returns>
      public static System.Collections.BitArray FromUint(this System.Collections.BitArray input, int value, int bytesCount)
      {
         // The receiver is ignored and a new array is returned. Despite its name, bytesCount is a
         // bit count. Bit i is value's bit i, least significant first, so 5 with a count of 4
         // gives 1,0,1,0.
         input = new System.Collections.BitArray(bytesCount);
         for (int i = 0; i < input.Length; i++)
         {
            input.Set(i, (value & (1 << i)) != 0);
         }
         return input;
      }

      /// <summary>
      /// Converts a string of digits to a byte array.
      /// </summary>
      /// <param name="input">String to be transformed</param>
      /// <returns>Byte array</returns>
      public static byte[] ToByteArray(this string input)
      {
         // Throws for null or empty input before the regex runs.
         NullOrEmpty(input);
            //if search string contains none digit throw ArgumentException
            if (!System.Text.RegularExpressions.Regex.IsMatch(input, "^\\d+$"))
               throw new ArgumentException("Input string contains invalid symbol(s)", nameof(input));
            // In .NET, \d also matches Unicode decimal digits such as Arabic-Indic digits.
            // GetDigitValue maps these to 0-9 as well, so "١٢" gives the bytes {1, 2}.
            var length = 0;            
            var invalid = 0;
            for (var i = 0; i < input.Length; i++)
               if (System.Globalization.CharUnicodeInfo.GetDigitValue(input, i) > 9)
                  length++;
            // The output has one byte per character with a digit value below 10. Any other
            // character is skipped, and invalid tracks how far the write index lags behind.
            var output = new byte[input.Length - length];
            for (var i = 0; i < input.Length; i++)
            {
               var inchar = System.Globalization.CharUnicodeInfo.GetDigitValue(input, i);
               if (inchar < 10)
                  output[i - invalid] = (byte)inchar;
               else invalid++;
            }
            return output;
      }
   }
}
