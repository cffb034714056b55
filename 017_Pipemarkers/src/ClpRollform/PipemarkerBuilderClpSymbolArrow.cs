/*
 * Builds a CLP symbol-and-arrow tape made of two halves, each with an arrow and two image zones,
 * one of them rotated 180. If the tape is too short to leave image space beside the arrows, it
 * draws only the arrow tape. LayoutImageZone computes square image rectangles for 1 to 6 images,
 * then passes them through the base padding, reflection and offset helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PE.UDF.Enumerations;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;
using SizeF = System.Drawing.SizeF;

namespace Pipemarkers.ClpRollform;
public class PipemarkerBuilderClpSymbolArrow : PipemarkerBuilderSymbolArrow
{
    protected override void BuildSymbolArrowTapeImage(Region region)
    {
        double startXPosition;
        int numberOfImages;
        var arrowData = GetArrowData(PipemarkerWidth);
        var arrowWidth = 2 * arrowData.HeadWidth + arrowData.StemWidth;
        // Half the tape length minus three arrow widths, split into two zones; for example, length
        // 24 and arrow width 1 give (12 - 3)/2 = 4.5.
        var imageZoneVerticalSpace = (SymbolClpRollformLength / 2 - arrowWidth * 3) / 2;

        if (imageZoneVerticalSpace <= 0)
        {
            BuildSymbolArrowTapeArrow(region);
            return;
        }

        SizeF imagesRoom = new((float)PipemarkerWidth, (float)imageZoneVerticalSpace);
        numberOfImages = ImagePathCollection.Count;

        startXPosition = (PipemarkerWidth - arrowData.ArrowSize) / 2;

        _framesToBuild.Times(i =>
        {
            // The arrow's Y is length / i minus two arrow widths, and each zone's Y offset is half
            // the length times (i - 1).
            var arrowPosition = new PointF((float)startXPosition, (float)(SymbolClpRollformLength / i - arrowWidth * 2));
            MakeArrow(arrowData, arrowPosition, region);

            //Create the images in each zone
            (2).Times(imageSection =>
            {

                // Even sections are laid out reflected, and their images are rotated 180.
                var imagePositionRect = LayoutImageZone(imagesRoom, numberOfImages, 0, (SymbolClpRollformLength / 2) * (i - 1), imageSection % 2 == 0);

                for (var imagePath = 0; imagePath < ImagePathCollection.Count; imagePath++)
                {
                    var imageEntity = MakeCoreEntities.CreatePolyLineOrImage(region, imagePositionRect[imagePath], ImagePathCollection[imagePath], true, RibbonColor, TapeColor, true, true);
                    imageEntity.CanSelect = false;
                    imageEntity.Rotation = imageSection % 2 == 0 ? 180 : 0;
                    imageEntity.AddEntityToRegion(region);
                }
            });
        });
    }

    /// <summary>
    /// Number of tape halves built, each with one arrow and two image zones.
    /// </summary>
    private const int _framesToBuild = 2;
    private void MakeArrow(ArrowData arrowData, PointF position, Region region)
    {
        var arrow = CreateArrowEntity(arrowData);
        arrow.Position = position;
        arrow.BackColor = RibbonColor;
        arrow.ForeColor = RibbonColor;
        arrow.ParentRegion = region;
        arrow.CanSelect = false;
        arrow.AddEntityToRegion(region);
    }

    /// <summary>
    /// Example: width 8 gives arrow width 6.8, stem .25, head width .5 and head length 6.3.
    /// </summary>
    private static ArrowData GetArrowData(double pipemarkerWidth)
    {
        var width = pipemarkerWidth * .85;
        var stemLength = pipemarkerWidth / 32;
        var stemWidth = stemLength;
        var headWidth = stemLength * 2;
        var headLength = width - headWidth;

        return new(width, stemLength, headLength, headWidth, stemWidth, 0, 0);
    }

    /// <summary>
    /// Counts 1–2 stack centred squares, and 3 or 5 stagger two columns offset by half a size.
    /// Counts 4 or 6 form a two-column grid, and any other count throws
    /// ArgumentOutOfRangeException. Padding is 1/16 of the size, and reflection mirrors the
    /// rectangles within twice the zone height before the offset is applied.
    /// </summary>
    private IList<RectangleF> LayoutImageZone(SizeF room, int numberOfImages,
        double xOffset, double yOffset, bool isReflected)
    {
        IList<RectangleF> positionsRect = [];

        double imageSize = 0;
        PointF newPoint;

        for (var i = 0; i < numberOfImages; i++)
        {
            int indexCol = i % 2 == 0 ? 0 : 1;
            double xOffsetRect;
            switch (numberOfImages)
            {
                case 1:
                    imageSize = Math.Min(room.Width, room.Height);
                    xOffsetRect = (room.Width - imageSize) / 2;
                    newPoint = new PointF(0, 0);
                    break;
                case 2:
                    imageSize = Math.Min(room.Width, room.Height / numberOfImages);
                    xOffsetRect = (room.Width - imageSize) / 2;
                    newPoint = new PointF(0, (float)(imageSize * i));
                    break;
                case 3 or 5:
                    // Integer division gives the row count: 3 images make 2 rows and 5 images make
                    // 3.
                    imageSize = Math.Min(2 * room.Width / 3, room.Height / ((numberOfImages + 1) / 2));
                    xOffsetRect = (room.Width - 3 * imageSize / 2) / 2;
                    newPoint = new PointF((float)(imageSize / 2 * (indexCol)), (float)(imageSize * i / 2));
                    break;
                case 4 or 6:
                    imageSize = Math.Min(room.Width / 2, room.Height / (numberOfImages / 2));
                    xOffsetRect = (room.Width - (2 * imageSize)) / 2;
                    newPoint = new PointF((float)(imageSize * (indexCol)), (float)(imageSize * (i / 2)));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("numberOfImages", "Number of images should be greater than 0 and less than 7");
            }

            newPoint.X += (float)xOffsetRect;
            positionsRect.Add(new RectangleF(newPoint, new SizeF((float)imageSize, (float)imageSize)));
        }

        positionsRect = ApplyPadding(positionsRect, imageSize / 16).ToList();

        if (isReflected)
            positionsRect = ReflectPosition(positionsRect, new SizeF(room.Width, 2 * room.Height)).ToList();
        positionsRect = ApplyOffset(positionsRect, xOffset, yOffset).ToList();
        return positionsRect;
    }

    public override PipemarkerStandard PipemarkerLayoutStandard => PipemarkerStandard.EuropeanCLP;
    public override PipemarkerType PipemarkerType => PipemarkerType.SymbolAndArrowTape;
}
