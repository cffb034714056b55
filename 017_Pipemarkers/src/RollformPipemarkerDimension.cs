/*
 * Holds one rollform pipemarker size: the marker width, the media width it is printed on, and its
 * text height, with units left to the data that supplies them.
 */
namespace Pipemarkers
{
    public class RollformPipemarkerDimension
    {
        public double PipemarkerWidth { get; set; }
        public double PipemarkerMediaWidth { get; set; }
        public double TextHeight { get; set; }

        public RollformPipemarkerDimension(double pipemarkerWidth, double pipemarkerMediaWidth, double textHeight)
        {
            PipemarkerWidth = pipemarkerWidth;
            PipemarkerMediaWidth = pipemarkerMediaWidth;
            TextHeight = textHeight;
        }
    }
}
