/*
 * Builds a CLP-style rollform pipemarker into a Region. The marker is a column of repeated frames
 * down the tape, and each frame holds a text box with up to three legend lines, an arrow and a set
 * of images. The nested ClpRollformLayoutData splits the marker width into an image column (3/7)
 * and a text-and-arrow column (4/7). From that it derives frame heights, the frame count and the
 * distances used to repeat items frame by frame. BuildRollformText rebuilds _layout from the
 * measured line heights, and the frame, arrow and image builders read that _layout, so they depend
 * on it having been set. When isBackgroundColorPrinted is true, most geometry is shifted or
 * narrowed by small .05 and .075 insets.
 */
using System;
using System.Globalization;
using System.Linq;
using PE.UDF.Enumerations;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using Color = System.Drawing.Color;
using RectangleF = System.Drawing.RectangleF;

namespace Pipemarkers.ClpRollform;

public class PipemarkerBuilderClpRollform : PipemarkerBuilderRollform
{
    /// <summary>
    /// If the current UI language matches any of these cultures, the first legend line is not drawn
    /// bold. The match is on the two-letter code, so zh-TW and zh-CN both match any "zh" UI
    /// culture.
    /// </summary>
    private readonly CultureInfo[] _AsianCultures = { new ("zh-TW"), new ("zh-CN"), new ("ja"), new("ko") };
    /// <summary>
    /// Layout shared by every builder method. BuildRollformText replaces it twice; frames, arrows
    /// and images only read it.
    /// </summary>
    private ClpRollformLayoutData _layout;
    private PipemarkerStandard _pipemarkerLayoutStandard;
    /// <summary>
    /// The standard is only stored and later returned by PipemarkerLayoutStandard. Setting
    /// IsElementsDraggable makes the arrows and images built here selectable.
    /// </summary>
    public PipemarkerBuilderClpRollform(PipemarkerStandard standard)
    {
        _pipemarkerLayoutStandard = standard;
        IsElementsDraggable = true;
    }

