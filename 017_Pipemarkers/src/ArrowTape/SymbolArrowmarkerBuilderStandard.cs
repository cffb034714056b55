/*
 * Turns the legend lines into positioned rich-text entities for an arrow marker. GetTextEntities
 * picks one layout case from which of the three lines are non-empty and dispatches to a virtual
 * BuildAndLayout method. The virtual forms return empty results here; a subclass overrides them
 * and forwards to the overloads that take correction arrays. Each correction entry scales
 * TextHeight into that line's font size. Each line's vertical position comes from a lambda that
 * receives the built entity, so it can use the entity's measured Height. X is always left at 0, so
 * horizontal placement is left to the caller.
 */
namespace Pipemarkers.ArrowTape;

using CymeNia.UDF;
using System.Drawing;

public abstract class SymbolArrowmarkerBuilderStandard : SymbolArrowmarkerBuilderBase
{
    /// <summary>
    /// Returns up to 3 legend lines,
    /// FirstLegendLine, SecondLegendLine or SupplementalDataLine
    /// </summary>
    protected List<RichTextEntity> GetTextEntities(System.Drawing.RectangleF boundingRect, Region region)
    {
        // A line counts as present only when non-empty; the second legend line is ignored entirely
        // under the EuropeanHSID layout standard.
        var hasFirstLeg = !string.IsNullOrEmpty(FirstLegendLine);
        var hasSecondLeg = !string.IsNullOrEmpty(SecondLegendLine) && SymbolArrowmarkerStandard.EuropeanHSID != SymbolArrowmarkerLayoutStandard;
        var hasSuppLeg = !string.IsNullOrEmpty(SupplementalDataLine);
        var hasThreeLines = hasFirstLeg && hasSecondLeg && hasSuppLeg;

        var entities = new List<RichTextEntity>();

        // The six conditions are mutually exclusive, so at most one layout runs; with no lines
        // present the list comes back empty.
        if (hasFirstLeg && !hasSecondLeg && !hasSuppLeg)
            entities.Add(BuildAndLayoutFirstSingleLine(boundingRect, region));
        if (!hasFirstLeg && hasSecondLeg && !hasSuppLeg)
            entities.Add(BuildAndLayoutSecondSingleLine(boundingRect, region));
        if (!hasFirstLeg && !hasSecondLeg && hasSuppLeg)
            entities.Add(BuildAndLayoutSupplementalSingleLine(boundingRect, region));
        if (hasFirstLeg && hasSecondLeg && !hasSuppLeg)
            entities.AddRange(BuildAndLayoutFirstAndSecondLineOnly(boundingRect, region));
        // Covers first+supplemental and second+supplemental; the !hasThreeLines guard keeps the
        // all-three case from also landing here.
        if ((hasFirstLeg || hasSecondLeg) && hasSuppLeg && !hasThreeLines)
            entities.AddRange(BuildAndLayoutFirstOrSecondAndSupplementalLine(boundingRect, region));
        if (hasThreeLines)
            entities.AddRange(BuildAndLayoutThreeLines(boundingRect, region));

        return entities;
    }

    protected virtual IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(System.Drawing.RectangleF boundingRect, Region region)
    {
        return new List<RichTextEntity>();
    }

