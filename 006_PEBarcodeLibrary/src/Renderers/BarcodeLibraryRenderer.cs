/*
 * Lays out a barcode and its human-readable text on a drawing context, and measures how much space
 * the two need together. GetRenderer picks a renderer from the model's runtime type. Draw and
 * MeasureSize then branch on the text position in much the same order. Both first fill an empty
 * text mask on the text renderer, and that mask stays stored there for later calls. Renderers that
 * implement ISupportSpaceForText can leave gaps in the bars for split text. Other cases go through
 * CalculateBarcodePositionAndTextSpace, which places one text block above or below the bars.
 */
using System.Drawing;
using System;
using System.Text;
using CymeNia.Common;
using PE.BarcodeLibrary.Encoders.TwoDimensional;
using PE.BarcodeLibrary.Encoders.Linear;
using PE.Renderers;
using PE.BarcodeLibrary.Droid.Encoders.Linear_With_Addon;
using PE.BarcodeLibrary.Droid.Renderers;
using PE.BarcodeLibrary.Stacked;
using PE.BarcodeLibrary.Renderer;
using PE.BarcodeLibrary.Renderers.Interfaces;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;


namespace PE.BarcodeLibrary.Renderers
{
    public class BarcodeLibraryRenderer
    {

        /// <summary>
        /// Picks a renderer by testing the model's runtime type in the order written, so the first
        /// type that matches wins. Linear and add-on renderers get both the thin and the wide
        /// width. Stacked and matrix renderers get no wide width. The QR renderer takes none of the
        /// sizes and sizes itself from the model. A null model, or any type not listed, falls
        /// through to the ArgumentException.
        /// </summary>
        public static IBarcodeRenderer GetRenderer(BarcodeModel barcodeModel, double blockWidth, double blockHeight, int quietZoneSize, double wideBlockWidth)
        {

            if (barcodeModel is LinearBarcodeModel)
            {
                return new LinearBarcodeRenderer(blockWidth, wideBlockWidth, blockHeight, quietZoneSize);
            }
            else if (barcodeModel is LinearWithAddonBarcodeModel)
            {
                return new LinearWithAddonBarcodeRenderer(blockWidth, wideBlockWidth, blockHeight, quietZoneSize);
            }

            else if (barcodeModel is StackedBarcodeModel)
            {
                return new StackedBarcodeRenderer(blockWidth, blockHeight, quietZoneSize);
            }
            else if (barcodeModel is MatrixBarcodeModel)
            {
                return new MatrixBarcodeRenderer(blockWidth, blockHeight, quietZoneSize);
            }
            else if (barcodeModel is QrBarcodeModel)
            {
                return new QrBarcodeRenderer();
            }
            throw new ArgumentException("Unsupported barcodeModel type.");
        }

        /// <summary>
        /// Draws with the check digit included in the text.
        /// </summary>
        public static void Draw(DrawingContext drawingContext, Brush brush, Pen pen, BarcodeModel barcodeModel, IBarcodeRenderer barcodeRenderer, TextRenderer textRenderer)
        {
            Draw(drawingContext, brush, pen, barcodeModel, barcodeRenderer, textRenderer, true);
        }

