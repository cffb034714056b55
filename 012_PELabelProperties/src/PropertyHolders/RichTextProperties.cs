/*
 * Holds a nullable snapshot of one rich text entity's settings for editing, and writes that
 * snapshot back onto entities. ReadFrom fills the backing fields straight from an entity, so it
 * raises no change events and runs no validation. The public setters raise PropertyChanged only
 * when a value really changes, and they range-check ExpandCondensePercentage, LineSpacing and
 * HeightAdjustment. ApplyTo gathers the text entities behind an entity and writes every non-null
 * setting onto them, including the paragraph text, orientation, alignment and line spacing. Clone
 * and CopyTo copy values with percentage validation suspended, and Equals and GetHashCode compare
 * by value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PE.UDF.Enumerations;
using CymeNia.UDF;
using CymeNia.UDF.Enumerations;
using TextAlignment = PE.UDF.Enumerations.TextAlignment;

namespace PE.LabelProperties.PropertyHolders
{
    /// <summary>
    /// A null field usually means one of two things. After ReadFrom it means the entity's
    /// paragraphs disagree (for alignment and line spacing). During Apply it means leave the
    /// entity's setting as it is. The exceptions are isVerticalInputEnabled, where null counts as
    /// false, and value, where null skips the text rewrite.
    /// </summary>
    public class RichTextProperties : IEntityProperties, ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// These bounds are used by the LineSpacing setter, and MinimumNegativeLineSpacing is the
        /// lower bound for HeightAdjustment. Both lower bounds hold the same value, so the two
        /// properties currently accept the same range.
        /// </summary>
        private const int MinimumLineSpacing = -1638;
        private const int MaximumLineSpacing = 19656;
        private const int MinimumNegativeLineSpacing = -1638;

        /// <summary>
        /// This is the inclusive range enforced by the ExpandCondensePercentage setter, and only
        /// while doValidationChecking is true.
        /// </summary>
        public const double MaxExpandCondensePercentage = 200;
        public const double DefaultExpandCondensePercentage = 100;
        public const double MinExpandCondensePercentage = 50;

        /// <summary>
        /// Set only through its property and copied by CopyTo. ReadFrom and Apply never touch it,
        /// and Equals does not compare it.
        /// </summary>
        private bool? canToggleVerticalInput;
        /// <summary>
        /// ReadFrom does not read this from the entity. Apply treats null the same as false, so
        /// applying with null switches vertical input off on the entity.
        /// </summary>
        private bool? isVerticalInputEnabled;
        private bool? autoNumbered;
        private double? expandCondensePercentage;
        private bool? autoFit;
        private bool? isWrapText;
        private bool? canVerticallyAutoSizeWithWrap;
        private double? minAutoSizedHeightWithWrap;
        private double? maxAutoSizedHeightWithWrap;
        private HorizontalAlignment? horizontalAlignment;
        private VerticalAlignment? verticalAlignment;
        private WeedingType? weeding;
        private bool? isUnique;
        private bool? underline6And9;
        private double? lineSpacing;
        private bool? trimVerticalMargins;
        private double? heightAdjustment;
        private bool? isReverseColor;
        /// <summary>
        /// Plain text in which '\n' separates paragraphs. The setter stores null as an empty
        /// string, so null only appears before any assignment.
        /// </summary>
        private string value;
        /// <summary>
        /// Exposed for callers only. CopyTo, Equals, GetHashCode and Apply all ignore it.
        /// </summary>
        protected SelectionProperties selectionProperties;

        /// <summary>
        /// Like the other simple setters, this one compares the nullable values first. Null to null
        /// counts as unchanged, and only a real change stores the value and raises PropertyChanged.
        /// </summary>
        public bool? CanToggleVerticalInput
        {
            get => this.canToggleVerticalInput;
            set
            {
                if (this.canToggleVerticalInput != value)
                {
                    this.canToggleVerticalInput = value;
                    this.OnPropertyChanged("CanToggleVerticalInput");
                }
            }
        }

        public bool? IsVerticalInputEnabled
        {
            get => this.isVerticalInputEnabled;
            set
            {
                if (this.isVerticalInputEnabled != value)
                {
                    this.isVerticalInputEnabled = value;
                    this.OnPropertyChanged("IsVerticalInputEnabled");
                }
            }
        }

        [DefaultValue(1)]
        public double? ExpandCondensePercentage
        {
            get => this.expandCondensePercentage;
            set
            {
                // The check is skipped while doValidationChecking is false, which CopyTo arranges
                // so that any stored value can be copied.
                if (this.doValidationChecking)
                {
                    // A lifted comparison with null yields false, so null always passes. For
                    // example, 49.9 throws, while 50 and 200 are accepted.
                    if ((value < MinExpandCondensePercentage) || (value > MaxExpandCondensePercentage))
                    {
                        throw new ArgumentException($"Value should be between {MinExpandCondensePercentage} and {MaxExpandCondensePercentage}");
                    }
                }

                if (this.expandCondensePercentage != value)
                {
                    this.expandCondensePercentage = value;
                    this.OnPropertyChanged("ExpandCondensePercentage");
                }
            }
        }

        public bool? AutoFit
        {
            get => this.autoFit;
            set
            {
                if (this.autoFit != value)
                {
                    this.autoFit = value;
                    this.OnPropertyChanged("AutoFit");
                }
            }
        }

        public bool? AutoNumbered
        {
            get
            {
                return this.autoNumbered;
            }
            set
            {
                if (this.autoNumbered != value)
                {
                    this.autoNumbered = value;
                    this.OnPropertyChanged("AutoNumbered");
                }
            }
        }

        public bool? IsWrapText
        {
            get => this.isWrapText;
            set
            {
                if (this.isWrapText != value)
                {
                    this.isWrapText = value;
                    this.OnPropertyChanged("IsWrapText");
                }
            }
        }

        public bool? IsReverseColor
        {
            get => this.isReverseColor;
            set
            {
                if (this.isReverseColor != value)
                {
                    this.isReverseColor = value;
                    this.OnPropertyChanged("IsReverseColor");
                }
            }
        }

        public bool? CanVerticallyAutoSizeWithWrap
        {
            get => this.canVerticallyAutoSizeWithWrap;
            set
            {
                if (this.canVerticallyAutoSizeWithWrap != value)
                {
                    this.canVerticallyAutoSizeWithWrap = value;
                    this.OnPropertyChanged("CanVerticallyAutoSizeWithWrap");
                }
            }
        }

        public double? MinAutoSizedHeightWithWrap
        {
            get => this.minAutoSizedHeightWithWrap;
            set
            {
                if (this.minAutoSizedHeightWithWrap != value)
                {
                    this.minAutoSizedHeightWithWrap = value;
                    this.OnPropertyChanged("MinAutoSizedHeightWithWrap");
                }
            }
        }

        public double? MaxAutoSizedHeightWithWrap
        {
            get => this.maxAutoSizedHeightWithWrap;
            set
            {
                if (this.maxAutoSizedHeightWithWrap != value)
                {
                    this.maxAutoSizedHeightWithWrap = value;
                    this.OnPropertyChanged("MaxAutoSizedHeightWithWrap");
                }
            }
        }

        public HorizontalAlignment? HorizontalAlignment
        {
            get => this.horizontalAlignment;
            set
            {
                if (this.horizontalAlignment != value)
                {
                    this.horizontalAlignment = value;
                    this.OnPropertyChanged("HorizontalAlignment");
                }
            }
        }

        public VerticalAlignment? VerticalAlignment
        {
            get => this.verticalAlignment;
            set
            {
                if (this.verticalAlignment != value)
                {
                    this.verticalAlignment = value;
                    this.OnPropertyChanged("VerticalAlignment");
                }
            }
        }

        public WeedingType? Weeding
        {
            get => this.weeding;
            set
            {
                if (this.weeding != value)
                {
                    this.weeding = value;
                    this.OnPropertyChanged("Weeding");
                }
            }
        }

        public bool? IsUnique
        {
            get => this.isUnique;
            set
            {
                if (this.isUnique != value)
                {
                    this.isUnique = value;
                    this.OnPropertyChanged("IsUnique");
                }
            }
        }

        public bool? Underline6And9
        {
            get => this.underline6And9;
            set
            {
                if (this.underline6And9 != value)
                {
                    this.underline6And9 = value;
                    this.OnPropertyChanged("Underline6And9");
                }
            }
        }

        public bool? TrimVerticalMargins
        {
            get => this.trimVerticalMargins;
            set
            {
                if (this.trimVerticalMargins != value)
                {
                    this.trimVerticalMargins = value;
                    this.OnPropertyChanged("TrimVerticalMargins");
                }
            }
        }

        public double? LineSpacing
        {
            get => this.lineSpacing;
            set
            {
                // The value is snapped before the range check. A value within 0.001 of its floor,
                // its ceiling or its floor plus 0.5 is replaced by that number, tested in that
                // order. For example, 11.9995 becomes 12 and 12.4996 becomes 12.5.
                double? newValue = value;
                if (newValue.HasValue)
                {
                    List<double> possibleValues = new List<double>
                                                      {
                                                          Math.Floor(newValue.Value),
                                                          Math.Ceiling(newValue.Value),
                                                          Math.Floor(newValue.Value) + 0.5
                                                      };
                    foreach (double v in possibleValues)
                    {
                        double diff = Math.Abs(v - newValue.Value);
                        // For NaN every difference is NaN and this test fails, so NaN is stored
                        // unchanged. Equals and GetHashCode map NaN to null for that reason.
                        if (diff <= 0.001)
                        {
                            newValue = v;
                            break;
                        }
                    }

                    // Unlike the percentage check, this runs regardless of doValidationChecking,
                    // so CopyTo can still throw here. NaN passes because comparisons with NaN are
                    // false.
                    if ((newValue.Value < MinimumLineSpacing) || (newValue.Value > MaximumLineSpacing))
                    {
                        throw new ArgumentOutOfRangeException(nameof(this.LineSpacing));
                    }
                }

                if (this.lineSpacing != newValue)
                {
                    this.lineSpacing = newValue;
                    this.OnPropertyChanged("LineSpacing");
                }
            }
        }

        public double? HeightAdjustment
        {
            get => this.heightAdjustment;
            set
            {
                // The range check runs only when the value differs. A repeated out-of-range value
                // that is already stored is therefore not re-checked, and null always passes.
                if (this.heightAdjustment != value)
                {
                    // The lower bound is MinimumNegativeLineSpacing, and this check also ignores
                    // doValidationChecking.
                    if ((value < MinimumNegativeLineSpacing) || (value > MaximumLineSpacing))
                    {
                        throw new ArgumentOutOfRangeException("Height Adjustment");
                    }

                    this.heightAdjustment = value;
                    this.OnPropertyChanged("HeightAdjustment");
                }
            }
        }

        public SelectionProperties SelectionProperties
        {
            get => this.selectionProperties;
            // There is no equality test here, so assigning the same reference still raises
            // PropertyChanged.
            set
            {
                this.selectionProperties = value;
                this.OnPropertyChanged("SelectionProperties");
            }
        }

        public string Value
        {
            get => this.value;
            set
            {
                // The comparison uses the incoming value before normalisation. Null and empty are
                // then both stored as an empty string.
                if (this.value != value)
                {
                    this.value = string.IsNullOrEmpty(value) ? string.Empty : value;
                    this.OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// The entity is wrapped in a list so that GetAllTextEntities returns either the entity
        /// itself, if it is a rich text entity, or the rich text members of a group. Every entity
        /// found receives the full set of settings.
        /// </summary>
        public void ApplyTo(EntityBase e)
        {
            RichTextEntity[] texts = this.GetAllTextEntities(new List<EntityBase> { e });

            foreach (RichTextEntity entity in texts)
            {
                this.Apply(entity);
            }
        }

        public void ReadFrom(EntityBase entity)
        {
            // Any other entity type leaves this object completely unchanged.
            if (!(entity is RichTextEntity richTextEntity))
            {
                return;
            }

            // The backing fields are assigned directly, so no PropertyChanged fires and no
            // snapping or range checks run. CanToggleVerticalInput and IsVerticalInputEnabled keep
            // their previous values.
            this.isWrapText = richTextEntity.IsWrapText;
            this.canVerticallyAutoSizeWithWrap = richTextEntity.CanVerticallyAutoSizeWithWrap;
            this.minAutoSizedHeightWithWrap = richTextEntity.MinAutoSizedHeightWithWrap;
            this.maxAutoSizedHeightWithWrap = richTextEntity.MaxAutoSizedHeightWithWrap;
            this.autoFit = richTextEntity.AutoFit;
            this.autoNumbered = richTextEntity.AutoNumbered;
            this.expandCondensePercentage = richTextEntity.ExpandCondensePercentage;
            this.underline6And9 = richTextEntity.Underline6And9;
            // This becomes null when the document-level alignment and the paragraph alignments do
            // not all match.
            this.horizontalAlignment = GetHorizontalAlignment(richTextEntity);
            this.verticalAlignment = richTextEntity.VerticalTextAlignment;
            this.weeding = richTextEntity.Weeding;
            this.isUnique = richTextEntity.IsUnique;
            // This becomes null unless every paragraph shares one spacing. The shared value is
            // scaled by 72/96, so a paragraph value of 16 is read back as 12.
            this.lineSpacing = this.GetLineSpacing(richTextEntity);
            this.trimVerticalMargins = richTextEntity.TrimVerticalMargins;
            this.heightAdjustment = richTextEntity.HeightAdjustment;
            this.isReverseColor = richTextEntity.IsReverseColor;
            this.value = richTextEntity.Value.Text;
        }

        /// <summary>
        /// The copy is made through CopyTo on a fresh instance, so SelectionProperties is not
        /// carried over.
        /// </summary>
        public RichTextProperties Clone() => this.CopyTo(new RichTextProperties());

        object ICloneable.Clone() => this.Clone();

        public RichTextProperties CopyTo(RichTextProperties properties)
        {
            // The target's current flag is saved so it can be restored afterwards. Turning it off
            // lets any ExpandCondensePercentage value be copied.
            bool vc = properties.doValidationChecking;
            properties.doValidationChecking = false;

            // The public setters are used, so the target raises PropertyChanged for each property
            // that changes. LineSpacing is re-snapped and range-checked again, and
            // HeightAdjustment is re-checked when it differs.
            properties.CanToggleVerticalInput = this.CanToggleVerticalInput;
            properties.IsVerticalInputEnabled = this.IsVerticalInputEnabled;
            properties.ExpandCondensePercentage = this.ExpandCondensePercentage;
            properties.IsWrapText = this.IsWrapText;
            properties.CanVerticallyAutoSizeWithWrap = this.CanVerticallyAutoSizeWithWrap;
            properties.MinAutoSizedHeightWithWrap = this.MinAutoSizedHeightWithWrap;
            properties.MaxAutoSizedHeightWithWrap = this.MaxAutoSizedHeightWithWrap;
            properties.AutoFit = this.AutoFit;
            properties.AutoNumbered = this.AutoNumbered;
            properties.HorizontalAlignment = this.HorizontalAlignment;
            properties.VerticalAlignment = this.VerticalAlignment;
            properties.Weeding = this.Weeding;
            properties.IsUnique = this.IsUnique;
            properties.Underline6And9 = this.Underline6And9;
            properties.LineSpacing = this.LineSpacing;
            properties.TrimVerticalMargins = this.TrimVerticalMargins;
            properties.HeightAdjustment = this.HeightAdjustment;
            properties.IsReverseColor = this.IsReverseColor;
            properties.Value = this.Value;

            properties.doValidationChecking = vc;
            return properties;
        }

        /// <summary>
        /// Applies the settings to the entity's own document first. It then applies them to every
        /// other empty-text entity in the same zone container, so that blank siblings pick up the
        /// same formatting.
        /// </summary>
        private void Apply(RichTextEntity entity)
        {
            if (entity == null)
            {
                return;
            }

            this.Apply(entity, entity.Value);

            if (entity.ParentZoneContainer != null)
            {
                // The foreach casts each member of LabelEntities to RichTextEntity, so every
                // member of the container must be of that type.
                foreach (RichTextEntity otherEntity in entity.ParentZoneContainer.LabelEntities)
                {
                    // A sibling that already holds text is skipped. Only siblings whose text is
                    // exactly the empty string are formatted.
                    if (!ReferenceEquals(otherEntity, entity) && (otherEntity.Value.Text == string.Empty))
                    {
                        this.Apply(otherEntity, otherEntity.Value);
                        // Apply also writes this.value into the sibling's paragraphs, so the text
                        // is reset to empty afterwards and the sibling keeps only the formatting.
                        otherEntity.Value.Text = string.Empty;
                    }
                }
            }
        }

        private void Apply(RichTextEntity entity, RichTextDocument doc)
        {
            // An empty document first gets one paragraph built from the document's own formatting.
            // This gives the text rewrite below a paragraph to reuse.
            if (doc.Paragraphs.Count == 0)
            {
                RichTextParagraph firstParagraph = new RichTextParagraph();
                firstParagraph.CopyFrom(doc);
                doc.Paragraphs.Add(firstParagraph);
            }

            if (this.value != null)
            {
                int i = 0;
                // Each '\n'-separated piece maps to the paragraph at the same index. For example,
                // "A\nB" applied to a three-paragraph document rewrites paragraphs 0 and 1 and
                // then removes paragraph 2.
                string[] strParagraphs = this.value.Split('\n');
                foreach (string strParagraph in strParagraphs)
                {
                    if (doc.Paragraphs.Count > i)
                    {
                        // The paragraph's first run is kept as the template so its formatting
                        // survives. All other runs are dropped, and the new text goes into that
                        // single run.
                        RichTextParagraph paragraph = doc.Paragraphs[i];
                        RichTextRun run = paragraph.Runs[0];
                        paragraph.Runs.Clear();
                        paragraph.Runs.Add(run);
                        paragraph.Runs[0].Text = strParagraph;
                    }
                    else
                    {
                        // When the text has more lines than the document has paragraphs, the extra
                        // lines become new paragraphs that use the document's font.
                        RichTextParagraph paragraph = new RichTextParagraph();
                        UdfFont fontClone = (UdfFont)doc.Font.Clone();
                        paragraph.Runs.Add(new RichTextRun { Text = strParagraph, Font = doc.Font });
                        doc.Paragraphs.Add(paragraph);
                    }

                    i++;
                }

                // Surplus paragraphs are removed one at a time at the same index f, because each
                // removal shifts the following paragraphs down. The loop runs count minus i times.
                int f = i;
                int count = doc.Paragraphs.Count();
                for (int j = i; j < count; j++)
                {
                    doc.Paragraphs.RemoveAt(f);
                }
            }

            entity.RemoveStringProperty("IsAppDefaultText"); // if we got here, then the text should not be treated as being app default text
            // The desired orientation (with null counted as false) is compared with the entity's
            // current orientation. When they differ, the whole document is converted in the needed
            // direction.
            if (!((this.isVerticalInputEnabled.HasValue && this.isVerticalInputEnabled.Value) == entity.IsVerticalInputEnabled))
            {
                if (this.isVerticalInputEnabled.HasValue && this.isVerticalInputEnabled.Value)
                {
                    // horizontal to vertical
                    entity.Value = TextManipulationUtilities.VerticalizeTextMobile(entity.Value);
                }
                else
                {
                    // vertical to horizontal
                    entity.Value = TextManipulationUtilities.HorizontalizeText(entity.Value);
                }
            }
            else
            {
                // The orientation is unchanged but vertical. If the text contains no
                // Environment.NewLine, for example because it has just been rewritten above, it is
                // verticalised again.
                if (this.isVerticalInputEnabled.HasValue && this.isVerticalInputEnabled.Value && !entity.Value.Text.Contains(Environment.NewLine))
                {
                    // With AutoFit on, the first run's font size and the document's AutoSizeDelta
                    // are set before the conversion. This requires at least one paragraph with at
                    // least one run.
                    if (entity.AutoFit)
                    {
                        RichTextElement text = entity.Value.Paragraphs[0].Runs[0];
                        text.Font.Size = 13;
                        entity.Value.AutoSizeDelta = -1.2;
                    }

                    entity.Value = TextManipulationUtilities.VerticalizeTextMobile(entity.Value);
                }
            }

            // Recorded only after the conversions above, because those conversions compare against
            // the entity's previous state.
            entity.IsVerticalInputEnabled = this.isVerticalInputEnabled.HasValue && this.isVerticalInputEnabled.Value;

            // From here on, each setting is written only when it is non-null and differs from the
            // entity's value. Null leaves the entity's own value in place.
            if (this.isWrapText.HasValue && (entity.IsWrapText != this.isWrapText.Value))
            {
                entity.IsWrapText = this.isWrapText.Value;
            }

            if (this.canVerticallyAutoSizeWithWrap.HasValue && (entity.CanVerticallyAutoSizeWithWrap != this.canVerticallyAutoSizeWithWrap.Value))
            {
                entity.CanVerticallyAutoSizeWithWrap = this.canVerticallyAutoSizeWithWrap.Value;
            }

            if (this.weeding.HasValue && (entity.Weeding != this.weeding.Value))
            {
                entity.Weeding = this.weeding.Value;
            }

            if (this.isUnique.HasValue && (entity.IsUnique != this.isUnique.Value))
            {
                entity.IsUnique = this.isUnique.Value;
            }

            if (this.minAutoSizedHeightWithWrap.HasValue && (entity.MinAutoSizedHeightWithWrap != this.minAutoSizedHeightWithWrap.Value))
            {
                entity.MinAutoSizedHeightWithWrap = this.minAutoSizedHeightWithWrap.Value;
            }

            if (this.maxAutoSizedHeightWithWrap.HasValue && (entity.MaxAutoSizedHeightWithWrap != this.maxAutoSizedHeightWithWrap.Value))
            {
                entity.MaxAutoSizedHeightWithWrap = this.maxAutoSizedHeightWithWrap.Value;
            }

            if (this.autoFit.HasValue && (entity.AutoFit != this.autoFit.Value))
            {
                entity.AutoFit = this.autoFit.Value;
            }

            if (this.autoNumbered.HasValue && (entity.AutoNumbered != this.autoNumbered.Value))
            {
                entity.AutoNumbered = this.autoNumbered.Value;
            }

            if (this.expandCondensePercentage.HasValue && (entity.ExpandCondensePercentage != this.expandCondensePercentage.Value))
            {
                entity.ExpandCondensePercentage = this.expandCondensePercentage.Value;
            }

            if (this.underline6And9.HasValue && (entity.Underline6And9 != this.underline6And9.Value))
            {
                entity.Underline6And9 = this.underline6And9.Value;
            }

            if ((this.IsReverseColor.HasValue) && (entity.IsReverseColor != this.isReverseColor.Value))
            {
                entity.IsReverseColor = this.isReverseColor.Value;
            }

            // When set, the alignment is written to the document and to every paragraph without a
            // difference check. Mixed per-paragraph alignments are therefore flattened to one
            // value.
            if (this.horizontalAlignment.HasValue)
            {
                TextAlignment udfTextAlignment = ToTextAlignment(this.horizontalAlignment.Value);
                doc.TextAlignment = udfTextAlignment;
                foreach (RichTextParagraph paragraph in doc.Paragraphs)
                {
                    paragraph.TextAlignment = udfTextAlignment;
                }
            }

            // A changed vertical alignment is also pushed to the parent zone container, when there
            // is one.
            if (this.verticalAlignment.HasValue && (entity.VerticalTextAlignment != this.verticalAlignment.Value))
            {
                entity.VerticalTextAlignment = this.verticalAlignment.Value;

                // apply zone alignment
                if (entity.ParentZoneContainer != null)
                {
                    // this is a zone
                    entity.ParentZoneContainer.VerticalAlignment = this.verticalAlignment.Value;
                }
            }

            if (this.heightAdjustment.HasValue && (entity.HeightAdjustment != this.heightAdjustment.Value))
            {
                entity.HeightAdjustment = this.heightAdjustment.Value;
            }

            if (this.trimVerticalMargins.HasValue && (entity.TrimVerticalMargins != this.trimVerticalMargins.Value))
            {
                entity.TrimVerticalMargins = this.trimVerticalMargins.Value;
            }

            // Every paragraph receives the same spacing, scaled by 96/72. For example, 12 here
            // becomes 16 on each paragraph, which is the inverse of GetLineSpacing.
            if (this.lineSpacing.HasValue)
            {
                foreach (RichTextParagraph paragraph in doc.Paragraphs)
                {
                    paragraph.LineSpacing = this.lineSpacing.Value * 96.0 / 72.0;
                }
            }
        }

        /// <summary>
        /// Justify maps to Stretch. Any alignment outside these four throws, and ReadFrom can
        /// surface that exception through GetHorizontalAlignment.
        /// </summary>
        public static HorizontalAlignment ToHorizontalAlignment(TextAlignment textAlignment)
        {
            switch (textAlignment)
            {
                case TextAlignment.Left:
                    return PE.UDF.Enumerations.HorizontalAlignment.Left;
                case TextAlignment.Center:
                    return PE.UDF.Enumerations.HorizontalAlignment.Center;
                case TextAlignment.Right:
                    return PE.UDF.Enumerations.HorizontalAlignment.Right;
                case TextAlignment.Justify:
                    return PE.UDF.Enumerations.HorizontalAlignment.Stretch;
                default:
                    throw new ArgumentOutOfRangeException(nameof(textAlignment));
            }
        }

        /// <summary>
        /// This is the inverse of ToHorizontalAlignment, with Stretch mapping back to Justify.
        /// Values outside the four cases throw.
        /// </summary>
        public static TextAlignment ToTextAlignment(HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case PE.UDF.Enumerations.HorizontalAlignment.Left:
                    return TextAlignment.Left;
                case PE.UDF.Enumerations.HorizontalAlignment.Right:
                    return TextAlignment.Right;
                case PE.UDF.Enumerations.HorizontalAlignment.Stretch:
                    return TextAlignment.Justify;
                case PE.UDF.Enumerations.HorizontalAlignment.Center:
                    return TextAlignment.Center;
                default:
                    throw new ArgumentOutOfRangeException(nameof(alignment));
            }
        }

        /// <summary>
        /// Collects the document-level alignment plus each paragraph's alignment and returns a
        /// value only if exactly one distinct alignment remains. For example, a Left document with
        /// paragraphs Left and Center gives null, and a document with no paragraphs returns its own
        /// alignment.
        /// </summary>
        private HorizontalAlignment? GetHorizontalAlignment(RichTextEntity text)
        {
            List<TextAlignment> alignments = new List<TextAlignment> { text.Value.TextAlignment };
            foreach (RichTextParagraph p in text.Value.Paragraphs)
            {
                alignments.Add(p.TextAlignment);
            }

            IEnumerable<TextAlignment> distinct = alignments.Select(e => e).Distinct();
            return distinct.Count() != 1 ? null : ToHorizontalAlignment(distinct.First());
        }

        private double? GetLineSpacing(RichTextEntity text)
        {
            // Only paragraphs are considered, so a document with no paragraphs has no distinct
            // values and yields null. The result is not snapped, because ReadFrom assigns it
            // directly.
            IEnumerable<double> distinct = text.Value.Paragraphs.Select(e => e.LineSpacing).Distinct();
            return distinct.Count() != 1 ? null : distinct.First() * 72.0 / 96.0;
        }

        /// <summary>
        /// Does nothing in this class. It serves as an override point for derived classes.
        /// </summary>
        protected virtual void OnRichTextSelectionChanged(object sender, EventArgs e)
        {
        }

        #region NotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property names are passed as string literals, so renaming a property means updating its
        /// literal as well.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Treats NaN as null, so that a NaN line spacing equals another NaN or a null. Plain
        /// double equality would report NaN as unequal to itself.
        /// </summary>
        private static double? NaNToNull(double? value) => value.HasValue && !double.IsNaN(value.Value) ? value : null;

        /// <summary>
        /// Compares property by property, using NaN-tolerant comparison for LineSpacing.
        /// CanToggleVerticalInput and SelectionProperties take no part in the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is RichTextProperties other))
            {
                return false;
            }

            return this.IsVerticalInputEnabled == other.IsVerticalInputEnabled &&
                   this.ExpandCondensePercentage == other.ExpandCondensePercentage &&
                   this.IsWrapText == other.IsWrapText &&
                   this.CanVerticallyAutoSizeWithWrap == other.CanVerticallyAutoSizeWithWrap &&
                   this.MinAutoSizedHeightWithWrap == other.MinAutoSizedHeightWithWrap &&
                   this.MaxAutoSizedHeightWithWrap == other.MaxAutoSizedHeightWithWrap &&
                   this.AutoFit == other.AutoFit &&
                   this.AutoNumbered == other.AutoNumbered &&
                   this.HorizontalAlignment == other.HorizontalAlignment &&
                   this.VerticalAlignment == other.VerticalAlignment &&
                   this.Weeding == other.Weeding &&
                   this.IsUnique == other.IsUnique &&
                   this.Underline6And9 == other.Underline6And9 &&
                   RichTextProperties.NaNToNull(this.LineSpacing) == RichTextProperties.NaNToNull(other.LineSpacing) &&
                   this.TrimVerticalMargins == other.TrimVerticalMargins &&
                   this.HeightAdjustment == other.HeightAdjustment &&
                   this.IsReverseColor == other.IsReverseColor &&
                   this.Value == other.Value;
        }

        public override int GetHashCode()
        {
            // The hash combines the fields by multiplying by 397 and XOR-ing, and int overflow
            // wraps in the default unchecked context. The hash is built from mutable fields, so it
            // changes whenever a property changes.
            int hashCode = this.canToggleVerticalInput.GetHashCode();
            hashCode = (hashCode * 397) ^ this.isVerticalInputEnabled.GetHashCode();
            hashCode = (hashCode * 397) ^ this.expandCondensePercentage.GetHashCode();
            hashCode = (hashCode * 397) ^ this.isWrapText.GetHashCode();
            hashCode = (hashCode * 397) ^ this.canVerticallyAutoSizeWithWrap.GetHashCode();
            hashCode = (hashCode * 397) ^ this.minAutoSizedHeightWithWrap.GetHashCode();
            hashCode = (hashCode * 397) ^ this.maxAutoSizedHeightWithWrap.GetHashCode();
            hashCode = (hashCode * 397) ^ this.autoFit.GetHashCode();
            hashCode = (hashCode * 397) ^ this.autoNumbered.GetHashCode();
            hashCode = (hashCode * 397) ^ this.horizontalAlignment.GetHashCode();
            hashCode = (hashCode * 397) ^ this.verticalAlignment.GetHashCode();
            hashCode = (hashCode * 397) ^ this.Weeding.GetHashCode();
            hashCode = (hashCode * 397) ^ this.IsUnique.GetHashCode();
            hashCode = (hashCode * 397) ^ this.trimVerticalMargins.GetHashCode();
            hashCode = (hashCode * 397) ^ this.heightAdjustment.GetHashCode();
            hashCode = (hashCode * 397) ^ this.isReverseColor.GetHashCode();
            hashCode = (hashCode * 397) ^ NaNToNull(this.LineSpacing).GetHashCode();
            hashCode = (hashCode * 397) ^ (this.value != null ? this.value.GetHashCode() : 0);
            return hashCode;
        }

        protected RichTextEntity[] GetAllTextEntities(IEnumerable<EntityBase> labelEntities)
        {
            // Takes rich text entities listed directly plus the rich text members of any group,
            // leaving out wiremark-generated ones. Groups nested inside groups are not searched.
            List<RichTextEntity> result = labelEntities.OfType<RichTextEntity>().Where(x => !x.IsWiremarkGenerated()).ToList();
            foreach (var item in labelEntities.Where(x => x is GroupEntity))
            {
                result.AddRange(((item as GroupEntity).EntityList.OfType<RichTextEntity>()).Where(x => !x.IsWiremarkGenerated()).ToList());
            }

            return result.ToArray();
        }

        /// <summary>
        /// True by default. Only the ExpandCondensePercentage setter consults it, and CopyTo clears
        /// it temporarily on the target.
        /// </summary>
        protected bool doValidationChecking = true;
    }
}
