using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.Encoders.Linear;
using PE.BarcodeLibrary.Encoders;
using PE.BarcodeLibrary.Encoders.Linear.Encoders;
using PE.BarcodeLibrary.Encoders.TwoDimensional;

namespace PE.BarcodeLibrary.Encoders.Composite.Encoders
{
    /// <summary>
    /// The encoder for HIBC (Health Industry Bar Code).
    /// </summary>
    public class HibcEncoder : Encoder
    {
        // String value representing the pattern that data has to match
        // to create HIBC barcode
        private static string generalDataPattern = "[0-9A-Z]";
        /// <summary>
        /// This fragment is searched for as literal text inside each full pattern to decide whether
        /// that pattern can carry a settings block.
        /// </summary>
        private static string settingsPattern = "(?<Settings>\\x7B.+\\x7D)?";
        private static string primaryPattern = "(?<I>[A-Z][0-9A-Z]{3})(?<P>" + generalDataPattern + "{1,13})(?<U>\\d)(?<L>L|/)?";
        private static string secondaryPattern1 = "(?<R>\\d{5})(?<Data>" + generalDataPattern + "{1,13})$";
        private static string secondaryPattern2 = "(?<R>\\x24)(?<Data>" + generalDataPattern + "{1,13})$";
        private static string secondaryPattern3 = "(?<R>\\x24\\x24)(?<Data>" + generalDataPattern + "{1,28})$";
        /// <summary>
        /// Optional "{...}" settings block, followed by the required '+' that starts every HIBC
        /// input.
        /// </summary>
        private static string prefix = "^(?<Settings>\\x7B.+\\x7D)?\\x2B";
        /// <summary>
        /// Only the primary pattern needs this anchor, because the secondary patterns already end
        /// with $.
        /// </summary>
        private static string suffix = "$";

        /// <summary>
        /// List containing all patterns applied for encoding single HIBC barcode,
        /// starting with the + char
        /// </summary>
        private static IList<string> SinglePatterns = new List<string>();

        /// <summary>
        /// Gets the value indicating list of all patterns for details applied for encoding a composite HIBC barcode.
        /// </summary>
        private static IList<string> DoublePatterns = new List<string>();

        /// <summary>
        /// Fills the pattern lists of the <see cref="HibcEncoder"/> class.
        /// </summary>
        static HibcEncoder()
        {
            // Order matters: Encode returns on the first single pattern that matches, and the
            // settings are extracted only from that one.
            SinglePatterns.Add(prefix + primaryPattern + suffix);
            SinglePatterns.Add(prefix + secondaryPattern1);
            SinglePatterns.Add(prefix + secondaryPattern2);
            SinglePatterns.Add(prefix + secondaryPattern3);

            // These combine a primary and a secondary section. They are tried only after every
            // single pattern has failed.
            DoublePatterns.Add(prefix + primaryPattern + secondaryPattern1);
            DoublePatterns.Add(prefix + primaryPattern + secondaryPattern2);
            DoublePatterns.Add(prefix + primaryPattern + secondaryPattern3);
        }

        /// <summary>
        /// Creates new instance of the <see cref="HibcEncoder"/> class.
        /// </summary>
        public HibcEncoder()
            : base(CheckDigitAlgorithm.None, Sharpen.Arrays.AsList(CheckDigitAlgorithm.None))
        {
        }

        /// <summary>
        /// Validates the input string.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <response>
        /// The input string if valid
        /// <exception cref="ArgumentException">
        /// Thrown when input is not valid
        /// </exception>
        /// </response>
        internal override string Validate(string input)
        {
            // Only the empty string is rejected here. A null input is not caught by this check.
            if ("".Equals(input))
            {
                throw new ArgumentException("input cannot be null or empty");
            }

            //Check for primary or secondary pattern match
            foreach (string p in SinglePatterns)
            {
                //check for valid input for encoding a single barcode
                if (Sharpen.Pattern.Compile(p).Matcher(input).Matches())
                {
                    return input;
                }
            }

            //Check for primary and secondary pattern match
            foreach (string p in DoublePatterns)
            {
                // input pattern matches any of combination LP+SS
                if (Sharpen.Pattern.Matches(p, input))
                {
                    // The match is run again so that group positions are available.
                    // matcher.Start(5) is the index of the L or '/' group.
                    Sharpen.Matcher matcher = Sharpen.Pattern.Compile(p).Matcher(input);
                    bool finder5 = matcher.Matches(); // locate position for "/"
                    //extract section before "/"
                    string primaryData = Sharpen.Runtime.Substring(input, 0, matcher.Start(5));
                    if ("".Equals(primaryData))
                    {
                        // Reached when the L or '/' group begins at index 0.
                        throw new ArgumentException("input has invalid size");
                    }
                    //for encoding composite symbol
                    return input;
                }
            }

            // The input matched neither a single pattern nor a combined pattern.
            throw new ArgumentException("input contains invalid symbol");
        }

