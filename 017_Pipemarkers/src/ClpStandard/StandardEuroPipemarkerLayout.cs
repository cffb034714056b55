using System.Drawing;
using PE.UDF;
using PE.UDF.Enumerations;
using CymeNia.UDF;

namespace Pipemarkers.ClpStandard
{
    // layout data for European applications
    public struct StandardEuroPipemarkerLayout
    {
       public readonly double ArrowHeight;
       public readonly double ArrowWidth;
       public readonly double LeftMargin;
       public readonly double TopMargin;
       public readonly double LineThickness;
       public readonly double MarginArrowFrame;
       public readonly double ImageWidth;
       public readonly double ImageHeight;
       public readonly double PaddingFrame;
       public readonly double MarginImages;
       public readonly double MarginBorderImage;

        #region Constants

        /// <summary>
        /// The left and right arrows margin to pipemarker frame
        /// </summary>
        const double ARROW_MARGIN = 0.25;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardEuroPipemarkerLayout"/> struct.
        /// </summary>
        /// <param name="pipemarkerWidth">Width of the pipemarker.</param>
        /// <param name="includeLeftArrow">if set to <c>true</c> [include left arrow].</param>
        /// <param name="includeRightArrow">if set to <c>true</c> [include right arrow].</param>
        public StandardEuroPipemarkerLayout( double pipemarkerWidth, PipemarkerStandard pipemarkerLayoutStandard, bool includeLeftArrow, bool includeRightArrow )
        {
            // Measures are scaled against a reference width of 0.3; for example, width 0.6 gives a
            // factor of 2, doubling each factor-based measure.
            double factor = pipemarkerWidth / 0.3;

            var includeArrow = (includeLeftArrow || includeRightArrow);
            if ( includeArrow )
            {
                //ArrowHeight is 90% rounded
                this.ArrowHeight = pipemarkerWidth*0.9;

                this.ArrowWidth = this.ArrowHeight * 1.25;

                MarginArrowFrame = 0.025 * factor; //thikness
            }
            else
            {
                // ArrowHeight is set even with no arrows because the image size below is derived
                // from it.
                this.ArrowHeight = pipemarkerWidth * 0.9;
                this.ArrowWidth = 0;
                MarginArrowFrame = 0.025 * factor; //thikness
            }

            LineThickness = 0.015 * factor; //thikness

            this.TopMargin = pipemarkerWidth * 0.05; // 5% lineStandardMeasurements weight

            this.LeftMargin = ARROW_MARGIN;

            MarginImages = pipemarkerWidth*0.2;
            PaddingFrame = 0.05 * factor;

            // Images are square apart from the HSID adjustment below. With width 0.3: ArrowHeight
            // is 0.27, PaddingFrame is 0.05 and each image side is 0.22.
            ImageHeight = ArrowHeight - PaddingFrame;
            ImageWidth = ArrowHeight - PaddingFrame;
            // The exact floating-point comparison means only a width of exactly 0.3 skips the 0.68
            // width reduction.
            if ( pipemarkerWidth != 0.3 && pipemarkerLayoutStandard == PipemarkerStandard.EuropeanHSID )
                ImageWidth = ImageWidth*0.68;//compensation for image blending in the frame
            // This is the horizontal offset from the label edge to the first image. With width 0.3
            // and arrows: 0.25 + 0.3375 + 0.025 + 0.05 = 0.6625.
            MarginBorderImage = LeftMargin + ArrowWidth + MarginArrowFrame + PaddingFrame;
        }
    }
}
