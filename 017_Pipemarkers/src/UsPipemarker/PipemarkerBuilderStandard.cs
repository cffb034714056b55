/*
 * Chooses and lays out a pipe marker's legend text lines according to which of the first legend,
 * second legend and supplemental data strings are non-empty. GetTextEntities tests the three
 * strings and sends each combination to at most one layout method. Most layouts come as a pair: a
 * virtual hook taking (RectangleF, Region) that returns an empty list or null by default, and a
 * helper taking the region first plus correction factors. The factors scale TextHeight for each
 * line and drive its vertical placement, and subclasses override the hooks to pass their own
 * factors.
 */
using System.Collections.Generic;
using System.Drawing;
using System;
using System.Linq;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;

namespace Pipemarkers.UsPipemarker
{
    public abstract class PipemarkerBuilderStandard : PipemarkerBuilderBase
    {

        /// <summary>
        /// Each condition matches a distinct subset of non-empty lines, so at most one branch runs.
        /// When all three strings are null or empty, no branch matches and an empty list is
        /// returned. Single-line cases add one entity and the rest add a range.
        /// </summary>
        protected List<RichTextEntity> GetTextEntities(RectangleF boundingRect, Region region)
        {
            var isFirstLineExist = !string.IsNullOrEmpty(FirstLegendLine);
            var isSecondLineExist = !string.IsNullOrEmpty(SecondLegendLine);
            var isSupplementalLineExist = !string.IsNullOrEmpty(SupplementalDataLine);
            var isThreeLinesExist = isFirstLineExist && isSecondLineExist && isSupplementalLineExist;
            var legendTextEntities = new List<RichTextEntity>();

            if (isFirstLineExist && !isSecondLineExist && !isSupplementalLineExist)
            {
                legendTextEntities.Add(BuildAndLayoutFirstSingleLine(boundingRect, region));
            }

            if (!isFirstLineExist && isSecondLineExist && !isSupplementalLineExist)
            {
                legendTextEntities.Add(BuildAndLayoutSecondSingleLine(boundingRect, region));
            }

            if (!isFirstLineExist && !isSecondLineExist && isSupplementalLineExist)
            {
                legendTextEntities.Add(BuildAndLayoutSupplementalSingleLine(boundingRect, region));
            }

            if (isFirstLineExist && isSecondLineExist && !isSupplementalLineExist)
            {
                legendTextEntities.AddRange(BuildAndLayoutFirstAndSecondLineOnly(boundingRect, region));
            }

            if ((isFirstLineExist || isSecondLineExist) && isSupplementalLineExist && !isThreeLinesExist)
            {
                legendTextEntities.AddRange(BuildAndLayoutFirstOrSecondAndSupplementalLine(boundingRect, region));
            }

            if (isThreeLinesExist)
            {
                legendTextEntities.AddRange(BuildAndLayoutThreeLines(boundingRect, region));
            }

            return legendTextEntities;
        }

        protected virtual IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(RectangleF boundingRect, Region region)
        {
            return new List<RichTextEntity>();
        }