    /// <summary>
    /// Stacks three lines as one vertically centred block. The block height is estimated from the
    /// first line's height times sum/corection[0], since font sizes follow the correction ratios.
    /// Example with {0.375, 0.375, 0.25}: a first line of height 0.375 gives a block of 1.0, so in
    /// a 2-high rect it starts 0.5 below boundingRect.Y.
    /// </summary>
    protected IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(Region region, System.Drawing.RectangleF boundingRect, double[] corection)
    {
        #region implementation
        var entities = new List<RichTextEntity>();

        entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), FirstLegendLine, SymbolArrowmarkerNamingConvention.FirstLegendLine, TextHeight * corection[0],
           entity => new PointF(Convert.ToSingle(0), Convert.ToSingle(boundingRect.Y + ((boundingRect.Height - entity.Height * corection.Sum() / corection[0]) / 2))), isFontBold: true));

        // Positions read entities.First(), so the first line must already be in the list;
        // reordering these Add calls breaks the layout.
        entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), SecondLegendLine, SymbolArrowmarkerNamingConvention.SecondLegendLine, TextHeight * corection[1],
            e => new PointF(Convert.ToSingle(0), Convert.ToSingle(entities.First().Position.Y + entities.First().Height)), isFontBold: true));

        // The Y offset is the sum of heights of the lines already in the list, placing this line
        // directly under the second.
        entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), SupplementalDataLine, SymbolArrowmarkerNamingConvention.SupplementalDataLine, TextHeight * corection[2],
            entity => new PointF(Convert.ToSingle(0), Convert.ToSingle(entities.First().Position.Y + entities.Sum(x => x.Height)))));
        #endregion

        return entities;
    }

    protected virtual IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(System.Drawing.RectangleF boundingRect, Region region)
    {
        return new List<RichTextEntity>();
    }

    /// <summary>
    /// Puts the first legend line at the top of the rect, or the second legend line at mid-height
    /// if the first is empty. The supplemental line is then centred in the space left below.
    /// Example: rect Y=0, H=2, first line height 0.8 → entityMargin 0.8, leftSpace 1.2; a 0.4-high
    /// supplemental line lands at 0.8 + 0.4 = 1.2.
    /// </summary>
    protected virtual IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(System.Drawing.RectangleF boundingRect, Region region, double[] corection)
    {
        #region implementation
        Func<RichTextEntity, double> firstLineVertAlign = entity => boundingRect.Y;
        Func<RichTextEntity, double> secondLineVertAlign = enity => boundingRect.Y + (boundingRect.Height / 2);

        var entities = new List<RichTextEntity>();

        entities.Add(!string.IsNullOrEmpty(FirstLegendLine) ?
            MakeTextEntity(CreateRichTextEntity(region, boundingRect), FirstLegendLine, SymbolArrowmarkerNamingConvention.FirstLegendLine, TextHeight * corection[0], entity => new PointF(Convert.ToSingle(0), Convert.ToSingle(firstLineVertAlign(entity))), isFontBold: true) :
            MakeTextEntity(CreateRichTextEntity(region, boundingRect), SecondLegendLine, SymbolArrowmarkerNamingConvention.SecondLegendLine, TextHeight * corection[1], entity => new PointF(Convert.ToSingle(0), Convert.ToSingle(secondLineVertAlign(entity))), isFontBold: true));

        var entityMargin = entities.First().Position.Y + entities.First().Height;
        var leftSpace = boundingRect.Y + boundingRect.Height - entityMargin;
        Func<RichTextEntity, double> suppLineVertAlign = (entity) => entityMargin + ((leftSpace - entity.Height) / 2);
        entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), SupplementalDataLine, SymbolArrowmarkerNamingConvention.SupplementalDataLine, TextHeight * corection[2],
            entity => new PointF(Convert.ToSingle(0), Convert.ToSingle(suppLineVertAlign(entity)))));
        #endregion

        return entities;
    }

    protected virtual IEnumerable<RichTextEntity> BuildAndLayoutFirstAndSecondLineOnly(System.Drawing.RectangleF boundingRect, Region region)
    {
        return new List<RichTextEntity>();
    }

    protected virtual RichTextEntity BuildAndLayoutSupplementalSingleLine(System.Drawing.RectangleF boundingRect, Region region)
    {
        return null;
    }

    protected RichTextEntity BuildAndLayoutSupplementalSingleLine(Region region, System.Drawing.RectangleF boundingRect, double[] correction)
    {
        #region implementation
        // correction[0] scales the font and correction[1] divides the free vertical space; a
        // divisor of 2 centres the line.
        return MakeTextEntity(CreateRichTextEntity(region, boundingRect), SupplementalDataLine, SymbolArrowmarkerNamingConvention.SupplementalDataLine, TextHeight * correction[0],
                entity => new PointF(Convert.ToSingle(0), Convert.ToSingle(boundingRect.Y + ((boundingRect.Height - entity.Height) / correction[1]))));
        #endregion
    }

    protected virtual RichTextEntity BuildAndLayoutSecondSingleLine(System.Drawing.RectangleF boundingRect, Region region)
    {
        return null;
    }

    protected RichTextEntity BuildAndLayoutSecondSingleLine(Region region, System.Drawing.RectangleF boundingRect, double correction)
    {
        #region implementation
        // Vertically centred and bold; correction scales TextHeight (1 keeps it full size).
        return MakeTextEntity(CreateRichTextEntity(region, boundingRect), SecondLegendLine, SymbolArrowmarkerNamingConvention.SecondLegendLine, TextHeight * correction,
                    entity => new PointF(Convert.ToSingle(0), Convert.ToSingle(boundingRect.Y + ((boundingRect.Height - entity.Height) / 2))), isFontBold: true);
        #endregion
    }

    private RichTextEntity BuildAndLayoutFirstSingleLine(System.Drawing.RectangleF boundingRect, Region region)
    {
        #region implementation 100%
        // Uses the full TextHeight with no scaling, centred vertically and not bold, unlike the
        // other legend layouts.
        return MakeTextEntity(CreateRichTextEntity(region, boundingRect), FirstLegendLine, SymbolArrowmarkerNamingConvention.FirstLegendLine, TextHeight,
                    entity => new PointF(Convert.ToSingle(0), Convert.ToSingle(boundingRect.Y + ((boundingRect.Height - entity.Height) / 2))));
        #endregion
    }
}
