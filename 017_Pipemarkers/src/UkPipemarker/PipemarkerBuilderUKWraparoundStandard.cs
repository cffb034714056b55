/*
 * Builds a wraparound (rollform) pipemarker. It lays out one frame, then repeats it down the
 * marker's length, rotating every second copy 180 degrees. Build first validates and normalizes
 * the safety colors, then derives the band widths and sizes the frame height from the image count.
 * It then draws the background, the safety bands, the images, the arrow and the text into the
 * region. The build steps share LayoutFrameRect, LayoutFrameRectHeight and the two color-code
 * widths, each set by an earlier step and read by later ones. BuildRollformFrames clones whatever
 * is already in the region, so it has to run after everything else.
 */
namespace Pipemarkers.UkPipemarker;

using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using PE.Renderers;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using static CymeNia.BuildUDF.BuildUDF;
using Color = System.Drawing.Color;
using Region = CymeNia.UDF.Region;

/// <summary>
/// Concrete rollform builder: it reports PipemarkerType.Rollform and takes its layout standard from
/// the constructor.
/// </summary>
[SuppressMessage("Minor Code Smell", "S1118", Justification = "Not meant to be derived from")]
public class PipemarkerBuilderUKWraparoundStandard : PipemarkerBuilderWraparoundBase
{
    /// <summary>
    /// Assigned once in the constructor and exposed through the PipemarkerLayoutStandard override.
    /// </summary>
    private readonly PipemarkerStandard _pipemarkerLayoutStandard;
    public override PipemarkerStandard PipemarkerLayoutStandard => _pipemarkerLayoutStandard;
    public override PipemarkerType PipemarkerType => PipemarkerType.Rollform;
    /// <summary>
    /// Build overwrites both band widths on every call through SetColorBandWidths, and
    /// BuildSafetyColors reads them, so values set from outside do not survive a Build.
    /// </summary>
    public double PrimaryColorCodeWidth { get; set; }
    public double SecondaryColorCodeWidth { get; set; }

    //Constructors
    public PipemarkerBuilderUKWraparoundStandard(PipemarkerStandard standard)
    {
        // Content is formatted with two decimal places, matching DecimalPlaces below.
        ContentStringFormat = "F2";
        DecimalPlaces = 2;
        _pipemarkerLayoutStandard = standard;
        // CreateImageEntity copies this flag into each image entity's CanSelect.
        IsElementsDraggable = true;
    }

    //Methods
    public override void Build()
    {
        // The region is read once into a local and passed to every build step.
        Region region = Region;
        // Besides throwing on bad state, this nulls safety colors that equal the tape color or are
        // transparent, so it must run before the color adjustment and band-width steps read those
        // colors.
        ValidateState(region);
        // A negative margin makes adjacent frames overlap by 0.01 instead of leaving a gap;
        // BuildRollformFrames uses frame height plus this margin as the repeat step.
        BetweenFrameMargin = -.01;

        // The region's back and fore colors follow the tape and ribbon colors.
        region.BackColor = TapeColor;
        region.ForeColor = RibbonColor;

        //Adjust the color UI selection colors to match the PSS layout.  Since all PSS layouts have 2 frames if colors exist,
        //simply select the frame if the first color is null
        AdjustUIColorsForBuilder();

        // For example, a width of 6 gives 1.25, 8 gives 1.5, and any other width gives 20 percent
        // of the width.
        double safetyColorWidth = GetSafetyColorWidth();
        // Splits the safety width into a primary band and flanking stripes, depending on how many
        // colors remain after normalization.
        SetColorBandWidths(safetyColorWidth);

        //Center line frame starts bottom left, perfect for arrow
        BuildFirstFrame(safetyColorWidth);

        // The background covers the whole frame rectangle and is named FRAME_NAME, so frame
        // cloning can tell it apart from the color stripes it stretches.
        if (IsBackgroundColorPrinted)
        {
            var background = MakeCoreEntities.CreateRectangle(region, LayoutFrameRect);
            background.BackColor = BasicIdentificationColor;
            background.IsFilled = true;
            background.ForeColor = BasicIdentificationColor;
            // Uses the same 0.01 line thickness as the safety stripes.
            background.LineThickness = ColorStripeHeightAdjustment; //To overlap the safety stripe that is the full height of the layout
            background.CanSelect = false;
            background.Name = FRAME_NAME;
            MakeCoreEntities.AddEntityToRegion(background, region);
        }

        // Returns the combined band rectangle; with no safety color it is a zero-width rectangle
        // at the horizontal center of the frame.
        RectangleF safetyColorRect = BuildSafetyColors(region);
        // The image area runs from the frame's left edge up to the left edge of the bands.
        RectangleF rollformImageRectangle = new RectangleF(LayoutFrameRect.X, LayoutFrameRect.Y, safetyColorRect.X - LayoutFrameRect.X, (float)LayoutFrameRectHeight);
        // The arrow sits below the message, right of the bands, at a depth that depends on the
        // image count.
        RectangleF arrowRect = CalculateArrowRect(safetyColorRect);

        //Add 0.05" padding between the safety label and the message
        RectangleF rollformTextRect = new RectangleF((float)(safetyColorRect.Right + .05), LayoutFrameRect.Y,
            (float)(LayoutFrameRect.Width - safetyColorRect.Right - .05),
            (float)(safetyColorRect.Height * .7));

        //If there's no image, then the arrow should be a little smaller and the message should be a bit bigger
        if (ImagePathCollection.Count == 0)
        {
            //Shrink the arrow 0.2" (0.1" on each side)
            arrowRect = rollformImageRectangle.ExpandCentered(-.1);

            //Make the message a bit bigger
            rollformTextRect = new RectangleF((float)(safetyColorRect.Right + .05), LayoutFrameRect.Y,
                (float)(LayoutFrameRect.Width - safetyColorRect.Right - .05),
                (float)(safetyColorRect.Height));
        }

        // Images, arrow and text are all added to the region before frame cloning, because the
        // clones are copied from the region's contents.
        BuildRollformImages(region, rollformImageRectangle);
        BuildRollformArrow(region, arrowRect);
        BuildRollformText(region, rollformTextRect);
        // This must stay last: it snapshots region.LabelEntities as the first frame and repeats
        // it.
        BuildRollformFrames(region);
    }