        protected IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(Region region, RectangleF boundingRect,
            double[] corection)
        {
            var entities = new List<RichTextEntity>();

            entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect),
                FirstLegendLine,
                PipemarkerNamingConvention.FirstLegendLine,
                TextHeight * corection[0],
                entity => new PointF(0,
                    (float)(boundingRect.Y + (boundingRect.Height - entity.Height * corection.Sum()/corection[0]) / 2)),
                true));

            // Starts at the bottom edge of the first line, so the first entity must already be in
            // the list with its position set when this lambda runs.
            entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect),
                SecondLegendLine,
                PipemarkerNamingConvention.SecondLegendLine,
                TextHeight * corection[1],
                e => new PointF(0,
                    (float)(entities.First().Position.Y + entities.First().Height)),
                true));

            // Offsets from the first line's top by the summed heights of the entities already in
            // the list, the lines above this one, so the supplemental line sits under the second.
            entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect),
                SupplementalDataLine,
                PipemarkerNamingConvention.SupplementalDataLine,
                TextHeight * corection[2],
                entity => new PointF(0,
                    (float)(entities.First().Position.Y + entities.Sum(x => x.Height))),
                false));

            return entities;
        }

        protected virtual IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(RectangleF boundingRect, Region region)
        {
            return new List<RichTextEntity>();
        }

        /// <summary>
        /// Pins the first legend line to the top of the box or, when that line is empty, starts the
        /// second legend line at the box's vertical midpoint. The supplemental line is then centred
        /// in the height left below it.
        /// </summary>
        protected virtual IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(RectangleF boundingRect, Region region, double[] corection)
        {
            Func<RichTextEntity, double> firstLineVertAlign = entity => boundingRect.Y;
            Func<RichTextEntity, double> secondLineVertAlign = enity => boundingRect.Y + boundingRect.Height / 2;

            var entities = new List<RichTextEntity>();

            entities.Add(!string.IsNullOrEmpty(FirstLegendLine) ?
                MakeTextEntity(CreateRichTextEntity(region, boundingRect), FirstLegendLine,
                    PipemarkerNamingConvention.FirstLegendLine, TextHeight *corection[0], entity => new PointF(0, (float)firstLineVertAlign(entity)), true) :
                MakeTextEntity(CreateRichTextEntity(region, boundingRect), SecondLegendLine,
                    PipemarkerNamingConvention.SecondLegendLine, TextHeight * corection[1],
                    entity => new PointF(0, (float)secondLineVertAlign(entity)), true));

            double entityMargin = entities.First().Position.Y + entities.First().Height;
            double leftSpace = boundingRect.Y + boundingRect.Height - entityMargin;
            Func<RichTextEntity, double> suppLineVertAlign = entity => entityMargin + (leftSpace - entity.Height) / 2;

            entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect),
                SupplementalDataLine, PipemarkerNamingConvention.SupplementalDataLine, TextHeight * corection[2],
                entity => new PointF(0, (float)suppLineVertAlign(entity)),
                false));

            return entities;
        }

        protected virtual IEnumerable<RichTextEntity> BuildAndLayoutFirstAndSecondLineOnly(RectangleF boundingRect, Region region)
        {
            return new List<RichTextEntity>();
        }

        protected virtual RichTextEntity BuildAndLayoutSupplementalSingleLine(RectangleF boundingRect, Region region)
        {
            return null;
        }

        /// <summary>
        /// correction[0] scales the text height and correction[1] divides the free vertical space,
        /// so a value of 2 centres the line and other values shift it up or down.
        /// </summary>
        protected RichTextEntity BuildAndLayoutSupplementalSingleLine(Region region, RectangleF boundingRect, double[] correction)
        {
            return MakeTextEntity(CreateRichTextEntity(region, boundingRect),
                SupplementalDataLine,
                PipemarkerNamingConvention.SupplementalDataLine,
                this.TextHeight * correction[0],
                entity => new PointF(0, (float)(boundingRect.Y + (boundingRect.Height - entity.Height) / correction[1])),
                false);
        }

        protected virtual RichTextEntity BuildAndLayoutSecondSingleLine(RectangleF boundingRect, Region region)
        {
            return null;
        }

        /// <summary>
        /// Centres the second legend line vertically in the box at TextHeight times the given
        /// factor.
        /// </summary>
        protected RichTextEntity BuildAndLayoutSecondSingleLine(Region region, RectangleF boundingRect, double correction)
        {
            return MakeTextEntity(CreateRichTextEntity(region, boundingRect),
                SecondLegendLine,
                PipemarkerNamingConvention.SecondLegendLine,
                this.TextHeight * correction,
                entity => new PointF(0, (float)(boundingRect.Y + (boundingRect.Height - entity.Height) / 2)),
                true);
        }

        /// <summary>
        /// Private and without a correction factor, so a lone first legend line always uses the
        /// full TextHeight and is centred vertically. It is the only combination subclasses cannot
        /// reshape.
        /// </summary>
        private RichTextEntity BuildAndLayoutFirstSingleLine(RectangleF boundingRect, Region region)
        {
            return MakeTextEntity(CreateRichTextEntity(region, boundingRect),
                FirstLegendLine,
                PipemarkerNamingConvention.FirstLegendLine,
                this.TextHeight,
                entity => new PointF(0, (float)(boundingRect.Y + (boundingRect.Height - entity.Height) / 2)),
                false);
        }
    }
}