    /// <summary>
    /// Creates each non-empty legend line and measures it. It then rebuilds the layout with those
    /// heights and centres each line horizontally in the text column, stacking the lines downward.
    /// Finally it hands each line to the base class to be repeated in every frame.
    /// </summary>
    protected override void BuildRollformText(Region region, bool isBackgroundColorPrinted)
    {
        RectangleF bounds;
        if (isBackgroundColorPrinted)
        {
            // This first layout has zero line heights and is only used for the column widths that
            // size the text bounds. With background printing, the width and the text bounds are
            // each narrowed by .05.
            _layout = new ClpRollformLayoutData(TextHeight, PipemarkerWidth - .05, SymbolClpRollformLength);
            bounds = new((float)_layout.ImagePartWidth, 0, (float)(_layout.TextArrowPartWidth - .05), (float)SymbolClpRollformLength);
        }
        else
        {
            _layout = new ClpRollformLayoutData(TextHeight, PipemarkerWidth, SymbolClpRollformLength);
            bounds = new((float)_layout.ImagePartWidth, 0, (float)_layout.TextArrowPartWidth, (float)SymbolClpRollformLength);
        }

        // Each height stays 0 when its line is absent, and ClpRollformLayoutData treats a zero
        // height as "no line".
        double frameTotalTextHeight = 0;
        double frameTextSecondHeight = 0;
        double frameTextThirdHeight = 0;

        RichTextEntity firstLine = null;
        RichTextEntity secondLine = null;
        RichTextEntity thirdLine = null;
        if (!string.IsNullOrEmpty(FirstLegendLine))
        {
            var setBold = false;
            if(!_AsianCultures.Any(c => c.TwoLetterISOLanguageName == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName))
                setBold = true;
            firstLine = CreateRollfromTextEntity(region, bounds, RibbonColor, TextHeight, FirstLegendLine, false, setBold);
            frameTotalTextHeight += firstLine.Height;
        }

        if (!string.IsNullOrEmpty(SecondLegendLine))
        {
            // The second and third lines use half the main text height.
            secondLine = CreateRollfromTextEntity(region, bounds, RibbonColor, TextHeight / 2, SecondLegendLine, true, false);
            frameTextSecondHeight += secondLine.Height;
        }

        if (!string.IsNullOrEmpty(SupplementalDataLine))
        {
            thirdLine = CreateRollfromTextEntity(region, bounds, RibbonColor, TextHeight / 2, SupplementalDataLine, false);
            frameTextThirdHeight += thirdLine.Height;
        }

        // This rebuild uses the measured heights, so TextFrameHeight, FrameHeight, FrameCount and
        // all legend distances reflect the actual text. With background printing, the width here
        // is reduced by .075 rather than by .05.
        if (isBackgroundColorPrinted)
            _layout = new ClpRollformLayoutData(TextHeight, PipemarkerWidth - .075, frameTotalTextHeight, frameTextSecondHeight, frameTextThirdHeight, SymbolClpRollformLength);
        else
            _layout = new ClpRollformLayoutData(TextHeight, PipemarkerWidth, frameTotalTextHeight, frameTextSecondHeight, frameTextThirdHeight, SymbolClpRollformLength);

        // Every line starts at Margin, and lines are pushed down only by the lines above that
        // exist. For example, with Margin .07, a first line .5 high and TextHeight .5, the second
        // line starts at .07 + .5 + .25 = .82.
        var firstLineOffset = _layout.Margin;
        var secondLineOffset = firstLineOffset;
        var thirdLineOffset = firstLineOffset;

        if (firstLine != null)
        {
            // Centring sets x = bounds.X + bounds.Width/2 - lineWidth/2; background printing also
            // moves the line down by .05.
            if(isBackgroundColorPrinted)
                firstLine.Position = new((float)(bounds.X + bounds.Width / 2f - firstLine.Width / 2d), (float)(firstLineOffset + .05));
            else
                firstLine.Position = new((float)(bounds.X + bounds.Width / 2f - firstLine.Width / 2d), (float)firstLineOffset);

            BuildRollformTextEntity(region, bounds, firstLine, frameTotalTextHeight,
                _layout.FirstLegendLineReflectionDistance, _layout.FirstLegendLinePairDistance);

            // The TextHeight/2 gap after the first line matches the textHeight/2 that
            // ClpRollformLayoutData adds to TextFrameHeight when a first line exists.
            secondLineOffset += firstLine.Height + TextHeight / 2;
            thirdLineOffset = secondLineOffset;
        }

        if (secondLine != null)
        {
            if(isBackgroundColorPrinted)
                secondLine.Position = new((float)(bounds.X + bounds.Width / 2f - secondLine.Width / 2d), (float)(secondLineOffset + .05));
            else
                secondLine.Position = new((float)(bounds.X + bounds.Width / 2f - secondLine.Width / 2d), (float)secondLineOffset);

            BuildRollformTextEntity(region, bounds, secondLine, frameTextSecondHeight,
                _layout.SecondLegendLineReflectionDistance, _layout.SecondLegendLinePairDistance, isTextBold: true);

            // Without a first line, the third line starts at Margin plus the second line's height.
            thirdLineOffset += secondLine.Height;
        }

        if (thirdLine != null)
        {
            thirdLine.Position = new((float)(bounds.X + bounds.Width / 2f - thirdLine.Width / 2d), (float)thirdLineOffset);

            if(isBackgroundColorPrinted)
                thirdLine.Position = new((float)(bounds.X + bounds.Width / 2f - thirdLine.Width / 2d), (float)(thirdLineOffset + .05));
            else
                thirdLine.Position = new((float)(bounds.X + bounds.Width / 2f - thirdLine.Width / 2d), (float)thirdLineOffset);

            BuildRollformTextEntity(region, bounds, thirdLine, TextHeight / 2,
                _layout.ThirdLegendLineReflectionDistance, _layout.ThirdLegendLinePairDistance);
        }
    }

    /// <summary>
    /// Overload that builds the line non-bold.
    /// </summary>
    private void BuildRollformTextEntity(Region region, RectangleF boundingRect, RichTextEntity textEntity, double textEntityTextHeight, double textReflectionDistance, double textPairDistance)
    {
        BuildRollformTextEntity(region, boundingRect, textEntity, textEntityTextHeight, textReflectionDistance, textPairDistance, false);
    }