    protected override void BuildRollformText(Region region, RectangleF availableSpace)
    {
        // With no legend text, no text entity is created.
        if (string.IsNullOrWhiteSpace(FirstLegendLine)) return;

        //The auto fitter shrinks the text until it fits the message area
        var udfText = CreateText(availableSpace, region,
            new UdfFont(), FirstLegendLine, true);
        // The justification bounds are the same rectangle the text is created in, so the fit and
        // the alignment use one area.
        udfText.ForeColor = TextColor;
        udfText.AutoFit = true;
        udfText.TextJustificationBounds = availableSpace;

        // A new renderer, fetched by a fixed id, is assigned only when the current one is not a
        // RichTextRenderer, so the cast below finds that type.
        if (Renderer as RichTextRenderer == null) //Shared for textblock, multiline text block and checmical numbers
            Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

        // AutoFit was just set to true, so the fit always runs here; it is then turned off once
        // the text has been fitted.
        if (udfText.AutoFit)
        {
            ((RichTextRenderer)Renderer!).AutoFitTextToBounds(udfText,
                new SizeF((float)availableSpace.Width.InchesToDots(), (float)availableSpace.Height.InchesToDots()));
            udfText.AutoFit = false;
        }

        // The text is added only after fitting, so the region receives the final size.
        MakeCoreEntities.AddEntityToRegion(udfText, region);
    }

    protected override RectangleF BuildSafetyColors(Region region)
    {
        // Checked separately from ValidateState because this override can be called on its own.
        if (region == null)
            throw new ArgumentNullException(nameof(region), $"region in method {nameof(BuildSafetyColors)} cannot be null");

        // With no first color, no band is drawn; the zero-width rectangle at the center makes the
        // image area the left half and starts the message just right of center.
        if (FirstUniqueSafetyColor == null)
            return new RectangleF(LayoutFrameRect.Width / 2 + LayoutFrameRect.X, LayoutFrameRect.Y, 0,
                (float)LayoutFrameRectHeight);

        double primaryColorWidth = PrimaryColorCodeWidth;
        double secondaryStripeWidth = SecondaryColorCodeWidth;
        //x location is the center, double x location is to overlap the safety strip
        double xPosition = LayoutFrameRect.Width / 2 + LeftMargin - primaryColorWidth / 2;

        // col1 is never null past the check above; col2 may be transparent, but SetColorBandWidths
        // then gives the secondary stripes zero width.
        Color col1 = FirstUniqueSafetyColor ?? Color.Transparent;
        Color col2 = SecondUniqueSafetyColor ?? Color.Transparent;

        // Width, Bottom to Top (height)
        RectangleF safetyColorStrip = new RectangleF((float)xPosition, LayoutFrameRect.Y, (float)primaryColorWidth, (float)LayoutFrameRectHeight);
        // The secondary stripes sit directly left and right of the primary band and share the
        // frame's height.
        RectangleF leftStripe = new RectangleF((float)(safetyColorStrip.Left - secondaryStripeWidth), LayoutFrameRect.Y, (float)secondaryStripeWidth, (float)LayoutFrameRectHeight);
        RectangleF rightStripe = new RectangleF(safetyColorStrip.Right, LayoutFrameRect.Y, (float)secondaryStripeWidth, (float)LayoutFrameRectHeight);

        // Width, Bottom to Top (height)
        RectangleEntity safetyColorStripEntity = MakeCoreEntities.CreateRectangle(region, safetyColorStrip);
        RectangleEntity leftStripeEntity = MakeCoreEntities.CreateRectangle(region, leftStripe);
        RectangleEntity rightStripeEntity = MakeCoreEntities.CreateRectangle(region, rightStripe);

        safetyColorStripEntity.ForeColor = col1;
        safetyColorStripEntity.BackColor = col1;
        // The 0.01 thickness lets each stripe overlap its neighbors slightly.
        safetyColorStripEntity.LineThickness = ColorStripeHeightAdjustment;

        leftStripeEntity.ForeColor = col2;
        leftStripeEntity.BackColor = col2;
        leftStripeEntity.LineThickness = ColorStripeHeightAdjustment;

        rightStripeEntity.ForeColor = col2;
        rightStripeEntity.BackColor = col2;
        rightStripeEntity.LineThickness = ColorStripeHeightAdjustment;

        safetyColorStripEntity.IsFilled = true;
        leftStripeEntity.IsFilled = true;
        rightStripeEntity.IsFilled = true;

        // Zero-width rectangles are skipped, so a single-color marker adds only the primary band.
        if (safetyColorStripEntity.Width != 0)
        {
            MakeCoreEntities.AddEntityToRegion(safetyColorStripEntity, region);
        }

        if (leftStripeEntity.Width != 0)
        {
            MakeCoreEntities.AddEntityToRegion(leftStripeEntity, region);
        }

        if (rightStripeEntity.Width != 0)
        {
            MakeCoreEntities.AddEntityToRegion(rightStripeEntity, region);
        }

        // The returned rectangle spans the left stripe to the right stripe. For example, a 1.5
        // safety width with two colors gives three 0.5 bands, 1.5 in total.
        return new RectangleF(leftStripe.Left, LayoutFrameRect.Y, (float)(safetyColorStrip.Width + leftStripe.Width + rightStripe.Width), (float)LayoutFrameRectHeight);
    }

