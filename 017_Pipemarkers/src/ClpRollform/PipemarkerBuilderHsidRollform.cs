/*
 * Variant of the US rollform that frames each image with a border and a title in every arrow
 * frame, alternating upright and rotated 180, and uses its own frame bounds.
 */
using PE.UDF.Enumerations;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using RectangleF = System.Drawing.RectangleF;

namespace Pipemarkers.ClpRollform;

public class PipemarkerBuilderHsidRollform : PipemarkerBuilderUsRollform
{
    /// <summary>
    /// Each frame gets a border around boundRect, a title below the image (or above it when
    /// reflected), the image and a border around the image. After an upright frame, the next
    /// position moves by the reflection distance with X mirrored across the marker; after a
    /// reflected frame, it moves by the pair distance back to the starting X.
    /// </summary>
    protected override void BuildRollformImage(Region region, RectangleF boundRect, string imagePath )
    {
        var borderSize = PipemarkerWidth * BorderThicknessRatio;
        var currentRect = boundRect.X;
        for (var i = 0; i < RollformLayoutDimensions.ArrowFrameCount; i++)
        {
            var isReflected = i % 2 == 1;
            BuildRect(region, boundRect.ExpandCentered(borderSize / 2), borderSize, PipemarkerNamingConvention.Frame,
                RibbonColor);

            var imageRect = BuildImageTitle(region, imagePath, boundRect,
                isReflected ? VerticalAlignment.Top : VerticalAlignment.Bottom, isReflected);

            var renderedImage = MakeCoreEntities.CreatePolyLineOrImage(region, imageRect, imagePath, true, RibbonColor,
                TapeColor, true, true);
            renderedImage.CanSelect = false;
            renderedImage.Rotation = isReflected ? 180 : 0;

            renderedImage.AddEntityToRegion(region);
            BuildRect(region, imageRect.ExpandCentered(borderSize / 2), borderSize, PipemarkerNamingConvention.Frame,
                RibbonColor);

            if (isReflected)
            {
                boundRect.Y += (float)RollformLayoutDimensions.ImagePairDistance;
                boundRect.X = (float)currentRect;
            }
            else
            {
                boundRect.Y += (float)RollformLayoutDimensions.ImageReflectionDistance;
                // The mirrored X is PipemarkerWidth minus the image's right edge; for example,
                // width 8 and an image spanning 1 to 3 give 5.
                boundRect.X = (float)(PipemarkerWidth - (imageRect.X + imageRect.Width));
            }
        }
    }

    /// <summary>
    /// Insets the frame by SmallMargin on both sides and starts it below the arrow head width plus
    /// two small margins.
    /// </summary>
    protected override RectangleF GetFrameBounding()
    {
        return new RectangleF((float)RollformLayoutDimensions.SmallMargin, (float)(RollformLayoutDimensions.ArrowHeadWidth + 2*RollformLayoutDimensions.SmallMargin),
            (float)(PipemarkerWidth - 2*RollformLayoutDimensions.SmallMargin),
            (float)(RollformLayoutDimensions.FrameHeight));
    }
}
