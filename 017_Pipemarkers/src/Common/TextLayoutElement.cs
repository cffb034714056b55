/*
 * Wraps one rich-text entity as a layout element whose text is built, measured and condensed to
 * fit. UpdateText builds a document whose font size equals the requested height, then sizes the
 * entity to what the renderer measures, so Bounds follow the text rather than the requested box.
 * The renderer is fetched lazily and shared by measuring, auto-fitting and condensing.
 * CompressTextTo narrows the text by lowering the entity's condense percentage step by step.
 * MakeVerticalText restacks the text one character per line, and centring uses the measured text
 * size instead of Bounds.
 */
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using System.Drawing;

namespace Pipemarkers.Common
{
    public class TextLayoutElement : LayoutElement<EntityBase>
    {
        /// <summary>
        /// Floor for ExpandCondensePercentage in FitTextInBounds; once the percentage is at or
        /// below 30, condensing stops even if the text still overflows.
        /// </summary>
        private int MinShrinkTextSizeDots = 30;
        /// <summary>
        /// Uses size.Height as the font height; the entity is then measured, so Bounds take the
        /// text's measured size, not size.
        /// </summary>
        public TextLayoutElement(Region region, string text, SizeF size, bool isBold)
        {
            Region = region;
            Initialize(NewTextFrom(region, size, text, isBold));
        }

        /// <summary>
        /// Wraps the entity as it is; Renderer stays null here until a measurement runs, so
        /// AutoSizeEntity does nothing before then.
        /// </summary>
        public TextLayoutElement(Region region, RichTextEntity entity)
        {
            Region = region;
            Initialize(entity);
        }

        private bool _isMinTextSizeExceeded = false;
        public virtual bool IsMinTextSizeExceeded
        {
            get { return _isMinTextSizeExceeded; }
            set { _isMinTextSizeExceeded = value; }
        }


        /// <summary>
        /// Fetched on the first measurement and reused afterwards by measuring, auto-fitting and
        /// condensing.
        /// </summary>
        protected PE.Renderers.IRenderer Renderer;

        private double? _minTextHeight = null;
        protected Region Region { get; set; }
        public double? MinTextHeight
        {
            get { return _minTextHeight; }
            set { _minTextHeight = value; }
        }
        public string Name
        {
            get
            {
                return base.Entity.Name;
            }
            set { base.Entity.Name = value; }
        }

        /// <summary>
        /// Setting this rebuilds the document with the new family, keeping the text and bold but
        /// taking the font size from Bounds.Height, then re-measures the entity.
        /// </summary>
        public string FontFamily
        {
            get
            {
                return Entity?.Value?.Font.FontFamily;
            }
            set
            {
                UpdateText(Entity, value, Entity.Value.Text, Bounds.Height, Entity.Value.Font.Bold);
            }
        }

        /// <summary>
        /// Null when the wrapped entity is not a RichTextEntity, so text members see no entity in
        /// that case.
        /// </summary>
        public new RichTextEntity Entity
        {
            get { return base.Entity as RichTextEntity; }
            protected set { base.Entity = value; }
        }

        /// <summary>
        /// The renderer measures in dots; the result is converted to inches to match Bounds.
        /// </summary>
        protected SizeF MeasureTextEntitySize(RichTextEntity textEntity)
        {
            // Keeps the current renderer only if it is a RichTextRenderer; otherwise it asks the
            // factory for the renderer with this id.
            Renderer = Renderer as PE.Renderers.RichTextRenderer ?? PE.Renderers.RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
            var measuredTextSize = Renderer.Measure(textEntity)
                .DotsToInches();
            return measuredTextSize;
        }

        /// <summary>
        /// Does nothing when the renderer is not a RichTextRenderer, including while it is still
        /// null.
        /// </summary>
        protected void AutoSizeEntity(RichTextEntity textEntity, SizeF size)
        {
            if (!(Renderer is PE.Renderers.RichTextRenderer rt))
                return;

            rt.AutoFitTextToBounds(textEntity, size);
        }

