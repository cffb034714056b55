/*
 * Turns a poly-polyline label entity into integer cut points and sends each of its polylines to
 * the cut generator on renderData. Each polyline's points are scaled by xUPI and yUPI and offset
 * by the render location plus the entity position. The points are then rotated by the entity's own
 * rotation, then by any group rotation. After that they are mapped to the page and rounded. Each
 * resulting path goes to CutPath with bClosePath false, so a closed outline reaches the cutter
 * only through the extra point added here.
 */
using System;
using System.Drawing;
using PE.Renderers;
using CymeNia.UDF;
namespace CymeNia.Printing
{
    public class DirectPolyPolyLineRenderer : IDirectLabelObjectRenderer
    {
        private Guid SupportedTypeId = new Guid("3ED3AD31-8011-4d20-B127-51BC56A0BED3");
        

        public void Render(EntityBase labelEntity, DirectRenderData renderData)
        {
            if (labelEntity == null)
                throw new ArgumentNullException("LabelObject", "LabelObject cannot be null.");

            if (labelEntity.TypeId != SupportedTypeId)
                throw new NotSupportedException();

            PolyPolyLineEntity polyPolLineEntity = labelEntity as PolyPolyLineEntity;

            // Width and height in device units; they are used only to find the rotation centre
            // below.
            double entityWidth = polyPolLineEntity.Width * renderData.xUPI;
            double entityHeight = polyPolLineEntity.Height * renderData.yUPI;
            double entityX = renderData.Location.X + (polyPolLineEntity.Position.X * renderData.xUPI);
            double entityY = renderData.Location.Y + (polyPolLineEntity.Position.Y * renderData.yUPI);
            
            foreach (PolyLine polyLine in polyPolLineEntity.PolyLines) 
            {
                //list of poly poly poly points are in inches
                int pointCount = polyLine.Points.Count;
                // A closed polyline gets one extra slot to hold a copy of its first point. For
                // example, a triangle of 3 points becomes 4 points whose last equals the first, so
                // the closing edge is cut as an ordinary segment.
                if (polyLine.Closed) {
                    pointCount++;
                }
                PointF[] entityPoints = new PointF[pointCount];
                int i = 0;
                foreach (PointF polyLinePoint in polyLine.Points) {
                    entityPoints[i].X = (float)((polyLinePoint.X * renderData.xUPI) + entityX);
                    entityPoints[i].Y = (float)((polyLinePoint.Y * renderData.yUPI) + entityY);
                    i++;
                }
                if (polyLine.Closed) {
                    // The copy is made after scaling but before any rotation, so the rotations
                    // below move it exactly like the first point and the outline stays closed.
                    entityPoints[i++] = entityPoints[0];
                }
                // rotate the entrity points
                if (polyPolLineEntity.Rotation != 0) {
                    PointF rotationAxis = new PointF();

                    // The entity rotates about the centre of its own box. For example, entityX 100
                    // and entityWidth 200 give an axis X of 200.
                    rotationAxis.X = (float)(entityX + entityWidth / 2);
                    rotationAxis.Y = (float)(entityY + entityHeight / 2);
                    
                    DirectPrintUtilityFunctions.RotateEntityPoints(entityPoints, pointCount, polyPolLineEntity.Rotation, rotationAxis);
                }
                // A nonzero angle here is set by DirectZoneContainerEntityRenderer while it
                // renders its children. It is applied after the entity's own rotation and turns
                // the whole group about the group's centre.
                if (renderData.groupEntityRotationAngle != 0) {
                    DirectPrintUtilityFunctions.RotateEntityPoints(entityPoints, pointCount, renderData.groupEntityRotationAngle, renderData.groupEntityRotationAnchor);
                }
                // adjust the entity points so that we can print them
                DirectPrintUtilityFunctions.AdjustEntityPoints(entityPoints, pointCount, renderData);
                // finalize the points and convert from float to int
                Point [] printPoints = new Point[pointCount];
                // printPoints is sized to pointCount, which is the count these helpers fill.
                DirectPrintUtilityFunctions.FinalizeCutPoints(entityPoints, pointCount, printPoints);
                // transform and calculate the other cut points
                renderData.plGenerator.CutPath(renderData, printPoints, pointCount, false);
            }
        }

        
    }
}
