using System.Collections.Generic;
using System.Drawing;
using PE.UDF.Enumerations;
using CymeNia.UDF;
using Region = CymeNia.UDF.Region;

namespace Pipemarkers.ClpStandard
{
    /// <summary>
    /// The pipemarker builder (builder pattern) for CLP standard pipemarkers.
    /// </summary>
    public abstract class PipemarkerBuilderStandard : PipemarkerBuilderBase
    {
        /// <summary>
        /// Determines the layout for the Label contents and builds the text entities
        /// </summary>
        /// <param name="region">The text entities holding container region.</param>
        /// <param name="boundingRect">Bounding rectangle for the entity boundaries.</param>
        /// <param name="textAlignment">text horizontal alignment</param>
        protected IEnumerable<RichTextEntity> GetTextEntities( Region region, RectangleF boundingRect,  TextAlignment textAlignment )
        {
            // The checks run in a fixed order and the first match wins, so the predicates below
            // need not be mutually exclusive; any combination none of them catches, including all
            // three lines empty, falls through to BuildAllLines.
            if ( FirstLineOnly )
            {
               return new[] { BuildFirstSingleLine( boundingRect, region,  textAlignment) };
            }
            else if ( SecondLineOnly )
            {
               return new[] { BuildSecondLineOnly( boundingRect, region,  textAlignment) };
            }
            else if ( ThirdLineOnly )
            {
                return new[] { BuildThirdLineOnly( boundingRect, region,  textAlignment) };
            }
            else if ( FirstAndSecondLinesOnly )
            {
                return BuildFirstAndSecondLinesOnly( boundingRect, region,  textAlignment);
            }
            else if ( SecondLineAndThirdLinesOnly )
            {
                // SecondLineAndThirdLinesOnly is also true when the first and third lines are set
                // without the second, so this branch covers either legend line paired with the
                // supplemental line.
                return BuildSecondAndThirdLinesOnly( boundingRect, region, textAlignment);
            }
            else return BuildAllLines( boundingRect, region,  textAlignment);
        }

        /// <summary>
        /// Builds all lines. ( 1st, 2nd, 3rd ).
        /// </summary>
        /// <param name="boundingRect">The bounding rect.</param>
        /// <param name="region">The region.</param>
        /// <param name="textAlignment">Alignment of the text.</param>
        protected IEnumerable<RichTextEntity> BuildAllLines( RectangleF boundingRect, Region region,  TextAlignment textAlignment )
        {
            // Each factor scales TextHeight for one line: first, second, supplemental. With
            // TextHeight 10 the sizes are 4.6, 2.3 and 2.3, so the first line gets twice the
            // height of each other line.
            double[] arrayCorection = { .46, .23, .23 };
            var richTextEntities= BuildAndLayoutThreeLines( region, boundingRect, arrayCorection, textAlignment );
            return richTextEntities;
        }

        /// <summary>
        /// Builds and lays out the first, second and supplemental data lines.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="boundingRect">The bounding rect.</param>
        /// <param name="corection">The corection.</param>
        /// <param name="textAlignment">Alignment of the text.</param>
        protected IEnumerable<RichTextEntity> BuildAndLayoutThreeLines( Region region, RectangleF boundingRect, double[] corection, TextAlignment textAlignment )
        {
            var entities = new List<RichTextEntity>();
            // Entities are added in display order (first legend, second legend, supplemental), and
            // callers may rely on that order when laying out the list.
            entities.Add( MakeTextEntity( CreateRichTextEntity( region, boundingRect ), FirstLegendLine,
                                          PipemarkerNamingConvention.FirstLegendLine, ( TextHeight * corection[0] ), true, textAlignment ) );
            entities.Add( MakeTextEntity( CreateRichTextEntity( region, boundingRect ), SecondLegendLine,
                                          PipemarkerNamingConvention.SecondLegendLine, ( TextHeight * corection[1] ), true, textAlignment ) );
            // The supplemental line passes false where both legend lines pass true, so it is
            // always built with the other setting of that flag.
            entities.Add( MakeTextEntity( CreateRichTextEntity( region, boundingRect ), SupplementalDataLine,
                                          PipemarkerNamingConvention.SupplementalDataLine, ( TextHeight * corection[2] ), false, textAlignment ) );
            return entities;
        }