    //Builds first frame on screen, roll form happens with "Build"
    private void BuildFirstFrame(double colorWidth)
    {
        int imageCount = ImagePathCollection.Count;
        // The width of one side of the frame beside the bands. For example, a marker width of 8
        // with a 1.5 band and 0.25 margin gives 4 - 0.75 - 0.25 = 3.
        double availableSpace = PipemarkerWidth / 2 - colorWidth / 2 - LeftMargin;

        // The frame height scales with the image count: 0 images gives 0.75x, 1 gives 1x, 2 or 3
        // give 1.5x, 4 gives 1.8x, 5 gives 2.1x and 6 gives 2.4x the side width. For example, a
        // side of 3 with 4 images gives 5.4.
        if (imageCount == 0)
        {
            LayoutFrameRectHeight = availableSpace * 0.75;
        }

        else if (imageCount == 1)
        {
            LayoutFrameRectHeight = availableSpace;
        }

        else if (imageCount == 2)
        {
            LayoutFrameRectHeight = 1.5 * availableSpace;
        }

        else if (imageCount == 3)
        {
            LayoutFrameRectHeight = 1.5 * availableSpace;
        }

        else if (imageCount == 4)
        {
            LayoutFrameRectHeight = 1.8 * availableSpace;
        }

        else if (imageCount == 5)
        {
            LayoutFrameRectHeight = 2.1 * availableSpace;
        }

        else if (imageCount == 6)
        {
            LayoutFrameRectHeight = 2.4 * availableSpace;
        }

        // The frame spans the full marker width minus a left margin on each side and starts at the
        // top margin.
        LayoutFrameRect = new RectangleF((float)LeftMargin, (float)TopMargin, (float)(PipemarkerWidth - 2 * LeftMargin), (float)LayoutFrameRectHeight);
    }

