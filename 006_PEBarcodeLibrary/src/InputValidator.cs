/*
 * Routes validation by barcode type. The QR and DataMatrix checks throw on bad input and otherwise
 * return it, so IsValid reports true whenever they return. Every other type gets the encoder's own
 * boolean result.
 */
using System.Linq;
using CymeNia.UDF;

namespace PE.BarcodeLibrary
{
    using PE.BarcodeLibrary.Encoders;

    internal static class InputValidator
    {
        public static bool IsValid(BarcodeType barcodeType, string input)
        {
            return  barcodeType == BarcodeType.QR ? ValidateQrCode(input) != null :
                    barcodeType == BarcodeType.DataMatrix ? ValidateDataMatrix(input) != null :
                    ValidateRegularBarCodes(barcodeType, input);
        }

        private static string ValidateQrCode(string input)
        {
            input.NullOrEmpty();
            input.CheckForNonASCII();
            // Allows up to and including 4296 characters.
            input.LengthLessThan(4296);

            return input;
        }

        private static string ValidateDataMatrix(string input)
        {
            input.NullOrEmpty();
            Extractor extractor = new Extractor();
            var result = extractor.Extract(input);
            result.NullOrEmpty();
            if (extractor.MatrixShape == DmxShape.Square)
            {
                // Only square shapes get the 98-character cap.
                if (input.Length > 98) throw new System.ArgumentException("input is too long");
            }

            return input;
        }

        private static bool ValidateRegularBarCodes(BarcodeType BarcodeType, string input)
        {
            // UPC-A input without a leading '+' gets one before the encoder checks it; empty input
            // passes through unchanged.
            if (BarcodeType == BarcodeType.UPCA && input.Any())
            {
                if (input.ToUpper()[0] != '+')
                    input = "+" + input;
            }

            return BarcodeEncoder.IsValid(BarcodeType, input);
        }
    }
}