        /// <summary>
        /// Each branch pushes a translation before drawing the bars and pops it straight after. The
        /// renderer therefore draws from its own origin, while the text is drawn afterwards in the
        /// caller's unshifted coordinates.
        /// </summary>
        public static void Draw(DrawingContext drawingContext, Brush brush, Pen pen, BarcodeModel barcodeModel, IBarcodeRenderer barcodeRenderer, TextRenderer textRenderer, bool includeCheckDigit)
        {
            // Fills an empty mask in one of two ways. Auto positions take the fixed mask for the
            // UPC and EAN types, and that mask is empty for every other type. Any other position
            // builds one placeholder per text character, plus one for the check digit. The mask is
            // stored on the text renderer, so later calls find it set and skip this step.
            if (textRenderer.TextMask == string.Empty && (textRenderer.TextPosition == PositionPoint.AutoText || textRenderer.TextPosition == PositionPoint.AutoTextTop))
            {
                textRenderer.TextMask = GetDefaultMask(barcodeModel);
            }
            else
            {
                if (textRenderer.TextMask == string.Empty)
                {
                    textRenderer.TextMask = CreateDefaultMask(barcodeModel.GetHumanReadableText(), barcodeModel.GetCheckDigit());
                }
            }

            // With no text only the bars are drawn, shifted by the renderer's own start point,
            // such as the left quiet zone of a linear code.
            if (textRenderer.TextPosition == PositionPoint.None)
            {
                PointF barcodeLocation = barcodeRenderer.CalculatePosition();
                drawingContext.PushTransform(new TranslateTransform(barcodeLocation.X, barcodeLocation.Y));
                barcodeRenderer.Draw(drawingContext, brush, pen, barcodeModel);
                drawingContext.Pop();
            }
            else if (
                  (textRenderer.TextPosition == PositionPoint.AutoText || textRenderer.TextPosition == PositionPoint.AutoTextTop) &&
                  barcodeRenderer is ISupportSpaceForText &&
                  barcodeModel.GetBarcodeType() != BarcodeType.Code39FullASCII &&
                  barcodeModel.GetBarcodeType() != BarcodeType.Code93FullASCII)
            {
                // This branch covers auto positions on a renderer that can leave room for text.
                // The bars are drawn with shifted data segments, then the text is split across the
                // areas that the renderer reports. Code 39 and Code 93 full ASCII skip this branch
                // and use the layouts below.
                ISupportSpaceForText spaceSupporter = (ISupportSpaceForText)barcodeRenderer;
                // The text height is measured once and passed to both the drawing and the
                // measuring call, so the bar shift and the text areas agree.
                double textHeight = textRenderer.MeasureHeight(barcodeModel);

                PointF barcodeLocation = barcodeRenderer.CalculatePosition();
                drawingContext.PushTransform(new TranslateTransform(barcodeLocation.X, barcodeLocation.Y));
                spaceSupporter.DrawWithSpaceForText(drawingContext, brush, pen, barcodeModel, textRenderer.TextOffset, textHeight, textRenderer.TextPosition);
                drawingContext.Pop();

                // For the linear renderer, the first area starts at x 0 and spans the left quiet
                // zone. The data areas therefore line up with bars that were shifted by
                // CalculatePosition above.
                RectangleF[] freeSpaceForText = spaceSupporter.MeasureSpaceForText(barcodeModel, textRenderer.TextOffset, textHeight, textRenderer.TextPosition);
                // When includeCheckDigit is false an empty check digit is passed, so only the
                // human-readable text is split over the areas.
                if (includeCheckDigit)
                {
                    textRenderer.DrawSplittedText(drawingContext, brush, pen,
                                       barcodeModel.GetHumanReadableText(),
                                       barcodeModel.GetCheckDigit(),
                                       freeSpaceForText);
                }
                else
                {
                    textRenderer.DrawSplittedText(drawingContext, brush, pen,
                                    barcodeModel.GetHumanReadableText(),
                                    string.Empty,
                                    freeSpaceForText);
                }
            }
            else if (barcodeRenderer is LinearWithAddonBarcodeRenderer &&
                     barcodeModel.BarcodeType != BarcodeType.Code39FullASCII &&
                     barcodeModel.BarcodeType != BarcodeType.Code93FullASCII)
            {
                // Add-on renderers in any remaining text position get their bars drawn whole. The
                // text then goes into the areas the renderer reports for that position.
                LinearWithAddonBarcodeRenderer spaceSupporter = (LinearWithAddonBarcodeRenderer)barcodeRenderer;
                double textHeight = textRenderer.MeasureHeight(barcodeModel);

                PointF barcodeLocation = barcodeRenderer.CalculatePosition();

                if (textRenderer.TextPosition == PositionPoint.TopMiddle ||
                    textRenderer.TextPosition == PositionPoint.TopLeft ||
                    textRenderer.TextPosition == PositionPoint.TopRight)
                {
                    // Top positions move the bars down by one text height so the text fits above
                    // them; no text offset is added on this path.
                    barcodeLocation.Y += (float)textHeight;
                }
                drawingContext.PushTransform(new TranslateTransform(barcodeLocation.X, barcodeLocation.Y));
                spaceSupporter.Draw(drawingContext, brush, pen, barcodeModel);
                drawingContext.Pop();

                RectangleF[] freeSpaceForText = spaceSupporter.MeasureSpaceForText(barcodeModel, textRenderer.TextOffset, textHeight, textRenderer.TextPosition);

                if (includeCheckDigit)
                {
                    textRenderer.DrawSplittedText(drawingContext, brush, pen,
                                       barcodeModel.HumanReadableText,
                                       barcodeModel.CheckDigit,
                                       freeSpaceForText);
                }
                else
                {
                    textRenderer.DrawSplittedText(drawingContext, brush, pen,
                                       barcodeModel.HumanReadableText,
                                       "",
                                       freeSpaceForText);
                }
            }
            else
            {
                // Every remaining case, including full ASCII Code 39 or 93, uses one text block
                // above or below the bars. An auto position that reaches here gets a zero bar
                // position and an empty text rectangle.
                PointF barcodePosition;
                RectangleF textSpace;
                CalculateBarcodePositionAndTextSpace(barcodeModel, barcodeRenderer, textRenderer, out barcodePosition, out textSpace);
                drawingContext.PushTransform(new TranslateTransform(barcodePosition.X, barcodePosition.Y));
                barcodeRenderer.Draw(drawingContext, brush, pen, barcodeModel);
                drawingContext.Pop();

                if (includeCheckDigit)
                {
                    textRenderer.DrawText(drawingContext, brush, pen,
                                       barcodeModel.GetHumanReadableText(),
                                       barcodeModel.GetCheckDigit(),
                                       textSpace);
                }
                else
                {
                    textRenderer.DrawText(drawingContext, brush, pen,
                                       barcodeModel.GetHumanReadableText(),
                                       string.Empty,
                                       textSpace);
                }
            }
        }

