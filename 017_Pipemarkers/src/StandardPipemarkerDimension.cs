/*
 * Holds one standard pipemarker size row, keyed by a pipe diameter kept as text, with marker
 * length, width, media width and text height. The media widths feed the distinct tape width list
 * that PipemarkerColorNormStandard builds.
 */
namespace Pipemarkers
{
    public class StandardPipemarkerDimension
    {
        public string PipeDiameter { get; set; }
        public double PipemarkerLength { get; set; }        
        public double PipemarkerWidth { get; set; }
        public double PipemarkerMediaWidth { get; set; }
        public double TextHeight { get; set; }

        /// <summary>
        /// Parameter order is width, media width, length, text height, which differs from the
        /// property order, so positional calls must follow this signature.
        /// </summary>
        public StandardPipemarkerDimension(
            string pipeDiameter,
            double pipemarkerWidth,
            double pipemarkerMediaWidth,
            double pipemarkerLength,
            double textHeight)
        {
            PipeDiameter = pipeDiameter;
            PipemarkerWidth = pipemarkerWidth;
            PipemarkerMediaWidth = pipemarkerMediaWidth;
            PipemarkerLength = pipemarkerLength;
            TextHeight = textHeight;
        }
    }
}
