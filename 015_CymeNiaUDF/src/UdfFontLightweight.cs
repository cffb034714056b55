/*
 * Stores a text format directly in its own fields and overrides every base property, so reads of
 * them never touch the base class's cached holder. Each setter returns early when the value is
 * unchanged and otherwise clears a cached string key. ToString, GetHashCode and Equals rebuild
 * that key on demand from the family, size bytes, style flags, color bytes and baseline alignment.
 * The five boolean styles are packed into one flags field, family strings are shared through a
 * static locked dictionary, and per-thread buffers are reused while building the key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using PE.UDF.Enumerations;

namespace CymeNia.UDF
{
    public class UdfFontLightweight : UdfFont
    {
        #region Fields

        /// <summary>
        /// One bit per boolean style. The combined value fits in a byte and the key writes it as a
        /// decimal number, so Bold plus Underline (1 + 16) appears as 17.
        /// </summary>
        [Flags]
        private enum FontStyleFlags
        {
            None = 0,
            Bold = 1,
            Italic = 1 << 1,
            AllCaps = 1 << 2,
            StrikeOut = 1 << 3,
            Underline = 1 << 4,
        }

        /// <summary>
        /// Maps each family string to the first instance seen with that text, so fonts with the
        /// same family share one string object.
        /// </summary>
        private static readonly Dictionary<string, string> _fontFamilyCache;

        /// <summary>
        /// Two-digit uppercase hex text for every byte value, built once so the key can be
        /// assembled without formatting each byte.
        /// </summary>
        private static readonly string[] _byteToHexMap;

        /// <summary>
        /// Key built by UpdateToStringValue; null means it must be rebuilt. Every setter that
        /// changes a value clears it.
        /// </summary>
        private string _toStringValue;

        private FontStyleFlags _fontStyleFlags = FontStyleFlags.None;

        private double _fontSize;

        private string _fontFamily = string.Empty;

        private BaselineAlignment _baselineAlignment = BaselineAlignment.Baseline;

        /// <summary>
        /// Starts as default(Color) until assigned.
        /// </summary>
        private Color _color;

        /// <summary>
        /// ThreadStatic buffers belong to one thread each, so key builds on different threads do
        /// not share them.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _toStringBuilder;

        [ThreadStatic]
        private static DoubleBytesWrapper _doubleBytesWrapper;

        [ThreadStatic]
        private static byte[] _colorBytes;

        #endregion

        #region Initialisation

        static UdfFontLightweight()
        {
            _fontFamilyCache = new Dictionary<string, string>();
            _byteToHexMap = new string[256];
            // Only the thread running this constructor gets this array. Other threads see null and
            // allocate their own in UpdateToStringValue.
            _colorBytes = new byte[4];

            for (int i = 0; i < 256; i++)
            {
                _byteToHexMap[i] = i.ToString("X2");
            }
        }

        #endregion

        #region Properties

        public override string FontFamily
        {
            get => _fontFamily;
            set
            {
                // An unchanged value leaves the cached key alone. A null or whitespace family is
                // stored as an empty string, so the getter never returns null.
                if (value == this.FontFamily)
                {
                    return;
                }

                _toStringValue = null;

                if (string.IsNullOrWhiteSpace(value))
                {
                    _fontFamily = string.Empty;
                }
                else
                {
                    // Interns the family under the lock so two threads never mutate the dictionary
                    // at once.
                    lock (_fontFamilyCache)
                    {
                        if (!_fontFamilyCache.ContainsKey(value))
                        {
                            _fontFamilyCache[value] = value;
                        }

                        _fontFamily = _fontFamilyCache[value];
                    }
                }
            }
        }

        public override double Size
        {
            get => _fontSize;
            set
            {
                if (value == this.Size)
                {
                    return;
                }

                _toStringValue = null;
                _fontSize = value;
            }
        }

        /// <summary>
        /// Set by CreateFromUdfFont to the size copied from the source font; the Size setter does
        /// not change it.
        /// </summary>
        public double OriginalSize
        {
            get;
            set;
        }

        public override bool Bold
        {
            get => _fontStyleFlags.HasFlag(FontStyleFlags.Bold);
            set
            {
                if (value == Bold)
                {
                    return;
                }

                _toStringValue = null;

                // Sets or clears only this style's bit, leaving the other four flags as they were.
                if (value)
                {
                    _fontStyleFlags |= FontStyleFlags.Bold;
                }
                else
                {
                    _fontStyleFlags &= ~FontStyleFlags.Bold;
                }
            }
        }

        public override bool Italic
        {
            get => _fontStyleFlags.HasFlag(FontStyleFlags.Italic);
            set
            {
                if (value == this.Italic)
                {
                    return;
                }

                _toStringValue = null;

                if (value)
                {
                    _fontStyleFlags |= FontStyleFlags.Italic;
                }
                else
                {
                    _fontStyleFlags &= ~FontStyleFlags.Italic;
                }
            }
        }

        public override bool StrikeOut
        {
            get => _fontStyleFlags.HasFlag(FontStyleFlags.StrikeOut);
            set
            {
                if (value == StrikeOut)
                {
                    return;
                }

                _toStringValue = null;

                if (value)
                {
                    _fontStyleFlags |= FontStyleFlags.StrikeOut;
                }
                else
                {
                    _fontStyleFlags &= ~FontStyleFlags.StrikeOut;
                }
            }
        }

        public override bool Underline
        {
            get => _fontStyleFlags.HasFlag(FontStyleFlags.Underline);
            set
            {
                if (value == Underline)
                {
                    return;
                }

                _toStringValue = null;

                if (value)
                {
                    _fontStyleFlags |= FontStyleFlags.Underline;
                }
                else
                {
                    _fontStyleFlags &= ~FontStyleFlags.Underline;
                }
            }
        }

        public override bool AllCaps
        {
            get => _fontStyleFlags.HasFlag(FontStyleFlags.AllCaps);
            set
            {
                if (value == AllCaps)
                {
                    return;
                }

                _toStringValue = null;

                if (value)
                {
                    _fontStyleFlags |= FontStyleFlags.AllCaps;
                }
                else
                {
                    _fontStyleFlags &= ~FontStyleFlags.AllCaps;
                }
            }
        }

        public override BaselineAlignment BaselineAlignment
        {
            get => _baselineAlignment;
            set
            {
                if (value == _baselineAlignment)
                {
                    return;
                }

                _toStringValue = null;
                _baselineAlignment = value;
            }
        }

        public override Color Color
        {
            get => _color;
            set
            {
                if (_color == value)
                {
                    return;
                }

                _toStringValue = null;
                _color = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Copies the flags field directly instead of through the five boolean setters. The clone's
        /// key starts empty and is built on first use.
        /// </summary>
        public override object Clone()
        {
            UdfFontLightweight clone = new UdfFontLightweight();
            clone.FontFamily = FontFamily;
            clone._fontStyleFlags = _fontStyleFlags;
            clone.Size = Size;
            clone.BaselineAlignment = BaselineAlignment;
            clone.Color = Color;
            return clone;
        }

        public override bool Equals(object value)
        {
            // Only another lightweight font can be equal, so a plain UdfFont with the same values
            // is not. Comparison is by the generated key, and equal keys mean equal fonts.
            if (!(value is UdfFontLightweight))
            {
                return false;
            }

            if (value == null)
            {
                return false;
            }

            return this.ToString() == (value as UdfFontLightweight).ToString();
        }

        public override int GetHashCode()
        {
            // The hash comes from the key that Equals compares, so equal fonts hash alike. It
            // changes whenever a setter changes a value.
            UpdateToStringValue();
            return _toStringValue.GetHashCode();
        }

        public override string ToString()
        {
            UpdateToStringValue();
            return _toStringValue;
        }

        /// <summary>
        /// Appends two hex digits per byte, so four color bytes give eight characters and eight
        /// size bytes give sixteen.
        /// </summary>
        private void AddBytes(StringBuilder sb, byte[] bytes)
        {
            foreach (byte byteValue in bytes)
            {
                sb.Append(_byteToHexMap[byteValue]);
            }
        }

        private void UpdateToStringValue()
        {
            // Rebuilds only when a setter has cleared the key; an unchanged font reuses the string
            // from the previous call.
            if (string.IsNullOrWhiteSpace(_toStringValue))
            {
                // The builder, size wrapper and color array are created on first use by each
                // thread and reused afterwards.
                StringBuilder sb = _toStringBuilder == null
                    ? _toStringBuilder = new StringBuilder(256)
                    : _toStringBuilder;

                DoubleBytesWrapper dbw = _doubleBytesWrapper == null
                    ? _doubleBytesWrapper = new DoubleBytesWrapper()
                    : _doubleBytesWrapper;

                byte[] colorBytes = _colorBytes == null
                    ? _colorBytes = new byte[4]
                    : _colorBytes;

                // Clear is needed because the builder still holds the last key built on this
                // thread.
                sb.Clear();

                // The raw bytes of the double are hex-encoded, so sizes that differ in any bit,
                // such as 10 and 10.000001, give different keys.
                dbw.SetBytes(Size);

                // Color bytes are written alpha first, so opaque black gives FF000000.
                colorBytes[0] = Color.A;
                colorBytes[1] = Color.R;
                colorBytes[2] = Color.G;
                colorBytes[3] = Color.B;

                // Parts are joined by hyphens: family, size bytes, decimal style flags, color hex
                // and decimal baseline value. A bold, underlined, opaque black font has 17 as its
                // third part and FF000000 as its fourth.
                sb.Append(FontFamily);
                sb.Append('-');
                AddBytes(sb, dbw.Bytes);
                sb.Append('-');
                sb.Append((byte)_fontStyleFlags);
                sb.Append('-');
                AddBytes(sb, colorBytes);
                sb.Append('-');
                sb.Append((byte)BaselineAlignment);
                _toStringValue = sb.ToString();
            }
        }

        /// <summary>
        /// A null source gives null. Otherwise values go through the setters, so the family string
        /// is interned and flags are set bit by bit, and OriginalSize records the source size.
        /// </summary>
        public static UdfFont CreateFromUdfFont(UdfFont udfFont)
        {
            if (udfFont == null)
            {
                return null;
            }

            UdfFontLightweight lightWeightFont = new UdfFontLightweight();
            lightWeightFont.FontFamily = udfFont.FontFamily;
            lightWeightFont.Size = udfFont.Size;
            lightWeightFont.OriginalSize = lightWeightFont.Size;
            lightWeightFont.BaselineAlignment = udfFont.BaselineAlignment;
            lightWeightFont.Bold = udfFont.Bold;
            lightWeightFont.Italic = udfFont.Italic;
            lightWeightFont.AllCaps = udfFont.AllCaps;
            lightWeightFont.StrikeOut = udfFont.StrikeOut;
            lightWeightFont.Underline = udfFont.Underline;
            return lightWeightFont;
        }

        #endregion
    }

    #region DoubleBytes Helper Class

    /// <summary>
    /// Reusable holder for the eight bytes of a double; UdfFontLightweight keeps one instance per
    /// thread.
    /// </summary>
    internal class DoubleBytesWrapper
    {
        private byte[] _doubleBytesArray = new byte[8];

        private DoubleBytes _doubleBytes = default(DoubleBytes);

        /// <summary>
        /// Assigns the value to the DoubleBytes struct and copies its eight byte fields, byte0
        /// first, into the shared array.
        /// </summary>
        public void SetBytes(double value)
        {
            _doubleBytes.Value = value;
            _doubleBytes.Value = value;

            _doubleBytesArray[0] = _doubleBytes.byte0;
            _doubleBytesArray[1] = _doubleBytes.byte1;
            _doubleBytesArray[2] = _doubleBytes.byte2;
            _doubleBytesArray[3] = _doubleBytes.byte3;
            _doubleBytesArray[4] = _doubleBytes.byte4;
            _doubleBytesArray[5] = _doubleBytes.byte5;
            _doubleBytesArray[6] = _doubleBytes.byte6;
            _doubleBytesArray[7] = _doubleBytes.byte7;
        }

        /// <summary>
        /// Returns the same array every time, and the next SetBytes overwrites it, so callers must
        /// read it before setting another value.
        /// </summary>
        public byte[] Bytes => _doubleBytesArray;
    }

    #endregion
}