        //Encodes the specified string.
        ///<param name="input">The input string.</param>
        ///<param name="handle">The checkdigit algorithm handle.</param>
        ///<response>
        ///The hibc pattern symbol
        ///<exception cref="FormatException">Thrown if the input is incorrect.</exception>
        ///</response>
        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle handle)
        {
            // Code39 is used unless a settings block is found and the Extractor chooses another
            // symbology.
            HibcSymbology symbology = HibcSymbology.Code39;
            //Encode single symbol
            foreach (string pattern in SinglePatterns)
            {
                Sharpen.Matcher inputMatcher = Sharpen.Pattern.Compile(pattern).Matcher(input);
                bool isMatcher = inputMatcher.Matches();
                if (isMatcher)
                {
                    // Group 1 is the Settings group. It is read only when the pattern contains the
                    // settings fragment.
                    if (pattern.Contains(settingsPattern))
                    {
                        string setting = inputMatcher.Group(1);
                        if (setting != null && setting.Length > 0)
                        {
                            var extractor = new Extractor();
                            // The input is replaced by the extracted text, so the model is built
                            // from the data without the settings block.
                            input = extractor.Extract(input);
                            symbology = extractor.GetHIBCSymbology();
                        }
                    }
                }
                if (isMatcher)
                {
                    return CreateSingleModel(symbology, input);
                }
            }
            //Encode double symbol
            BarcodeModel model = null;
            // Every double pattern is tried and the last match wins. The result stays null when
            // none match.
            foreach (string pattern in DoublePatterns)
            {
                Sharpen.Matcher inputMatcher = Sharpen.Pattern.Compile(pattern).Matcher(input);
                bool isMatcher = inputMatcher.Matches();
                if (isMatcher)
                {
                    //Encode with settings
                    if (pattern.Contains(settingsPattern))
                    {
                        string setting = inputMatcher.Group(1);
                        if (setting != null && setting.Length > 0)
                        {
                            var extractor = new Extractor();
                            input = extractor.Extract(input);
                            symbology = extractor.GetHIBCSymbology();
                            // The sections below are cut by group positions, so they are taken
                            // again from the text without the settings block.
                            inputMatcher = Sharpen.Pattern.Compile(pattern).Matcher(input);
                            inputMatcher.Matches();
                        }
                    }
                }
                if (isMatcher)
                {
                    #region "Composite Encoding"
                    //L or / value in input
                    int valIndex = 5;
                    string val = inputMatcher.Group(valIndex);
                    // The secondary string is built only when group 5 is not '/'. An unmatched
                    // optional group can make val null, and then Equals throws.
                    if (!val.Equals("/"))
                    {
                        //Codablock F and DM do not support composite symbol
                        if (symbology == HibcSymbology.CodablockF || symbology == HibcSymbology.DataMatrix)
                        {
                            throw new ArgumentException("invalid parameter for encoding");
                        }
                        //Get first primary section L+
                        string primaryStr = Sharpen.Runtime.Substring(input, 0, inputMatcher.Start(valIndex));
                        // The primary symbol is built first because its check digit is appended to
                        // the secondary data.
                        LinearBarcodeModel primaryModel = (LinearBarcodeModel)CreateSingleModel(symbology, primaryStr);
                        //Extract secondary section /+
                        string secondaryStr = "+" + Sharpen.Runtime.Substring(input, inputMatcher.Start(valIndex) + 1) + primaryModel.GetCheckDigit();
                        BarcodeModel secondaryModel = CreateSingleModel(symbology, secondaryStr);
                        //Create the composite model from both symbols
                        model = new CompositeBarcodeModel(BarcodeType.HIBC, Sharpen.Arrays.AsList(primaryModel, secondaryModel));
                    }
                    #endregion
                    else
                    {
                        model = CreateSingleModel(symbology, input);
                    }
                }
            }
            return model;
        }

        /// <summary>
        /// Method for creating a single small hibc barcode for Composite
        /// </summary>
        /// <param name="symbology">enum HibcSymbology</param>
        /// <param name="input">input data</param>
        /// <returns>The hibc Model</returns>
        private static BarcodeModel CreateSingleModel(HibcSymbology symbology, string input)
        {
            BarcodeModel model = null;
            // Only Code39 and DataMatrix are built here. Any other symbology throws
            // NotSupportedException.
            switch (symbology)
            {
                case HibcSymbology.Code39:
                    // HIBC Code39 symbols are always encoded with the Mod43 check digit.
                    model = new Code39Encoder().Encode(input, CheckDigitAlgorithm.MOD43);
                    break;
                case HibcSymbology.DataMatrix:
                    model = new DataMatrixEncoder().Encode(input);
                    break;
                default:
                    throw new NotSupportedException($"Unsupported HIBC barcode symbology {symbology}.");
            }
            return model;
        }
    }
}