    protected override void BuildRollformFrames(Region region)
    {
        // The number of whole frames that fit the length. For example, a length 36 with height
        // 3.99 and margin -0.01 gives a step of 3.98 and floor(9.05) = 9 frames.
        int numberOfFrames = (int)Math.Floor(PipemarkerLength / (LayoutFrameRect.Height + BetweenFrameMargin));

        // ToList takes a snapshot, so clones added to the region below are not iterated again.
        var firstFrame = region.LabelEntities.ToList();
        var firstFrameClones = new List<EntityBase>();

        //Need to pull group entities off since they get flipped
        var firstFrameGroups = new List<EntityBase>();

        foreach (EntityBase entityBase in firstFrame)
        {
            EntityBase clonedEntity = entityBase.Clone();
            // Each clone is moved down one frame step to become the second frame.
            clonedEntity.Position = new PointF(clonedEntity.Position.X, (float)(clonedEntity.Position.Y + LayoutFrameRect.Height + BetweenFrameMargin));

            //Adjust colors to overlap nicely
            //Since the safety stripe was the full height, we need the color to the edge of the page (as that is truly what the page looks like) so add a bit
            //of height to allow the colors to overlap
            //Except for the background
            if (entityBase.Name != FRAME_NAME && entityBase is RectangleEntity)
            {
                // Color stripes, but not the background, move up 0.01 and grow 0.01 so they
                // overlap the frame above without a seam.
                clonedEntity.Position = new PointF(clonedEntity.Position.X, (float)(clonedEntity.Position.Y - ColorStripeHeightAdjustment));
                clonedEntity.Height += ColorStripeHeightAdjustment;
            }

            // Groups are set aside here and later wrapped in one group that is rotated as a whole.
            if (clonedEntity is GroupEntity)
            {
                firstFrameGroups.Add(clonedEntity);
                continue;
            }

            //Need to invert the image for some reason
            if (clonedEntity is RichTextEntity)
            {
                // Text in the second frame is turned upside down; the whole second frame is the
                // inverted copy.
                clonedEntity.Rotation = 180;
            }

            firstFrameClones.Add(clonedEntity);
            // The second frame is added only when at least two frames fit, but firstFrameClones
            // keeps it as the template for every even frame.
            if (numberOfFrames > 1) //There's only one frame
                MakeCoreEntities.AddEntityToRegion(clonedEntity, region);
        }

        //Handle Group Entities
        if (firstFrameGroups.Any())
        {
            // All cloned groups are wrapped in one group, so a single 180-degree rotation flips
            // them together.
            var groupEntity = MakeCoreEntities.CreateGroup(region, firstFrameGroups);
            groupEntity.Rotation = 180;
            firstFrameClones.Add(groupEntity);

            if (numberOfFrames > 1) //There's only one frame
                MakeCoreEntities.AddEntityToRegion(groupEntity, region);
        }

        // Both values are read again after the loop to place any leftover strip.
        double offsetAmount = 0;

        bool lastAddedFrameRolledUpsideDown = false;
        //First two frames are already on screen, so start at the third frame
        for (int i = 3; i <= numberOfFrames; i++)
        {
            // Even-numbered frames copy the inverted second frame, odd-numbered frames copy the
            // upright first frame, so the orientation alternates down the marker.
            lastAddedFrameRolledUpsideDown = i % 2 == 0;

            if (lastAddedFrameRolledUpsideDown)
            {
                // The inverted template already sits one step down, so it moves i - 2 more steps.
                // For example, frame 4 moves 2 steps from the second frame, 3 steps below the
                // first.
                offsetAmount = (i - 2) * (LayoutFrameRectHeight + BetweenFrameMargin);

                foreach (EntityBase entityBase in firstFrameClones)
                {
                    EntityBase clonedEntity = entityBase.Clone();
                    clonedEntity.Position = new PointF(clonedEntity.Position.X, (float)(clonedEntity.Position.Y + offsetAmount));
                    MakeCoreEntities.AddEntityToRegion(clonedEntity, region);
                }
            }

            else
            {
                // The upright originals move i - 1 steps. For example, frame 3 lands 2 steps below
                // the first frame.
                offsetAmount = (i - 1) * (LayoutFrameRectHeight + BetweenFrameMargin);

                foreach (EntityBase entityBase in firstFrame)
                {
                    EntityBase clonedEntity = entityBase.Clone();
                    clonedEntity.Position = new PointF(clonedEntity.Position.X, (float)(clonedEntity.Position.Y + offsetAmount));

                    // The original first-frame stripes are unadjusted, so each upright copy gets
                    // the same 0.01 overlap stretch as the second frame.
                    if (clonedEntity.Name != FRAME_NAME && clonedEntity is RectangleEntity)
                    {
                        clonedEntity.Position = new PointF(clonedEntity.Position.X, (float)(clonedEntity.Position.Y - ColorStripeHeightAdjustment));
                        clonedEntity.Height += ColorStripeHeightAdjustment;
                    }

                    MakeCoreEntities.AddEntityToRegion(clonedEntity, region);
                }
            }
        }

        //If extra space left for adding millimeters, let's add them split in top label and bottom label
        var extraSpace = PipemarkerLength - (LayoutFrameRect.Height + BetweenFrameMargin) * numberOfFrames;
        // Only rectangles (the background and the color stripes) are extended into the leftover
        // strip, continuing the frame sequence with the opposite orientation.
        if (extraSpace > 0)
        {
            // The flag is also false when fewer than three frames fit and the loop never ran; the
            // next frame would then be an inverted one.
            if (!lastAddedFrameRolledUpsideDown)
            {
                // The inverted template sits one step down, so n - 1 more steps place it just
                // below the last of the n frames.
                offsetAmount = (numberOfFrames - 1) * (LayoutFrameRectHeight + BetweenFrameMargin);

                //We only need top or bottom frame, so add one only 
                foreach (EntityBase entityBase in firstFrameClones.Where(e => e.GetType().Name == typeof(RectangleEntity).Name))
                {
                    EntityBase clonedEntity = entityBase.Clone();
                    // The strip height is the leftover minus a top margin at each end. For
                    // example, a leftover of 0.18 with a TopMargin of 0.05 gives 0.08 before the
                    // stripe stretch.
                    clonedEntity.Height = extraSpace - 2 * TopMargin;
                    clonedEntity.Position = new PointF(clonedEntity.Position.X, (float)(clonedEntity.Position.Y + offsetAmount));

                    if (clonedEntity.Name != FRAME_NAME && clonedEntity is RectangleEntity)
                    {
                        clonedEntity.Position = new PointF(clonedEntity.Position.X, (float)(clonedEntity.Position.Y - ColorStripeHeightAdjustment));
                        clonedEntity.Height += ColorStripeHeightAdjustment;
                    }

                    // A piece is added only when it ends up taller than one top margin; smaller
                    // leftovers are dropped.
                    if (clonedEntity.Height > TopMargin) //There's enough space to add a frame, probably not
                        MakeCoreEntities.AddEntityToRegion(clonedEntity, region);
                }
            }

            else //It's already upside down so don't flip it again
            {
                // The upright originals start at the first frame, so n steps place them just below
                // the last frame.
                offsetAmount = numberOfFrames * (LayoutFrameRectHeight + BetweenFrameMargin);

                foreach (EntityBase entityBase in firstFrame.Where(e => e.GetType().Name == typeof(RectangleEntity).Name))
                {
                    EntityBase clonedEntity = entityBase.Clone();
                    clonedEntity.Height = extraSpace - 2 * TopMargin;
                    clonedEntity.Position = new PointF(clonedEntity.Position.X, (float)(clonedEntity.Position.Y + offsetAmount));

                    if (clonedEntity.Name != FRAME_NAME && clonedEntity is RectangleEntity)
                    {
                        clonedEntity.Position = new PointF(clonedEntity.Position.X, (float)(clonedEntity.Position.Y - ColorStripeHeightAdjustment));
                        clonedEntity.Height += ColorStripeHeightAdjustment;
                    }
                    
                    // The same minimum-height rule as the inverted branch.
                    if (clonedEntity.Height > TopMargin) //There's enough space to add a frame, probably not
                        MakeCoreEntities.AddEntityToRegion(clonedEntity, region);
                }
            }
        }
    }