    /// <summary>
    /// textEntityTextHeight is not forwarded; the base call instead receives the frame count from
    /// _layout, which it uses to repeat the entity.
    /// </summary>
    private void BuildRollformTextEntity(Region region, RectangleF boundingRect, RichTextEntity textEntity, double textEntityTextHeight, double textReflectionDistance, double textPairDistance, bool isTextBold)
    {
        base.BuildRollformTextEntity(region, boundingRect, textEntity, textReflectionDistance, textPairDistance, isTextBold, _layout.FrameCount);
    }

    /// <summary>
    /// For each frame at y = i * FrameHeight, draws three outlines in RibbonColor: the whole frame,
    /// the image column, and the text box across the top of the text column (TextFrameHeight tall).
    /// The arrow sits below the text box, inside the whole-frame outline.
    /// </summary>
    protected override void BuildRollformFrames(Region region, bool isBackgroundColorPrinted)
    {
        for (var i = 0; i < _layout.FrameCount; i++)
        {
            if (isBackgroundColorPrinted)
            {
                // Background printing insets the frames .05 from the left and top and trims .05 +
                // .075 from the full width.
                var frameY = i * _layout.FrameHeight + .05;
                RectangleF fullFrameBounds = new(.05f, (float)frameY, (float)(PipemarkerWidth - .05 - .075), (float)_layout.FrameHeight);
                PipemarkerBuilderBase.BuildRect(region, fullFrameBounds, _layout.LineThickness, null, RibbonColor);

                RectangleF imageFrameBounds = new(.05f, (float)frameY, (float)(_layout.ImagePartWidth - .05), (float)_layout.FrameHeight);
                PipemarkerBuilderBase.BuildRect(region, imageFrameBounds, _layout.LineThickness, null, RibbonColor);

                RectangleF textFrameBounds = new((float)_layout.ImagePartWidth, (float)frameY, (float)_layout.TextArrowPartWidth, (float)_layout.TextFrameHeight);
                PipemarkerBuilderBase.BuildRect(region, textFrameBounds, _layout.LineThickness, null, RibbonColor);
            }
            else
            {
                var frameY = i * _layout.FrameHeight;
                RectangleF fullFrameBounds = new(0, (float)frameY, (float)PipemarkerWidth, (float)_layout.FrameHeight);
                PipemarkerBuilderBase.BuildRect(region, fullFrameBounds, _layout.LineThickness, null, RibbonColor);

                RectangleF imageFrameBounds = new(0, (float)frameY, (float)_layout.ImagePartWidth, (float)_layout.FrameHeight);
                PipemarkerBuilderBase.BuildRect(region, imageFrameBounds, _layout.LineThickness, null, RibbonColor);

                RectangleF textFrameBounds = new((float)_layout.ImagePartWidth ,(float)frameY, (float)_layout.TextArrowPartWidth, (float)_layout.TextFrameHeight);
                PipemarkerBuilderBase.BuildRect(region, textFrameBounds, _layout.LineThickness, null, RibbonColor);
            }
        }
    }

    /// <summary>
    /// Places one arrow per frame in the text column, just below that frame's text box, stepping
    /// down by FrameHeight.
    /// </summary>
    protected override void BuildRollformArrows(Region region, bool isBackgroundColorPrinted)
    {
        var arrowData = GetArrowData();
        var x = _layout.ImagePartWidth + _layout.Margin;
        var y = isBackgroundColorPrinted ? _layout.Margin + _layout.TextFrameHeight + .05 : _layout.Margin + _layout.TextFrameHeight;
        for (var i = 0; i < _layout.FrameCount; i++)
        {
            var arrow = CreateArrowEntity(arrowData);
            arrow.Position = new((float)x, (float)y);
            arrow.BackColor = RibbonColor;
            arrow.ForeColor = RibbonColor;
            arrow.ParentRegion = region;
            arrow.CanSelect = IsElementsDraggable;
            arrow.AddEntityToRegion(region);

            y += _layout.FrameHeight;
        }
    }

