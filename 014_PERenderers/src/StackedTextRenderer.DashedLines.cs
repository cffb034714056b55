using System.Drawing;
using System.Linq;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;

namespace PE.Renderers
{
    public partial class StackedTextRenderer
    {
        /// <summary>
        /// Outlines the slot of each stacked text line with the dashed pen, so the lines of the zone
        /// show in line mode. Like the hatching, the outlines are drawn relative to the zone, and at
        /// the zone's place on the label only when the override asks for line-mode lines.
        /// </summary>
        private void DrawDashedLines(DrawingContext drawingContext, IRenderOverrides renderOverrides, DrawMode drawMode)
        {
            RectangleF labelRect = _zoneContainerEntity.ZoneBounds.InchesToDots();
            bool atLabelPosition = renderOverrides != null && renderOverrides.OverrideShowLinemodeLines.HasValue && renderOverrides.OverrideShowLinemodeLines.Value;

            foreach (RichTextEntity line in _zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                var lineRect = new RectangleF(line.Position.X.InchesToDots(), line.Position.Y.InchesToDots(),
                    (float)line.Width.InchesToDots(), (float)line.Height.InchesToDots());

                // A turned zone stacks its lines across its width: the slot turns with the line.
                var center = lineRect.GetCenter();
                lineRect = new RotateTransform(line.Rotation, center.X, center.Y).TransformBounds(lineRect);

                if (!atLabelPosition)
                    lineRect.Offset(-labelRect.X, -labelRect.Y);

                drawingContext.DrawRectangle(null, _dashedPen, lineRect);
            }
        }
    }
}
