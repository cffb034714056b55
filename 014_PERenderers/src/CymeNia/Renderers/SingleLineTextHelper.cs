/*
 * Draws, measures and bounds single-line rich text entities, with sizes in pixels at 96 per entity
 * unit. Render clones the entity's text or hint text and gets a wrap width and origin from
 * CalculateWrapWidth. It then takes metrics, builds the background box with CalculateTextBounds
 * and pushes opacity, rotation and horizontal scale onto the context. Each paragraph is laid out
 * line by line through the shared static TextFormatter, and the pushes are popped afterwards.
 * Render holds Locker throughout because the formatter keeps each formatted paragraph between
 * calls.
 */
using System;
using System.Drawing;
using System.Linq;
using PE.Renderers;
using PE.UDF.Enumerations;
using static CymeNia.Common.DI;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Common.Framework;
using CymeNia.UDF;
using SharedCommonUtilities;

namespace CymeNia.Renderers
{
    internal static class SingleLineTextHelper
    {
        /// <summary>
        /// Guards the shared TextFormatter. Render formats a paragraph and then reads its lines
        /// back with separate calls, so two renders interleaving would read each other's lines.
        /// </summary>
        static readonly Object Locker = new Object();
		
        static TextFormatter TextFormatter
        {
            get;
            set;
        }

        static SingleLineTextHelper()
        {
            // Created once, on first use of the class, and reused by every Render call.
            TextFormatter=TextFormatter.Create();
        }
		
        // Some place it is render, some place it is just measurement, some place just need bounds, some place just needs text justification bounds.

