using System;
using System.Drawing;
using CymeNia.Common;
using CymeNia.Common.Framework;
using CymeNia.UDF;
using PE.UDF.Enumerations;
using CymeNia.Common.ExtensionMethods;

namespace PE.Renderers
{
    public static class ITextRendererExtensions
    {
        /// <summary>
        /// Returns the measured size plus the trimmed vertical margins, and optionally an extra
        /// amount that compensates for the template's vertical centring.
        /// </summary>
        public static SizeF MeasureWithMargins(this ITextRenderer renderer, EntityBase labelObject, bool includeTrimVerticalMarginsAndTemplate)
        {
            var measureSize = renderer.Measure(labelObject);
            
            // The margins come from CalculateWhitespace and may have been reduced by trimming, so
            // the result can be smaller than the raw margins.
            var margins = renderer.CalculateWhitespace(labelObject, false);
            measureSize.Height += (float)(margins.Bottom + margins.Top);

            if (includeTrimVerticalMarginsAndTemplate && labelObject.GetTemplateEntity<RichTextEntity>() != null)
            {
                // Temporarily swap out template value text to get true vertical centering measurement
                var pseudoRichTextEntity = (RichTextEntity)labelObject.Clone();
                string currentValueText = string.Empty;
                // The template entity is known to exist here; without one this block is skipped.
                var templateRichTextEntity = labelObject.GetTemplateEntity<RichTextEntity>();
                if (templateRichTextEntity.ContainsStringPropertyKey("TemplateValueText"))
                {
                    currentValueText = labelObject.GetTemplateEntity<RichTextEntity>().GetStringProperty("TemplateValueText");
                }
                // When the template has no stored template text, both clones are measured with
                // empty text.
                pseudoRichTextEntity.Value.Text = currentValueText;

                var measureSizeVariableData = renderer.Measure(pseudoRichTextEntity);
                var variableDataMargins = renderer.CalculateWhitespace(pseudoRichTextEntity, false);

                RichTextEntity pseudoRichTextEntityTemplate = ((EntityBase)labelObject.GetTemplateEntity<RichTextEntity>()).Clone() as RichTextEntity;
                pseudoRichTextEntityTemplate.Value.Text = currentValueText;

                var measureSizeTemplate = renderer.Measure(pseudoRichTextEntityTemplate);

                var marginsTemplate = renderer.CalculateWhitespace(pseudoRichTextEntityTemplate, false);

                double templateHeight = measureSizeTemplate.Height + marginsTemplate.Top + marginsTemplate.Bottom;
                double variableDataHeight = measureSizeVariableData.Height + variableDataMargins.Bottom + variableDataMargins.Top;

                double variableDataTop = templateHeight / 2 - variableDataHeight / 2;
                double variableDataBottom = measureSize.Height - variableDataHeight / 2;

                // Clamp values to 0
                double variableDataSpread = templateHeight / 2 - variableDataBottom;

                if (variableDataTop < 0)
                {
                    variableDataTop = 0;
                }
                if (variableDataSpread < 0)
                {
                    variableDataSpread = 0;
                }
                // Offset whitespace for "Unhide" / "RestrictAutosizingTo".
                measureSize.Height += (float)(Math.Abs(variableDataSpread - variableDataTop));
            }

            return measureSize;
        }

        /// <summary>
        /// Calculates the whitespace at the top and bottom of the Text based on
        /// the fontset on this object.
        /// With TrimVerticalMargins the font's whitespace is taken off the margins, so a margin
        /// can be negative.
        /// </summary>
        /// <param name="labelObject"></param>
        /// <param name="includeTemplate">Compensate for whitespace in template for tweak-able templates.</param>
        /// <returns>Returns a margin that indentifies the whitespace at the top and bottom of the Text.</returns>
        public static Thickness CalculateWhitespace(this ITextRenderer renderer, EntityBase labelObject, bool includeTemplate)
        {
            var textObject = labelObject as RichTextEntity;
            if (textObject == null)
            {
                throw new ArgumentNullException("textObject", "textObject cannot be null.");
            }

            // The returned Thickness is changed as a copy, so the entity's own Margins are left
            // unchanged.
            var updatedMargins = textObject.Margins;

            if (textObject.TrimVerticalMargins)
            {
                double? restrict = (double?)null;
                TextWrapping textWrapping = textObject.IsWrapText ?
                                                TextWrapping.Wrap : TextWrapping.NoWrap;

                RichTextEntity tempTextObject = textObject;
                // Template whitespace is measured only when the caller asks for it and the entity
                // actually is a template.
                if (includeTemplate && textObject.IsTemplate)
                {
                    var template = textObject.GetTemplateEntity<RichTextEntity>();
                    if (template != null)
                    {
                        tempTextObject = template.Clone() as RichTextEntity;

                        string templateValueTextKey = "TemplateValueText";

                        if (template.ContainsStringPropertyKey(templateValueTextKey))
                        {
                            tempTextObject.Value.Text = template.GetStringProperty(templateValueTextKey);
                        }
                    }
                }

                var textMetrics = CommonTextHelper.CalculateTextMetrics(tempTextObject.Value, textWrapping, restrict, true);

                // Subtracting the font's built-in whitespace can make a margin negative. That is
                // meant: the callers add it as is, so trimmed text moves up by its whitespace and
                // its bounds shrink to the ink.
                updatedMargins.Top -= textMetrics.TopWhitespace;
                updatedMargins.Bottom -= textMetrics.BottomWhitespace;
            }

            return updatedMargins;
        }

        /// <summary>
        /// The calculated size is returned unchanged unless wrapping is on; with wrapping, the
        /// width is always the entity width.
        /// </summary>
        public static SizeF CalculateMultilineRestrictedSize(this ITextRenderer renderer, RichTextEntity textObject, SizeF calculatedSizeFInDots)
        {
            if (textObject == null)
            {
                throw new ArgumentNullException("textObject", "textObject cannot be null.");
            }

            var updatedSizeInDots = new SizeF(calculatedSizeFInDots.Width, calculatedSizeFInDots.Height);
            if (textObject.IsWrapText)
            {
                var entitySizeF = new SizeF((float)(textObject.Width.InchesToDots()),
                                            (float)(textObject.Height.InchesToDots()));

                if (textObject.CanVerticallyAutoSizeWithWrap)
                {
                    var maxHeightDots = textObject.MaxAutoSizedHeightWithWrap.InchesToDots();
                    var minHeightDots = textObject.MinAutoSizedHeightWithWrap.InchesToDots();
                    double adjustedHeightInDots = calculatedSizeFInDots.Height;
                    // Growth is limited by the maximum auto-size height, and shrinking is limited
                    // by the minimum; an equal height is kept as it is.
                    if (adjustedHeightInDots > entitySizeF.Height)
                        adjustedHeightInDots = Math.Min(adjustedHeightInDots, maxHeightDots);
                    else if (adjustedHeightInDots < entitySizeF.Height)
                        adjustedHeightInDots = Math.Max(adjustedHeightInDots, minHeightDots);
                    updatedSizeInDots = new SizeF(entitySizeF.Width, (float)adjustedHeightInDots);
                }
                else
                {
                    //Force obj on label to stay the width and height defined in the GUI
                    updatedSizeInDots = new SizeF(entitySizeF.Width, entitySizeF.Height);
                }
            }
            return updatedSizeInDots;
        }
    }
}
