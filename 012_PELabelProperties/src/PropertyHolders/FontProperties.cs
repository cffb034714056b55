/*
 * Holds a set of nullable font settings for label text, reads them from entities and writes them
 * back, and raises change notifications for a bound editor. ReadFrom gathers the fonts of a
 * rich-text entity and collapses each attribute to one nullable value; CreateFromList does the
 * same for any list of fonts. ApplyTo pushes the values onto an entity: rich-text documents get
 * new fonts at document, paragraph and run level, and other font-bearing entities have their font
 * changed in place. A null field is passed on to UdfFont.Create or Set rather than skipped, and
 * subscript and superscript are turned into one baseline alignment by ConvertToBaselineAlignment.
 * Sizes are held in points here and scaled by 96/72 when written back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using PE.UDF.Enumerations;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using PE.LabelProperties.Extension_Methods;
using System;
using System.Linq;

namespace PE.LabelProperties.PropertyHolders
{
    public class FontProperties : INotifyPropertyChanged, IEntityProperties, ICloneable
    {

        /// <summary>
        /// Raised only from the FontSize setter, and only when the stored size actually changes; it
        /// fires before the matching PropertyChanged notification.
        /// </summary>
        public event EventHandler FontSizeChangedEvent;
        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged or FontSizeChangedEvent is
        /// raised and the FontSize range check is skipped. Entities that are not RichTextEntity
        /// leave every field unchanged.
        /// </summary>
        public void ReadFrom(EntityBase entity)
        {
            var richTextEntity = entity as RichTextEntity;
            if (richTextEntity == null) return;
            // GetFontsFromRichTextDocument is a lazy iterator; ToArray runs it once so each
            // GetDistinctValue call below reads the same array instead of walking the document
            // again.
            UdfFont[] fonts = GetFontsFromRichTextDocument(richTextEntity).ToArray();
            var distinctFontBold = fonts.GetDistinctValue(font => font.Bold);
            bold = distinctFontBold;
            fontFamily = fonts.GetDistinctObject(font => font.FontFamily);
            fontSize = GetFontSize(fonts);
            var distinctFontItalic = fonts.GetDistinctValue(font => font.Italic);
            italic = distinctFontItalic;
            var distinctUnderline = fonts.GetDistinctValue(font => font.Underline);
            underline = distinctUnderline;
            var distinctFontStrikeOut = fonts.GetDistinctValue(font => font.StrikeOut);
            strikeout = distinctFontStrikeOut;
            var distinctColor = fonts.GetDistinctValue(font => font.Color);
            color = distinctColor;
            var isSubscript = fonts.GetDistinctValue(font => font.BaselineAlignment == BaselineAlignment.Subscript);
            subscript = isSubscript;
            var isSuperscript = fonts.GetDistinctValue(font => font.BaselineAlignment == BaselineAlignment.Superscript);
            superscript = isSuperscript;
            var distinctColor1 = fonts.GetDistinctValue(font => font.Color);
            color = distinctColor1;
            allCaps = fonts.GetDistinctValue(font => font.AllCaps);
        }

        public void ApplyTo(EntityBase e)
        {
            // Only the one entity is passed in, so a group is opened just one level deep before
            // the loop.
            var entities = GetAllEntities(new List<EntityBase> { e });
            foreach (EntityBase entity in entities)
            {
                // Each entity is tried as both types; the failed cast yields null, which both
                // Apply overloads ignore, and an entity that is both gets both updates.
                Apply(entity as RichTextEntity);
                Apply(entity as ISupportFont);
            }
        }

        protected void Apply(ISupportFont entity)
        {
            if (entity != null)
            {
                Apply((UdfFont)entity.GetFont());
            }
        }

        protected void Apply(RichTextEntity entity)
        {
            if (entity == null) return;

            // The entity's own document is updated first, then any empty siblings in the same
            // zone.
            Apply(entity, entity.Value);

            if (entity.ParentZoneContainer != null)
            {
                // Each item of LabelEntities is cast to RichTextEntity by the foreach, so every
                // item there must be one.
                foreach (RichTextEntity ent in entity.ParentZoneContainer.LabelEntities)
                {
                    // Only siblings whose text is exactly empty are restyled, so that text typed
                    // into them later picks up the same font; the entity itself is skipped because
                    // it was already done above.
                    if (ent != entity && ent.Value.Text == string.Empty)
                    {
                        Apply(ent, ent.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Guarantees at least one paragraph holding at least one run before any font is set, so
        /// the loops below always find something to style.
        /// </summary>
        private void Apply(RichTextEntity entity, RichTextDocument doc)
        {
            // Make sure there is a paragraph and a run. We only ever want to use 
            // the first of each
            RichTextParagraph rtp = doc.Paragraphs.FirstOrDefault();
            if (rtp == null)
            {
                rtp = new RichTextParagraph();
                rtp.CopyFrom(doc);
                doc.Paragraphs.Add(rtp);
            }

            RichTextRun rtr = rtp.Runs.FirstOrDefault();
            if (rtr == null)
            {
                rtr = new RichTextRun();
                rtr.CopyFrom(rtp);
                rtp.Runs.Add(rtr);
            }

            // An explicit size resets AutoSizeDelta to 0; when the size is mixed (null) the delta
            // is left as it was.
            if (fontSize != null)
            {
                entity.Value.AutoSizeDelta = 0;
            }
            BaselineAlignment? ba = ConvertToBaselineAlignment(subscript, superscript);
            // A non-null alignment is forced onto the document, every paragraph and every run.
            if (ba != null)
            {
                doc.Font.BaselineAlignment = ba.Value;
                foreach (var p in doc.Paragraphs)
                {
                    p.Font.BaselineAlignment = ba.Value;
                    foreach (var r in p.Runs)
                    {
                        r.Font.BaselineAlignment = ba.Value;
                    }
                }
            }
            else
            {
                // Here the alignment is null, so a non-null flag can only be false; then only runs
                // already in that state are moved back to Baseline. For example, Subscript false
                // with Superscript null turns subscript runs to Baseline and leaves superscript
                // runs untouched.
                foreach (var p in doc.Paragraphs)
                {
                    foreach (var r in p.Runs)
                    {
                        if (subscript != null)
                        {
                            if (r.Font.BaselineAlignment == BaselineAlignment.Subscript)
                            {
                                r.Font.BaselineAlignment = (bool)subscript ? BaselineAlignment.Subscript : BaselineAlignment.Baseline;
                            }
                        }
                        if (superscript != null)
                        {
                            if (r.Font.BaselineAlignment == BaselineAlignment.Superscript)
                            {
                                r.Font.BaselineAlignment = (bool)superscript ? BaselineAlignment.Superscript : BaselineAlignment.Baseline;
                            }
                        }
                    }
                }
            }


            // Converts the point size to 96-per-inch units; 12 points becomes 12 * 96 / 72 = 16.0.
            // A null size stays null.
            double? pointSize = fontSize == null ? (double?)null : (double)FontSize * 96 / 72;
            // The null sits in the slot where Apply(UdfFont) passes the baseline alignment to Set;
            // alignment is dealt with by the block above instead.
            doc.Font = UdfFont.Create(doc.Font,
                fontFamily,
                pointSize,
                bold,
                italic,
                underline,
                null,
                color,
                strikeout,
                allCaps);

            foreach (var p in doc.Paragraphs)
            {
                p.Font = UdfFont.Create(p.Font,
                    fontFamily,
                    pointSize,
                    bold,
                    italic,
                    underline,
                    null,
                    color,
                    strikeout,
                    allCaps);

                foreach (var r in p.Runs)
                {
                    r.Font = UdfFont.Create(r.Font,
                        fontFamily,
                        pointSize,
                        bold,
                        italic,
                        underline,
                        null,
                        color,
                        strikeout,
                        allCaps);
                }
            }
            // Called last, after every font in the document has been replaced.
            TextBaselineTools.CheckBaseline(doc);

        }

        /// <summary>
        /// Changes the given font object in place through Set and returns that same object; the
        /// ISupportFont overload discards the result, so the change only counts through that
        /// mutation.
        /// </summary>
        private UdfFont Apply(UdfFont font)
        {
            if (font == null) return null;
            var ba = ConvertToBaselineAlignment(subscript, superscript);
            // if null then we don't want to change anything
            font.Set(fontFamily, fontSize != null
                    ? (double?)fontSize.Value * 96 / 72 : (double?)null,
                    bold, italic, underline, ba, color,
                    strikeout, allCaps);
            return font;
        }

        /// <summary>
        /// Yields the fonts that describe the visible text: the document font when there are no
        /// paragraphs, a paragraph's font when it has no runs, and otherwise run fonts.
        /// </summary>
        protected static IEnumerable<UdfFont> GetFontsFromRichTextDocument(RichTextEntity richText)
        {
            RichTextDocument document = richText.Value;
            IList<RichTextParagraph> paragraphs = document.Paragraphs;
            if (paragraphs.Count == 0)
            {
                yield return document.Font;
            }
            else
            {
                foreach (RichTextParagraph paragraph in paragraphs)
                {
                    IList<RichTextRun> runs = paragraph.Runs;
                    if (runs.Count == 0)
                    {
                        yield return paragraph.Font;
                    }
                    else
                    {
                        // Splits runs into those with real text and those that are empty or hold
                        // only a zero-width space. With runs "", "abc" and a zero-width space,
                        // only the "abc" run's font is yielded; if no run has real text, all runs
                        // are used so the paragraph still yields fonts.
                        var group = runs
                            .ToLookup(run => !string.IsNullOrEmpty(run.Text) && run.Text != RichTextRun.ZeroWidthSpace);
                        // A lookup returns an empty sequence for a missing key, so group[true] is
                        // safe to test even when no run has text.
                        IEnumerable<RichTextRun> useRuns = group[true].Any() ? group[true] : group[false];

                        foreach (RichTextRun run in useRuns)
                        {
                            yield return run.Font;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps non-group entities and adds the direct children of each group; a group nested
        /// inside a group is added as a GroupEntity itself and its own children are not reached.
        /// </summary>
        protected IEnumerable<EntityBase> GetAllEntities(IEnumerable<EntityBase> labelEntities)
        {
            List<EntityBase> entities = labelEntities.Where(x => !(x is GroupEntity)).ToList();
            foreach (var entity in labelEntities.Where(x => x is GroupEntity).ToList())
            {
                entities.AddRange(((GroupEntity)entity).EntityList.ToList());
            }
            return entities;
        }

        /// <summary>
        /// Null means the attribute is unset or mixed; the same holds for the other nullable
        /// settings below.
        /// </summary>
        private bool? allCaps;
        public bool? AllCaps
        {
            get
            {
                return allCaps;
            }
            set
            {
                allCaps = value;
                OnPropertyChanged("AllCaps");
            }
        }

        private bool? bold;
        public bool? Bold
        {
            get { return bold; }
            set
            {
                bold = value;
                OnPropertyChanged("Bold");
            }
        }

        private string fontFamily;
        public string FontFamily
        {
            get { return fontFamily; }
            set
            {
                fontFamily = value;
                OnPropertyChanged("FontFamily");
            }
        }

        /// <summary>
        /// The minimum number of dots or points a font can be.
        /// </summary>
        public const double MinimumFontSize = .5;

        /// <summary>
        /// The maximum number of dots or points a font can be.
        /// </summary>
        public const int MaximumFontSize = 9999;

        /// <summary>
        /// Stored in points; Apply converts it to 96-per-inch units when writing fonts back.
        /// </summary>
        private double? fontSize;
        public double? FontSize
        {
            get { return fontSize; }
            set
            {
                // Zero is ignored silently, so the stored size stays as it was and no events fire;
                // null is accepted and means mixed or unset.
                if (value == 0) return;
                double? val = value;
                if (val != null)
                {
                    //fix floating point error
                    var fontSizeList = new List<double>
                    {
                        Math.Floor(val.Value),
                        Math.Ceiling(val.Value),
                        Math.Floor(val.Value) + .5
                    };
                    // Snaps values within 0.001 of a whole or half size. 11.9995 is 0.0005 from 12
                    // and becomes 12; 10.4996 is 0.0004 from 10.5 and becomes 10.5; 10.3 matches
                    // none and is kept.
                    foreach (double number in fontSizeList)
                    {
                        double temp = Math.Abs(number - val.Value);
                        if (temp <= .001)
                        {
                            val = number;
                            break;
                        }
                    }
                    // The range check runs after snapping, so 0.4996 snaps to 0.5 and passes,
                    // while 0.2 or any negative value throws.
                    if (!IsValidFontSize(val.Value))
                    {
                        throw new ArgumentOutOfRangeException("FontSize");
                    }
                }
                // Setting the same value again raises neither event.
                if (fontSize != val) //only fire event once
                {
                    fontSize = val;
                    OnFontSizeChanged();
                    OnPropertyChanged("FontSize");
                }
            }
        }

        private Guid? iD;
        public Guid? ID
        {
            get { return iD; }
            set
            {
                iD = value;
                OnPropertyChanged("ID");
            }
        }

        private bool? italic;
        public bool? Italic
        {
            get { return italic; }
            set
            {
                italic = value;
                OnPropertyChanged("Italic");
            }
        }

        private bool? strikeout;
        public bool? Strikeout
        {
            get { return strikeout; }
            set
            {
                strikeout = value;
                OnPropertyChanged("Strikeout");
            }
        }

        private object tag;
        public object Tag
        {
            get { return tag; }
            set
            {
                tag = value;
                OnPropertyChanged("Tag");
            }
        }

        private bool? underline;
        public bool? Underline
        {
            get { return underline; }
            set
            {
                underline = value;
                OnPropertyChanged("Underline");
            }
        }

        // subscript and superscript

        private bool? subscript;
        /// <summary>
        /// Setting true forces Superscript to false (through the field, so its setter does not run)
        /// unless it is already false; setting false or null leaves Superscript alone.
        /// </summary>
        public bool? Subscript
        {
            get { return subscript; }
            set
            {
                subscript = value;
                OnPropertyChanged("Subscript");
                // can't be both superscript and subscript
                // keep the other property set to false
                if (subscript != null && (bool)subscript)
                {
                    if (superscript == null || (bool)superscript)
                    {
                        superscript = false;
                        OnPropertyChanged("Superscript");
                    }
                }
            }
        }

        private bool? superscript;
        /// <summary>
        /// Mirrors Subscript: setting true forces Subscript to false unless it is already false.
        /// </summary>
        public bool? Superscript
        {
            get { return superscript; }
            set
            {
                superscript = value;
                OnPropertyChanged("Superscript");
                // can't be both superscript and subscript
                // keep the other property set to false
                if (superscript != null && (bool)superscript)
                {
                    if (subscript == null || (bool)subscript)
                    {
                        subscript = false;
                        OnPropertyChanged("Subscript");
                    }
                }
            }
        }

        private Color? color;
        public Color? Color
        {
            get { return color; }
            set
            {
                color = value;
                OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// Not part of Equals, GetHashCode or CopyTo; only the copy constructor carries it over, as
        /// a shared reference.
        /// </summary>
        protected SelectionProperties selectionProperties;

        public SelectionProperties SelectionProperties
        {
            get { return selectionProperties; }
            set
            {
                selectionProperties = value;
                OnPropertyChanged("SelectionProperties");
            }
        }

        public FontProperties()
        {
        }

        /// <summary>
        /// Copies fields directly, so the copy raises no events, and Tag and SelectionProperties
        /// are shared with the source rather than duplicated.
        /// </summary>
        public FontProperties(FontProperties font)
        {
            allCaps = font.AllCaps;
            bold = font.Bold;
            fontFamily = font.FontFamily;
            fontSize = font.FontSize;
            iD = font.ID;
            italic = font.Italic;
            strikeout = font.Strikeout;
            tag = font.Tag;
            underline = font.Underline;
            color = font.Color;
            selectionProperties = font.selectionProperties;
            superscript = font.Superscript;
            subscript = font.Subscript;
        }

        public FontProperties Clone()
        {
            return new FontProperties(this);
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion

        /// <summary>
        /// Uses the property setters, so the Subscript and Superscript setters may adjust each
        /// other as they are assigned in that order. The fonts sequence is enumerated once per
        /// attribute plus once for the size.
        /// </summary>
        public static FontProperties CreateFromList(IEnumerable<UdfFont> fonts)
        {
            var fontProperties = new FontProperties
            {
                AllCaps = fonts.GetDistinctValue(font => font.AllCaps),
                Bold = fonts.GetDistinctValue(font => font.Bold),                
                FontFamily = fonts.GetDistinctObject(font => font.FontFamily),
                Italic = fonts.GetDistinctValue(font => font.Italic),                
                Strikeout = fonts.GetDistinctValue(font => font.StrikeOut),                
                Underline = fonts.GetDistinctValue(font => font.Underline), 
                Color = fonts.GetDistinctValue(font => font.Color),
                Subscript = fonts.GetDistinctValue(font => font.BaselineAlignment == BaselineAlignment.Subscript),
                Superscript = fonts.GetDistinctValue(font => font.BaselineAlignment == BaselineAlignment.Superscript)
            };
            var listFontSize = GetFontSize(fonts);
            if (listFontSize != null)
            {  
                // Clamps into the valid range before calling the setter so it cannot throw: 12000
                // becomes 9999 and 0.3 becomes 0.5.
                fontProperties.FontSize = listFontSize >= MinimumFontSize
                        ? (listFontSize <= MaximumFontSize ? listFontSize : MaximumFontSize)
                        : MinimumFontSize;
            }
            return fontProperties;
        }

        public static bool operator ==(FontProperties f1, FontProperties f2)
        {
            if (ReferenceEquals(f1, f2))
                return true;
            if (ReferenceEquals(f1, null) || ReferenceEquals(f2, null))
            {
                return false;
            }
            return f1.Equals(f2);
        }

        public static bool operator !=(FontProperties f1, FontProperties f2)
        {
            return !(f1 == f2);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact type, so an instance of a derived class is never equal through
            // this overload even when every field matches.
            if (obj.GetType() != typeof(FontProperties)) return false;
            return Equals((FontProperties)obj);
        }

        public bool Equals(FontProperties obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Compares all twelve settings, including ID and Tag; Tag goes through object.Equals.
            // SelectionProperties is left out.
            return obj.allCaps.Equals(allCaps) &&
                obj.bold.Equals(bold) &&
                Equals(obj.fontFamily, fontFamily) &&
                obj.fontSize.Equals(fontSize) &&
                obj.iD.Equals(iD) &&
                obj.italic.Equals(italic) &&
                obj.strikeout.Equals(strikeout) &&
                Equals(obj.tag, tag) &&
                obj.underline.Equals(underline) &&
                obj.Color.Equals(color)&&
                obj.subscript.Equals(subscript)&&
                obj.superscript.Equals(superscript);
        }

        public override int GetHashCode()
        {
            // Combines each field with multiply-by-397 and XOR; null values contribute 0.
            int result = allCaps.HasValue ? allCaps.Value.GetHashCode() : 0;
            result = (result * 397) ^ (bold.HasValue ? bold.Value.GetHashCode() : 0);
            result = (result * 397) ^ (fontFamily != null ? fontFamily.GetHashCode() : 0);
            result = (result * 397) ^ (fontSize.HasValue ? fontSize.Value.GetHashCode() : 0);
            result = (result * 397) ^ (iD.HasValue ? iD.Value.GetHashCode() : 0);
            result = (result * 397) ^ (italic.HasValue ? italic.Value.GetHashCode() : 0);
            result = (result * 397) ^ (strikeout.HasValue ? strikeout.Value.GetHashCode() : 0);
            result = (result * 397) ^ (tag != null ? tag.GetHashCode() : 0);
            result = (result * 397) ^ (underline.HasValue ? underline.Value.GetHashCode() : 0);
            result = (result * 397) ^ (color.HasValue ? color.Value.GetHashCode() : 0);
            result = (result * 397) ^ (subscript.HasValue ? subscript.Value.GetHashCode() : 0);
            result = (result * 397) ^ (superscript.HasValue ? superscript.Value.GetHashCode() : 0);
            result = (result * 397) ^ (color.HasValue ? color.Value.GetHashCode() : 0);
            return result;
        }

        /// <summary>
        /// Goes through the setters, so the target raises PropertyChanged for every property,
        /// FontSize is validated, and a zero size would be ignored. SelectionProperties is not
        /// copied.
        /// </summary>
        public void CopyTo(FontProperties properties)
        {
            properties.AllCaps = allCaps;            
            properties.Bold = bold;
            properties.FontFamily = fontFamily;
            properties.FontSize = fontSize;
            properties.ID = iD;
            properties.Italic = italic;
            properties.Strikeout = strikeout;
            properties.Tag = tag;
            properties.Underline = underline;
            properties.Color = color;
            properties.Subscript = subscript;
            properties.Superscript = superscript;
        }

        /// <summary>
        /// Bounds are inclusive, so 0.5 and 9999 both pass.
        /// </summary>
        private bool IsValidFontSize(double size)
        {
            return size >= MinimumFontSize && size <= MaximumFontSize;
        }

        /// <summary>
        /// Superscript wins when both flags are true; both explicitly false gives Baseline; any
        /// other mix, such as false and null, gives null, meaning leave alignment as it is. The
        /// parameters shadow the fields of the same names.
        /// </summary>
        private BaselineAlignment? ConvertToBaselineAlignment(bool? subscript, bool? superscript)
        {
            BaselineAlignment? ba = null;
            if (superscript != null && (bool)superscript)
            {
                ba = BaselineAlignment.Superscript;
            }
            else if (subscript != null && (bool)subscript)
            {
                ba = BaselineAlignment.Subscript;
            }
            else if (superscript != null && subscript != null &&
                (bool)superscript == false && (bool)subscript == false)
            {
                ba = BaselineAlignment.Baseline;
            }
            return ba;
        }

        /// <summary>
        /// Each font size, held in dots, is converted to points and back to dots before comparing,
        /// so the distinct check works on the converted values; a single shared value is returned
        /// in points, otherwise null.
        /// </summary>
        protected static double? GetFontSize(IEnumerable<UdfFont> fonts)
        {
            var list = new List<double>();
            foreach (UdfFont entityFont in fonts)
                list.Add(entityFont.Size.DotsToPoints().PointsToDots());

            double? fontSize = list.GetDistinctValue(font => font);
            return fontSize != null ? (double?) fontSize.Value.DotsToPoints() : fontSize;
        }

        protected void OnFontSizeChanged()
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = FontSizeChangedEvent;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Empty virtual hook that derived classes can override.
        /// </summary>
        protected virtual void OnRichTextSelectionChanged(object sender, EventArgs e)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public and virtual, so derived classes and outside callers can raise notifications for
        /// any property name.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