    /// <summary>
    /// The arrow spans the text column minus a margin on each side, and its head takes 80% of that
    /// width. The stem dimension is a third of the arrow area's height after margins, and the stem
    /// width is twice that. Example: PipemarkerWidth 7 gives ArrowFrameHeight .56 and Margin .07,
    /// so width = 4 - .14 = 3.86, headWidth 3.088, stemLength (.56 - .14)/3 = .14 and stemWidth
    /// .28.
    /// </summary>
    private ArrowData GetArrowData()
    {
        var width = _layout.TextArrowPartWidth - _layout.Margin * 2d;
        var headWidth = width * .8;
        var stemLength = (_layout.ArrowFrameHeight - 2 * _layout.Margin) / 3;
        var stemWidth = stemLength * 2;

        return new(width, stemLength, headWidth, stemWidth, stemLength, 0, 0);
    }

    /// <summary>
    /// Places the first image of the first frame by a per-count layout for 1 to 6 images, then
    /// steps the others to their places. Each image is handed to BuildClpRollformImages with its
    /// two repeat distances so it is copied into every frame.
    /// </summary>
    protected override void BuildRollformImages(Region region, bool isBackgroundColorPrinted)
    {
        if (!ImagePathCollection.Any()) return;

        var imagesCount = ImagePathCollection.Count;

        var imageSize = GetImageSize(imagesCount);

        // Image column of the first frame, inset by half a margin.
        RectangleF frameRect = new((float)(_layout.Margin / 2d), (float)(_layout.Margin / 2d), (float)_layout.ImagePartWidth, (float)(_layout.FrameHeight - _layout.Margin));
        // Y is still 0 when the switch reads it, so its 2 * boundsRect.Y terms add nothing.
        RectangleF boundsRect = new() { Height = (float)imageSize, Width = (float)imageSize, X = frameRect.X };
        double reflectionDistance;
        double pairDistance;
        if (isBackgroundColorPrinted)
        {
            // Vertically centres a block whose height in rows is 1 or 2 for 1–2 images, 2 for 3,
            // 2.5 for 4 and 3 for 5–6, each row being size + Margin/2. Horizontally, 1–2 images
            // are centred, 3–5 start a staggered layout 3/4 of a width left of centre, and 6 use
            // two columns.
            switch (imagesCount)
            {
                case 1 or 2:
                    boundsRect.X += (frameRect.Width - boundsRect.Width) / 2;
                    boundsRect.Y = (float)((_layout.FrameHeight - 2 * boundsRect.Y - imagesCount * (boundsRect.Height + _layout.Margin / 2)) / 2 + .05);
                    break;
                case 3:
                    boundsRect.X += frameRect.Width / 2 - boundsRect.Width * 3 / 4;
                    boundsRect.Y = (float)((_layout.FrameHeight - 2 * boundsRect.Y - 2 * (boundsRect.Height + _layout.Margin / 2)) / 2 + .05);
                    break;
                case 4:
                    boundsRect.X += frameRect.Width / 2 - boundsRect.Width * 3 / 4;
                    boundsRect.Y = (float)((_layout.FrameHeight - 2 * boundsRect.Y - 2.5f * (boundsRect.Height + _layout.Margin / 2)) / 2 + .05);
                    break;
                case 5:
                    boundsRect.X += frameRect.Width / 2 - boundsRect.Width * 3 / 4;
                    boundsRect.Y = (float)((_layout.FrameHeight - 2 * boundsRect.Y - 3 * (boundsRect.Height + _layout.Margin / 2)) / 2 + .05);
                    break;
                case 6:
                    boundsRect.X += (float)((frameRect.Width - _layout.Margin) / 2 - boundsRect.Width);
                    boundsRect.Y = (float)((_layout.FrameHeight - 2 * boundsRect.Y - 3 * (boundsRect.Height + _layout.Margin / 2)) / 2 + .05);
                    break;
            }
            // The rotated copy in the next frame sits as far from that frame's bottom as the
            // original sits from its own frame's top. The two distances always add up to 2 *
            // FrameHeight, because the .1 terms cancel. Example: FrameHeight 1.5, size .4 and Y .3
            // give reflection 2.0 and pair 1.0.
            reflectionDistance = _layout.FrameHeight * 2d - imageSize - 2 * boundsRect.Y + .1;
            pairDistance = imageSize + 2 * boundsRect.Y - .1;
        }
        else 
        {
            switch (imagesCount)
            {
                case 1 or 2:
                    boundsRect.X += (frameRect.Width - boundsRect.Width) / 2;
                    boundsRect.Y = (float)((_layout.FrameHeight - 2 * boundsRect.Y - imagesCount * (boundsRect.Height + _layout.Margin / 2)) / 2);
                    break;
                case 3:
                    boundsRect.X += frameRect.Width / 2 - boundsRect.Width * 3 / 4;
                    boundsRect.Y = (float)((_layout.FrameHeight - 2 * boundsRect.Y - 2 * (boundsRect.Height + _layout.Margin / 2)) / 2);
                    break;
                case 4:
                    boundsRect.X += frameRect.Width / 2 - boundsRect.Width * 3 / 4;
                    boundsRect.Y = (float)((_layout.FrameHeight - 2 * boundsRect.Y - 2.5f * (boundsRect.Height + _layout.Margin / 2)) / 2);
                    break;
                case 5:
                    boundsRect.X += frameRect.Width / 2 - boundsRect.Width * 3 / 4;
                    boundsRect.Y = (float)((_layout.FrameHeight - 2 * boundsRect.Y - 3 * (boundsRect.Height + _layout.Margin / 2)) / 2);
                    break;
                case 6:
                    boundsRect.X += (float)((frameRect.Width - _layout.Margin) / 2 - boundsRect.Width);
                    boundsRect.Y = (float)((_layout.FrameHeight - 2 * boundsRect.Y - 3 * (boundsRect.Height + _layout.Margin / 2)) / 2);
                    break;
            }
            reflectionDistance = _layout.FrameHeight * 2d - imageSize - 2 * boundsRect.Y;
            pairDistance = imageSize + 2 * boundsRect.Y;
        }

        // Moving an image down by d moves its mirrored copy up by d, so the reflection distance
        // shrinks and the pair distance grows by the same value. This keeps their sum at 2 *
        // FrameHeight. For 3–5 images the step is size/2 + Margin/2 and the value passed is size +
        // Margin.
        Action<double> rearangeImageY = value =>
        {
            reflectionDistance -= value;
            pairDistance += value;
        };

        // first image
        BuildClpRollformImages(region, boundsRect, 0, reflectionDistance, pairDistance);

        if (imagesCount == 1) return;
            
        // remaining images
        for (var i = 1; i < imagesCount; i++)
        {
            // Even indices start a new row on the left: for 6 images a full row lower, for 3–5
            // half a row lower. Odd indices go right: for 6 images onto the same row, for 3–5
            // staggered half a row lower, and for 2 images directly below at the same X.
            if (i % 2 == 0)
            {
                boundsRect.Y += imagesCount == 6 ? (float)(imageSize + _layout.Margin) : (float)(imageSize / 2 + _layout.Margin / 2);
                boundsRect.X = imagesCount == 6 ? (float)((frameRect.Width - _layout.Margin) / 2 - boundsRect.Width) : frameRect.Width / 2 - boundsRect.Width * 3 / 4;
                rearangeImageY(imagesCount == 6 ? 2 * imageSize + 2 * _layout.Margin : imageSize + _layout.Margin);
            }
            else 
            {
                boundsRect.Y += imagesCount == 2 ? (float)(imageSize + _layout.Margin) : imagesCount == 6 ? 0 : (float)(imageSize / 2 + _layout.Margin / 2);
                boundsRect.X = imagesCount == 2 ? (boundsRect.X) 
                    : imagesCount == 6 ? (float)((frameRect.Width + _layout.Margin) / 2) 
                    : (float)((frameRect.Width + _layout.Margin) / 2 - boundsRect.Width / 4);
                rearangeImageY(imagesCount == 2 ? 2 * imageSize + _layout.Margin : imagesCount == 6 ? 0 : imageSize + _layout.Margin);
            }

            // The X values above are relative to the image column, so the column's inset is added
            // back.
            boundsRect.X += frameRect.X;
            BuildClpRollformImages(region, boundsRect, i, reflectionDistance, pairDistance);
        }
    }

