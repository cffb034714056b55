using System.Drawing;
using CymeNia.UDF;
using Region = CymeNia.UDF.Region;

namespace Pipemarkers.UkPipemarker;

public abstract class PipemarkerBuilderWraparoundBase : PipemarkerBuilderBase
{
    /// <summary>
    /// Fraction of the image width by which alternate images shift sideways in the staggered
    /// layout.
    /// </summary>
    protected const double ImageXOffsetPercent = 0.54;
    protected const double ImageMargin = .1;
    protected const string FRAME_NAME = "RollformBackgroundFrame";
    /// <summary>
    /// Overlap added to colour rectangles so bands of adjacent frames join without a gap.
    /// </summary>
    protected const double ColorStripeHeightAdjustment = .01; //Need to have the safety color bars overlap the bars below it by about 2 characters in excel, slightly more than 1 character

    protected abstract void BuildRollformFrames(Region region);
    protected abstract RectangleF BuildSafetyColors(Region region);

    // Default, override if needed for specific use cases
    protected virtual void BuildRollformText(Region region, RectangleF availableSpace)
    {
        
    }

    // Default, override if needed for specific use cases
    protected virtual void BuildRollformArrow(Region region, RectangleF availableSpace)
    {
        
    }

    // Default, override if needed for specific use cases
    protected virtual void BuildRollformImages(Region region, RectangleF availableSpace)
    {
        
    }

    /// <summary>
    /// The arrow outline is transparent, so only ArrowFillColor shows.
    /// </summary>
    protected Color ArrowStrokeColor => Color.Transparent;
}