    protected override void BuildRollformArrow(Region region, RectangleF availableSpace)
    {
        // The arrow proportions are derived from the target rectangle.
        ArrowData arrowData = GetArrowData(availableSpace);

        EntityBase arrow = CreateArrowEntity(arrowData);

        // Fill and stroke colors are applied per polyline below, so any other entity type throws
        // here.
        if (arrow is not PolyPolyLineEntity)
            throw new InvalidFileFormatException("rollForm arrow must be a polypolyLine, who changed UDF?");

        ((PolyPolyLineEntity)arrow).PolyLines.ForEach(x => x.FillColor = ArrowFillColor);
        ((PolyPolyLineEntity)arrow).PolyLines.ForEach(x => x.StrokeColor = ArrowStrokeColor);

        //Arrow bound rect is full layout width so rotation doesn't move the arrow outside of the space for the roll form max label width. 
        arrow.Position = new PointF((float)availableSpace.X, (float)availableSpace.Y);
        // The arrow is placed at the top-left corner of its rectangle.
        MakeCoreEntities.AddEntityToRegion(arrow, region);
    }

    /// <summary>
    /// The arrow fills the part of the band height below percentOfHeight. For example, with 4
    /// images and a height of 6, it starts 4.86 down and is 6 * 0.19 - 0.05 = 1.09 tall.
    /// </summary>
    private RectangleF CalculateArrowRect(RectangleF safetyColorRect)
    {
        int imageCount = ImagePathCollection.Count;

        //Defaults for 0 or 1 images
        double percentOfHeight = .7;

        // Counts not listed keep the 0.7 default; Build replaces this rectangle anyway when there
        // are no images.
        switch (imageCount)
        {
            case 2:
            case 3: percentOfHeight = .78; break;
            case 4: percentOfHeight = .81; break;
            case 5: percentOfHeight = .84; break;
            case 6: percentOfHeight = .87; break;
        }

        // The horizontal extent matches the message rectangle: 0.05 right of the bands up to the
        // frame's right edge.
        return new RectangleF((float)(safetyColorRect.Right + .05), (float)(safetyColorRect.Y + safetyColorRect.Height * percentOfHeight), (float)(LayoutFrameRect.Width - safetyColorRect.Right - .05), (float)(safetyColorRect.Height * (1 - percentOfHeight) - .05));
    }