    /// <summary>
    /// Takes the smaller of a width-limited and a height-limited square for the image count, then
    /// subtracts Margin to leave spacing. Example: ImagePartWidth 3, Margin .07, FrameHeight 1.5
    /// and 4 images give min(1.977, .558) - .07 = .488. Counts outside 1–6 leave imageSize 0 and
    /// return -Margin.
    /// </summary>
    private double GetImageSize(int imagesCount) 
    {
        double imageSize = 0;
        switch (imagesCount)
        {
            case 1:
                imageSize = Math.Min(_layout.ImagePartWidth, _layout.FrameHeight);
                break;
            case 2:
                imageSize = Math.Min(_layout.ImagePartWidth, (_layout.FrameHeight - _layout.Margin) / 2);
                break;
            case 3:
                imageSize = Math.Min((_layout.ImagePartWidth - _layout.Margin / 2) / 1.5, (_layout.FrameHeight - _layout.Margin) / 2);
                break;
            case 4:
                imageSize = Math.Min((_layout.ImagePartWidth - _layout.Margin / 2) / 1.5, (_layout.FrameHeight - _layout.Margin * 1.5) / 2.5);
                break;
            case 5:
                imageSize = Math.Min((_layout.ImagePartWidth - _layout.Margin / 2) / 1.5, (_layout.FrameHeight - _layout.Margin * 2) / 3);
                break;
            case 6:
                imageSize = Math.Min((_layout.ImagePartWidth - _layout.Margin) / 2, (_layout.FrameHeight - _layout.Margin * 2) / 3);
                break;
        }

        return imageSize - _layout.Margin;
    }