        /// <summary>
        /// Builds the second and third lines only
        /// </summary>
        /// <param name="boundingRect">The bounding rect.</param>
        /// <param name="region">The region.</param>
        /// <param name="textAlignment">Alignment of the text.</param>
        protected IEnumerable<RichTextEntity> BuildSecondAndThirdLinesOnly( RectangleF boundingRect, Region region,   TextAlignment textAlignment )
        {
            // Only index 0 or 1 is used for the legend line, together with index 2 for the
            // supplemental line. With TextHeight 10 the legend line gets 5 or 2.5 and the
            // supplemental line 2.5.
            double[] arrayCorection = { .5, .25, .25 };
            var richTextEntities=BuildAndLayoutFirstOrSecondAndSupplementalLine(boundingRect, region, arrayCorection, textAlignment);
            return richTextEntities;
        }
        /// <summary>
        /// Builds and the supplemental data line.
        /// </summary>
        /// <param name="boundingRect">The bounding rect.</param>
        /// <param name="region">The region.</param>
        /// <param name="corection">The corection.</param>
        /// <param name="textAlignment">Alignment of the text.</param>
        protected IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine( RectangleF boundingRect, Region region, double[] corection, TextAlignment textAlignment )
        {
            var entities = new List<RichTextEntity>();
            // When the first legend line is empty, the second legend line takes its place and is
            // sized with the second factor, not the first.
            entities.Add( !string.IsNullOrEmpty(FirstLegendLine)
                              ? MakeTextEntity( CreateRichTextEntity( region,  boundingRect ), FirstLegendLine,
                                               PipemarkerNamingConvention.FirstLegendLine, ( TextHeight * corection[0] ), true, textAlignment )
                              : MakeTextEntity( CreateRichTextEntity( region, boundingRect ), SecondLegendLine,
                                                PipemarkerNamingConvention.SecondLegendLine, ( TextHeight * corection[1] ), true, textAlignment ) );

            entities.Add( MakeTextEntity( CreateRichTextEntity( region,  boundingRect ), SupplementalDataLine,
                                          PipemarkerNamingConvention.SupplementalDataLine, ( TextHeight * corection[2] ), false, textAlignment ) );
            return entities;
        }

        /// <summary>
        /// Builds the supplemental line only.
        /// </summary>
        /// <param name="boundingRect">The bounding rect.</param>
        /// <param name="region">The region.</param>
        /// <param name="textAlignment">Alignment of the text.</param>
        protected RichTextEntity BuildThirdLineOnly( RectangleF boundingRect, Region region,  TextAlignment textAlignment )
        {
            // Only the first factor (.25) is read by BuildAndLayoutSupplementalSingleLine; the
            // second value is never used.
            double[] arrayCorection = { .25, .75 };
            var richTextEntities=  BuildAndLayoutSupplementalSingleLine( region, boundingRect, arrayCorection, textAlignment );
            return richTextEntities;
        }

        /// <summary>
        /// Builds the second line only.
        /// </summary>
        /// <param name="boundingRect">The bounding rect.</param>
        /// <param name="region">The region.</param>
        /// <param name="textAlignment">Alignment of the text.</param>
        protected RichTextEntity BuildSecondLineOnly( RectangleF boundingRect, Region region, TextAlignment textAlignment)
        {
            // The lone second line is sized at a quarter of TextHeight, so TextHeight 10 gives
            // 2.5.
            var richTextEntities = BuildAndLayoutSecondSingleLine( region, boundingRect, .25,textAlignment );
            return richTextEntities;
        }
        /// <summary>
        /// Builds and the single line in the center.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="boundingRect">The bounding rect.</param>
        /// <param name="correction">The correction.</param>
        /// <param name="textAlignment">Alignment of the text.</param>
        protected RichTextEntity BuildAndLayoutSupplementalSingleLine( Region region, RectangleF boundingRect, double[] correction, TextAlignment textAlignment )
        {
            return MakeTextEntity(CreateRichTextEntity(region, boundingRect), SupplementalDataLine, PipemarkerNamingConvention.SupplementalDataLine, (TextHeight * correction[0]), false, textAlignment);
        }