        /// <summary>
        /// Returns the total size for the same layout choices as Draw. It fills the mask in the
        /// same way first, so measuring and drawing start from the same mask.
        /// </summary>
        public static SizeF MeasureSize(BarcodeModel barcodeModel, IBarcodeRenderer barcodeRenderer, TextRenderer textRenderer)
        {
            if (textRenderer.TextMask == string.Empty && (textRenderer.TextPosition == PositionPoint.AutoText || textRenderer.TextPosition == PositionPoint.AutoTextTop))
            {
                textRenderer.TextMask = GetDefaultMask(barcodeModel);
            }
            else
            {
                if (textRenderer.TextMask == string.Empty)
                {
                    textRenderer.TextMask = CreateDefaultMask(barcodeModel.GetHumanReadableText(), barcodeModel.GetCheckDigit());
                }
            }

            SizeF barcodeSizeF = barcodeRenderer.MeasureSize(barcodeModel);

            // With no text the size is the barcode's own size, quiet zones included.
            if (textRenderer.TextPosition == PositionPoint.None)
            {
                return barcodeSizeF;
            }
            else if ((textRenderer.TextPosition == PositionPoint.AutoText || textRenderer.TextPosition == PositionPoint.AutoTextTop) &&
                     barcodeRenderer is ISupportSpaceForText &&
                     barcodeModel.GetBarcodeType() != BarcodeType.Code39FullASCII &&
                     barcodeModel.GetBarcodeType() != BarcodeType.Code93FullASCII)
            {
                ISupportSpaceForText spaceSupporter = (ISupportSpaceForText)barcodeRenderer;
                double textHeight = textRenderer.MeasureHeight(barcodeModel);

                RectangleF[] freeSpaceForText = spaceSupporter.MeasureSpaceForText(barcodeModel, textRenderer.TextOffset, textHeight, textRenderer.TextPosition);

                // The total comes from the reported areas (see CalculateTotalSize).
                return CalculateTotalSize(barcodeSizeF, freeSpaceForText);
            }
            else
            {
                PointF barcodePoint;
                RectangleF textSpace;
                // A text position outside the six top and bottom cases leaves textSpace empty, so
                // the result is the barcode size plus the text offset in height.
                CalculateBarcodePositionAndTextSpace(barcodeModel, barcodeRenderer, textRenderer, out barcodePoint, out textSpace);
                // Width is the wider of text and barcode; height stacks both. The text offset is
                // part of this height.
                SizeF result = new SizeF((float)Math.Max(textSpace.Width, barcodeSizeF.Width), (float)(barcodeSizeF.Height + textRenderer.TextOffset + textSpace.Height));
                return result;
            }
        }

