/*
 * Holds a rich-text element of a design: a RichTextDocument value plus layout, autosize, margin,
 * weeding and data-binding settings, with change notifications kept in step. Most settings live in
 * private fields guarded by m_lockObj, and their setters raise NotifyPropertyChanged only when the
 * value really changes. A few settings (reverse color, line-mode width, original font size) sit in
 * the inherited dynamic property bag instead. Serialize and Deserialize handle the fields in one
 * fixed order, with Deserialize gating newer fields on the schema version and adjusting values
 * read from older files. Bound text comes in through SetValueFromData and goes back through
 * SetValueToData, while line numbers inside a wiremarked zone container decide whether an entity
 * is generated and which original line it repeats.
 */
using PE.UDF;
using PE.UDF.Enumerations;
using CymeNia.UDF.Enumerations;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace CymeNia.UDF
{
    /// <summary>
    /// Shows the plain text of the value and the line number when the entity is inspected in the
    /// debugger.
    /// </summary>
    [DebuggerDisplay("Text = {m_value.Text}, Line Number = {m_lineNumber}")]
    public class RichTextEntity : EntityWithDynamicProperties, IEntitySupportsText, IDataBoundEntity
    {
        /// <summary>
        /// Fixed type identifier for this entity kind; the constructor assigns it to both the type
        /// id and the shape type id, and it is assigned to the type id again after .NET
        /// deserialization.
        /// </summary>
        private static readonly Guid Id = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66");

        /// <summary>
        /// Starts as an empty document rather than null, so Value.Text, ForeColor and Serialize can
        /// use it on a fresh entity without a null check.
        /// </summary>
        private RichTextDocument m_value = new RichTextDocument();
        /// <summary>
        /// Null means there is no hint text; Serialize writes a false presence flag in that case
        /// and Deserialize leaves it null.
        /// </summary>
        private RichTextDocument m_hintText = null;

        private double m_expandCondensePercentage = 100.0;
        private int m_lineNumber = 0;
        private bool m_isWrapText = false;
        private bool m_Collapse = true;
        private bool m_canVerticallyAutoSizeWithWrap = false;
        private double m_minAutoSizedHeightWithWrap = 0.0;
        /// <summary>
        /// double.MaxValue leaves the wrapped autosize height without an upper limit until a value
        /// is set or read from a file.
        /// </summary>
        private double m_maxAutoSizedHeightWithWrap = double.MaxValue;
        private bool m_isFixedSize = false;
        private bool m_autoFit = false;
        private bool m_autoNumbered = false;
        private bool m_underline6And9 = false;
        private bool m_disableMultiLine = false;
        private bool isUnique = false;
        private string templateDefaultValue;
        private bool isVerticalInputEnabled;
        
        private RectangleF m_textJustificationBounds = RectangleF.Empty;

        private VerticalAlignment m_verticalAlignment = VerticalAlignment.Top;
        private int m_maxFontSize = 3500;

        /// <summary>
        /// Null means no weeding is set; it is stored on disk as -1 and turns printing off through
        /// the Weeding setter.
        /// </summary>
        private WeedingType? m_weeding = null;
        private bool m_preserveOnEmptyText = false;
        private bool m_trimVerticalMargins = false;

        private double m_margin_top = 0.0;
        private double m_margin_left = 0.0;
        private double m_margin_right = 0.0;
        private double m_margin_bottom = 0.0;

        private double m_heightAdjustment = 0.0;
        
        /// <summary>
        /// Like the other lock-guarded properties below, the setter compares, stores and notifies
        /// while holding m_lockObj, so repeated assignments of the same value raise no
        /// notification.
        /// </summary>
        public bool IsVerticalInputEnabled
        {
            get { lock (m_lockObj) { return isVerticalInputEnabled; } }
            set
            {
                lock (m_lockObj)
                {
                    if (isVerticalInputEnabled != value)
                    {
                        isVerticalInputEnabled = value;
                        NotifyPropertyChanged("IsVerticalInputEnabled");
                    }
                }
            }
        }
        /// <summary>
        /// Kept in the dynamic boolean property bag rather than in a field; the getter reports
        /// false whenever the key has never been set.
        /// </summary>
        public bool IsReverseColor
        {
            get {
                if (ContainsBooleanPropertyKey("IsReverseColor"))
                    return GetBoolProperty("IsReverseColor");
                else
                    return false; ;
            }
            set {
                SetProperty("IsReverseColor", value); 
            }
        }

        public RichTextDocument Value
        {
            get { lock (m_lockObj) { return m_value; } }
            set
            {
                lock (m_lockObj)
                {
                    // Reference comparison: assigning a different document instance notifies even
                    // if its text is the same, and assigning the same instance after editing it
                    // does not.
                    if (value != m_value)
                    {
                        m_value = value;
                        NotifyPropertyChanged("Value");
                    }
                }
            }
        }

        /// <summary>
        /// Untyped access for data-bound callers; a value that is not a RichTextDocument becomes
        /// null through the as cast and is stored as a null Value.
        /// </summary>
        public object ValueAsObject
        {
            get { return this.Value; }
            set { this.Value = value as RichTextDocument; }
        }

        public WeedingType? Weeding
        {
            get { lock(m_lockObj) {return m_weeding;}}
            set
            {
                lock(m_lockObj)
                {
                    // Lifted nullable comparison, so switching between null and any WeedingType
                    // counts as a change and reaches the print update below.
                    if (m_weeding != value)
                    {
                        m_weeding = value;
                        // Printing is tied to weeding here. A null weeding or WeedingType.NoWeeding
                        // turns m_canPrint off, and any other value turns it on.
                        m_canPrint = m_weeding.HasValue ? m_weeding.Value != WeedingType.NoWeeding : false;
                        NotifyPropertyChanged("Weeding");
                    }
                }
            }
        }

        public RichTextDocument HintText
        {
            get { lock (m_lockObj) { return m_hintText; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_hintText)
                    {
                        m_hintText = value;
                        NotifyPropertyChanged("HintText");
                    }
                }
            }
        }

        public double ExpandCondensePercentage
        {
            get { lock (m_lockObj) { return m_expandCondensePercentage; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_expandCondensePercentage)
                    {
                        m_expandCondensePercentage = value;
                        NotifyPropertyChanged("ExpandCondensePercentage");
                    }
                }
            }
        }

        public int LineNumber
        {
            get { lock (m_lockObj) { return m_lineNumber; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_lineNumber)
                    {
                        m_lineNumber = value;
                        NotifyPropertyChanged("LineNumber");
                    }
                }
            }
        }

        public bool IsWrapText
        {
            get { lock (m_lockObj) { return m_isWrapText; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_isWrapText)
                    {
                        m_isWrapText = value;
                        if (m_isWrapText)
                        {
                        }

                        NotifyPropertyChanged("IsWrapText");
                    }
                }
            }
        }

        public bool Collapse
        {
            get { lock (m_lockObj) { return m_Collapse; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_Collapse)
                    {
                        m_Collapse = value;

                        NotifyPropertyChanged("Collapse");
                    }
                }
            }
        }

        public bool CanVerticallyAutoSizeWithWrap
        {
            get { lock (m_lockObj) { return m_canVerticallyAutoSizeWithWrap; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_canVerticallyAutoSizeWithWrap)
                    {
                        m_canVerticallyAutoSizeWithWrap = value;
                        NotifyPropertyChanged("CanVerticallyAutoSizeWithWrap");
                    }
                }
            }
        }

        public double MinAutoSizedHeightWithWrap
        {
            get { lock (m_lockObj) { return m_minAutoSizedHeightWithWrap; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_minAutoSizedHeightWithWrap)
                    {
                        m_minAutoSizedHeightWithWrap = value;
                        NotifyPropertyChanged("MinAutoSizedHeightWithWrap");
                    }
                }
            }
        }

        public double MaxAutoSizedHeightWithWrap
        {
            get { lock (m_lockObj) { return m_maxAutoSizedHeightWithWrap; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_maxAutoSizedHeightWithWrap)
                    {
                        m_maxAutoSizedHeightWithWrap = value;
                        NotifyPropertyChanged("MaxAutoSizedHeightWithWrap");
                    }
                }
            }
        }

        public bool IsFixedSize
        {
            get { lock (m_lockObj) { return m_isFixedSize; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_isFixedSize)
                    {
                        m_isFixedSize = value;
                        if (m_isFixedSize)
                        {
                        }
                        NotifyPropertyChanged("IsFixedSize");
                    }
                }
            }
        }

        public bool AutoFit
        {
            get { lock (m_lockObj) { return m_autoFit; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_autoFit)
                    {
                        m_autoFit = value;
                        if (m_autoFit)
                        {
                        }
                        NotifyPropertyChanged("AutoFit");
                    }
                }
            }
        }

        public bool AutoNumbered
        {
            get { lock (m_lockObj) { return m_autoNumbered; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_autoNumbered)
                    {
                        m_autoNumbered = value;
                        NotifyPropertyChanged("AutoNumbered");
                    }
                }
            }
        }

        public bool Underline6And9
        {
            get { lock (m_lockObj) { return m_underline6And9; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_underline6And9)
                    {
                        m_underline6And9 = value;
                        NotifyPropertyChanged("Underline6And9");
                    }
                }
            }
        }

        public bool DisableMultiLine
        {
            get { lock (m_lockObj) { return m_disableMultiLine; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_disableMultiLine)
                    {
                        m_disableMultiLine = value;
                        NotifyPropertyChanged("DisableMultiLine");
                    }
                }
            }
        }

        public RectangleF TextJustificationBounds
        {
            get { lock (m_lockObj) { return m_textJustificationBounds; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_textJustificationBounds)
                    {
                        m_textJustificationBounds = value;
                        NotifyPropertyChanged("TextJustificationBounds");
                    }
                }
            }
        }

        public VerticalAlignment VerticalTextAlignment
        {
            get { lock (m_lockObj) { return m_verticalAlignment; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_verticalAlignment)
                    {
                        m_verticalAlignment = value;
                        NotifyPropertyChanged("VerticalTextAlignment");
                    }
                }
            }
        }

        public int MaxFontSize
        {
            get { lock (m_lockObj) { return m_maxFontSize; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_maxFontSize)
                    {
                        m_maxFontSize = value;
                        NotifyPropertyChanged("MaxFontSize");
                    }
                }
            }
        }

        public bool PreserveOnEmptyText
        {
            get { lock (m_lockObj) { return m_preserveOnEmptyText; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_preserveOnEmptyText)
                    {
                        m_preserveOnEmptyText = value;
                        NotifyPropertyChanged("PreserveOnEmptyText");
                    }
                }
            }
        }

        public bool TrimVerticalMargins
        {
            get { return m_trimVerticalMargins; }
            set {
                lock (m_lockObj)
                {
                    if (value != m_trimVerticalMargins)
                    {
                        m_trimVerticalMargins = value;
                        NotifyPropertyChanged("TrimVerticalMargins");
                    }
                }
            }
        }

        /// <summary>
        /// Exposed as one Thickness built from four separate fields; the constructor order is left,
        /// top, right, bottom.
        /// </summary>
        public CymeNia.Common.Framework.Thickness Margins
        {
            get
            {
                lock (m_lockObj)
                {
                    return new Common.Framework.Thickness(m_margin_left, m_margin_top, m_margin_right, m_margin_bottom);
                }
            }
            set
            {
                // All four margins are written under the lock, so a reader using the getter never
                // sees a mix of old and new sides.
                lock (m_lockObj)
                {
                    m_margin_top = value.Top;
                    m_margin_left = value.Left;
                    m_margin_right = value.Right;
                    m_margin_bottom = value.Bottom;

                    // Unlike the other setters, this one notifies on every assignment, even when
                    // the margins are unchanged.
                    NotifyPropertyChanged("Margins");
                }
            }
        }

        public bool IsReadOnly { get; set; }
        public TextMetrics TextMetrics { get; set; }

        /// <summary>
        /// The getter returns only the base color, while the setter also pushes the color down to
        /// the document font, every paragraph font and every run font, so the whole text takes the
        /// new color.
        /// </summary>
        public override System.Drawing.Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                lock (m_lockObj)
                {
                    base.ForeColor = value;
                    Value.Font.Color = value;
                    foreach (RichTextParagraph para in Value.Paragraphs)
                    {
                        para.Font.Color = value;
                        foreach (RichTextRun run in para.Runs)
                        {
                            run.Font.Color = value;
                        }
                    }
                }
            }
        }

        public double HeightAdjustment
        {
            get { return m_heightAdjustment; }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_heightAdjustment)
                    {
                        m_heightAdjustment = value;
                        NotifyPropertyChanged("HeightAdjustment");
                    }
                }
            }
        }

        /// <summary>
        /// Clearing templateDefaultValue forces IsTemplateEntityWithDefaultValue to read the text
        /// of the new template on its next call.
        /// </summary>
        public override Guid TemplateObjectId
        {
            get => base.TemplateObjectId;
            set
            {
                base.TemplateObjectId = value;
                templateDefaultValue = null;
            }
        }

        public ZoneContainerEntity ParentZoneContainer
        {
            get { return Parent as ZoneContainerEntity; }
        }

        /// <summary>
        /// Stored in the dynamic double property bag; reads as 0 when the key has never been set.
        /// </summary>
        public double RenderedWidthInLinemode
        {
            get
            {
                double result = 0;

                if (ContainsDoublePropertyKey("RenderedWidthInLinemodeKey"))
                    result = (double)GetDoubleProperty("RenderedWidthInLinemodeKey");

                return result;
            }
            set =>SetProperty("RenderedWidthInLinemodeKey", value);
        }

        /// <summary>
        /// Also stored in the dynamic property bag, with 0 returned when the key is absent.
        /// </summary>
        public double OriginalFontSizeForLinemodeAutosizeFont
        {
            get
            {
                double result = 0;

                if (ContainsDoublePropertyKey("OriginalFontSizeForLinemodeAutosizeFontKey"))
                    result = (double)GetDoubleProperty("OriginalFontSizeForLinemodeAutosizeFontKey");

                return result;
            }
            set => SetProperty("OriginalFontSizeForLinemodeAutosizeFontKey", value);
        }

        /// <summary>
        /// A new entity is unbound: an empty scheme id makes IsDataBound false, and -1 marks column
        /// and row as unset, the same values Unbind writes.
        /// </summary>
        public RichTextEntity()
            : base()
        {
            m_typeId = Id;
            m_shapeTypeId = Id;
            DataSchemeId = Guid.Empty;
            DataColumn = -1;
            DataRow = -1;
            // Goes through the setter, but the field is already false, so no notification is
            // raised here.
            IsUnique = false;
        }

        #region Serializable
        /// <summary>
        /// Runs after .NET serialization restores the object, putting the static type identifier
        /// back in place whatever value was read.
        /// </summary>
        [OnDeserialized()]
        private void OnDeserializedMethod(StreamingContext context)
        {
            m_typeId = RichTextEntity.Id; // Each time this entity object is deserialized, force the ID to be assigned to the static ID
        }
        #endregion Serializable

        /// <summary>
        /// Builds a fresh entity and fills it through CopyFields, which deep-clones the document
        /// value; the lock keeps this entity from changing during the copy.
        /// </summary>
        public override EntityBase Clone()
        {
            lock (m_lockObj)
            {
                RichTextEntity clone = new RichTextEntity();
                this.CopyFields(clone);
                return clone;
            }
        }

        /// <summary>
        /// Routes the inherited single-argument copy to the overload that clones the document, so
        /// Clone and the duplicate helpers never share the value instance.
        /// </summary>
        protected override void CopyFields(EntityBase destination)
        {
            this.CopyFields(destination, true);
        }

        /// <summary>
        /// Copies every field straight into the destination, bypassing its setters, so no change
        /// notifications fire. With cloneValue false both entities share one RichTextDocument, and
        /// editing either one changes both. The hint text is always assigned by reference. The
        /// data-binding fields are copied only when this entity is bound; otherwise the destination
        /// keeps its own binding values.
        /// </summary>
        public void CopyFields(EntityBase destination, bool cloneValue)
        {
            base.CopyFields(destination);

            // A destination of another entity type still receives the base fields, but none of the
            // text settings.
            RichTextEntity destEntity = destination as RichTextEntity;
            if (destEntity != null)
            {
                destEntity.isVerticalInputEnabled = this.isVerticalInputEnabled;
                destEntity.m_value = cloneValue ? this.m_value.Clone() : this.m_value;
                destEntity.m_lineNumber = this.m_lineNumber;
                destEntity.m_expandCondensePercentage = this.m_expandCondensePercentage;
                destEntity.m_isWrapText = this.m_isWrapText;
                destEntity.m_canVerticallyAutoSizeWithWrap = this.m_canVerticallyAutoSizeWithWrap;
                destEntity.m_minAutoSizedHeightWithWrap = this.m_minAutoSizedHeightWithWrap;
                destEntity.m_maxAutoSizedHeightWithWrap = this.m_maxAutoSizedHeightWithWrap;
                destEntity.m_autoFit = this.m_autoFit;
                destEntity.m_autoNumbered = this.m_autoNumbered;
                destEntity.m_isFixedSize = this.m_isFixedSize;
                destEntity.m_underline6And9 = this.m_underline6And9;
                destEntity.m_disableMultiLine = this.m_disableMultiLine;
                destEntity.m_textJustificationBounds = this.m_textJustificationBounds;
                destEntity.m_verticalAlignment = this.m_verticalAlignment;
                destEntity.m_maxFontSize = this.m_maxFontSize;
                destEntity.IsReadOnly = this.IsReadOnly;
                destEntity.m_preserveOnEmptyText = this.m_preserveOnEmptyText;
                destEntity.m_rotationAnchorPoint = this.m_rotationAnchorPoint;
                destEntity.m_trimVerticalMargins = this.m_trimVerticalMargins;
                destEntity.m_Collapse = this.m_Collapse;
                destEntity.m_margin_left = this.m_margin_left;
                destEntity.m_margin_right = this.m_margin_right;
                destEntity.m_margin_top = this.m_margin_top;
                destEntity.m_margin_bottom = this.m_margin_bottom;
                destEntity.m_heightAdjustment = this.m_heightAdjustment;
                destEntity.m_weeding = this.m_weeding;
                destEntity.m_hintText = this.m_hintText;
                destEntity.IsUnique = IsUnique;
                if (IsDataBound)
                {
                    destEntity.DataSchemeId = this.DataSchemeId;
                    destEntity.DataColumn = this.DataColumn;
                    destEntity.DataRow = this.DataRow;
                    destEntity.ColumnFormatIndex = this.ColumnFormatIndex;
                }
            }
        }

        /// <summary>
        /// Copies everything with a cloned value, then empties the text and clears the dynamic
        /// property collections. The clear runs after the copy here, so the destination ends up
        /// without the collections whatever the copy brought over.
        /// </summary>
        public void DuplicateEmptyLineModeLine(RichTextEntity destination)
        {
            this.CopyFields(destination);
            destination.Value.Text = string.Empty;
            destination.ClearAllPropertyCollections();
        }

        /// <summary>
        /// Clears the destination's collections first and only then copies, so whatever the copy
        /// brings over is kept.
        /// </summary>
        public void DuplicateFullTextLine(RichTextEntity destination)
        {
            destination.ClearAllPropertyCollections();
            this.CopyFields(destination);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            base.Resize(horizontalFactor, verticalFactor);


        }

        /// <summary>
        /// Compares this entity's text with the template prototype's text, read once and then
        /// cached. For example, with template text "Name", a text of "Name" returns true and "Bob"
        /// returns false. The cache is refreshed only after TemplateObjectId is assigned, and an
        /// entity with no RichTextEntity template returns false.
        /// </summary>
        public override bool IsTemplateEntityWithDefaultValue()
        {
            if (TemplatePrototype is RichTextEntity template)
            {
                if (templateDefaultValue == null)
                {
                    templateDefaultValue = template.Value.Text;
                }
                return templateDefaultValue == Value.Text;
            }
            else
                return false;
        }

        /// <summary>
        /// After the base check, equivalence here needs the target to be a RichTextEntity whose
        /// text settings match one by one; the first mismatch returns false.
        /// </summary>
        public override bool IsVisuallyEquivalent(EntityBase target)
        {
            if (!base.IsVisuallyEquivalent(target))
                return false;

            if (target is RichTextEntity)
            {
                RichTextEntity text = target as RichTextEntity;

                if (text.IsVerticalInputEnabled != this.IsVerticalInputEnabled)
                    return false;

                if (text.LineNumber != this.LineNumber)
                    return false;

                if (text.ExpandCondensePercentage != this.ExpandCondensePercentage)
                    return false;

                if (text.IsWrapText != this.IsWrapText)
                    return false;

                if (text.CanVerticallyAutoSizeWithWrap != this.CanVerticallyAutoSizeWithWrap)
                    return false;

                if (text.MinAutoSizedHeightWithWrap != this.MinAutoSizedHeightWithWrap)
                    return false;

                if (text.MaxAutoSizedHeightWithWrap != this.MaxAutoSizedHeightWithWrap)
                    return false;

                if (text.IsFixedSize != this.IsFixedSize)
                    return false;

                if (text.AutoFit != this.AutoFit)
                    return false;

                if (text.AutoNumbered != this.AutoNumbered)
                    return false;

                if (text.Underline6And9 != this.Underline6And9)
                    return false;

                if (text.DisableMultiLine != this.DisableMultiLine)
                    return false;

                if (text.TextJustificationBounds != this.TextJustificationBounds)
                    return false;

                if (text.Collapse != this.Collapse)
                    return false;

                // Nullable comparison: a null weeding matches only another null weeding.
                if (text.Weeding != this.Weeding)
                    return false;
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Reads the fields in the same order Serialize writes them. The base data, the document
        /// value and the optional hint text come first. Each block guarded by a schema version
        /// exists only in files of that version or later, so the checks below must stay in this
        /// order for both old and new files to be read correctly.
        /// </summary>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);

            m_value.Deserialize(reader, fileContext);
           
            // Presence flag written by Serialize: true means a hint document follows in the
            // stream.
            if (reader.ReadBoolean())
            {
                m_hintText = new RichTextDocument();
                m_hintText.Deserialize(reader, fileContext);
            }

            m_expandCondensePercentage = reader.ReadDouble();
            m_lineNumber = reader.ReadInt32();
            m_isWrapText = reader.ReadBoolean();
            m_canVerticallyAutoSizeWithWrap = reader.ReadBoolean();

            // Files of schema 16 or older hold no wrap height limits, so both limits are set to
            // the entity's current height, which keeps autosizing at that height.
            if (fileContext.UdfSchemaVersion > 16)
            {
                m_minAutoSizedHeightWithWrap = reader.ReadDouble();
                m_maxAutoSizedHeightWithWrap = reader.ReadDouble();
            }
            else
            {
                // Since this does not yet exist from xml, initialize these to current settings
                m_minAutoSizedHeightWithWrap = this.Height;
                m_maxAutoSizedHeightWithWrap = this.Height;
            }

            m_autoFit = reader.ReadBoolean();
            m_underline6And9 = reader.ReadBoolean();
            m_disableMultiLine = reader.ReadBoolean();
            m_textJustificationBounds = reader.ReadRect();
            m_verticalAlignment = (VerticalAlignment)reader.ReadInt32();
            m_maxFontSize = reader.ReadInt32();
            m_isFixedSize = reader.ReadBoolean();
            m_autoNumbered = reader.ReadBoolean();
            m_preserveOnEmptyText = reader.ReadBoolean();
            // For schema versions 11 through 32, a second boolean follows in the stream and
            // overwrites the fixed-size flag just read.
            if (fileContext.UdfSchemaVersion < 33 && fileContext.UdfSchemaVersion >= 11)
                m_isFixedSize = reader.ReadBoolean();
            if (fileContext.UdfSchemaVersion > 29)
            {
                m_trimVerticalMargins = reader.ReadBoolean();
            }

            // Applies only to files older than schema 20. Rotated text that can be data bound gets
            // a centre rotation anchor; SupportsDataBinding depends on the parent zone and the
            // line number already read above.
            if (fileContext.UdfSchemaVersion < 20)
            {
                if (this.SupportsDataBinding == true)
                {
                    // In older versions of the UDF the rotation point was always wrong for strings.  Because of
                    // that it was left to the cnotent creators to fix this in thier designs.  The goal of this
                    // code is to change the rotation point of strings to center if they are data bound and have
                    // a rotation.  This is done because the new rotation code allows the user to adjust this on a 
                    // per-entity basis.  However, because this is all new it was decided that older designs should
                    // be set with the center rotation point.
                    if (this.Rotation != 0)
                    {
                        this.m_rotationAnchorPoint = PositionPoint.Center;
                    }
                }
            }

            // For files older than schema 24, text that does not wrap is forced to top vertical
            // alignment, whatever value was read.
            if (fileContext.UdfSchemaVersion < 24)
            {
                if (!this.IsWrapText)
                {
                    m_verticalAlignment = VerticalAlignment.Top;
                }
            }

            if (fileContext.UdfSchemaVersion > 30)
                m_Collapse = reader.ReadBoolean();

            if( fileContext.UdfSchemaVersion > 31 )
            {
                m_margin_left = reader.ReadDouble();
                m_margin_top = reader.ReadDouble();
                m_margin_right = reader.ReadDouble();
                m_margin_bottom = reader.ReadDouble();
            }
            if (fileContext.UdfSchemaVersion > 33)
            {
                m_heightAdjustment = reader.ReadDouble();
            }

            // The data-binding fields are read from schema 37 on; older files keep the unbound
            // values set by the constructor.
            if (fileContext.UdfSchemaVersion >= 37)
            {
                this.DataSchemeId = reader.ReadGuid();
                this.DataColumn = reader.ReadInt32();
                this.DataRow = reader.ReadInt32();
            }

            if (fileContext.UdfSchemaVersion >= 42)
            {
                this.ColumnFormatIndex = reader.ReadInt32();
            }
            if (fileContext.UdfSchemaVersion >= 43)
            {
                // Uses the property setter, so a change raises a notification during loading.
                IsVerticalInputEnabled = reader.ReadBoolean();
            }
            if (fileContext.UdfSchemaVersion >= 52)
            {
                // -1 is the marker written for a null weeding; any other value is cast to
                // WeedingType and set through the property, which also updates the print flag.
                var weedingUInt = reader.ReadInt32();
                if (weedingUInt != -1 )
                    Weeding = (WeedingType)weedingUInt;
            }
            if (fileContext.UdfSchemaVersion >= 53)
            {
                IsUnique = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Always writes the newest layout, with every field present, so the stream matches the
        /// path Deserialize takes for the highest schema versions. A new field has to be added here
        /// and in Deserialize at the same position, behind a version check.
        /// </summary>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);

            m_value.Serialize(writer, fileContext);
            
            // Presence flag for the optional hint document, read back by Deserialize before it
            // decides whether to create one.
            writer.Write(m_hintText != null);

            if (m_hintText != null)
                m_hintText.Serialize(writer, fileContext);

            writer.Write(m_expandCondensePercentage);
            writer.Write(m_lineNumber);
            writer.Write(m_isWrapText);
            writer.Write(m_canVerticallyAutoSizeWithWrap);
            writer.Write(m_minAutoSizedHeightWithWrap);
            writer.Write(m_maxAutoSizedHeightWithWrap);
            writer.Write(m_autoFit);
            writer.Write(m_underline6And9);
            writer.Write(m_disableMultiLine);
            writer.Write(m_textJustificationBounds);
            writer.Write((int)m_verticalAlignment);
            writer.Write(m_maxFontSize);
            writer.Write(m_isFixedSize);
            writer.Write(m_autoNumbered);
            writer.Write(m_preserveOnEmptyText);
            writer.Write(m_trimVerticalMargins);
            writer.Write(m_Collapse);
            writer.Write(m_margin_left);
            writer.Write(m_margin_top);
            writer.Write(m_margin_right);
            writer.Write(m_margin_bottom);
            writer.Write(m_heightAdjustment);

            writer.Write(DataSchemeId);
            writer.Write(DataColumn);
            writer.Write(DataRow);
            writer.Write(ColumnFormatIndex);
            writer.Write(IsVerticalInputEnabled);
            // Nullable weeding is written as -1 when null, otherwise as its integer value.
            writer.Write(Weeding != null ? (int)Weeding.Value : -1);
            writer.Write(IsUnique);
        }

        #region IDataBoundEntity

        /// <summary>
        /// Generated lines of a wiremarked zone cannot be data bound; every other line can.
        /// </summary>
        public override bool SupportsDataBinding
        {
            get { return !IsWiremarkGenerated(); }
        }

        /// <summary>
        /// The scheme id alone decides binding; column and row are not checked.
        /// </summary>
        public bool IsDataBound
        {
            get
            {
                if (DataSchemeId == Guid.Empty) return false;
                else return true;
            }
        }

        public Guid DataSchemeId { get; set; }

        public int DataColumn { get; set; }

        public int DataRow { get; set; }

        public int ColumnFormatIndex { get; set; }

        /// <summary>
        /// Lock-guarded like the other settings; CopyFields and Deserialize also assign it through
        /// this setter.
        /// </summary>
        public bool IsUnique
        {
            get { lock (m_lockObj) { return this.isUnique; } }
            set
            {
                lock (m_lockObj)
                {
                    if (this.isUnique != value)
                    {
                        this.isUnique = value;
                        NotifyPropertyChanged("IsUnique");
                    }
                }
            }
        }

        /// <summary>
        /// Set the "text" value only. All other fields remain the same
        /// </summary>
        /// <param name="data"></param>
        public void SetValueFromData(RichTextDocument data)
        {
            // With vertical input on, the text is replaced by the verticalized form of the
            // incoming data and no template formatting is applied. Otherwise the plain text is
            // copied and, when a template entity exists, its formatting is restored onto this
            // value.
            if (IsVerticalInputEnabled)
            {
                Value.Text = TextManipulationUtilities.VerticalizeTextMobile(data).Text;
            }
            else
            {
                Value.Text = data.Text;
                if (this.GetTemplateEntity<RichTextEntity>() is RichTextEntity template)
                {
                    template.Value.RestoreFormatingTo(Value);
                }
            }
        }

        /// <summary>
        /// Write the value back to the bound data record
        /// </summary>
        public void SetValueToData()
        {
            // Returns without writing when the entity has no data scheme, so unbound entities
            // never touch the design's records.
            if (!IsDataBound) return;
            // The whole document is written to the design record addressed by scheme, column and
            // row.
            this.ParentRegion.OwnerDesign.SetRecordValue(DataSchemeId, DataColumn, DataRow, Value);
        }

        /// <summary>
        /// Resetting the scheme id to empty is what makes IsDataBound false; column and row go back
        /// to the constructor's -1.
        /// </summary>
        public void Unbind()
        {
            DataSchemeId = Guid.Empty;
            DataColumn = -1;
            DataRow = -1;
        }
        #endregion

        /// <summary>
        /// A line counts as generated only inside a wiremarked zone container and only when its
        /// line number is past the zone's last original line.
        /// </summary>
        public bool IsWiremarkGenerated()
        {
            var zone = Parent as ZoneContainerEntity;
            return (zone != null && zone.IsWiremarked && LineNumber > zone.LineNumberOfLastOriginalText);
        }

        public RichTextEntity GetOriginalEntity()
        {
            if (Parent is ZoneContainerEntity zone && zone.IsWiremarked && LineNumber > zone.LineNumberOfLastOriginalText)
            {
                int originalLineNumber = LineNumber % (zone.LineNumberOfLastOriginalText + 1);
                return zone.LabelEntities.OfType<RichTextEntity>().First(x => x.LineNumber == originalLineNumber);
            }
            return this;
        }
    }
}