        /// <summary>
        /// The rectangle only seeds the entity; UpdateText then resizes it to the measured text.
        /// </summary>
        protected RichTextEntity NewTextFrom(Region region, SizeF size, string text, bool isBold)
        {
            RectangleF boundingRect = new RectangleF { Size = size };
            var richText = CreateRichTextEntity(region, boundingRect, false, false);
            richText.CanSelect = true;
            UpdateText(richText, text, size.Height, isBold);
            return richText;
        }

        protected TextLayoutElement()
        {
        }

        /// <summary>
        /// Multiline and wrapping are set together, so a single-line entity also has wrapping
        /// turned off.
        /// </summary>
        protected static RichTextEntity CreateRichTextEntity(Region region, RectangleF boundingRect, bool autoFit, bool isMultiline)
        {
            // Without a region, a standalone entity is created instead.
            var textEntity = region == null ? new RichTextEntity() : region.CreateWrapRichText(boundingRect);

            textEntity.AutoFit = autoFit;
            textEntity.Width = boundingRect.Width;
            textEntity.Height = boundingRect.Height;
            textEntity.IsWrapText = isMultiline;
            textEntity.DisableMultiLine = !isMultiline;
            textEntity.VerticalTextAlignment = PE.UDF.Enumerations.VerticalAlignment.Center;

            return textEntity;
        }

        /// <summary>
        /// height is in inches and becomes the font size in dots, so the text is as tall as the
        /// requested line; the entity is then resized to its measured text.
        /// </summary>
        protected RichTextEntity UpdateText(RichTextEntity entity, string legendLine, double height, bool isFontBold)
        {
            entity.Value = CreateDocument("Arial", height.InchesToDots(), legendLine, isFontBold);
            UpdateTextEntitySize(entity, false);
            return entity;
        }

        protected RichTextEntity UpdateText(RichTextEntity entity, string fontFamily, string legendLine, double height, bool isFontBold)
        {
            entity.Value = CreateDocument(fontFamily, height.InchesToDots(), legendLine, isFontBold);
            UpdateTextEntitySize(entity, false);
            return entity;
        }
        /// <summary>
        /// The whole text uses one font and is centred; fontSize is passed to UdfFont unchanged.
        /// </summary>
        protected static RichTextDocument CreateDocument(string fontFamily, double fontSize, string text, bool isFontBold)
        {
            RichTextDocument value = new RichTextDocument();
            UdfFont richFont = new UdfFont(fontFamily, fontSize);
            UdfFont subscriptFont = new UdfFont(fontFamily, fontSize * 0.7);
            value.Font = richFont;
            value.Font.Bold = isFontBold;
            value.TextAlignment = PE.UDF.Enumerations.TextAlignment.Center;
            value.Text = text;
            return value;
        }

        /// <summary>
        /// With autoFit, the renderer scales the text to the entity's current size; without it, the
        /// entity's size is set to the text's measured size.
        /// </summary>
        protected void UpdateTextEntitySize(RichTextEntity textEntity, bool autoFit)
        {
            Renderer = Renderer as PE.Renderers.RichTextRenderer ?? PE.Renderers.RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

            if (autoFit)
            {
                // AutoFit is on only for this call and is switched off afterwards; the size is
                // given in dots because the renderer works in dots.
                textEntity.AutoFit = true;
                ((PE.Renderers.RichTextRenderer)Renderer).AutoFitTextToBounds(textEntity, new SizeF((float)textEntity.Width.InchesToDots(), (float)textEntity.Height.InchesToDots()));
                textEntity.AutoFit = false;
            }
            else
            {
                var textEntitySize = Renderer.Measure(textEntity);
                textEntity.Width = textEntitySize.Width.DotsToInches();
                textEntity.Height = textEntitySize.Height.DotsToInches();
            }
        }

        #region LayoutElement

        /// <summary>
        /// Uses the measured text height, not Bounds, and moves through ResetLocation so Bounds are
        /// re-read from the entity. Example: a frame at Y 1 with height 2 and text 0.5 high give Y
        /// 1.75.
        /// </summary>
        public override void CenterVertically(RectangleF frameRectangle)
        {
            PointF location = this.Bounds.Location;
            location.Y = frameRectangle.Y + ((frameRectangle.Height - TextSizeF.Height) / 2);
            this.ResetLocation(location);
        }