        /// <summary>
        /// Places the bars and one text rectangle for the top and bottom positions, starting from
        /// the renderer's own start point. The vertical and horizontal choices are made in two
        /// separate switches. A position that neither switch lists, such as an auto position,
        /// leaves both outputs at zero.
        /// </summary>
        public static void CalculateBarcodePositionAndTextSpace(BarcodeModel barcodeModel, IBarcodeRenderer barcodeRenderer, TextRenderer textRenderer, out PointF outBarcodePosition, out RectangleF outTextSpace)
        {
            outBarcodePosition = new PointF();
            outTextSpace = new RectangleF();
            PointF barcodePosition = barcodeRenderer.CalculatePosition();
            SizeF barcodeSize = barcodeRenderer.MeasureSize(barcodeModel);
            SizeF textSize = textRenderer.MeasureSize(barcodeModel);

            switch (textRenderer.TextPosition)
            {
                // With text above, the text starts at y 0 and the bars move down by the start y
                // plus the offset plus the text height. Example: start y 0, offset 2 and text
                // height 12 put the bars at y 14.
                case PositionPoint.TopLeft:
                case PositionPoint.TopMiddle:
                case PositionPoint.TopRight:
                    // Set barcode position
                    outBarcodePosition.Y = (float)(barcodePosition.Y + textRenderer.TextOffset + textSize.Height);
                    // Set text position
                    outTextSpace.Y = 0;
                    outTextSpace.Height = textSize.Height;
                    break;
                // With text below, the bars keep their start y and the text starts after the full
                // barcode height plus the offset. Example: height 50 with offset 2 puts the text
                // at 52.
                case PositionPoint.BottomLeft:
                case PositionPoint.BottomMiddle:
                case PositionPoint.BottomRight:
                    // Set barcode position
                    outBarcodePosition.Y = barcodePosition.Y;
                    // Set text position
                    outTextSpace.Y = (float)(barcodeSize.Height + textRenderer.TextOffset);
                    outTextSpace.Height = textSize.Height;
                    break;
            }

            switch (textRenderer.TextPosition)
            {
                // Left aligned: the text starts at the bars' start x and keeps its own measured
                // width.
                case PositionPoint.TopLeft:
                case PositionPoint.BottomLeft:
                    // Set barcode position
                    outBarcodePosition.X = barcodePosition.X;
                    // Set text position
                    outTextSpace.X = barcodePosition.X;
                    outTextSpace.Width = textSize.Width;
                    break;
                // Right aligned: when the text is wider than the barcode width less one start x,
                // the bars move right so their end meets the text's end. Example: width 100, start
                // x 10 (bars from 10 to 90) and text 120 wide. Since 120 > 90, the bars move to x
                // 40 and span 40 to 120, while the text spans 0 to 120. Otherwise the text area
                // covers exactly the bars: it starts at the start x and is the width less two
                // start x wide.
                case PositionPoint.BottomRight:
                case PositionPoint.TopRight:
                    // Set barcode position
                    outBarcodePosition.X = textSize.Width > barcodeSize.Width - barcodePosition.X ? (float)(textSize.Width - barcodeSize.Width + 2 * barcodePosition.X) : barcodePosition.X;
                    // Set text position
                    outTextSpace.X = textSize.Width > barcodeSize.Width - barcodePosition.X ? 0 : barcodePosition.X;
                    outTextSpace.Width = textSize.Width > barcodeSize.Width - barcodePosition.X ? textSize.Width : barcodeSize.Width - 2 * barcodePosition.X;
                    break;
                // Centred: wider text moves the bars right by half the difference. Example: width
                // 100, start x 10 and text 120 put the bars at x 20, spanning 20 to 100 and
                // centred at 60 like the text. Narrower text gets the area over the bars, from x
                // 10 with width 80.
                case PositionPoint.TopMiddle:
                case PositionPoint.BottomMiddle:
                    if (textSize.Width > barcodeSize.Width)
                    {
                        // Set barcode position
                        outBarcodePosition.X = (float)((textSize.Width - barcodeSize.Width) / 2 + barcodePosition.X);
                        // Set text position
                        outTextSpace.X = 0;
                        outTextSpace.Width = textSize.Width;
                    }
                    else
                    {
                        // Set barcode position
                        outBarcodePosition.X = barcodePosition.X;
                        // Set text position
                        outTextSpace.X = barcodePosition.X;
                        outTextSpace.Width = barcodeSize.Width - 2 * barcodePosition.X;
                    }
                    break;
            }
        }

