/*
 * Encodes a 14-digit string as an EAN-13 symbol followed by a two-digit addon. It splits the
 * string and sends each part to BarcodeEncoder.Encode, then pairs the two LinearBarcodeModel
 * results in a LinearWithAddonBarcodeModel. That model's check digit is the main model's, and its
 * text joins both parts.
 */
namespace PE.BarcodeLibrary.Droid.Encoders.Linear_With_Addon
{
    using System.Collections.Generic;
    using PE.BarcodeLibrary.Encoders;

    using PE.BarcodeLibrary.Encoders.Barcodemodel;
    using PE.BarcodeLibrary.Encoders.Linear;
    using CymeNia.UDF;

    /// <summary>
    /// A barcode encoder for the Ean/UPC with 2 digits addon.
    /// </summary>
    public class Ean13With2DigitsAddonEncoder : PE.BarcodeLibrary.Encoders.Linear.LinearEncoder
    {
        public Ean13With2DigitsAddonEncoder()
            : base(
                CheckDigitAlgorithm.None,
                Sharpen.Arrays.AsList(new CheckDigitAlgorithm[1] { CheckDigitAlgorithm.None }),
                _charset)
        { 
        }

        private static readonly IDictionary<string, int?> _charset;

        static Ean13With2DigitsAddonEncoder()
        {
            _charset = new Dictionary<string, int?>();
            _charset.Add("^\\d{14}$", 14);
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle algorithm)
        {
            // The first 12 digits are encoded as EAN13 and the remaining 2 as Ext2; for
            // 12345678901234 those parts are 123456789012 and 34.
            return new LinearWithAddonBarcodeModel(
                BarcodeType.EAN13Ext2,
                (LinearBarcodeModel)BarcodeEncoder.Encode(BarcodeType.EAN13, input.Substring(0, 12)),
                (LinearBarcodeModel)BarcodeEncoder.Encode(BarcodeType.Ext2, input.Substring(12)));
        }
    }
}
