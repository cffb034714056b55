/*
 * Builds the US rollform layout as a column of framed images that alternate in orientation.
 * GetFrameBounding gives the first frame's rectangle: it is inset by BigMargin from both side
 * edges and sits below an arrow head plus two small margins. BuildRollformImage walks that
 * rectangle through ArrowFrameCount steps. Even-index frames are upright. Odd-index frames are
 * turned 180 degrees and mirrored across the center line. The two properties tag the builder as
 * the US standard and the rollform type.
 */
using CymeNia.UDF;
using System.Drawing;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;

namespace Pipemarkers.ClpRollform
{
    /// <summary>
    /// Pipemarker builder for US ribbon clp-rollform layout
    /// </summary>
    public class PipemarkerBuilderUsRollform : PipemarkerBuilderRollform
    {


        /// <summary>
        /// Gets the boundaries of pipemarker (normal and reflected arrow pairs)
        /// </summary>
        /// <returns></returns>
        protected override RectangleF GetFrameBounding()
        {
            return new RectangleF((float)RollformLayoutDimensions.BigMargin,
            (float)(RollformLayoutDimensions.ArrowHeadWidth + RollformLayoutDimensions.SmallMargin * 2),
            (float)(PipemarkerWidth - (RollformLayoutDimensions.BigMargin * 2)),
            (float)RollformLayoutDimensions.FrameHeight);
        }

        protected override void BuildRollformImage(Region region, RectangleF boundRect, string imagePath)
        {
            // The border thickness scales with the pipemarker width, so wider markers get
            // proportionally heavier frames.
            double thickness = PipemarkerWidth * BorderThicknessRatio;

            // Keeps the first frame's left edge so that the X position can return there after each
            // pair.
            var quoteLeft = boundRect.X;

            for (int i = 0; i < RollformLayoutDimensions.ArrowFrameCount; i++)
            {
                // An odd index marks the second, reflected frame of a pair.
                var isMiddleFrame = i % 2 == 1;
                var region1Arrow = region.CreatePolyLineOrImage(boundRect, imagePath, true, RibbonColor, TapeColor, true, true);
                region1Arrow.CanSelect = false;
                region1Arrow.Rotation = isMiddleFrame ? 180 : 0;
                region1Arrow.AddEntityToRegion(region);

                // The border is drawn around boundRect grown by ExpandCentered by half the
                // thickness.
                BuildRect(region, boundRect.ExpandCentered(thickness / 2), thickness,
                          PipemarkerNamingConvention.Frame, RibbonColor);
                if (isMiddleFrame)
                {
                    // After the reflected frame, the next pair starts ImagePairDistance lower,
                    // back at the original left edge.
                    boundRect.Y += (float)RollformLayoutDimensions.ImagePairDistance;
                    boundRect.X = (float)quoteLeft;
                }
                else
                {
                    // After an upright frame, the reflected one is placed ImageReflectionDistance
                    // lower.
                    boundRect.Y += (float)RollformLayoutDimensions.ImageReflectionDistance;
                    // Mirrors the rectangle across the vertical center. For example, with a width
                    // of 100, X of 10 and a rectangle width of 60, the new X is 100 - 70 = 30.
                    boundRect.X = (float)(PipemarkerWidth - (boundRect.X + boundRect.Width));
                }
            }
        }

        public override PipemarkerStandard PipemarkerLayoutStandard
        {
            get
            {
                return PipemarkerStandard.US;
            }
        }

        public override PipemarkerType PipemarkerType
        {
            get
            {
                return PipemarkerType.Rollform;
            }
        }
    }
}