        /// <summary>
        /// Appends one any-character placeholder per text character, then one check-digit
        /// placeholder unless the check digit is the empty string. A null check digit also gets the
        /// placeholder. Example: 7 text characters with check digit "5" give 8 placeholders.
        /// </summary>
        public static string CreateDefaultMask(string humanReadableText, string checkDigit)
        {
            StringBuilder maskBuilder = new StringBuilder();
            for (int i = 0; i < humanReadableText.Length; i++)
            {
                maskBuilder.Append(TextMaskCollection.MASK_ANY_CHAR);
            }
            if (!"".Equals(checkDigit))
            {
                maskBuilder.Append(TextMaskCollection.MASK_CHECK_DIGIT);
            }
            return maskBuilder.ToString();
        }

        /// <summary>
        /// UPC-A, UPC-E, and EAN-8 and EAN-13 with or without their 2 or 5 digit add-ons have fixed
        /// masks. Every other type gets an empty mask.
        /// </summary>
        public static string GetDefaultMask(BarcodeModel barcodeModel)
        {
            switch (barcodeModel.GetBarcodeType())
            {
                case BarcodeType.UPCA:
                    return TextMaskCollection.UPCA;
                case BarcodeType.UPCE:
                    return TextMaskCollection.UPCE;
                case BarcodeType.EAN8:
                    return TextMaskCollection.EAN8;
                case BarcodeType.EAN8Ext2:
                    return TextMaskCollection.EAN8Ext2;
                case BarcodeType.EAN8Ext5:
                    return TextMaskCollection.EAN8Ext5;
                case BarcodeType.EAN13:
                    return TextMaskCollection.EAN13;
                case BarcodeType.EAN13Ext2:
                    return TextMaskCollection.EAN13Ext2;
                case BarcodeType.EAN13Ext5:
                    return TextMaskCollection.EAN13Ext5;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Width runs from the first area's left edge to the last area's right edge, so any gaps
        /// between areas count toward it. Height adds only the first area's height, and no text
        /// offset. Example: areas from x 0 to 115 with height 12, and bars 115 by 50, give 115 by
        /// 62. With no areas the bar size is returned unchanged.
        /// </summary>
        private static SizeF CalculateTotalSize(SizeF barcodeSizeF, RectangleF[] availableSize)
        {
            if (availableSize.Length == 0)
            {
                return barcodeSizeF;
            }

            int textAreaLastElementIndex = availableSize.Length - 1;
            double textAreaWidth = availableSize[textAreaLastElementIndex].Right - availableSize[0].Left;
            double textAreaHeigth = availableSize[0].Height;

            SizeF result = new SizeF((float)Math.Max(textAreaWidth, barcodeSizeF.Width), (float)(barcodeSizeF.Height + textAreaHeigth));
            return result;
        }

    }
}
