/*
 * Checks and encodes Codabar text, which has no check digit. Validate upper-cases the input and
 * runs the base regex and escape-sequence check. It then requires at least four characters, with a
 * start/end-only letter (A–D) at both ends and only data characters in between. Encode upper-cases
 * again and turns every character, including the two end letters, into one data segment using its
 * mask from _characterData. Encode looks each character up in that table, so a character missing
 * from it throws KeyNotFoundException; it relies on Validate having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders.Linear {
    public sealed class CodabarEncoder : LinearEncoder {
        // Since the Start/End characters are not valid for data encoding, the minimum size
        // of the input string is 4 characters, e.g. '/A/B', 'A/B/'
        private const int _minimumCharCountIncludingStartStop = 4;

        // Table of valid characters and Start/End characters along with the widths bit masks
        internal static Dictionary<string, int?> Charset = new Dictionary<string, int?> {
            { @"^[A-D\d\x24\x2B\x2D\x2E\x2F\x3A]+$", null }
        };
        /// <summary>
        /// Maps each allowed character to its width mask and to whether it may appear only as the
        /// first or last character. Validate and CreateSegments both read this table, so a
        /// character added here becomes valid data or a valid end letter as soon as it is added.
        /// </summary>
        private static readonly Dictionary<char, CharacterData> _characterData = new Dictionary<char, CharacterData> {
            { '0', new CharacterData(3, false) },
            { '1', new CharacterData(6, false) },
            { '2', new CharacterData(9, false) },
            { '3', new CharacterData(96, false) },
            { '4', new CharacterData(18, false) },
            { '5', new CharacterData(66, false) },
            { '6', new CharacterData(33, false) },
            { '7', new CharacterData(36, false) },
            { '8', new CharacterData(48, false) },
            { '9', new CharacterData(72, false) },
            { 'A', new CharacterData(26, true) },
            { 'B', new CharacterData(41, true) },
            { 'C', new CharacterData(11, true) },
            { 'D', new CharacterData(14, true) },
            { '$', new CharacterData(24, false) },
            { '+', new CharacterData(21, false) },
            { '-', new CharacterData(12, false) },
            { '.', new CharacterData(84, false) },
            { '/', new CharacterData(81, false) },
            { ':', new CharacterData(69, false) },
        };

        /// <summary>
        /// None is both the default and the only supported check algorithm, so no check character
        /// is ever appended.
        /// </summary>
        public CodabarEncoder() : base(
            CheckDigitAlgorithm.None,
            new List<CheckDigitAlgorithm> { CheckDigitAlgorithm.None },
            Charset
        ) { }

        /// <summary>
        /// The algorithm handle is ignored, and the model gets null as its check digit.
        /// </summary>
        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle algorithm) {
            input = input.ToUpper(); //Allow lowercase input for good measure
            IList<Segment> segments = CreateSegments(input);
            return new LinearBarcodeModel(BarcodeType.Codabar, segments, input, null);
        }

        /// <summary>
        /// Every segment uses the same two constants, 8 and 85; only the mask differs from
        /// character to character.
        /// </summary>
        private static IList<Segment> CreateSegments(string input) {
            var segments = new List<Segment>();
            foreach (var c in input)
                segments.Add(new Segment(SegmentType.Data, 8, 85, _characterData[c].WidthsBitMask));
            return segments;
        }

        /// <summary>
        /// The base call returns the escape-stripped string, so the length and end-letter checks
        /// apply after escape sequences are removed.
        /// </summary>
        internal override string Validate(string input) {
            input = input?.ToUpper(); //Allow lowercase input for good measure
            input = base.Validate(input);
            // For example, "A1B" has length 3 and throws InvalidLengthException(4, 3).
            if (input.Length < _minimumCharCountIncludingStartStop)
                throw new InvalidLengthException(_minimumCharCountIncludingStartStop, input.Length);

            var firstChar = input[0];
            var lastChar = input[input.Length - 1];

            // For example, "1234A" fails here because '1' is not an end letter; the exception
            // lists A, B, C and D.
            if (!_characterData[firstChar].IsStartEndCharacterOnly)
                throw new InvalidStartEndCharactersException(firstChar,
                    from c in _characterData where c.Value.IsStartEndCharacterOnly select c.Key);
            if (!_characterData[lastChar].IsStartEndCharacterOnly)
                throw new InvalidStartEndCharactersException(lastChar,
                    from c in _characterData where c.Value.IsStartEndCharacterOnly select c.Key);

            var validDataChars = (
                from c in _characterData where !c.Value.IsStartEndCharacterOnly select c.Key
            ).ToList();
            // The range [1..^1] takes everything between the two end letters. "A1B2C" has the
            // middle "1B2", which contains B, so it throws.
            if (input[1..^1].ToCharArray().Any(c => !validDataChars.Contains(c)))
                throw new EncodingException(
                    "The barcode data contains one or more start/stop characters, but not only at the start and end."
                );
            return input;
        }

        /// <summary>
        /// Holds one table entry: a width mask and the flag that limits a character to the two
        /// ends.
        /// </summary>
        private readonly struct CharacterData {
            public int WidthsBitMask { get; }
            public bool IsStartEndCharacterOnly { get; }

            public CharacterData(int widthsBitMask, bool isStartEndCharacterOnly) {
                WidthsBitMask = widthsBitMask;
                IsStartEndCharacterOnly = isStartEndCharacterOnly;
            }
        }
    }
}
