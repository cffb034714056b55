/*
 * Holds a text format as one FontInfo value and shares identical formats between instances through
 * a static, locked cache of holders keyed by that value. Every property setter and Set copy the
 * current value, change it, and ask Find for the holder that matches the result. An instance
 * therefore changes by swapping its holder reference, and setters never write into a holder that
 * other fonts may share. Create starts from another font's value or from the built-in defaults,
 * while the public constructors and Deserialize build a holder of their own outside the cache.
 * Equality, hashing and the binary format all cover the same nine fields, and Serialize and
 * Deserialize must keep them in the same order.
 */
using PE.UDF.Enumerations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace CymeNia.UDF
{
    [DebuggerDisplay(@"Size = {Size}, Bold = {Bold}, Italic = {Italic}, Underline = {Underline}, StrikeOut = {StrikeOut}, Color = {Color}")]
    public class UdfFont : ICloneable, IUdfSerializable
    {
        #region --- Cache Classes ---

        /// <summary>
        /// Reference wrapper around a FontInfo. The cache hands out one holder per distinct value,
        /// so fonts with the same format point at the same object.
        /// </summary>
        private class FontInfoHolder
        {
            public FontInfo Value;

            public FontInfoHolder(FontInfo value)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Value type used as the cache key. Because it is a struct, every assignment copies it,
        /// which is what lets setters and Find change a copy without touching a shared holder.
        /// </summary>
        private struct FontInfo
        {
            public string FontFamily;
            public double Size;
            public bool Bold;
            public bool Italic;
            public bool StrikeOut;
            public bool Underline;
            public bool AllCaps;
            public BaselineAlignment BaselineAlignment;
            public Color Color;

            /// <summary>
            /// Overwrites only the fields whose argument is non-null, so Merge(bold: true) on a 10
            /// point regular value yields 10 point bold and leaves every other field as it was. It
            /// changes the struct in place, so it is called on a local copy.
            /// </summary>
            public void Merge(
                string family = null,
                double? size = null,
                bool? bold = null,
                bool? italic = null,
                bool? underline = null,
                BaselineAlignment? baselineAlignment = null,
                Color? color = null,
                bool? strikeOut = null,
                bool? allCaps = null
            )
            {
                if (family != null) FontFamily = family;
                if (size != null) Size = size.Value;
                if (bold != null) Bold = bold.Value;
                if (italic != null) Italic = italic.Value;
                if (strikeOut != null) StrikeOut = strikeOut.Value;
                if (underline != null) Underline = underline.Value;
                if (allCaps != null) AllCaps = allCaps.Value;
                if (baselineAlignment != null) BaselineAlignment = baselineAlignment.Value;
                if (color != null) Color = color.Value;
            }

            /// <summary>
            /// A null FontFamily hashes as zero. Multiplying by 397 and
            /// XOR-ing mixes each field into the running value, and unchecked lets the
            /// multiplication wrap around instead of throwing.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = FontFamily?.GetHashCode() ?? 0;
                    hashCode = (hashCode * 397) ^ Size.GetHashCode();
                    hashCode = (hashCode * 397) ^ Bold.GetHashCode();
                    hashCode = (hashCode * 397) ^ Italic.GetHashCode();
                    hashCode = (hashCode * 397) ^ StrikeOut.GetHashCode();
                    hashCode = (hashCode * 397) ^ Underline.GetHashCode();
                    hashCode = (hashCode * 397) ^ AllCaps.GetHashCode();
                    hashCode = (hashCode * 397) ^ BaselineAlignment.GetHashCode();
                    hashCode = (hashCode * 397) ^ Color.GetHashCode();
                    return hashCode;
                }
            }

            public override bool Equals(object obj)
            {
                // Only a boxed FontInfo of exactly this type can be equal; any other object,
                // including a FontInfoHolder, is unequal.
                if (obj == null || obj.GetType() != typeof(FontInfo))
                {
                    return false;
                }
                else
                {
                    FontInfo f = (FontInfo)obj;
                    // The static object.Equals treats two null families as equal. Size uses
                    // double.Equals, so two NaN sizes compare equal here, consistent with their
                    // hash codes.
                    return Equals(f.FontFamily, FontFamily) && f.Size.Equals(Size) && f.Bold.Equals(Bold) && f.Italic.Equals(Italic) && f.StrikeOut.Equals(StrikeOut) && f.Underline.Equals(Underline) && f.AllCaps.Equals(AllCaps) && f.BaselineAlignment.Equals(BaselineAlignment) && f.Color.Equals(Color);
                }
            }
        }

        #endregion

        #region --- Cache ---

        /// <summary>
        /// Maps each distinct format to its single shared holder. Entries are only added, never
        /// removed, and all access goes through the lock in Find.
        /// </summary>
        private static readonly Dictionary<FontInfo, FontInfoHolder> fontCache = new Dictionary<FontInfo, FontInfoHolder>();

        /// <summary>
        /// Starting value for Create when no base font is given: the family below, 10 point, normal
        /// baseline and opaque black, with every style flag false.
        /// </summary>
        private static readonly FontInfo defaultValues = new FontInfo
        {
            FontFamily = "Arial Alt. Mono For Syranex", //hack for the syranex printers.
            Size = 10,
            BaselineAlignment = BaselineAlignment.Baseline,
            Color = Color.FromArgb(255, 0, 0, 0),
        };

        /// <summary>
        /// Static initializers run in textual order, so this must stay below fontCache and
        /// defaultValues. Create reaches Find, which needs both to be set already.
        /// </summary>
        private static FontInfoHolder Default = Create(baseFont: null).values;

        #endregion

        private FontInfoHolder values;

        /// <summary>
        /// Each setter copies the current struct, changes one field and swaps to the holder Find
        /// returns, leaving the old holder unchanged. Setting a value equal to the current one
        /// still calls Find and lands on the cached holder for that unchanged format.
        /// </summary>
        public virtual string FontFamily
        {
            get => values.Value.FontFamily;
            set
            {
                var fontInfo = values.Value;
                fontInfo.FontFamily = value;
                values = Find(fontInfo);
            }
        }

        public virtual double Size
        {
            get => values.Value.Size;
            set
            {
                var fontInfo = values.Value;
                fontInfo.Size = value;
                values = Find(fontInfo);
            }
        }

        public virtual bool Bold
        {
            get => values.Value.Bold;
            set
            {
                var fontInfo = values.Value;
                fontInfo.Bold = value;
                values = Find(fontInfo);
            }
        }

        public virtual bool Italic
        {
            get => values.Value.Italic;
            set
            {
                var fontInfo = values.Value;
                fontInfo.Italic = value;
                values = Find(fontInfo);
            }
        }

        public virtual bool StrikeOut
        {
            get => values.Value.StrikeOut;
            set
            {
                var fontInfo = values.Value;
                fontInfo.StrikeOut = value;
                values = Find(fontInfo);
            }
        }

        public virtual bool Underline
        {
            get => values.Value.Underline;
            set
            {
                var fontInfo = values.Value;
                fontInfo.Underline = value;
                values = Find(fontInfo);
            }
        }

        public virtual bool AllCaps
        {
            get => values.Value.AllCaps;
            set
            {
                var fontInfo = values.Value;
                fontInfo.AllCaps = value;
                values = Find(fontInfo);
            }
        }

        public virtual BaselineAlignment BaselineAlignment
        {
            get => values.Value.BaselineAlignment;
            set
            {
                var fontInfo = values.Value;
                fontInfo.BaselineAlignment = value;
                values = Find(fontInfo);
            }
        }

        public virtual Color Color
        {
            get => values.Value.Color;
            set
            {
                var fontInfo = values.Value;
                fontInfo.Color = value;
                values = Find(fontInfo);
            }
        }

        /// <summary>
        /// FontFamily is compared only when both sides have one, so a null family on either font
        /// matches any family; every other property must match exactly. target must not be null,
        /// since its properties are read without a check.
        /// </summary>
        public bool IsVisuallyEquivalent(UdfFont target)
        {
            //Exceptions
            if (target.FontFamily != null && FontFamily != null && target.FontFamily != FontFamily) return false;

            if (target.Size != Size) return false;
            if (target.Bold != Bold) return false;
            if (target.Italic != Italic) return false;
            if (target.StrikeOut != StrikeOut) return false;
            if (target.Underline != Underline) return false;
            if (target.AllCaps != AllCaps) return false;
            if (target.Bold != Bold) return false;
            if (target.BaselineAlignment != BaselineAlignment) return false;
            if (target.Color != Color) return false;

            return true;
        }

        /// <summary>
        /// Starts from Arial at 16 point, unlike Create(), which uses the cached defaults at 10
        /// point.
        /// </summary>
        public UdfFont()
            : this("Arial", 16)
        {

        }

        /// <summary>
        /// Builds a holder of its own from a copy of defaultValues and writes family and size into
        /// it directly. This holder is not in the cache, so the writes reach no other font.
        /// </summary>
        public UdfFont(string family, double size)
            : this(new FontInfoHolder(defaultValues))
        {
            values.Value.FontFamily = family;
            values.Value.Size = size;
        }

        private UdfFont(FontInfoHolder values)
        {
            this.values = values;
        }

        public static UdfFont Create()
        {
            // Shares the cached default holder. Later setters replace this instance's reference
            // instead of altering Default.
            return new UdfFont(Default);
        }

        public void Set(
            string family = null,
            double? size = null,
            bool? bold = null,
            bool? italic = null,
            bool? underline = null,
            BaselineAlignment? baselineAlignment = null,
            Color? color = null,
            bool? strikeOut = null,
            bool? allCaps = null
        )
        {
            // Applies all non-null arguments in one cache lookup instead of one lookup per changed
            // property.
            values = Find(values.Value, family, size, bold, italic, underline, baselineAlignment, color, strikeOut, allCaps);
        }

        public static UdfFont Create(
            UdfFont baseFont = null,
            string family = null,
            double? size = null,
            bool? bold = null,
            bool? italic = null,
            bool? underline = null,
            BaselineAlignment? baselineAlignment = null,
            Color? color = null,
            bool? strikeOut = null,
            bool? allCaps = null
        )
        {
            // A base font's value is copied, so the new font never alters the base; with no base
            // the defaults are used. Passing only family: "Verdana" gives the default format with
            // that family.
            FontInfo key = baseFont?.values.Value ?? defaultValues;
            return new UdfFont(Find(key, family, size, bold, italic, underline, baselineAlignment, color, strikeOut, allCaps));
        }

        private static FontInfoHolder Find(
            FontInfo key,
            string family = null,
            double? size = null,
            bool? bold = null,
            bool? italic = null,
            bool? underline = null,
            BaselineAlignment? baselineAlignment = null,
            Color? color = null,
            bool? strikeOut = null,
            bool? allCaps = null
        )
        {
            // key is a by-value parameter, so merging here changes only this method's copy.
            key.Merge(family, size, bold, italic, underline, baselineAlignment, color, strikeOut, allCaps);

            // Lookup and insertion run under one lock so two threads asking for the same new
            // format cannot both add it and end up with different holders.
            lock (fontCache)
            {
                if (!fontCache.ContainsKey(key))
                {
                    fontCache.Add(key, new FontInfoHolder(key));
                }

                // Returns the existing holder when the merged format is already cached, so equal
                // formats share one instance.
                return fontCache[key];
            }
        }

        public override bool Equals(object value)
        {
            if (value == null)
            {
                return false;
            }

            // Subclasses pass this check too, and the comparison below then reads their overridden
            // properties.
            UdfFont udf = value as UdfFont;

            if (udf == null)
            {
                return false;
            }

            bool returnValue = true;
            // The same reference short-circuits. Otherwise all nine properties are compared, with
            // Size using double.Equals so NaN equals NaN.
            if (ReferenceEquals(this, value))
            {
                return true;
            }

            //There are a some props that we can overlook when it comes to difference. Currently don't know what they are though.

            if (FontFamily == udf.FontFamily &&
                Size.Equals(udf.Size) &&
                Bold == udf.Bold &&
                Italic == udf.Italic &&
                StrikeOut == udf.StrikeOut &&
                Underline == udf.Underline &&
                AllCaps == udf.AllCaps &&
                BaselineAlignment == udf.BaselineAlignment &&
                Color == udf.Color)
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// The hash is based on the same values that Equals compares, so two equal fonts
        /// produce the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return values.Value.GetHashCode();
        }

        public virtual object Clone()
        {
            // The clone shares the holder. Setters swap references rather than writing into it, so
            // a change on either font does not reach the other.
            return new UdfFont(values);
        }

        #region IUdfSerializable Members

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            // Reads fields in the order Serialize writes them and wraps the result in a new,
            // uncached holder. Files with a schema version below 22 carry no color, so those fonts
            // get opaque black.
            values = new FontInfoHolder(new FontInfo
            {
                FontFamily = reader.ReadString(),
                Size = reader.ReadDouble(),
                Bold = reader.ReadBoolean(),
                Italic = reader.ReadBoolean(),
                StrikeOut = reader.ReadBoolean(),
                Underline = reader.ReadBoolean(),
                AllCaps = reader.ReadBoolean(),
                BaselineAlignment = (BaselineAlignment)reader.ReadInt32(),
                Color = fileContext.UdfSchemaVersion >= 22 ? reader.ReadColor() : Color.FromArgb(255, 0, 0, 0)
            });
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            // Write order must match the reads in Deserialize; baseline alignment is stored as a
            // 32-bit integer.
            writer.Write(FontFamily);
            writer.Write(Size);
            writer.Write(Bold);
            writer.Write(Italic);
            writer.Write(StrikeOut);
            writer.Write(Underline);
            writer.Write(AllCaps);
            writer.Write((int)BaselineAlignment);
            writer.Write(Color);
        }

        #endregion
    }
}
