/*
 * Turns GS1 text into a Data Matrix barcode. Encode extracts the payload and the requested size
 * and shape, GetGs1CodedString rewrites the separators as the character with code 232, Base256
 * maps each char to a byte, and DataMatrixECC200 returns a flat cell array that is cut into rows.
 * Validate runs the same extraction and rewrite to check length, and caches its last outcome.
 * Initialize, called by the constructor, must run before Base256 can turn text into bytes.
 */
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using System;
using System.Collections;
using System.Collections.Generic;
using CymeNia.UDF;
using PE.BarcodeLibrary.TwoDimensional;
using PE.BarcodeLibrary.TwoDimensional.GS1DataMatrix;
using System.Linq;
using System.Text.RegularExpressions;

namespace PE.BarcodeLibrary.Encoders.TwoDimensional
{
    public sealed class GS1DataMatrixEncoder : TwoDimensionalEncoder
    {
        /// <summary>
        /// Marker accepted in user input as a separator; GetGs1CodedString swaps it, and any GS,
        /// for GS1FNC1.
        /// </summary>
        public const string Code128FNC1 = "！";
        private const string Code128GS = "\u001D"; // GS is specified as 0x1D in ISO/IEC 15434
        private static string GS1FNC1 = Convert.ToChar(232).ToString();
        
        #region Charsets
        /// <summary>
        /// The byte handle is attached later by Initialize, not in this initializer.
        /// </summary>
        private static Charset Base256 = new Charset
        {
            Base = 256,
            BitLengthArray = new int[] { 8 },
            MaxIndex = 1,
            Pattern = @"^[\x00-\xFF]+$",
            FormatID = new BitArray(new[] { true, false, true, false, false })
        };
        #endregion

        /// <summary>
        /// Set once Initialize has attached the Base256 byte handle, so later calls return at once.
        /// </summary>
        private static bool _initialized;

        public GS1DataMatrixEncoder()
            : base(CheckDigitAlgorithm.None, CheckDigitAlgorithm.None)
        {
            Initialize();            
        }

        internal static void Initialize()
        {
            if (_initialized == true)
                return;

            Base256.GetBytesHandle = input =>
            {
                var result = new byte[input.Length];
                for (int i = 0; i < input.Length; i++)
                {
                    // The narrowing cast keeps the low 8 bits of each char, giving one byte per
                    // char.
                    result[i] = (byte)input[i];
                }
                return result;
            };

            _initialized = true;
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        { 
            var extractor = new Extractor();
            input = extractor.Extract(input);

            int matrixWidth = extractor.MatrixWidth;
            int matrixHeight = extractor.MatrixHeight;
            DmxShape matrixShape = extractor.MatrixShape;
            // Width and height are passed by ref, so after this call they hold the size the
            // encoder settled on.
            var encodedData = Encode(input, ref matrixWidth, ref matrixHeight, matrixShape);
            var dataMatrix = new List<BitArray>();
            // Rows are added from the last down, so the first BitArray holds the last row of
            // encodedData; with width 10 and height 10 it takes cells 90 to 99.
            for (int j = matrixHeight - 1; j >= 0; j--)
            {
                BitArray array = new BitArray(matrixWidth);
                for (int i = 0; i < matrixWidth; i++)
                {
                    array.Set(i, encodedData[matrixWidth * j + i] != 0);
                }
                dataMatrix.Add(array);
            }

            return new MatrixBarcodeModel(BarcodeType.GS1DataMatrix, dataMatrix, input);
        }

        private static byte[] Encode(string input, ref int matrixWidth, ref int matrixHeight, DmxShape matrixShape)
        {
            string code = GetGs1CodedString(input);
            var bytes = Base256.GetBytesHandle(code);
            var helper = new DataMatrixECC200(DataMatrixEncoder.StringEncoding.ASCII);
            var encodedData = helper.Encode(ref matrixWidth, ref matrixHeight, bytes, matrixShape);
            return encodedData;            
        }

        private static string GetGs1CodedString(string input)
        {
            // pattern = \([0-9]{2,4}\) AI elments
            string regExpattern = $@"^\(\d{{2,4}}\)";
            // Multiline makes ^ match at each line start, so a bracketed AI of 2 to 4 digits on
            // any line selects the AI path.
            var matches = Regex.Matches(input, regExpattern, RegexOptions.Multiline);
            if (matches.Count > 0)
            {
                // Existing markers are stripped before the helper builds its own separated string.
                input = input
                    .Replace(Code128FNC1, "")
                    .Replace(Code128GS, "");

                input = AIElementHelper.ConvertToCode128FNC1SeparatedString(input);
            }
            else
            {
                // Without AI brackets the data only gets a leading marker: "0123" becomes the
                // marker plus "0123", then char 232 plus "0123" below.
                if (!input.StartsWith(Code128FNC1))
                    input = Code128FNC1 + input;
            }

            return input.Replace(Code128FNC1, GS1FNC1).Replace(Code128GS, GS1FNC1);
        }

        internal override string Validate(string input)
        {
            // A repeat of the previous input replays the stored result or rethrows the stored
            // exception without validating again.
            if (input != null && _lastUserInput != null && string.Equals(input, _lastUserInput))
            {
                if (_lastValidatedInput != null)
                {
                    return _lastValidatedInput;
                }

                if (_lastValidateException != null)
                {
                    throw _lastValidateException;
                }
            }

            // State is reset first so a new input never replays an older outcome.
            _lastUserInput = input;
            _lastValidatedInput = null;
            _lastValidateException = null;

            try
            {
                input = base.Validate(input);

                input.NullOrEmpty();

                var extractor = new Extractor();
                string gs1String = extractor.Extract(input);

                gs1String.NullOrEmpty();

                var helper = GetGs1CodedString(gs1String);

                var numRegex = new Regex(@"\d");
                var numMatches = numRegex.Matches(helper);
                var fnc1Regex = new Regex(GS1FNC1);
                var fnc1Matches = fnc1Regex.Matches(helper);
                // Input counts as numeric when every char is a digit or char 232; for char 232
                // plus "0123", 4 digits plus 1 marker equals length 5, so onlyNumbers is true.
                var onlyNumbers = ((numMatches.Count + fnc1Matches.Count) == helper.Length);

                // The limit is checked on the coded string, after separators have been rewritten.
                DataMatrixEncoder.ValidateMaximumDataLength(onlyNumbers, extractor.MatrixShape, helper.Length);
            }
            catch (Exception exception)
            {
                _lastValidateException = exception;
                // The exception is kept so a repeat of the same input rethrows it.
                throw;
            }

            // Update the successful validate state
            _lastValidatedInput = input;

            return input;
        }
        
    }
}