        /// <summary>
        /// Builds the first and second lines only.
        /// </summary>
        /// <param name="boundingRect">The bounding rect.</param>
        /// <param name="region">The region.</param>
        /// <param name="textAlignment">Alignment of the text.</param>
        protected IEnumerable<RichTextEntity> BuildFirstAndSecondLinesOnly( RectangleF boundingRect, Region region, TextAlignment textAlignment )
        {
            // With TextHeight 10 the first line gets 6.6 and the second 2.2, roughly a
            // three-to-one ratio.
            double[] arrayCorection = { .66, .22 };
            var entites = new List<RichTextEntity>();  
            entites.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), FirstLegendLine, PipemarkerNamingConvention.FirstLegendLine, (TextHeight * arrayCorection[0]), true, textAlignment));
            entites.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), SecondLegendLine, PipemarkerNamingConvention.SecondLegendLine, (TextHeight * arrayCorection[1]), true, textAlignment));
            return entites;
        }

        /// <summary>
        /// Builds and the second single line in the center.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="boundingRect">The bounding rect.</param>
        /// <param name="correction">The correction.</param>
        /// <param name="textAlignment">Alignment of the text.</param>
        protected RichTextEntity BuildAndLayoutSecondSingleLine( Region region, RectangleF boundingRect, double correction, TextAlignment textAlignment  ) {
            return MakeTextEntity( CreateRichTextEntity( region, boundingRect ), SecondLegendLine,
                                   PipemarkerNamingConvention.SecondLegendLine, ( TextHeight * correction ), true, textAlignment);
        }

        /// <summary>
        /// Builds the first line only.
        /// </summary>
        /// <param name="boundingRect">The bounding rect.</param>
        /// <param name="region">The region.</param>
        /// <param name="textAlignment">Alignment of the text.</param>
        private RichTextEntity BuildFirstSingleLine( RectangleF boundingRect, Region region, TextAlignment textAlignment )
        {
                // This is the only path that uses the full, unscaled TextHeight, and it passes
                // false where the other legend lines pass true.
                return MakeTextEntity(CreateRichTextEntity(region, boundingRect), FirstLegendLine, 
                            PipemarkerNamingConvention.FirstLegendLine, TextHeight, false, textAlignment);   
        }

        /// <summary>
        /// Gets a value indicating whether [first line only].
        /// </summary>
        public bool FirstLineOnly
        {
            get
            {
                bool isFirstLine = !( string.IsNullOrEmpty( FirstLegendLine ) );
                // Under the EuropeanHSID standard the second legend line counts as absent even
                // when it has text. The same rule is repeated in every predicate below, so change
                // them together.
                var hasSecondLineData = !( string.IsNullOrEmpty( SecondLegendLine ) ) && ( PipemarkerStandard.EuropeanHSID != PipemarkerLayoutStandard );
                var hasThirdLine = !( string.IsNullOrEmpty( SupplementalDataLine ) );
                return isFirstLine && !hasSecondLineData && !hasThirdLine;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [second line only].
        /// </summary>
        public bool SecondLineOnly
        {
            get
            {
                var hasFirstLine = !( string.IsNullOrEmpty( FirstLegendLine ) );
                var isSecondLine = !( string.IsNullOrEmpty( SecondLegendLine ) ) && ( PipemarkerStandard.EuropeanHSID != PipemarkerLayoutStandard );
                var hasThirdLine = !( string.IsNullOrEmpty( SupplementalDataLine ) );
                return !hasFirstLine && isSecondLine && !hasThirdLine;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [second line and third lines only].
        /// </summary>
        public bool SecondLineAndThirdLinesOnly
        {
            get
            {
                var hasFirstLine = !( string.IsNullOrEmpty( FirstLegendLine ) );
                var hasSecondLegendLine = !( string.IsNullOrEmpty( SecondLegendLine ) ) && ( PipemarkerStandard.EuropeanHSID != PipemarkerLayoutStandard );
                var hasThirdLine = !( string.IsNullOrEmpty( SupplementalDataLine ) );
                var hasAllLines = hasFirstLine & hasSecondLegendLine & hasThirdLine;
                // The non-short-circuit & and | still give the plain boolean result. This excludes
                // the case where all three lines are present, which is left to BuildAllLines.
                return ( hasFirstLine | hasSecondLegendLine ) & hasThirdLine && !hasAllLines;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [supplemental line only].
        /// </summary>
        public bool ThirdLineOnly
        {
            get
            {
                var hasFirstLine = !( string.IsNullOrEmpty( FirstLegendLine ) );
                var hasSecondLegendLine = !( string.IsNullOrEmpty( SecondLegendLine ) ) && ( PipemarkerStandard.EuropeanHSID != PipemarkerLayoutStandard );
                var hasThirdLine = !( string.IsNullOrEmpty( SupplementalDataLine ) );
                // Returns true whenever only the supplemental line has content, whatever the
                // standard; under EuropeanHSID this also holds when the second legend line has
                // text.
                return ( hasFirstLine == false && hasSecondLegendLine == false ) && hasThirdLine;
            }

        }

        /// <summary>
        /// Gets a value indicating whether [first and second lines only].
        /// </summary>
        public bool FirstAndSecondLinesOnly
        {
            get
            {
                var hasFirstLine = !( string.IsNullOrEmpty( FirstLegendLine ) );
                var hasSecondLegendLine = !( string.IsNullOrEmpty( SecondLegendLine ) ) && ( PipemarkerStandard.EuropeanHSID != PipemarkerLayoutStandard );
                var hasThirdLine = !( string.IsNullOrEmpty( SupplementalDataLine ) );
                return hasFirstLine & hasSecondLegendLine && !hasThirdLine;
            }
        }
    }
}