    private ArrowData GetArrowData(RectangleF availableSpace)
    {
        // For example, a width of 3 and height of 0.9 give a line length of 2.4, tip length 0.3,
        // middle 0.6 and tip height 0.3.
        double width = availableSpace.Width; //For wrap around pipemarkers that are Width x Height
        double lineLength = width * .8;
        double tipLength = availableSpace.Height / 3;
        double middleLength = tipLength * 2;
        double tipHeight = tipLength;
        // The arrow data gets zero for both rectangle sizes.
        double rectHeight = 0;
        double rectWidth = 0;

        return new ArrowData(
            width,
            tipLength,
            lineLength,
            middleLength,
            tipHeight,
            rectHeight,
            rectWidth);
    }

    protected override void BuildRollformImages(Region region, RectangleF availableSpace)
    {
        // With no images nothing is built and the image area stays empty.
        if (!ImagePathCollection.Any()) return;

        var imageCount = ImagePathCollection.Count;
        double imageWidth;
        double usedWidth;

        switch (imageCount)
        {
            case 0: break; //Don't build

            case 1:
                // One image gets a 0.025 inset on every side, then Build1Image fits a centered
                // square into it.
                RectangleF centeredSpace = new RectangleF((float)(availableSpace.X + .025), (float)(availableSpace.Y + .025), (float)(availableSpace.Width - .05), (float)(availableSpace.Height - .05)); //Separate from Build2 since the square fit method doesn't work for some reason, so just compute it
                Build1Image(region, centeredSpace);
                break;

            case 2:
                RectangleF temp2Space = new RectangleF(availableSpace.X, availableSpace.Y, availableSpace.Width, availableSpace.Height);

                imageWidth = availableSpace.Width;

                // The width is capped so two stacked images plus one margin fit the height. For
                // example, an area 2 wide and 3 tall gives 2 * 2 + 0.1 > 3, so the width becomes
                // 1.5 - 0.1 = 1.4.
                if (imageWidth * 2 + ImageMargin > availableSpace.Height)
                {
                    imageWidth = availableSpace.Height / 2 - ImageMargin;
                }

                Build2OrMoreImages(region, temp2Space, imageWidth);
                break;

            case 3:
                // Three or more images use a staggered two-column layout, so each image starts at
                // 63 percent of the area width.
                imageWidth = availableSpace.Width * .63;

                if (imageWidth * 2 + ImageMargin > availableSpace.Height)
                {
                    imageWidth = availableSpace.Height / 2 - ImageMargin;
                }

                Build2OrMoreImages(region, availableSpace, imageWidth);
                break;

            case 4:
                imageWidth = availableSpace.Width * .63;
                usedWidth = imageWidth + ImageMargin;

                // Four staggered images reach 1.5 rows plus one image, about 2.5 rows. For
                // example, a width of 1.26 with margin 0.1 gives 1.36 * 2.5 = 3.4 > 3, so the
                // width is divided by 3.4 / 3 to about 1.11.
                if (usedWidth * 2.5 > availableSpace.Height)
                {
                    double shrinkFactor = (usedWidth * 2.5) / availableSpace.Height;
                    imageWidth /= shrinkFactor;
                }

                Build2OrMoreImages(region, availableSpace, imageWidth);
                break;

            case 5:
                imageWidth = availableSpace.Width * .63;
                usedWidth = imageWidth + ImageMargin;

                // Five images span about 3 rows: the fifth starts two rows down.
                if (usedWidth * 3 > availableSpace.Height)
                {
                    double shrinkFactor = (usedWidth * 3) / availableSpace.Height;
                    imageWidth /= shrinkFactor;
                }

                Build2OrMoreImages(region, availableSpace, imageWidth);
                break;

            case 6:
                imageWidth = availableSpace.Width * .63;
                usedWidth = imageWidth + ImageMargin;

                // Six images span about 3.5 rows: the sixth starts two and a half rows down.
                if (usedWidth * 3.5 > availableSpace.Height)
                {
                    double shrinkFactor = ((imageWidth + ImageMargin) * 3.5) / availableSpace.Height;
                    imageWidth /= shrinkFactor;
                }

                Build2OrMoreImages(region, availableSpace, imageWidth);
                break;

            default:
                // Any count above 6 throws.
                throw new NotImplementedException("Only up to 6 images are supported");
        }
    }

    /// <summary>
    /// Fits the largest square the shorter side allows and centers it both ways. For example, a 2 x
    /// 3 area gives a 2 x 2 square moved 0.5 down.
    /// </summary>
    private void Build1Image(Region region, RectangleF availableSpace)
    {
        RectangleF newSpace;

        if (availableSpace.Width > availableSpace.Height)
        {
            newSpace = new RectangleF(availableSpace.X, availableSpace.Y, availableSpace.Height,
                availableSpace.Height);
        }

        else if (availableSpace.Height > availableSpace.Width)
        {
            newSpace = new RectangleF(availableSpace.X, availableSpace.Y, availableSpace.Width,
                availableSpace.Width);
        }

        else
        {
            newSpace = new RectangleF(availableSpace.X, availableSpace.Y, availableSpace.Width,
                availableSpace.Width);
        }

        // Half of the space left to the right and below moves the square to the center.
        double addSpaceToRight = (availableSpace.Right - newSpace.Right) / 2;
        newSpace.X += (float)addSpaceToRight;

        double addSpaceToBottom = (availableSpace.Bottom - newSpace.Bottom) / 2;
        newSpace.Y += (float)addSpaceToBottom;

        // A single image always uses the first path.
        CreateImageEntity(region, newSpace, 0);
    }

