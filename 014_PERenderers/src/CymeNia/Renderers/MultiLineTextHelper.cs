/*
 * Draws a rich-text entity onto a drawing context, and measures it and computes its bounds,
 * converting inch values to dots through TranslationHelper.DOTS_PER_INCH. Render runs under one
 * static lock. It edits a clone of the value or hint text, then pushes opacity, rotation and
 * horizontal-scale states onto the context. Next it lays out each paragraph line by line with a
 * TextFormatter, advancing a pen point downward, and finally pops the states it pushed. Measure
 * uses the same wrap-width and wrapping rules as Render, and CalculateBounds builds on Measure
 * plus margins unless the entity has a fixed size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using PE.Renderers;
using PE.Renderers.Common;
using PE.UDF.Enumerations;
using CymeNia.Common;
using static CymeNia.Common.DI;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using SharedCommonUtilities;

namespace CymeNia.Renderers
{
    internal static class MultiLineTextHelper
    {
        #region static methods

        /// <summary>
        /// Shared by every Render call, so only one entity is rendered at a time across all drawing
        /// contexts.
        /// </summary>
        private static readonly object Locker = new object();
        private static TextFormatter TextFormatter { get; set; } = TextFormatter.Create();

        /// <summary>
        /// Resolves the start point, the text to draw and the colours, then pushes the states it
        /// needs and records each in a flag. It draws the background, borders and the empty-text
        /// outline, and sets vertical placement from the text metrics. It draws each paragraph line
        /// by line and pops the states that were flagged. Cut marks are drawn before the rotation
        /// is popped, so they turn with the text.
        /// </summary>
        internal static void Render(DrawingContext drawingContext, RichTextEntity textObject, DrawMode drawMode, IRenderOverrides renderOverrides)
        {
            lock (Locker)
            {
                // Only design mode hides entities that cannot show on screen; preview and print
                // still draw them.
                if (!textObject.CanShowOnScreen && drawMode == DrawMode.Design)
                    return;

                bool isRotating = false;
                bool isTranslating = false;
                bool isExpandingCondensing = false;
                bool isHintGraying = false;
                bool isApplyingOpacity = false;
                bool isEmptyText = false;
                double xPos;
                double yPos;

                // In print the entity's inch position becomes absolute dots; for example, at 100
                // dots per inch, an X of 1.5 gives 150. Other modes start at the context origin.
                if (drawMode == DrawMode.Print)
                {
                    xPos = textObject.Position.X * TranslationHelper.DOTS_PER_INCH;
                    yPos = textObject.Position.Y * TranslationHelper.DOTS_PER_INCH;
                }
                else
                {
                    xPos = 0;
                    yPos = 0;
                }

                // The offset is already in dots and is added on top of whichever origin the mode
                // chose.
                if (renderOverrides.PositionOffset != null)
                {
                    xPos += renderOverrides.PositionOffset.Value.X;
                    yPos += renderOverrides.PositionOffset.Value.Y;
                }

                RichTextDocument textValue;
                // Hint text is used only when the override asks for it, hint text exists, the
                // entity is not data bound and its own text is empty. All later edits (collapsing,
                // underlining, recolouring, "Wg" substitution) go to the document returned by
                // Clone here.
                if (renderOverrides.DrawHintText.HasValue && renderOverrides.DrawHintText.Value && textObject.HintText != null && !textObject.IsDataBound && string.IsNullOrEmpty(textObject.Value.Text))
                {
                    textValue = textObject.HintText.Clone();
                    isEmptyText = true;
                }
                else
                {
                    textValue = textObject.Value.Clone();
                    // An empty value also counts as empty text, which enables the dashed outline
                    // below and, when hint text exists, the 0.75 opacity.
                    isEmptyText = textValue.IsEmpty;
                }

                if (textObject.DisableMultiLine)
                {
                    textValue.CollapseDownToOneParagraph();
                }

                if (textObject.Underline6And9)
                {
                    CommonTextHelper.Underline6And9(textValue);
                }

                // Objects that can neither print nor cut, and non-printing template objects when
                // templates are greyed, drop to half opacity. Otherwise, empty text with hint text
                // drops to 0.75. The flag pairs this push with a Pop after the text is drawn.
                if ((!textObject.CanPrint && !textObject.CanCut) || ( !textObject.CanPrint && textObject.IsTemplate && renderOverrides.GrayTemplateObjects == true))
                {
                    drawingContext.PushOpacity(0.5);
                    isHintGraying = true;
                }
                else if (textObject.HintText != null && isEmptyText)
                {
                    drawingContext.PushOpacity(0.75);
                    isHintGraying = true;
                }

                // The wrap width is widened by the inverse ratio, because the text is later
                // squeezed by the same ratio. For example, at 80% a 2 in box wraps at 2.5 in of
                // unscaled text, which the X scale brings back to 2 in.
                double expandCondenseRatio = (textObject.ExpandCondensePercentage / 100d);
                double? wrapWidthDotsPerInch = textObject.Width * TranslationHelper.DOTS_PER_INCH / expandCondenseRatio;
                // NoWrap when wrapping is off. When Collapse is set, WrapWithOverflow lets
                // overflowing lines be collapsed in the drawing loop. Otherwise it uses plain
                // Wrap.
                TextWrapping textWrapping = !textObject.IsWrapText ? TextWrapping.NoWrap : textObject.Collapse ? TextWrapping.WrapWithOverflow : TextWrapping.Wrap;
                bool trimMargins = textObject.TrimVerticalMargins;
                // These metrics supply the wrap width passed to every paragraph, the total height
                // used for vertical alignment and the top whitespace used when trimming.
                TextMetrics textWidth = CommonTextHelper.CalculateTextMetrics(textValue, textWrapping, wrapWidthDotsPerInch, trimMargins);
                // bounding box of the text
                RectangleF rFull = new RectangleF((float)xPos,(float) yPos,(float)(textObject.Width * TranslationHelper.DOTS_PER_INCH),(float)(textObject.Height * TranslationHelper.DOTS_PER_INCH));

                //template objects
                if (textObject.IsTemplate & trimMargins && textObject.GetTemplateEntity<RichTextEntity>() != null)
                {
                    // For trimmed template objects, a clone of the template entity is measured
                    // with margins. It is filled with its "TemplateValueText" property when
                    // present, and the box height takes that measured height.
                    RichTextEntity templateEntity = ((RichTextEntity)textObject.GetTemplateEntity<RichTextEntity>()).Clone() as RichTextEntity;
                    ITextRenderer renderer = (ITextRenderer)RendererFactory.GetRenderer(templateEntity.TypeId);
                    if (templateEntity.ContainsStringPropertyKey("TemplateValueText"))
                    {
                        string templateText = templateEntity.GetStringProperty("TemplateValueText");
                        templateEntity.Value.Text = templateText;
                    }
                    templateEntity.TrimVerticalMargins = trimMargins;
                    SizeF templateSize = renderer.MeasureWithMargins(templateEntity, false);

                    rFull.Height = templateSize.Height;
                }

                // Starts as the entity's own angle; a parent zone with a positive rotation
                // replaces it below.
                double rotation = textObject.Rotation;

                // preview
                if (textObject.Rotation != 0 || textObject.ParentZoneContainer != null && !textObject.ParentZoneContainer.Rotation.Equals(0))
                {
                    PointF rotationPoint;

                    // Outside print, the context is treated as a rasterized surface. The box is
                    // re-centred on its logical size, which is pixels divided by scale. For
                    // example, a width of 400 at ScaleX 2 gives 200, so a 100-wide box starts at X
                    // 50.
                    if (drawMode != DrawMode.Print)
                    {
                        RasterizedDrawingContext rasterized = drawingContext as RasterizedDrawingContext;
                        double rasterizedWidth = rasterized.Width / rasterized.ScaleX;
                        double rasterizedHeight = rasterized.Height / rasterized.ScaleY;

                        // apple phone display scale is different so we need to adjust here
                        if (DI.Container.GetInstance<IDevice>().IsiOS())
                        {
                            rasterizedHeight *= DI.Container.GetInstance<IDevice>().Display.Scale;
                            rasterizedWidth *= DI.Container.GetInstance<IDevice>().Display.Scale;
                        }
                        xPos = rasterizedWidth / 2 - (rFull.Width / 2);
                        yPos = rasterizedHeight / 2 - (rFull.Height / 2);

                        rFull = new RectangleF((float)xPos, (float)yPos, rFull.Width, rFull.Height);
                    }               

                    // The default pivot is the box centre.
                    rotationPoint = rFull.GetCenter();

                    if (textObject.ParentZoneContainer == null)
                    {
                        // With no parent zone, the pivot is taken from the centre of the box's
                        // bounds after rotating about that same centre.
                        RotateTransform t = new RotateTransform(textObject.Rotation, rFull.GetCenter().X, rFull.GetCenter().Y);
                        RectangleF r = t.TransformBounds(rFull);
                        rotationPoint = r.GetCenter();
                    }
                    else if (textObject.ParentZoneContainer.Rotation > 0)
                    {
                        // A positively rotated zone turns the text by the zone's angle. In print
                        // it pivots on the zone's centre, converted from inches to dots; outside
                        // print it keeps the box centre.
                        rotation = textObject.ParentZoneContainer.Rotation;
                        if (drawMode == DrawMode.Print)
                            rotationPoint = textObject.ParentZoneContainer.ZoneBounds.GetCenter().InchesToDots();
                    }

                    //Print mode still rotating around top left of label, this keeps it consistent
                    if (drawMode == DrawMode.Print && textObject.RotationAnchor == PositionPoint.TopLeft)
                        rotationPoint = rFull.Location;
                    
                    // This stays pushed until the last Pop, so the background, borders, dashed
                    // outline and cut marks are all drawn rotated.
                    RotateTransform rot = new RotateTransform(rotation, rotationPoint.X, rotationPoint.Y);

                    drawingContext.PushTransform(rot);

                    isRotating = true;
                }

                // Colours resolve in order: the entity's value, then any override, then a swap
                // when reverse colour is set.
                Color foreColor = textObject.ForeColor;
                if (renderOverrides.OverrideForeColor != null)
                    foreColor = renderOverrides.OverrideForeColor.Value;

                Color backColor = textObject.BackColor;
                if (renderOverrides.OverrideBackColor != null)
                    backColor = renderOverrides.OverrideBackColor.Value;

                if (textObject.IsReverseColor)
                {
                    Color swap = foreColor;
                    foreColor = backColor;
                    backColor = swap;
                }

                // After the swap, the backColor filling the box under reverse colour is the
                // resolved fore colour.
                if (textObject.IsReverseColor)
                {
                    drawingContext.DrawRectangle(new SolidColorBrush(backColor), null, rFull);
                }
                else if (renderOverrides.DrawTransparentBackground != null && renderOverrides.DrawTransparentBackground.Value)
                {
                    //The transparent hack.
                    drawingContext.DrawRectangle(Brushes.Transparent, null, rFull);
                }

                // Pushed after the background is drawn, so this opacity applies to the borders and
                // text but not to the fill above.
                if (renderOverrides.Opacity != null)
                {
                    drawingContext.PushOpacity(renderOverrides.Opacity.Value);
                    isApplyingOpacity = true;
                }

                // Border outlines appear only in design mode.
                if (textObject.DrawBorder && drawMode == DrawMode.Design)
                {
                    drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(textObject.BorderColor), textObject.BorderWidth), rFull);
                }

                // The error border needs both an override colour and an override width; if either
                // is missing, nothing is drawn.
                if (drawMode == DrawMode.Design && textObject.HasError && renderOverrides.OverrideErrorBorderColor != null && renderOverrides.OverrideErrorBorderWidth != null)
                {
                    drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(renderOverrides.OverrideErrorBorderColor.Value), renderOverrides.OverrideErrorBorderWidth.Value), rFull);
                }

                if (textObject.ExpandCondensePercentage != 100)
                {
                    // Scales only horizontally, about the current origin, so the left edge stays
                    // in place. It is pushed after the borders, so they keep their true width.
                    ScaleTransform s = new ScaleTransform(expandCondenseRatio, 1, xPos, yPos);
                    drawingContext.PushTransform(s);
                    isExpandingCondensing = true;
                }

                // The colour is set on the document, every paragraph and every run, so no level
                // keeps its own colour.
                if (renderOverrides.OverrideRichTextColor.HasValue)
                {
                    textValue.Font.Color = renderOverrides.OverrideRichTextColor.Value;
                    foreach (RichTextParagraph rtp in textValue.Paragraphs)
                    {
                        rtp.Font.Color = renderOverrides.OverrideRichTextColor.Value;
                        foreach (RichTextRun rtr in rtp.Runs)
                        {
                            rtr.Font.Color = renderOverrides.OverrideRichTextColor.Value;
                        }
                    }
                }

                if (isEmptyText) // empty object / hint text
                {
                    // Dashed outline in the fore colour, with the entity's full size at the
                    // current origin.
                    if (renderOverrides.DrawEmptyTextRectangle.HasValue && renderOverrides.DrawEmptyTextRectangle.Value)
                    {
                        Pen templateFieldPen = new Pen(new SolidColorBrush(foreColor), 1);
                        templateFieldPen.DashStyle = DashStyles.Dash;
                        drawingContext.DrawRectangle(null, templateFieldPen, new RectangleF((float)xPos,(float) yPos,(float)(textObject.Width * TranslationHelper.DOTS_PER_INCH),(float)(textObject.Height * TranslationHelper.DOTS_PER_INCH)));
                    }
                }

                //apply translation and vertical aligment if any
                if (!textObject.IsWrapText & trimMargins)
                {
                    // Without wrapping, trimming shifts the text up by the top whitespace so the
                    // first line's ink meets the box top.
                    double translation = textWidth.TopWhitespace;
                    if (textObject.IsTemplate )
                    {
                        //if a template object has no value we still have to translate it up,
                        //otherwise we just move it down since the object will be empty
                        RichTextEntity copyEntity = (RichTextEntity) textObject.Clone();
                        string templateValue = string.Empty;
                        RichTextEntity templateEntity = textObject.GetTemplateEntity<RichTextEntity>();
                        if (templateEntity.ContainsStringPropertyKey("TemplateValueText"))
                        {
                            templateValue = templateEntity.GetStringProperty("TemplateValueText");
                        }
                        copyEntity.Value.Text = templateValue;
                        TextMetrics objectMetrics = CommonTextHelper.CalculateTextMetrics(copyEntity.Value, textWrapping, wrapWidthDotsPerInch, true);

                        RichTextDocument valueCopy = textObject.GetTemplateEntity<RichTextEntity>().Value.Clone();
                        valueCopy.Text = templateValue;
                        TextMetrics templateMetrics = CommonTextHelper.CalculateTextMetrics(valueCopy, textWrapping, wrapWidthDotsPerInch, true);
                        // Half the gap between the ink heights (height minus top and bottom
                        // whitespace) of the template's document and of a copy of this object,
                        // both filled with the template text. For example, ink heights of 40 and
                        // 30 shift the text down by 5 dots before the trim.
                        double translateBuffer = (templateMetrics.Height - templateMetrics.TopWhitespace - templateMetrics.BottomWhitespace - (objectMetrics.Height - objectMetrics.TopWhitespace - objectMetrics.BottomWhitespace)) / 2;
                        yPos += translateBuffer;
                    }
                    yPos -= translation;
                }
                else
                {
                    // Otherwise, alignment uses the metrics height. For example, in a 100-dot box
                    // with 60 dots of text, Center adds 20 and Bottom adds 40; Top leaves the
                    // origin unchanged.
                    if (textObject.VerticalTextAlignment == VerticalAlignment.Center)
                    {
                        yPos += ((textObject.Height * TranslationHelper.DOTS_PER_INCH) - textWidth.Height) / 2;
                    }
                    else if (textObject.VerticalTextAlignment == VerticalAlignment.Bottom)
                    {
                        yPos += (textObject.Height * TranslationHelper.DOTS_PER_INCH) - textWidth.Height;
                    }
                }

                // Print offsets are in inches and are added last, after alignment, so they shift
                // everything drawn from p.
                if (drawMode == DrawMode.Print)
                {
                    xPos += RenderOverride.PrintOffsetX * TranslationHelper.DOTS_PER_INCH;
                    yPos += RenderOverride.PrintOffsetY * TranslationHelper.DOTS_PER_INCH;
                }

                // Pen origin for the first line; each line's height and each paragraph's spacing
                // move it down.
                PointF p = new PointF((float)xPos, (float)yPos);

                // draw the text  
                foreach (RichTextParagraph paragraph in textValue.Paragraphs)
                {
                    bool allowDrawing = true;
                    if (string.IsNullOrEmpty(paragraph.Text))
                    {
                        //typically here we would skip (continue the drawing loop), instead we set a flag to skip
                        //drawing and subsitute the text as "Wg".  This makes it display a little better if our font
                        //is missing
                        allowDrawing = false;
                        // This writes into the cloned document. Because the line heights still
                        // advance p, an empty paragraph keeps the vertical space of one line of
                        // text.
                        paragraph.Text = "Wg";
                    }

                    double lineSpacing;

                    // A fresh formatter is created for each paragraph and disposed when that
                    // paragraph is done.
                    using (TextFormatter textFormatter = TextFormatter.Create())
                    {
                        // Under reverse colour, every run takes the swapped fore colour at full
                        // alpha, replacing any rich-text override colour set earlier.
                        if (textObject.IsReverseColor)
                        {
                            foreach (RichTextRun rtr in paragraph.Runs)
                            {
                                rtr.Font.Color = Color.FromArgb(255, foreColor.R, foreColor.G, foreColor.B);
                            }
                        }

                        // Every paragraph is wrapped at the same width from the metrics, with its
                        // own alignment.
                        textFormatter.FormatRichTextParagraph(paragraph, textWidth.WrapWidth, textWrapping, paragraph.TextAlignment);
                        int lines = textFormatter.GetNumberOfLines();

                        for (int lineIndex = 0; lineIndex < lines; lineIndex++)
                        {
                            TextLine line = textFormatter.GetLine(lineIndex);

                            try
                            {
                                // Only overflowing lines in WrapWithOverflow mode are collapsed.
                                // The using disposes the original line once Collapse has returned
                                // the replacement, and the finally disposes whichever line is
                                // current.
                                if (textWrapping == TextWrapping.WrapWithOverflow && line.HasOverflowed)
                                {
                                    using (TextLine collapsed = line)
                                    {
                                        line = line.Collapse();
                                    }
                                }

                                if (allowDrawing)
                                {
                                    line.Draw(drawingContext, p);
                                }
                                // Advances even when drawing is suppressed, keeping later
                                // paragraphs in place.
                                p.Y += (float)line.Height;
                            }
                            finally
                            {
                                line.Dispose();
                            }
                        }
                    }

                    // A NaN spacing counts as zero extra space between paragraphs.
                    lineSpacing = double.IsNaN(paragraph.LineSpacing) ? 0 : paragraph.LineSpacing;
                    p.Y += (float)(lineSpacing);
                }

                // The scale was the last state pushed and is popped first.
                if (isExpandingCondensing)
                {
                    drawingContext.Pop();
                    isExpandingCondensing = false;
                }

                if (isApplyingOpacity)
                {
                    drawingContext.Pop();
                }

                if (isHintGraying)
                {
                    drawingContext.Pop();
                }

                if (isTranslating)
                {
                    drawingContext.Pop();
                }

                // Outside print, a 1-dot solid black outline is drawn first, then a 2-dot dotted
                // yellow outline over it. Both are drawn after the text opacity is popped, but
                // while the rotation is still pushed.
                if (textObject.CanCut && drawMode != DrawMode.Print)
                {
                    Color c = Color.Black;
                    Pen p1 = new Pen(new SolidColorBrush(c), 1);
                    drawingContext.DrawRectangle(null, p1, rFull);
                    c = Color.Yellow;
                    p1 = new Pen(new SolidColorBrush(c), 2);
                    p1.DashStyle = DashStyles.Dot;
                    drawingContext.DrawRectangle(null, p1, rFull);                    
                }

                // Rotation is popped last, after the cut marks are drawn.
                if (isRotating)
                {
                    drawingContext.Pop();
                }  
            }
        }

        /// <summary>
        /// Works on a clone, collapsed to one paragraph when multi-line is disabled, and uses the
        /// same wrap width and wrapping mode as Render. An empty document measures 10 wide. The
        /// width is then scaled by the expand/condense percentage: for example, a 200-dot text at
        /// 80% gives 160, and an empty one gives 8.
        /// </summary>
        internal static SizeF Measure(RichTextEntity textObject, RichTextDocument document)
        {
            SizeF measurement = SizeF.Empty;

            RichTextDocument documentClone = document.Clone();
            if (textObject.DisableMultiLine)
            {
                documentClone.CollapseDownToOneParagraph();
            }

            double expandCondenseRatio = (textObject.ExpandCondensePercentage / 100d);
            double? wrapWidthDotsPerInch = textObject.Width * TranslationHelper.DOTS_PER_INCH / expandCondenseRatio;
            TextWrapping textWrapping = !textObject.IsWrapText ? TextWrapping.NoWrap : textObject.Collapse ? TextWrapping.WrapWithOverflow : TextWrapping.Wrap;
            TextMetrics tw = CommonTextHelper.CalculateTextMetrics(documentClone, textWrapping, wrapWidthDotsPerInch);
            
            double width = tw.Width;
            double height = tw.Height;

            if (document.IsEmpty)
            {
                width = 10;
            }

            width *= textObject.ExpandCondensePercentage / 100d;

            measurement = new SizeF((float)width, (float)height);
            return measurement;
        }

        /// <summary>
        /// A fixed-size entity uses its own width and height in dots, with no margins added.
        /// Otherwise the size comes from Measure, and CommonTextHelper adds the margins. Either
        /// way, the rectangle's top-left corner is the entity's position in dots.
        /// </summary>
        internal static RectangleF CalculateBounds(RichTextEntity textObject, RichTextDocument textValue)
        {
            SizeF textSize = SizeF.Empty;
            if (textObject.IsFixedSize)
            {
                textSize = new SizeF((float)(textObject.Width * TranslationHelper.DOTS_PER_INCH), (float)(textObject.Height * TranslationHelper.DOTS_PER_INCH));
            }
            else
            {
                textSize = Measure(textObject, textValue);
            }

            PointF topLeft = new PointF(textObject.Position.X * TranslationHelper.DOTS_PER_INCH, textObject.Position.Y * TranslationHelper.DOTS_PER_INCH);
            double totalHeight, totalWidth;
            if (textObject.IsFixedSize)
            {
                totalHeight = textSize.Height;
                totalWidth = textSize.Width;
            }
            else
            {
                CommonTextHelper.CalculateSizeWithMargins(textObject, textSize, out totalWidth, out totalHeight);
            }

            RectangleF bounds = new RectangleF(topLeft, new SizeF((float)totalWidth, (float)totalHeight));
            return bounds;
        }

        internal static AutoFitResult AutoFitTextToBounds(RichTextEntity textObject, RichTextDocument doc, SizeF bounds)
        {
            AutoFitResult result = AutoFitResult.NoChange;

            return result;
        }


        /// <summary>
        /// Combines per-paragraph render data into one rectangle. The first item sets the location
        /// and size; each later item adds its height, widens to the largest width and moves X to
        /// the smallest left edge, while Y stays at the first item. Empty text forces a width of
        /// 10.
        /// </summary>
        private static RectangleF CalculateBounds(IList<RichTextRenderData> list, RichTextDocument textValue)
        {
            RectangleF bounds = RectangleF.Empty;

            foreach (RichTextRenderData item in list)
            {
                if (bounds.IsEmpty)
                {
                    bounds = new RectangleF(item.RenderLocation, item.ParagraphSizeF);
                }
                else
                {
                    bounds.Height += item.ParagraphSizeF.Height;
                    bounds.Width = (float)Math.Max(bounds.Width, item.ParagraphSizeF.Width);
                    bounds.X = Math.Min(bounds.X, item.RenderLocation.X);
                }
            }

            if (textValue.IsEmpty)
            {
                bounds.Width = 10;
            }
            return bounds;
        }    

        #endregion
    }
}
