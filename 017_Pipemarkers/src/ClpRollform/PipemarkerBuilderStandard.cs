/*
 * Chooses and places stacked legend text for standard pipemarkers inside a bounding rectangle.
 * GetTextEntities picks exactly one layout method, based on which of the first, second and
 * supplemental lines are set. Derived builders override the parameterless virtual layouts, and the
 * protected overloads take per-line correction factors that scale TextHeight. Each layout places
 * its lines through a position callback passed to MakeTextEntity, and the callbacks of later lines
 * read the positions and heights of entities already in the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CymeNia.UDF;
using Region = CymeNia.UDF.Region;

#nullable disable
namespace Pipemarkers.ClpRollform
{
  public abstract class PipemarkerBuilderStandard : PipemarkerBuilderBase
  {
    protected List<RichTextEntity> GetTextEntities(
      RectangleF boundingRect,
      Region region)
    {
      bool hasFirstLine = !string.IsNullOrEmpty(this.FirstLegendLine);
      PipemarkerStandard pipemarkerLayoutStandard = this.PipemarkerLayoutStandard;
      // Under EuropeanHSID the second legend line counts as absent even when set.
      bool hasSecondLine = !string.IsNullOrEmpty(this.SecondLegendLine) && PipemarkerStandard.EuropeanHSID != pipemarkerLayoutStandard;
      bool hasSupplementalLine = !string.IsNullOrEmpty(this.SupplementalDataLine);
      bool hasAllThreeLines = hasFirstLine && hasSecondLine && hasSupplementalLine;
      List<RichTextEntity> richTextEntityList = new List<RichTextEntity>();
      // The six conditions are mutually exclusive and cover every non-empty combination; with no
      // line set, the list stays empty.
      if (hasFirstLine && !hasSecondLine && !hasSupplementalLine)
        richTextEntityList.Add(this.BuildAndLayoutFirstSingleLine(boundingRect, region));
      if (!hasFirstLine & hasSecondLine && !hasSupplementalLine)
        richTextEntityList.Add(this.BuildAndLayoutSecondSingleLine(boundingRect, region));
      if (!hasFirstLine && !hasSecondLine & hasSupplementalLine)
        richTextEntityList.Add(this.BuildAndLayoutSupplementalSingleLine(boundingRect, region));
      if (hasFirstLine & hasSecondLine && !hasSupplementalLine)
        richTextEntityList.AddRange(this.BuildAndLayoutFirstAndSecondLineOnly(boundingRect, region));
      if ((hasFirstLine | hasSecondLine) & hasSupplementalLine && !hasAllThreeLines)
        richTextEntityList.AddRange(this.BuildAndLayoutFirstOrSecondAndSupplementalLine(boundingRect, region));
      if (hasAllThreeLines)
        richTextEntityList.AddRange(this.BuildAndLayoutThreeLines(boundingRect, region));
      return richTextEntityList;
    }

    protected virtual IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(
      RectangleF boundingRect,
      Region region)
    {
      return new List<RichTextEntity>();
    }

    /// <summary>
    /// Centres the three-line stack vertically, estimating its total height as the first line's
    /// height times the sum of the corrections over the first correction. For example, corrections
    /// {1, 0.5, 0.5} and a first-line height of 0.6 give 1.2, so in a bound at Y 0 with height 2
    /// the first line sits at 0.4. The second line goes directly under the first and the
    /// supplemental line under both.
    /// </summary>
    protected IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(
      Region region,
      RectangleF boundingRect,
      double[] corection)
    {
      List<RichTextEntity> entities = new List<RichTextEntity>();
      entities.Add(PipemarkerBuilderBase.MakeTextEntity(PipemarkerBuilderBase.CreateRichTextEntity(region, boundingRect), this.FirstLegendLine, PipemarkerNamingConvention.FirstLegendLine, this.TextHeight * corection[0], entity => new PointF(0.0f, (float) (boundingRect.Y + (boundingRect.Height - entity.Height * corection.Sum() / corection[0]) / 2.0)), true));
      entities.Add(PipemarkerBuilderBase.MakeTextEntity(PipemarkerBuilderBase.CreateRichTextEntity(region, boundingRect), this.SecondLegendLine, PipemarkerNamingConvention.SecondLegendLine, this.TextHeight * corection[1], e => new PointF(0.0f, (float) (entities.First<RichTextEntity>().Position.Y + entities.First<RichTextEntity>().Height)), true));
      entities.Add(PipemarkerBuilderBase.MakeTextEntity(PipemarkerBuilderBase.CreateRichTextEntity(region, boundingRect), this.SupplementalDataLine, PipemarkerNamingConvention.SupplementalDataLine, this.TextHeight * corection[2], entity => new PointF(0.0f, (float) (entities.First<RichTextEntity>().Position.Y + entities.Sum<RichTextEntity>(x => x.Height))), false));
      return entities;
    }

    protected virtual IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(
      RectangleF boundingRect,
      Region region)
    {
      return new List<RichTextEntity>();
    }

    protected virtual IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(
      RectangleF boundingRect,
      Region region,
      double[] corection)
    {
      Func<RichTextEntity, double> firstLineVertAlign = entity => boundingRect.Y;
      Func<RichTextEntity, double> secondLineVertAlign = enity => boundingRect.Y + boundingRect.Height / 2f;
      List<RichTextEntity> entities = new List<RichTextEntity>();
      entities.Add(!string.IsNullOrEmpty(this.FirstLegendLine) ? PipemarkerBuilderBase.MakeTextEntity(PipemarkerBuilderBase.CreateRichTextEntity(region, boundingRect), this.FirstLegendLine, PipemarkerNamingConvention.FirstLegendLine, this.TextHeight * corection[0], entity => new PointF(0.0f, (float) firstLineVertAlign(entity)), true) : PipemarkerBuilderBase.MakeTextEntity(PipemarkerBuilderBase.CreateRichTextEntity(region, boundingRect), this.SecondLegendLine, PipemarkerNamingConvention.SecondLegendLine, this.TextHeight * corection[1], entity => new PointF(0.0f, (float) secondLineVertAlign(entity)), true));
      double entityMargin = entities.First<RichTextEntity>().Position.Y + entities.First<RichTextEntity>().Height;
      double leftSpace = boundingRect.Y + boundingRect.Height - entityMargin;
      Func<RichTextEntity, double> supplementalLineVertAlign = entity => entityMargin + (leftSpace - entity.Height) / 2.0;
      entities.Add(PipemarkerBuilderBase.MakeTextEntity(PipemarkerBuilderBase.CreateRichTextEntity(region, boundingRect), this.SupplementalDataLine, PipemarkerNamingConvention.SupplementalDataLine, this.TextHeight * corection[2], entity => new PointF(0.0f, (float) supplementalLineVertAlign(entity)), false));
      return entities;
    }

    protected virtual IEnumerable<RichTextEntity> BuildAndLayoutFirstAndSecondLineOnly(
      RectangleF boundingRect,
      Region region)
    {
      return new List<RichTextEntity>();
    }

    protected virtual RichTextEntity BuildAndLayoutSupplementalSingleLine(
      RectangleF boundingRect,
      Region region)
    {
      return null;
    }

    /// <summary>
    /// correction[0] scales the text height and correction[1] divides the free vertical space: 2.0
    /// centres the line, and larger values bring it closer to the bound's Y.
    /// </summary>
    protected RichTextEntity BuildAndLayoutSupplementalSingleLine(
      Region region,
      RectangleF boundingRect,
      double[] correction)
    {
      return PipemarkerBuilderBase.MakeTextEntity(PipemarkerBuilderBase.CreateRichTextEntity(region, boundingRect), this.SupplementalDataLine, PipemarkerNamingConvention.SupplementalDataLine, this.TextHeight * correction[0], entity => new PointF(0.0f, (float) (boundingRect.Y + (boundingRect.Height - entity.Height) / correction[1])), false);
    }

    protected virtual RichTextEntity BuildAndLayoutSecondSingleLine(
      RectangleF boundingRect,
      Region region)
    {
      return null;
    }

    /// <summary>
    /// Centres the second line vertically, with its text height scaled by the correction.
    /// </summary>
    protected RichTextEntity BuildAndLayoutSecondSingleLine(
      Region region,
      RectangleF boundingRect,
      double correction)
    {
      return PipemarkerBuilderBase.MakeTextEntity(PipemarkerBuilderBase.CreateRichTextEntity(region, boundingRect), this.SecondLegendLine, PipemarkerNamingConvention.SecondLegendLine, this.TextHeight * correction, entity => new PointF(0.0f, (float) (boundingRect.Y + (boundingRect.Height - entity.Height) / 2.0)), true);
    }

    /// <summary>
    /// Centres the first line vertically at the full TextHeight.
    /// </summary>
    private RichTextEntity BuildAndLayoutFirstSingleLine(
      RectangleF boundingRect,
      Region region)
    {
      return PipemarkerBuilderBase.MakeTextEntity(PipemarkerBuilderBase.CreateRichTextEntity(region, boundingRect), this.FirstLegendLine, PipemarkerNamingConvention.FirstLegendLine, this.TextHeight, entity => new PointF(0.0f, (float) (boundingRect.Y + (boundingRect.Height - entity.Height) / 2.0)), false);
    }
  }
}