    /// <summary>
    /// In a tall area, images 1 and 2 form the left column at rows 0 and 1, images 3, 4 and 6 sit
    /// in a right column offset by 54 percent of the image width at rows 0.5, 1.5 and 2.5, and
    /// image 5 is left at row 2. right and bottom track the rightmost and lowest slots used for
    /// centering.
    /// </summary>
    private void Build2OrMoreImages(Region region, RectangleF availableSpace, double imageWidth)
    {
        RectangleF first = new RectangleF(0, 0, 0, 0);
        RectangleF second = new RectangleF(0, 0, 0, 0);
        RectangleF third = new RectangleF(0, 0, 0, 0);
        RectangleF fourth = new RectangleF(0, 0, 0, 0);
        RectangleF fifth = new RectangleF(0, 0, 0, 0);
        RectangleF sixth = new RectangleF(0, 0, 0, 0);

        RectangleF bottom = new RectangleF(0, 0, 0, 0);
        RectangleF right = new RectangleF(0, 0, 0, 0);

        var imageCount = ImagePathCollection.Count();
        // One row step is an image width plus the margin.
        double usedHeight = imageWidth + ImageMargin;
        double xOffset = imageWidth * ImageXOffsetPercent;
        double y = availableSpace.Y;

        if (availableSpace.Width > availableSpace.Height)
        {
            first = availableSpace;
            second = availableSpace;
            third = availableSpace;
            fourth = availableSpace;
            fifth = availableSpace;
            sixth = availableSpace;

            throw new NotImplementedException("This case hasn't been looked at yet");
        }

        else if (availableSpace.Height > availableSpace.Width)
        {
            first = new RectangleF(availableSpace.X, (float)y, (float)imageWidth, (float)imageWidth);
            second = new RectangleF(availableSpace.X, (float)(y + usedHeight), (float)imageWidth, (float)imageWidth);

            // With two images, the second slot is both the rightmost and the lowest.
            right = second;
            bottom = second;

            if (imageCount >= 3)
            {
                third = new RectangleF((float)(availableSpace.X + xOffset), (float)(y + usedHeight / 2), (float)imageWidth,
                    (float)imageWidth);
                right = third;
            }

            if (imageCount >= 4)
            {
                fourth = new RectangleF((float)(availableSpace.X + xOffset), (float)(y + usedHeight * 1.5),
                    (float)imageWidth, (float)imageWidth);
                bottom = fourth;
            }

            if (imageCount >= 5)
            {
                fifth = new RectangleF(availableSpace.X, (float)(y + usedHeight * 2), (float)imageWidth,
                    (float)imageWidth);
                bottom = fifth;
            }

            if (imageCount >= 6)
            {
                sixth = new RectangleF((float)(availableSpace.X + xOffset), (float)(y + usedHeight * 2.5),
                    (float)imageWidth, (float)imageWidth);
                bottom = sixth;
            }
        }

        else
        {
            first = availableSpace;
            second = availableSpace;
            third = availableSpace;
            fourth = availableSpace;
            fifth = availableSpace;
            sixth = availableSpace;
        }

        //Center everything so we can use the margin variables to start & build
        double backAmount = (availableSpace.Bottom - bottom.Bottom) / 2;
        double sideAmount = (availableSpace.Right - right.Right) / 2;

        first.Y += (float)backAmount;
        second.Y += (float)backAmount;

        first.X += (float)sideAmount;
        second.X += (float)sideAmount;

        // Unused slots still have zero width and are skipped; each slot index maps to the same
        // index in ImagePathCollection.
        if (third.Width != 0)
        {
            third.Y += (float)backAmount;
            third.X += (float)sideAmount;
            CreateImageEntity(region, third, 2);
        }

        if (fourth.Width != 0)
        {
            fourth.Y += (float)backAmount;
            fourth.X += (float)sideAmount;
            CreateImageEntity(region, fourth, 3);
        }

        if (fifth.Width != 0)
        {
            fifth.Y += (float)backAmount;
            fifth.X += (float)sideAmount;
            CreateImageEntity(region, fifth, 4);
        }

        if (sixth.Width != 0)
        {
            sixth.Y += (float)backAmount;
            sixth.X += (float)sideAmount;
            CreateImageEntity(region, sixth, 5);
        }

        // The first two images are always created, after any extra ones.
        CreateImageEntity(region, first, 0);
        CreateImageEntity(region, second, 1);
    }

