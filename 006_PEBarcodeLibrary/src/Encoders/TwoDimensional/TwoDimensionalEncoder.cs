using System;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders.TwoDimensional
{
    /// <summary>
    /// Base of the two-dimensional encoders. It keeps the last input validated, with its result
    /// or the exception it gave, so that an encoder can answer a repeated validation at once.
    /// </summary>
    public abstract class TwoDimensionalEncoder : Encoder
    {
        protected string _lastUserInput;
        protected string _lastValidatedInput;
        protected Exception _lastValidateException;

        protected TwoDimensionalEncoder(CheckDigitAlgorithm defaultAlgorithm, CheckDigitAlgorithm supportedAlgorithm)
            : base(defaultAlgorithm, supportedAlgorithm)
        {
        }

        /// <summary>
        /// Refuses a null or empty input; the option prefix and the data are checked by each
        /// symbology.
        /// </summary>
        internal override string Validate(string input)
        {
            input.NullOrEmpty();
            return input;
        }
    }
}