    /// <summary>
    /// Each iteration adds the current entity to the region, then moves boundRect to the next frame
    /// and creates the next entity. That entity is rotated 180 after even iterations, so the copies
    /// alternate upright and rotated. The moves alternate between reflectionDistance and
    /// pairDistance, which together advance two frames.
    /// </summary>
    protected void BuildClpRollformImages(Region region, RectangleF boundRect, int imagePathIndex, double reflectionDistance, double pairDistance)
    {
        double defaultPosX = boundRect.X;
        EntityBase imageEntity;
        // Opaque black tape is passed to the creation call with alpha 254 and restored afterwards;
        // other tape colours are passed unchanged.
        if (TapeColor == Color.FromArgb(255, 0, 0, 0))
        {
            TapeColor = Color.FromArgb(254, 0, 0, 0);
            imageEntity = MakeCoreEntities.CreatePolyLineOrImage(region, boundRect, ImagePathCollection[imagePathIndex], true, RibbonColor,
                TapeColor, true, true);
            TapeColor = Color.FromArgb(255, 0, 0, 0);
        }
        else
        {
            imageEntity = MakeCoreEntities.CreatePolyLineOrImage(region, boundRect, ImagePathCollection[imagePathIndex], true, RibbonColor,
                                TapeColor, true, true);
        }



        imageEntity.CanSelect = IsElementsDraggable;

        for (var i = 0; i < _layout.FrameCount; i++)
        {
            imageEntity.AddEntityToRegion(region);

            // For the rotated copy, X is mirrored: 1–2 images keep X, and 3–5 images shift by half
            // a width, left for odd indices and right plus a margin for even ones. With 6 images X
            // is reflected across the image column. The next upright copy returns to the original
            // X.
            if (i % 2 == 0)
            {
                boundRect.Y += (float)reflectionDistance;
                switch (ImagePathCollection.Count)
                {
                    case 1 or 2:
                        boundRect.X = (float)defaultPosX;
                        break;
                    case 3 or 4 or 5:
                        boundRect.X = imagePathIndex % 2 == 1 ? (float)(defaultPosX - boundRect.Width / 2) : (float)(defaultPosX + boundRect.Width / 2 + _layout.Margin);
                        break;
                    case 6:
                        boundRect.X = (float)(_layout.ImagePartWidth - defaultPosX - boundRect.Width);
                        break;
                }
            }
            else
            {
                boundRect.Y += (float)pairDistance;
                boundRect.X = (float)defaultPosX;
            }

            if (TapeColor == Color.FromArgb(255, 0, 0, 0))
            {
                TapeColor = Color.FromArgb(254, 0, 0, 0);
                imageEntity = MakeCoreEntities.CreatePolyLineOrImage(region, boundRect, ImagePathCollection[imagePathIndex], true,
                    RibbonColor, TapeColor, true, true);
                TapeColor = Color.FromArgb(255, 0, 0, 0);
            }
            else
            {
                imageEntity = MakeCoreEntities.CreatePolyLineOrImage(region, boundRect, ImagePathCollection[imagePathIndex], true, RibbonColor,
                                TapeColor, true, true);
            }

            imageEntity.CanSelect = IsElementsDraggable;
            imageEntity.Rotation = i % 2 == 0 ? 180 : 0;
        }
    }

