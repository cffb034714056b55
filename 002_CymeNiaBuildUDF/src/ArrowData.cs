/*
 * An immutable set of seven measurements for drawing an arrow. The constructor sets them once, and
 * nothing can change them afterwards.
 */
namespace CymeNia.BuildUDF {
    public class ArrowData {
        public double ArrowSize { get; private set; }
        public double StemWidth { get; private set; }
        public double StemHeight { get; private set; }
        public double HeadWidth { get; private set; }
        public double HeadLength { get; private set; }
        public double LeftMargin { get; private set; }
        public double TopMargin { get; private set; }

        /// <summary>
        /// Watch the order here: headLength comes before headWidth, which is the reverse of how the
        /// properties are declared.
        /// </summary>
        public ArrowData(double arrowSize, double stemWidth, double stemHeight, double headLength, double headWidth,
            double leftMargin, double topMargin) {
            ArrowSize = arrowSize;
            StemWidth = stemWidth;
            StemHeight = stemHeight;
            HeadLength = headLength;
            HeadWidth = headWidth;
            LeftMargin = leftMargin;
            TopMargin = topMargin;
        }
    }
}
