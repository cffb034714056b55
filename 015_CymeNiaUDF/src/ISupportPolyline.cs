/*
 * Line settings shared by polyline shapes: filled, rounded line, closed outline, thickness.
 */
namespace CymeNia.UDF
{
    public interface ISupportPolyline
    {
        bool IsFilled { get; set; }

        bool IsLineRounded { get; set; }

        bool IsClosed { get; set; }

        double LineThickness { get; set; }
    }
}
