using System;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders.Stacked
{
    /// <summary>
    /// MicroPDF417 has no encoder here (ZXing, which encodes the other stacked and matrix
    /// symbologies, does not write it): every value is refused as data that cannot be encoded, so
    /// the barcode shows as invalid.
    /// </summary>
    public sealed class MicroPDF417Encoder : Encoder
    {
        public MicroPDF417Encoder()
            : base(CheckDigitAlgorithm.None, CheckDigitAlgorithm.None)
        {
        }

        internal override string Validate(string input)
        {
            input.NullOrEmpty();
            throw new ArgumentException("MicroPDF417 symbols cannot be encoded.");
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            throw new ArgumentException("MicroPDF417 symbols cannot be encoded.");
        }
    }
}
