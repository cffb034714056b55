using System;
using System.Collections.Generic;
using PE.BarcodeLibrary.Encoders;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.Encoders.Composite;
using PE.BarcodeLibrary.Encoders.Linear;
using CymeNia.UDF;
using PE.BarcodeLibrary.Droid.Encoders.Linear_With_Addon;

namespace PE.BarcodeLibrary.Encoders.Linear_With_Addon
{
    /// <summary>
    /// Implements EAN 8 with 5 digit add-on symbology encoder.
    /// </summary>
    internal class Ean8With5DigitsAddonEncoder : LinearEncoder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Ean8With5DigitsAddonEncoder"/> class.
        /// </summary>
        public Ean8With5DigitsAddonEncoder()
            : base (CheckDigitAlgorithm.None, new[] { CheckDigitAlgorithm.None }, _charset)
        {        
        }

        /// <summary>
        /// Encodes the specified input string.
        /// </summary>
        /// <param name="input">The input string to encode.</param>
        /// <param name="algorithm">The handle consisting of required algorithm for checksum.</param>
        /// <returns>The EAN 8 with 5 digit add-on symbol</returns>
        /// <exception cref="FormatException">Thrown if the input is incorrect.</exception>
        internal override BarcodeModel Encode(string input, 
            CheckDigitAlgorithmHandle algorithm)
        {
            // The first seven digits go to the EAN-8 encoder and the remaining five go to the Ean5
            // add-on. The charset allows only twelve digits, so the split is always 7 + 5. For
            // example, "123456712345" gives "1234567" and "12345". Both results are cast to
            // LinearBarcodeModel.
            return new LinearWithAddonBarcodeModel(BarcodeType.EAN8Ext5, 
                (LinearBarcodeModel)BarcodeEncoder.Encode(BarcodeType.EAN8, input.Substring(0, 7)), 
                (LinearBarcodeModel)BarcodeEncoder.Encode(BarcodeType.Ext5, input.Substring(7)));
        }

        /// <summary>
        /// Case when input length is 12.
        /// </summary>
        private static readonly Dictionary<string, int?> _charset = 
            new Dictionary<string, int?> { { "^\\d{12}$", 12 } };
    }
}
