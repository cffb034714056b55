/*
 * Starting corner for label positions: top or bottom, left or right.
 */
namespace CymeNia.UDF
{
    public enum StartLabelPos
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
