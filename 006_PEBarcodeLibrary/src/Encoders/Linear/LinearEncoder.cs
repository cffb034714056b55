/*
 * Provides the shared input check for linear encoders. Each encoder supplies a charset that maps
 * regex patterns to a required length, where null means any length. Validate rejects the empty
 * string, strips escape sequences, and returns the stripped text for the first pattern that passes
 * both the length and regex tests. Otherwise it throws an error that says whether the symbols or
 * the length were wrong.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders.Linear {
    public abstract class LinearEncoder : Encoder {
        private readonly IDictionary<string, int?> _charset;
        
        protected LinearEncoder(CheckDigitAlgorithm defaultAlgorithm,
            IList<CheckDigitAlgorithm> supportedAlgorithms,
            IDictionary<string, int?> charset)
            : base(defaultAlgorithm, supportedAlgorithms)
        {
            _charset = charset;
        }
        
        internal override string Validate(string input) {
            // Only the exact empty string is rejected here.
            if ("".Equals(input))
                throw new System.ArgumentException("input cannot be null or empty");
            
            string escapedInput = BarcodeUtil.RemoveEscapeSequences(input);
            
            bool lengthChecked = false;
            foreach (string key in _charset.Keys)
            {
                KeyValuePair<string, int?> entry = new KeyValuePair<string, int?>(key, _charset[key]);
                // Once any entry passes its length test, the flag stays true, so later entries are
                // regex-tested even if their own length does not match.
                lengthChecked |= null == entry.Value || entry.Value == escapedInput.Length;
            
                if (lengthChecked && Regex.IsMatch(escapedInput, entry.Key))
                {
                    return escapedInput;
                }
            }
            
            // For example, with {"^\d+$": null}, "12a" reaches this line. With {"^\d+$": 4}, "123"
            // skips it and gets the length error.
            if (lengthChecked)
            {
                throw new System.ArgumentException("input contains invalid symbols");
            }
            
            throw new System.ArgumentException("input contains invalid number of symbols");
        }
    }
}