    /// <summary>
    /// The standard comes from the constructor; the type is always Rollform.
    /// </summary>
    public override PipemarkerStandard PipemarkerLayoutStandard => _pipemarkerLayoutStandard;
    public override PipemarkerType PipemarkerType => PipemarkerType.Rollform;

    /// <summary>
    /// All dimensions derive from the pipemarker width. For width 7: ArrowFrameHeight .56,
    /// ImagePartWidth 3, TextArrowPartWidth 4, LineThickness .035 and Margin .07.
    /// </summary>
    private class ClpRollformLayoutData
    {
        /// <summary>
        /// With zero line heights, TextFrameHeight is 0 and FrameHeight equals ArrowFrameHeight.
        /// </summary>
        public ClpRollformLayoutData(double textHeight, double pipemarkerWidth, double symbolClpRollformLength) : this(textHeight, pipemarkerWidth, 0, 0, 0, symbolClpRollformLength)
        {
        }

        public ClpRollformLayoutData(double textHeight, double pipemarkerWidth, double firstLineHeight, double secondLineHeight, double thirdLineHeight, double symbolClpRollformLength)
        {
            ArrowFrameHeight = pipemarkerWidth * .08;
            ImagePartWidth = pipemarkerWidth * 3 / 7;
            TextArrowPartWidth = pipemarkerWidth * 4 / 7;
            LineThickness = pipemarkerWidth * .005;
            Margin = LineThickness * 2;

            // Adds a half-text-height gap when a first line exists and a Margin when there is any
            // text at all; with no text it stays 0.
            TextFrameHeight = firstLineHeight + secondLineHeight + thirdLineHeight;
            if (firstLineHeight != 0)
                TextFrameHeight += textHeight / 2;
            if (TextFrameHeight != 0)
                TextFrameHeight += Margin;

            // Partial frames are dropped; for example, a length of 20 with FrameHeight 1.5 gives
            // 13.33, truncated to 13 frames.
            FrameCount = Convert.ToInt32(Math.Truncate(symbolClpRollformLength / FrameHeight));

            // As with images, each line's pair and reflection distances add up to 2 * FrameHeight.
            // Later lines add to the pair distance exactly what they remove from the reflection
            // distance.
            FirstLegendLinePairDistance = ArrowFrameHeight + Margin + firstLineHeight;
            FirstLegendLineReflectionDistance = FrameHeight + TextFrameHeight - Margin - firstLineHeight;

            SecondLegendLinePairDistance = FirstLegendLinePairDistance + firstLineHeight + secondLineHeight + (firstLineHeight == 0 ? 0 : textHeight);
            SecondLegendLineReflectionDistance = FirstLegendLineReflectionDistance - firstLineHeight - secondLineHeight - (firstLineHeight == 0 ? 0 : textHeight);

            ThirdLegendLinePairDistance = SecondLegendLinePairDistance + thirdLineHeight + secondLineHeight;
            ThirdLegendLineReflectionDistance = SecondLegendLineReflectionDistance - thirdLineHeight - secondLineHeight;
        }

        /// <summary>
        /// Recomputed on each read from the arrow and text heights.
        /// </summary>
        public double FrameHeight => ArrowFrameHeight + TextFrameHeight;

        public double LineThickness { get; private set; } 
        public double Margin { get; private set; }
        public double ArrowFrameHeight { get; private set; }
        public double TextFrameHeight { get; private set; }
        public double ImagePartWidth { get; private set; }
        public double TextArrowPartWidth { get; private set; }
        public int FrameCount { get; private set; }

        public double FirstLegendLineReflectionDistance { get; private set; }
        public double SecondLegendLineReflectionDistance { get; private set; }
        public double ThirdLegendLineReflectionDistance { get; private set; }

        public double FirstLegendLinePairDistance { get; private set; }
        public double SecondLegendLinePairDistance { get; private set; }
        public double ThirdLegendLinePairDistance { get; private set; }
    }
}
