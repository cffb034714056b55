using System;
using System.Linq;
using System.Text.RegularExpressions;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.TwoDimensional.GS1DataMatrix;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders.Linear.Code128
{
    /// <summary>
    /// Handles the encoding of the GS1-128 barcode: Code 128 that starts with FNC1, the element
    /// strings following it. Application identifiers written in parentheses, "(01)...(10)...",
    /// get an FNC1 after each variable length element; data without them is taken as one
    /// element string.
    /// </summary>
    internal sealed class GS1128EncoderEncoder : LinearEncoder
    {
        /// <summary>
        /// The full-width exclamation mark stands for FNC1 in converted element strings.
        /// </summary>
        private const string _fnc1Marker = "！";
        private static readonly string _fnc1 = ((char)0xFF01).ToString();

        private readonly Code128Encoder _encoder = new Code128Encoder();

        public GS1128EncoderEncoder()
            : base(CheckDigitAlgorithm.MOD103, new[] { CheckDigitAlgorithm.MOD103, CheckDigitAlgorithm.None }, Code128Encoder.CHARSET)
        {
        }

        internal override string Validate(string input)
        {
            input.NullOrEmpty();
            string data = ToCode128Data(input);
            // Besides FNC1, GS1 element strings hold digits, letters and a few punctuation marks.
            if (!Regex.IsMatch(data.Replace(_fnc1, string.Empty), @"^[\x21-\x22\x25-\x2F\x30-\x3F\x41-\x5A\x5F\x61-\x7A]*$"))
                throw new ArgumentException("input contains invalid symbols");
            _encoder.Validate(data);
            return input;
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            var model = (LinearBarcodeModel)_encoder.Encode(ToCode128Data(input), handle);
            return new LinearBarcodeModel(BarcodeType.GS1128, model.GetSegments(), input, model.CheckDigit);
        }

        private static string ToCode128Data(string input)
        {
            string data = Regex.IsMatch(input, @"\(\d{2,4}\)")
                ? AIElementHelper.ConvertToCode128FNC1SeparatedString(input)
                : _fnc1Marker + input;
            if (!data.StartsWith(_fnc1Marker))
                data = _fnc1Marker + data;
            return data.Replace(_fnc1Marker, _fnc1);
        }
    }
}
