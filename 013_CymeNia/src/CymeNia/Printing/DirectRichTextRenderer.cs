/*
 * Renders rich-text entities through the inherited RectangleRender, once the entity is checked to
 * be non-null and to carry the rich-text type id. A private helper converts a path geometry into a
 * PolyPolyLineEntity. Each figure in the geometry becomes one closed, filled polyline whose points
 * are converted from dots to inches.
 */
using System;
using System.Drawing;
using Microsoft.Maui.Controls.Shapes;
using CymeNia.UDF;
using CymeNia.Common.ExtensionMethods;
using PE.Renderers;

namespace CymeNia.Printing
{
    public class DirectRichTextRenderer : DirectBaseRenderer
    {
        #region private Members

        private Guid SupportedTypeId = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66");

        #endregion

        #region public methods

        public override void Render(EntityBase labelEntity, DirectRenderData renderData)
        {
            if (labelEntity == null)
                throw new ArgumentNullException("LabelObject", "LabelObject cannot be null.");

            if (labelEntity.TypeId != SupportedTypeId)
                throw new NotSupportedException();
            RectangleRender(labelEntity, renderData);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Points are collected in order: the start point of each figure, then the points of each
        /// segment.
        /// </summary>
        private PolyPolyLineEntity CreatePolyPolyLineFromPathGeometry(PathGeometry pathGeometry)
        {
            PolyPolyLineEntity polyPolyLine = new PolyPolyLineEntity();
            foreach (PathFigure pathFigure in pathGeometry.Figures)
            {
                PolyLine polyLine = new PolyLine();
                polyLine.Points.Clear();
                polyLine.Points.Add(new PointF((float)pathFigure.StartPoint.X, (float)pathFigure.StartPoint.Y).DotsToInches());
                foreach (PathSegment pathSegment in pathFigure.Segments)
                {
                    // Only line, polyline and poly-Bezier segments add points. Any other segment
                    // type adds nothing to the polyline.
                    if (pathSegment is LineSegment)
                    {
                        LineSegment line = pathSegment as LineSegment;
                        polyLine.Points.Add(new PointF((float)line.Point.X, (float)line.Point.Y).DotsToInches());
                    }
                    else if (pathSegment is PolyLineSegment)
                    {
                        PolyLineSegment polyLineSegment = pathSegment as PolyLineSegment;
                        for (int i = 0; i < polyLineSegment.Points.Count; i++)
                        {
                            polyLine.Points.Add(new PointF((float)polyLineSegment.Points[i].X, (float)polyLineSegment.Points[i].Y).DotsToInches());
                        }
                    }
                    else if (pathSegment is PolyBezierSegment)
                    {
                        PolyBezierSegment polyBezierSegment = pathSegment as PolyBezierSegment;
                        for (int i = 0; i < polyBezierSegment.Points.Count; i++)
                        {
                            polyLine.Points.Add(new PointF((float)polyBezierSegment.Points[i].X, (float)polyBezierSegment.Points[i].Y).DotsToInches());
                        }
                    }
                }
                //if the figure is closed, the last and the first points are the same, we 
                // should remove the last one 
                if (polyLine.Points.Count > 0)
                {
                    // The points are compared by exact value, so a last point that differs from
                    // the first even slightly is kept.
                    if (polyLine.Points[0] == polyLine.Points[polyLine.Points.Count - 1])
                    {
                        polyLine.Points.RemoveAt(polyLine.Points.Count - 1);
                    }
                }
                // Every figure is marked closed whatever its own setting.
                // DirectPolyPolyLineRenderer therefore adds the first point back at the end, which
                // replaces the duplicate removed above.
                polyLine.Closed = true;
                polyLine.Filled = true;
                polyLine.Thickness = 0.01;
                polyPolyLine.AddPolyLine(polyLine);
            }
            return polyPolyLine;

        }

        #endregion
    }
}
