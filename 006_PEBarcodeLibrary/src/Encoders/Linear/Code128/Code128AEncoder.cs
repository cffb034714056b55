using System;
using System.Text.RegularExpressions;

using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders.Linear.Code128
{
    /// <summary>
    /// Handles the encoding of the Linear Code128 barcode table A (Glyph Code A).
    /// </summary>
    internal sealed class Code128AEncoder : LinearEncoder
    {
        /// <summary>
        /// The text before '(' gives the table marker prefix, used as {CODE128A}.
        /// </summary>
        private const string _code128Pattern = @"CODE128(A|B|C)\s?";
        private readonly Code128Encoder _encoder = (Code128Encoder)BarcodeEncoder.GetEncoder(BarcodeType.Code128);
        /// <summary>
        /// Initializes a new instance of the <see cref="Code128AEncoder"/> class.
        /// </summary>
        public Code128AEncoder()
            : base(CheckDigitAlgorithm.MOD103, new[] { CheckDigitAlgorithm.MOD103 }, Code128Encoder.CHARSET)
        { }
        /// <summary>
        /// If the input names no table, table A is prefixed before the shared Code 128 validation
        /// runs.
        /// </summary>
        internal override string Validate(string input)
        {
            Extractor extractor = new Extractor();
            extractor.Extract(input);
            if (extractor.GetCode128Table() == Code128Table.Auto)
                input = @"{" + _code128Pattern.Substring(0, _code128Pattern.IndexOf('(')) + "A}" + input;
            return _encoder.Validate(input);
        }
        /// <summary>
        /// Encodes the Code128 barcode.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="handle">The handle.</param>
        /// <returns></returns>
        internal override BarcodeModel Encode(String input, CheckDigitAlgorithmHandle handle)
        {
            // validate the code128 table is correct
            var patternBase = _code128Pattern.Substring(0, _code128Pattern.IndexOf('('));
            // A marker naming table B or C makes the input unusable for table A.
            Match match = Regex.Match(input, @"{" + patternBase + "(B|C)}" + @"\s?");
            if (match.Success)
            {
                throw new ArgumentException("Argument input contains invalid data.");
            }
            match = Regex.Match(input, @"{" + patternBase + "A}");
            if (!match.Success)
                input = @"{" + patternBase +("A}").ReplaceEscapeSequences()  + input;
            
            //proceed with normal encoding execution
            LinearBarcodeModel model = _encoder.Encode(input, handle) as LinearBarcodeModel;
            // The marker is removed so the model carries only the user data.
            String originalData = input.Replace(@"{" + patternBase + "A}", "");
            originalData = originalData.RemoveEscapeSequences();
            return new LinearBarcodeModel(BarcodeType.Code128A, model.GetSegments(), originalData, model.CheckDigit);
        }
    }
}
