/*
 * Computes a marker's layout dimensions once, in the constructor, scaling most of them by the
 * marker width relative to a 0.3 base width. Later fields build on earlier ones: image size comes
 * from arrow height less frame padding, and the image border offset sums margins and arrow width.
 */
namespace Pipemarkers.UkPipemarker
{
    public struct StandardUKPipemarkerLayout
    {
        public readonly double ArrowHeight;
        public readonly double ArrowWidth;
        public readonly double LeftMargin;
        public readonly double TopMargin;
        public readonly double PrinterTopMargin;
        public readonly double PrinterSideMargin;
        public readonly double LineThickness;
        public readonly double MarginArrowFrame;
        public readonly double ImageWidth;
        public readonly double ImageHeight;
        public readonly double PaddingFrame;

        public readonly double MarginImages;

        public readonly double PrimaryColorCodeWidth;
        public readonly double SecondaryColorCodeWidth;
        public readonly double MarginBorderImage;
        private const double ARROW_MARGIN = 0.150000;
        public StandardUKPipemarkerLayout(
            double pipemarkerWidth,
            bool includeLeftArrow,
            bool includeRightArrow,
            double safetyColorLength
        )
        {
            // constant vars
            const double SMALLEST_PIPEMARKER_WIDTH = 0.300000;
            // A width of 0.6 gives 2, which doubles line thickness, frame padding and the arrow
            // frame margin.
            var REFERENCE_WIDTH = pipemarkerWidth / SMALLEST_PIPEMARKER_WIDTH;
            var IS_ARROW_MARKER = includeLeftArrow || includeRightArrow;
            // Arrow Dimension
            if (IS_ARROW_MARKER)
            {
                ArrowHeight = pipemarkerWidth * 0.80;
                ArrowWidth = ArrowHeight * 1.25;
                MarginArrowFrame = 0.030000 * REFERENCE_WIDTH;
            }
            else
            {
                // The height is still set without arrows because the image size derives from it;
                // only the arrow width drops to zero.
                ArrowHeight = pipemarkerWidth * 0.80;
                ArrowWidth = 0.000000;  //No arrow

                MarginArrowFrame = 0.030000 * REFERENCE_WIDTH;

            }
            //Other global variables
            LineThickness = 0.015000 * REFERENCE_WIDTH;
            TopMargin = pipemarkerWidth * 0.05;
            LeftMargin = ARROW_MARGIN;
            PrinterTopMargin = 0.075000;
            PrinterSideMargin = 0.05;
            MarginImages = pipemarkerWidth * 0.2;

            PaddingFrame = 0.05 * REFERENCE_WIDTH;

            // For width 0.3, the arrow height is 0.24 and the padding is 0.05, so the image side
            // is (0.24 - 0.05) * 0.75 = 0.1425.
            ImageHeight = (ArrowHeight - PaddingFrame) * 0.75;
            ImageWidth = (ArrowHeight - PaddingFrame) * 0.75;

            // The image border starts after the left margin, the arrow, its frame margin and the
            // padding.
            MarginBorderImage = LeftMargin + ArrowWidth + MarginArrowFrame + PaddingFrame;

            // Each of the two colour codes takes one third of the safety colour length.
            PrimaryColorCodeWidth = safetyColorLength / 3;
            SecondaryColorCodeWidth = safetyColorLength / 3;
        }
    }
}
