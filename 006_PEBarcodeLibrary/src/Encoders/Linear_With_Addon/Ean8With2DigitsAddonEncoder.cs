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
    /// Implements EAN 8 with 2 digit add-on symbology encoder.
    /// </summary>
    internal class Ean8With2DigitsAddonEncoder : LinearEncoder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Ean8With2DigitsAddonEncoder"/> class.
        /// </summary>
        public Ean8With2DigitsAddonEncoder()
            : base(CheckDigitAlgorithm.None, new[] { CheckDigitAlgorithm.None }, _charset)
        {
        }

        /// <summary>
        /// Encodes the specified input string.
        /// </summary>
        /// <param name="input">The input string to encode.</param>
        /// <param name="algorithm">The handle consisting of required algorithm for checksum.</param>
        /// <returns>The EAN 8 with 2 digit add-on symbol</returns>
        /// <exception cref="FormatException">Thrown if the input is incorrect.</exception>
        internal override BarcodeModel Encode(string input, 
            CheckDigitAlgorithmHandle algorithm)
        {
            // The first seven digits go to the EAN-8 encoder and the rest to the add-on encoder.
            // The charset allows only nine digits, so the add-on always gets exactly two. For
            // example, "123456712" gives EAN-8 data "1234567" and add-on "12". The casts assume
            // both sub-encoders return linear models.
            return new LinearWithAddonBarcodeModel(BarcodeType.EAN8Ext2, 
                (LinearBarcodeModel)BarcodeEncoder.Encode(BarcodeType.EAN8, input.Substring(0, 7)), 
                (LinearBarcodeModel)BarcodeEncoder.Encode(BarcodeType.Ext2, input.Substring(7)));
        }

        /// <summary>
        /// Case when input length is 9.
        /// </summary>
        private static readonly Dictionary<string, int?> _charset = 
            new Dictionary<string, int?> { { "^\\d{9}$", 9 } };
    }
}