        internal static void Render(DrawingContext drawingContext, RichTextEntity textObject, DrawMode drawMode, IRenderOverrides renderOverrides)
        {
            lock (Locker)
            {
                // Entities hidden on screen are skipped in design mode only.
                if (!textObject.CanShowOnScreen && drawMode == DrawMode.Design) return;

                Boolean rotationTransformAdded = false;
                Boolean expandCondenseTransformAdded = false;
                Boolean opacityAdded = false;
                Boolean isEmpty = false;

                Double left;
                Double top;
                // Only print output uses the entity's page position; other modes draw relative to
                // the context's origin.
                if(drawMode == DrawMode.Print)
                {
                    left = textObject.Position.X * 96f; // Only do this in print mode.
                    top = textObject.Position.Y * 96f;
                }
                else
                {
                    left = 0;
                    top = 0;
                }
                
                // This allows template objects to have some render offset, used for alignment in print.
                if(renderOverrides.PositionOffset.HasValue)
                {
                    left += renderOverrides.PositionOffset.Value.X;
                    top += renderOverrides.PositionOffset.Value.Y;
                }

                // The clone is the document every later step edits: collapsing, underlining,
                // colour overrides and placeholder text for empty paragraphs.
                RichTextDocument textValue = null;
                // Draw hint text helps with scaling.
                if (renderOverrides.DrawHintText.HasValue && renderOverrides.DrawHintText.Value && textObject.HintText != null && !textObject.IsDataBound && string.IsNullOrEmpty(textObject.Value.Text))
                {
                    textValue = textObject.HintText.Clone();
                    isEmpty = true;
                }
                else
                {
                    textValue = textObject.Value.Clone();
                    isEmpty = textValue.IsEmpty;
                }

                if (textObject.DisableMultiLine)
                {
                    textValue.CollapseDownToOneParagraph();
                }

                if (textObject.Underline6And9)
                {
                    CommonTextHelper.Underline6And9(textValue);
                }

                // Half opacity applies when the entity neither prints nor cuts, or when it is a
                // non-printing template and templates are greyed. Otherwise, hint text being shown
                // gets 0.75 so it reads as a placeholder.
                if (!(textObject.CanPrint || textObject.CanCut) || !textObject.CanPrint && textObject.IsTemplate && renderOverrides.GrayTemplateObjects==true )
                {
                    drawingContext.PushOpacity(.5);
                    opacityAdded = true;
                }
                else if (textObject.HintText != null && isEmpty == true) // Have to modify opacity to gray out the hint text.
                {
                    drawingContext.PushOpacity(.75);
                    opacityAdded = true;
                }

                // Converts the percentage to a factor, for example 150 to 1.5; the factor scales
                // the text horizontally and divides the wrap width.
                Double expandCondenseFactor = textObject.ExpandCondensePercentage / 100d;
                // May replace left and top with the justification box origin, so it must run
                // before the metrics and bounds use them.
                Double? wrapWidth = CalculateWrapWidth(textObject, renderOverrides, ref left, ref top, expandCondenseFactor, drawMode);
                TextMetrics metrics = CommonTextHelper.CalculateTextMetrics(textValue, TextWrapping.NoWrap, wrapWidth);
                // These bounds drive the background, borders, rotation pivot and cut outline, not
                // the text origin.
                RectangleF bounds = CalculateTextBounds(textObject, renderOverrides, left, top, textValue, expandCondenseFactor, wrapWidth, metrics, drawMode);
                if (textObject.Rotation != 0D)
                {
                    // Outside print, the bounds are re-centred in the rasterized context using its
                    // unscaled size, times the display scale on iOS, so rotated text turns about
                    // the middle of the view.
                    if (drawMode != DrawMode.Print)
                    {
                        // This is for render tests.
                        RasterizedDrawingContext rCtx = drawingContext as RasterizedDrawingContext;
                        double width = rCtx.Width / rCtx.ScaleX;
                        double height = rCtx.Height / rCtx.ScaleY;
                        if (Container.GetInstance<IDevice>().IsiOS())
                        {
                            height *= Container.GetInstance<IDevice>().Display.Scale;
                            width *= Container.GetInstance<IDevice>().Display.Scale;
                        }
                        left = width / 2f - bounds.Width / 2f;
                        top = height / 2f - bounds.Height / 2f;

                        bounds = new RectangleF((float)left, (float)top, bounds.Width, bounds.Height);
                    }

                    // Rotating the bounds about their own centre keeps that centre, so the default
                    // pivot is the centre of bounds. In print with a TopLeft anchor, the pivot
                    // becomes the top-left corner instead.
                    RotateTransform rt = new RotateTransform(textObject.Rotation, bounds.GetCenter().X, bounds.GetCenter().Y);
                    RectangleF tBounds = rt.TransformBounds(bounds);

                    PointF offset = tBounds.GetCenter();
                    if (drawMode == DrawMode.Print && textObject.RotationAnchor == PositionPoint.TopLeft)
                        offset = bounds.Location;

                    drawingContext.PushTransform(new RotateTransform(textObject.Rotation, offset.X, offset.Y));
                    rotationTransformAdded = true;
                }
                Color foreColor = textObject.ForeColor;
                if (renderOverrides.OverrideForeColor.HasValue)
                    foreColor = renderOverrides.OverrideForeColor.Value;

                Color backColor = textObject.BackColor;
                if (renderOverrides.OverrideBackColor.HasValue)
                    backColor = renderOverrides.OverrideBackColor.Value;

                // Swaps the fore and back colours, including any overrides. The fill below uses
                // the entity's original ForeColor, and the runs are recoloured later with the
                // swapped foreColor.
                if (textObject.IsReverseColor)
                {
                    Color temp = foreColor;
                    foreColor = backColor;
                    backColor = temp;
                }

                if (textObject.IsReverseColor)
                {
                    drawingContext.DrawRectangle(new SolidColorBrush(textObject.ForeColor), null, bounds);
                }
                else if (renderOverrides.DrawTransparentBackground.HasValue && renderOverrides.DrawTransparentBackground.Value)
                {
                    drawingContext.DrawRectangle(Brushes.Transparent, null, bounds);
                }
                if (textObject.DrawBorder)
                {
                    drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(textObject.BorderColor), textObject.BorderWidth), bounds);
                }
                // The error border needs design mode, an entity in error, and both the colour and
                // width overrides.
                if (drawMode == DrawMode.Design && textObject.HasError && renderOverrides.OverrideErrorBorderColor.HasValue && renderOverrides.OverrideErrorBorderWidth.HasValue)
                {
                    drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(renderOverrides.OverrideErrorBorderColor.Value), renderOverrides.OverrideErrorBorderWidth.Value), bounds);
                }

                // Scales horizontally about (left, top), so the text's left edge stays put while
                // its width stretches or shrinks. At 50%, every x distance from left is halved.
                if (textObject.ExpandCondensePercentage != 100D)
                {
                    ScaleTransform expanderTransform = new ScaleTransform(expandCondenseFactor, 1, left, top);
                    drawingContext.PushTransform(expanderTransform);
                    expandCondenseTransformAdded = true;
                }

                // The override colour is written at document, paragraph and run level of the
                // clone.
                if (renderOverrides.OverrideRichTextColor.HasValue)
                {
                    textValue.Font.Color = renderOverrides.OverrideRichTextColor.Value;
                    foreach (RichTextParagraph paragraph in textValue.Paragraphs)
                    {
                        paragraph.Font.Color = renderOverrides.OverrideRichTextColor.Value;
                        foreach (RichTextRun run in paragraph.Runs)
                        {
                            run.Font.Color = renderOverrides.OverrideRichTextColor.Value;
                        }
                    }
                }
                if(isEmpty)
                {
                    // The dashed empty-text outline uses the entity's page position and size in
                    // pixels, whatever the draw mode or offsets.
                    if (renderOverrides.DrawEmptyTextRectangle.HasValue && renderOverrides.DrawEmptyTextRectangle.Value)
                    {
                        Pen pen = new Pen(new SolidColorBrush(foreColor), 1);
                        pen.DashStyle = DashStyles.Dash;
                        drawingContext.DrawRectangle(null, pen, new RectangleF((float)textObject.Position.X * 96f, (float)textObject.Position.Y * 96f, (float)(textObject.Width * 96D), (float)(textObject.Height * 96D)));
                    }
                }
                if (textObject.IsFixedSize)
                {
                    // Vertical alignment only applies to fixed-size boxes. With a 1 in box (96 px)
                    // and 40 px of text, Center moves down 28 px and Bottom moves down 56 px.
                    if (textObject.VerticalTextAlignment == VerticalAlignment.Center)
                    {
                        top += (textObject.Height * 96d - metrics.Height) / 2d;
                    }
                    else if (textObject.VerticalTextAlignment == VerticalAlignment.Bottom)
                    {
                        top += (textObject.Height * 96d - metrics.Height);
                    }
                }
                // Margins come from the renderer registered for this entity type. Here they shift
                // only the text origin; CalculateTextBounds adds them to the box size.
                ITextRenderer itRenderer = (ITextRenderer)RendererFactory.GetRenderer(textObject.TypeId);
                Thickness margin = itRenderer.CalculateWhitespace(textObject);
                left += margin.Left;
                top += margin.Top;

                // The global print offset is added only to the text origin, after the bounds above
                // were already drawn.
                if(drawMode==DrawMode.Print)
                {
                    left += RenderOverride.PrintOffsetX * 96d;
                    top += RenderOverride.PrintOffsetY * 96d;
                }

                PointF location=new PointF((float)left,(float)top);
                // Lines stack downward from location: each formatted line advances Y by its
                // height, then each paragraph adds its LineSpacing, taken as 0 when it is NaN.
                foreach (RichTextParagraph paragraph in textValue.Paragraphs)
                {
                    Boolean emptyParagraph=string.IsNullOrEmpty(paragraph.Text);
                    // An empty paragraph is formatted with placeholder text so it still takes up a
                    // line's height, but its lines are not drawn.
                    if(emptyParagraph)
                    {
                        paragraph.Text = "Wg"; // THIS MUST BE THE TALLEST HEIGHT - Descent to base line == to compensate to bottom.
                    }

                    if (textObject.IsReverseColor)
                    {
                        foreach (RichTextRun run in paragraph.Runs)
                        {
                            // Runs take the swapped colour with alpha forced to 255.
                            run.Font.Color = Color.FromArgb(255, foreColor.R, foreColor.G, foreColor.B);
                        }
                    }

                    // Formats into the shared formatter. The GetNumberOfLines and GetLine calls
                    // that follow read this paragraph's result, which is why the lock must be
                    // held.
                    TextFormatter.FormatRichTextParagraph(paragraph, metrics.WrapWidth, TextWrapping.NoWrap, paragraph.TextAlignment);
                    int lineCount = TextFormatter.GetNumberOfLines();
                    for (int i = 0; i < lineCount; i++)
                    {
                        using (TextLine line = TextFormatter.GetLine(i))
                        {
                            if(!emptyParagraph)
                                line.Draw(drawingContext, location);
                            location.Y += (Single)line.Height;
                        }
                    }
                    Double interParagraphSpacing = Double.IsNaN(paragraph.LineSpacing) == true ? 0 : paragraph.LineSpacing;
                    location.Y += (Single)interParagraphSpacing;
                }

                // Each pop runs only if the matching push was made. The cut outline below comes
                // after the pops, so it is not rotated, scaled or faded.
                if (expandCondenseTransformAdded)
                {
                    drawingContext.Pop();
                    expandCondenseTransformAdded = false;
                }
                if(opacityAdded)
                {
                    drawingContext.Pop();
                }

                if (rotationTransformAdded)
                {
                    drawingContext.Pop();
                }
                // On screen, cuttable entities get a solid black 1 px outline overlaid with a
                // dotted yellow 2 px one; this is never drawn in print.
                if (textObject.CanCut && drawMode != DrawMode.Print)
                {
                    Color color = Color.Black;
                    Pen pen = new Pen(new SolidColorBrush(color), 1);
                    drawingContext.DrawRectangle(null, pen, bounds);
                    color = Color.Yellow;
                    pen = new Pen(new SolidColorBrush(color), 2);
                    pen.DashStyle = DashStyles.Dot;
                    drawingContext.DrawRectangle(null, pen, bounds);
                }
            }
        }

        /// <summary>
        /// Returns the size of the whole document laid out without wrapping, with the width scaled
        /// by the expand percentage. An empty document gets width 10 before scaling, for example 5
        /// px at 50%, while its height stays as measured.
        /// </summary>
        internal static System.Drawing.SizeF Measure(RichTextEntity textObject, RichTextDocument document)
        {
            SizeF size = SizeF.Empty;
            // Collapsing is applied to this clone, not to the document passed in.
            RichTextDocument textValue = document.Clone();
            if (textObject.DisableMultiLine)
            {
                textValue.CollapseDownToOneParagraph();
            }
            // We don't know if single or multi line - this risks an empty rect.
            TextMetrics metrics = CommonTextHelper.CalculateTextMetrics(textValue, TextWrapping.NoWrap, null);
            Double width = metrics.Width;
            Double height = metrics.Height;

            if(document.IsEmpty)
            {
                width = 10D; // Empty strings get a fixed width to avoid collapsing down.
            }
            width *= textObject.ExpandCondensePercentage / 100D;
            size = new SizeF((float)width, (float)height);

            return size;
        }

        internal static System.Drawing.RectangleF CalculateBounds(RichTextEntity textObject, RichTextDocument textValue)
        {
            SizeF size = SizeF.Empty;
            // Fixed-size entities use their stored size and others the measured text size; the box
            // starts at the entity's position in pixels.
            if (textObject.IsFixedSize)
            {
                size = new SizeF((float)(textObject.Width * 96D), (float)(textObject.Height * 96D));
            }
            else
            {
                size = Measure(textObject, textValue);
            }

            PointF location = new PointF(textObject.Position.X * 96f, textObject.Position.Y * 96f);
            // A non-empty justification box can move the left edge. Justified text, no paragraphs,
            // three distinct alignments, or two that do not include Center start at the box's
            // left. A single Center alignment centres the text in the box: a box at 96 px, 192
            // wide, with text 100 wide, gives 142. A single Right alignment puts the text's right
            // edge on the box's right edge. A single Left alignment, or Center mixed with one
            // other, keeps the entity's X.
            if (!textObject.TextJustificationBounds.IsEmpty)
            {
                Double tjbLeft = textObject.TextJustificationBounds.Left * 96D;
                Double tjbWidth = textObject.TextJustificationBounds.Width * 96D;
                System.Collections.Generic.IEnumerable<PE.UDF.Enumerations.TextAlignment> paraAlignments = textValue.Paragraphs.Select<RichTextParagraph,PE.UDF.Enumerations.TextAlignment>(paragraph => paragraph.TextAlignment).Distinct<PE.UDF.Enumerations.TextAlignment>();
                if (paraAlignments.Contains(PE.UDF.Enumerations.TextAlignment.Justify))
                {
                    location = new PointF((float)tjbLeft, location.Y);
                }
                else
                {
                    switch (paraAlignments.Count())
                    {
                        case 0:
                            location = new PointF((float)tjbLeft, location.Y);
                            break;
                        case 1:
                            PE.UDF.Enumerations.TextAlignment alignment =paraAlignments.First();
                            if (alignment == PE.UDF.Enumerations.TextAlignment.Center)
                            {
                                Double centeredLeft = (tjbLeft + (tjbWidth / 2) - (size.Width / 2));
                                location = new PointF((float)centeredLeft, location.Y);
                            }
                            else if (alignment == PE.UDF.Enumerations.TextAlignment.Right)
                            {
                                Double right = (tjbLeft + tjbWidth) - size.Width;
                                location = new PointF((float)right, location.Y);
                            }
                            break;
                        case 2:
                            if (paraAlignments.Contains(PE.UDF.Enumerations.TextAlignment.Center))
                            {
                                // Mixed center alignment keeps the current position.
                            }
                            else
                            {
                                location = new PointF((float)tjbLeft, location.Y);
                            }
                            break;
                        case 3:
                            location = new PointF((float)tjbLeft, location.Y);
                            break;
                        default:
                            // Four or more distinct alignments throw.
                            throw new InvalidOperationException();
                    }
                }
            }
            // The final width and height come from CommonTextHelper with the entity's margins
            // applied to the size.
            CommonTextHelper.CalculateSizeWithMargins(textObject, size, out double width, out double height);

            RectangleF bounds = new RectangleF(location, new SizeF((float)width, (float)height));
            return bounds;
        }

        internal static AutoFitResult AutoFitTextToBounds(RichTextEntity textObject, RichTextDocument doc, SizeF bounds)
        {
            // Delegates to the shared auto-fit engine with both flags false and returns its result
            // flags unchanged.
            AutoFitResult result = PE.Renderers.AutoFit.AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(textObject, doc, bounds, false, false);
            return result;
        }

        /// <summary>
        /// Returns the width to wrap at, or null when the text takes its natural width. A
        /// justification box wins: it moves the origin to the box and wraps at the box width
        /// divided by the expand factor, so the scaled text matches the box. In print the box
        /// origin is in page pixels, otherwise it is the context origin, plus any position offset
        /// in both cases. For example, a 2-unit box at 200% wraps at 192 / 2 = 96. Without a box,
        /// fixed-size entities wrap at their own width in the same way.
        /// </summary>
        private static double? CalculateWrapWidth(RichTextEntity textObject, IRenderOverrides renderOverrides, ref double left, ref double top, double expandCondenseFactor, DrawMode drawMode)
        {
            double? wrapWidth=null;
            // Wrapping width and text position are determined by the combination of techniques used to align text:
            // 1) Font character ascent and decent
            // 2) Line Spacing
            // 3) Multiline with alignment + (Text Box bound for entire text element (transparent rectangle))
            // 4) Single line (Left + Text Baseline) Right + Text Baseline Baseline), Top/Bottom (Vertical dotted guide + Text Baseline)
            // 5) Fixed size text with top/bottom/middle vertical alignment
            // 6) Expand/Condense
            if (!textObject.TextJustificationBounds.IsEmpty)
            {
                if(drawMode == DrawMode.Print)
                {
                    left = textObject.TextJustificationBounds.X * 96D; // Only do this in print mode.
                    top = textObject.TextJustificationBounds.Y * 96D;
                }
                else
                {
                    left = 0;
                    top = 0;
                }

                // This allows template objects to have some render offset, used for alignment in print.
                if (renderOverrides.PositionOffset.HasValue)
                {
                    left += renderOverrides.PositionOffset.Value.X;
                    top += renderOverrides.PositionOffset.Value.Y;
                }
                wrapWidth = textObject.TextJustificationBounds.Width * 96D / expandCondenseFactor;
            }
            if (textObject.IsFixedSize && !wrapWidth.HasValue) // If there is a TJB it always wins
            {
                wrapWidth = textObject.Width * 96D / expandCondenseFactor;
            }
            // Any value at or above the cap is replaced by it, including NaN, or infinity from a
            // zero factor, because the test is negated. Null passes through unchanged.
            wrapWidth=wrapWidth.HasValue && !(wrapWidth.Value < 3.579139e+06) ? 3.579139e+06 : wrapWidth;
            return wrapWidth;
        }

        /// <summary>
        /// Builds the box drawn behind and around the text. With a wrap width, the width is the
        /// entity's width for fixed-size text or the scaled measured width otherwise, and the
        /// height is the entity's height. X then follows the justification box much as in
        /// CalculateBounds, except that a single Left alignment moves to the box's left. Without a
        /// wrap width, the box is the scaled metrics placed at left, top.
        /// </summary>
        private static RectangleF CalculateTextBounds(RichTextEntity textObject, IRenderOverrides renderOverrides, Double left, Double top, RichTextDocument textValue, Double expandCondenseFactor, Double? wrapWidth, TextMetrics metrics, DrawMode drawMode)
        {
            System.Drawing.RectangleF bounds = RectangleF.Empty;
            if (wrapWidth.HasValue)
            {
                double tjbLeft = 0;
                double width = textObject.Width * 96D; // unscaled Width
                if (!textObject.IsFixedSize)
                {
                    width = metrics.Width * expandCondenseFactor;
                }
                // Without a box, X is the page position in print and 0 on screen, matching the
                // origin Render starts from.
                if (textObject.TextJustificationBounds.IsEmpty)
                {
                    if(drawMode == DrawMode.Print)
                        tjbLeft = textObject.Position.X * 96D;
                }
                else
                {
                    Double tjbBoundsLeft = textObject.TextJustificationBounds.Left * 96D;
                    Double tjbWidth = textObject.TextJustificationBounds.Width * 96D;
                    System.Collections.Generic.IEnumerable<PE.UDF.Enumerations.TextAlignment> paraAlignments = textValue.Paragraphs.Select<RichTextParagraph, PE.UDF.Enumerations.TextAlignment>(paragraph => paragraph.TextAlignment).Distinct<PE.UDF.Enumerations.TextAlignment>();
                    if (paraAlignments.Contains(PE.UDF.Enumerations.TextAlignment.Justify))
                    {
                        tjbLeft = textObject.TextJustificationBounds.X * 96D;
                    }
                    else
                    {
                        switch (paraAlignments.Count())
                        {
                            case 0:
                                tjbLeft = tjbBoundsLeft;
                                break;
                            case 1:
                                PE.UDF.Enumerations.TextAlignment alignment = paraAlignments.First();
                                if (alignment == PE.UDF.Enumerations.TextAlignment.Center)
                                {
                                    tjbLeft = (tjbBoundsLeft + (tjbWidth / 2) - (width / 2));
                                }
                                else if (alignment == PE.UDF.Enumerations.TextAlignment.Right)
                                {
                                    tjbLeft = (tjbBoundsLeft + tjbWidth) - width;
                                }
                                else if (alignment == PE.UDF.Enumerations.TextAlignment.Left)
                                {
                                    tjbLeft = tjbBoundsLeft;
                                }
                                break;
                            case 2:
                                if (paraAlignments.Contains(PE.UDF.Enumerations.TextAlignment.Center))
                                {
                                    break;
                                }
                                else
                                {
                                    tjbLeft = tjbBoundsLeft;
                                }
                                break;
                            case 3:
                                tjbLeft = tjbBoundsLeft;
                                break;
                            default:
                                throw new InvalidOperationException();
                        }
                    }

                }
                // The position offset is added here because tjbLeft is rebuilt from the box rather
                // than taken from left, which already includes it.
                if (renderOverrides.PositionOffset.HasValue)
                {
                    tjbLeft += renderOverrides.PositionOffset.Value.X;
                }
                bounds = new RectangleF
                {
                    X = (float)tjbLeft,
                    Y = (float)top,
                    Width = (float)width,
                    Height = (float)(textObject.Height * 96D)
                };
            }
            else
            {
                bounds = new RectangleF
                {
                    X = (float)left,
                    Y = (float)top, 
                    Width = (float)(metrics.Width * expandCondenseFactor), 
                    Height = (float)metrics.Height
                };
            }
            // Margins on both sides are added to each dimension, and a negative total clamps that
            // dimension to 0. For example, height 10 with margins −8 and −6 becomes 0.
            ITextRenderer itRenderer = (ITextRenderer)RendererFactory.GetRenderer(textObject.TypeId);
            Thickness margin = itRenderer.CalculateWhitespace(textObject);
            
            double newHeight = bounds.Height + (margin.Top + margin.Bottom);
            bounds.Height = newHeight<0 ? 0f : (float)newHeight;
            
            double newWidth = bounds.Width + (margin.Left + margin.Right);
            bounds.Width = newWidth<0 ? 0f : (float)newWidth;

            return bounds;
        }
    }
}