    private void CreateImageEntity(Region region, RectangleF boundRect, int imagePathIndex)
    {
        // The image is created in the ribbon and tape colors.
        EntityBase imageEntity = MakeCoreEntities.CreatePolyLineOrImage(region, boundRect, ImagePathCollection[imagePathIndex],
            true, RibbonColor, TapeColor, true, true);
        GroupEntity imageEntityAsGroupEntity = imageEntity as GroupEntity;
        // When the result is a group, it is recolored with the ribbon color.
        if (imageEntityAsGroupEntity is not null)
        {
            ApplyForegroundColor(imageEntityAsGroupEntity, RibbonColor);
        }
        imageEntity.CanSelect = IsElementsDraggable;
        MakeCoreEntities.AddEntityToRegion(imageEntity, region);
    }

    /// <summary>
    /// Runs at the start of Build. An all-zero ARGB color counts as unset for the identification
    /// and text colors. The image list may be empty but not null.
    /// </summary>
    private void ValidateState(Region region)
    {
        if (region == null)
            throw new ArgumentNullException($"{nameof(region)} cannot be null");

        if (BasicIdentificationColor == Color.FromArgb(0, 0, 0, 0))
            throw new InvalidOperationException($"{nameof(BasicIdentificationColor)} must be set");

        if (!string.IsNullOrWhiteSpace(FirstLegendLine) && TextColor == Color.FromArgb(0, 0, 0, 0))
            throw new InvalidOperationException($"{nameof(TextColor)} must be set when using text");

        if (ImagePathCollection == null)
            throw new InvalidOperationException($"{nameof(ImagePathCollection)} cannot be null, empty is fine");

        if (PipemarkerWidth <= 0)
            throw new InvalidOperationException($"{nameof(PipemarkerWidth)} cannot be 0 or less");

        if (PipemarkerHeight <= 0)
            throw new InvalidOperationException($"{nameof(PipemarkerHeight)} cannot be 0 or less");

        // A safety color equal to the tape color or transparent would be invisible, so it is
        // cleared and treated as absent from here on.
        if (FirstUniqueSafetyColor == TapeColor || FirstUniqueSafetyColor == Color.Transparent)
            FirstUniqueSafetyColor = null;

        if (SecondUniqueSafetyColor == TapeColor || SecondUniqueSafetyColor == Color.Transparent)
            SecondUniqueSafetyColor = null;
    }

    //Some are readonly so fudge them a bit to we can always pass in a value and assume the UI will display selections
    private void AdjustUIColorsForBuilder()
    {
        // After this method runs, whenever any safety color exists it is in
        // FirstUniqueSafetyColor; a lone first color needs no change.
        if (FirstUniqueSafetyColor != null && SecondUniqueSafetyColor == null)
            return; //Nothing to do

        if (FirstUniqueSafetyColor == null && SecondUniqueSafetyColor != null)
        {
            // A lone second color moves to the first slot, so it is drawn as a single band.
            FirstUniqueSafetyColor = SecondUniqueSafetyColor;
            SecondUniqueSafetyColor = null;
        }

        else if (FirstUniqueSafetyColor != null && SecondUniqueSafetyColor != null)
        {
            // Two equal colors collapse into one, so a single band is drawn instead of three bands
            // of the same color.
            if (FirstUniqueSafetyColor == SecondUniqueSafetyColor)
            {
                SecondUniqueSafetyColor = null;
            }

            else //swap the two so you're selected in the UI
            {
                // Two different colors swap places: the center band (first) gets what was the
                // second color, and the flanking stripes get what was the first.
                Color temp = FirstUniqueSafetyColor.Value;
                FirstUniqueSafetyColor = SecondUniqueSafetyColor;
                SecondUniqueSafetyColor = temp;
            }
        }
    }

    /// <summary>
    /// For example, a 1.5 safety width gives a 1.5 primary band for one color, or three 0.5 bands
    /// (one primary and two secondary) for two colors, so the total width stays the same.
    /// </summary>
    private void SetColorBandWidths(double safetyColorWidth)
    {
        if (FirstUniqueSafetyColor is null) //No Color Width
        {
            PrimaryColorCodeWidth = 0;
            SecondaryColorCodeWidth = 0;
        }

        else if (FirstUniqueSafetyColor is not null && SecondUniqueSafetyColor is null) //Single Band Color
        {
            PrimaryColorCodeWidth = safetyColorWidth;
            SecondaryColorCodeWidth = 0;
        }

        else //3 bands or higher
        {
            PrimaryColorCodeWidth = safetyColorWidth / 3;
            SecondaryColorCodeWidth = safetyColorWidth / 3;
        }
    }

    private double GetSafetyColorWidth()
    {
        // Widths 6 and 8 have fixed band widths; any other width uses 20 percent, so 10 gives 2.0.
        if (PipemarkerWidth == 6)
            return 1.25;

        if (PipemarkerWidth == 8)
            return 1.5;

        return PipemarkerWidth * .20;
    }
}