        /// <summary>
        /// Works the same way as vertical centring, using the measured text width.
        /// </summary>
        public override void CenterHorizontally(RectangleF frameRectangle)
        {
            var bounds = Bounds;
            PointF location = bounds.Location;
            location.X = frameRectangle.Left + ((frameRectangle.Width - TextSizeF.Width) / 2);
            this.ResetLocation(location);
        }
        #endregion

        /// <summary>
        /// Re-measures on every read, in inches, and returns a zero size when there is no entity.
        /// </summary>
        public SizeF TextSizeF
        {
            get
            {
                if (Entity == null)
                {
                    return new SizeF();
                }

                return MeasureTextEntitySize(Entity);
            }
        }

        /// <summary>
        /// units is the width to take off, in the units of Bounds. A zero value, a remaining width
        /// of zero or less, or a missing entity leaves the text untouched; a negative value widens
        /// the target instead.
        /// </summary>
        public virtual void CompressTextTo(double units)
        {
            if (units == 0)
            {
                return;
            }

            if (!CanCompress(units))
            {
                return;
            }

            var textEntity = Entity;
            if (textEntity == null)
            {
                return;
            }
            RectangleF boundingRect = Bounds;
            // Example: Bounds 3 wide and units 0.5 give a target width of 2.5.
            boundingRect.Width -= (float)units;

            FitTextInBounds(textEntity, boundingRect);
        }

        /// <summary>
        /// Rebuilds the text as one paragraph per character, each ending in a newline with zero
        /// line spacing, and keeps the old alignment and font. Example: 'AB' becomes the paragraphs
        /// 'A' and 'B'. Empty or missing text changes nothing.
        /// </summary>
        public void MakeVerticalText()
        {
            var height = TextSizeF.Height;
            var text = Entity.Value?.Text;
            if (String.IsNullOrEmpty(text)) return;

            var defaultDocument = Entity.Value;
            Entity.Value = new RichTextDocument();
            if (defaultDocument != null)
            {
                Entity.Value.TextAlignment = defaultDocument.TextAlignment;
                Entity.Value.Font = defaultDocument.Font;
            }

            var textLines = text.ToCharArray()
                .Select(item => item + Environment.NewLine)
                .ToArray();

            foreach (var legendLine in textLines)
            {
                RichTextParagraph paragraph = new RichTextParagraph();
                if (defaultDocument != null)
                {
                    paragraph.Font = defaultDocument.Font;
                }

                paragraph.TextAlignment = Entity.Value.TextAlignment;
                paragraph.LineSpacing = 0;

                Entity.Value.Paragraphs.Add(paragraph);
                var run = new RichTextRun { Text = legendLine, Font = Entity.Value.Font };
                paragraph.Runs.Add(run);
            }

            // The entity is fixed at its new measured height, and ResetSize then sets Bounds and
            // the entity's size to the stacked text's measured size.
            var size = MeasureTextEntitySize(Entity);
            Entity.IsFixedSize = true;
            Entity.Height = TextSizeF.Height;
            this.ResetSize(size);
        }

        /// <summary>
        /// Removes the entity from the region it was created in; without an entity or a region,
        /// nothing happens.
        /// </summary>
        public override void Hide()
        {
            if (Entity == null)
            {
                return;
            }
            if (Region == null)
            {
                return;
            }
            Region.RemoveLabelEntity(Entity);
        }

        /// <summary>
        /// True only if some width is left. Example: width 2 and units 2 leave 0, so the result is
        /// false.
        /// </summary>
        public virtual bool CanCompress(double units)
        {
            return Bounds.Width - units > 0;
        }

        /// <summary>
        /// Each pass condenses the text by 5 percentage points and re-measures it until it fits.
        /// Returns true when the text fits and false when the floor is reached first. Example:
        /// starting from 100, the floor of 30 is reached after 14 steps.
        /// </summary>
        private bool FitTextInBounds(RichTextEntity textEntity, RectangleF boundingRect)
        {
            while (textEntity.Width > boundingRect.Width)
            {
                if (textEntity.ExpandCondensePercentage <= MinShrinkTextSizeDots)
                {
                    return false;
                }
                textEntity.ExpandCondensePercentage -= 5;
                UpdateTextEntitySize(textEntity, false);
            }

            return true;
        }
    }
}
