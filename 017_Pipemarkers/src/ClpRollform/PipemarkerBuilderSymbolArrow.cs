/*
 * Lays out the symbol-and-arrow tape. Build fills the region with the tape color and then picks a
 * path from SelectedGraphicsType. For Arrow it stacks ribbon-colored arrow entities down the
 * region. For Image it hands off to the subclass's BuildSymbolArrowTapeImage. Any other graphics
 * type leaves only the painted background.
 */
using CymeNia.BuildUDF;
using CymeNia.UDF;
using System.Drawing;
using CymeNia.Common.ExtensionMethods;

namespace Pipemarkers.ClpRollform
{
    /// <summary>
    /// Base class for pipemarkers with symbol and arrow tape
    /// </summary>
    public abstract class PipemarkerBuilderSymbolArrow : PipemarkerBuilderBase
    {
        protected abstract void BuildSymbolArrowTapeImage(Region region);

        public override void Build(Region region)
        {
            region.BackColor = this.TapeColor;
            switch (SelectedGraphicsType)
            {
                case SymbolArrowTapeGraphicsType.Arrow:
                    {
                        BuildSymbolArrowTapeArrow(region);
                        break;
                    }

                case SymbolArrowTapeGraphicsType.Image:
                    {
                        BuildSymbolArrowTapeImage(region);
                        break;
                    }
            }
        }

        protected virtual void BuildSymbolArrowTapeArrow(Region region)
        {
            // All arrow sizes come from PipemarkerWidth. For example, a width of 90 gives a margin
            // of 10, an arrow width of 70, a head of 46.67, a tail of 7.78 and a fillet radius of
            // 23.33.
            double pairMargin = PipemarkerWidth / 9;
            double width = PipemarkerWidth - 2 * pairMargin;
            double headWidth = width * 2 / 3;
            double tailWidth = width / 9;
            double filletRadius = width / 3;

            // All arrows share this one data object, but each gets its own entity from
            // CreateArrowEntity.
            ArrowData singlePairArrowData = new ArrowData(width, tailWidth, headWidth, filletRadius, tailWidth, 0, 0);
            double arrowLocation = pairMargin;
            double localY = pairMargin;
            // The do-while always places at least one arrow, even when SymbolClpRollformLength is
            // shorter than one step. The X position stays fixed. Each step moves down by the
            // margin plus three tail widths (10 + 23.33 = 33.33 in the example). The loop stops
            // once the remaining length is less than one tail plus two margins.
            do
            {
                var arrowEntity = CreateArrowEntity(singlePairArrowData);
                arrowEntity.Position = new PointF((float)arrowLocation, (float)localY);
                arrowEntity.BackColor = this.RibbonColor;
                arrowEntity.ForeColor = this.RibbonColor;
                arrowEntity.ParentRegion = region;
                arrowEntity.CanSelect = false;
                arrowEntity.AddEntityToRegion(region);
                localY += pairMargin + tailWidth * 3;
            }
            while (SymbolClpRollformLength - localY >= tailWidth + 2 * pairMargin);
        }

    }
}
