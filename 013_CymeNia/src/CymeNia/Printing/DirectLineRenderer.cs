/*
 * Turns a line entity into a two-point cut path. The endpoints are scaled by the UPI factors and
 * offset by renderData.Location. They are then rotated about their midpoint for the entity's
 * rotation and about the group anchor for a group rotation, adjusted, rounded to integer points
 * and sent to the generator's CutPath.
 */
using System;
using System.Drawing;
using CymeNia.UDF;

namespace CymeNia.Printing
{
    public class DirectLineRenderer : IDirectLabelObjectRenderer
    {
        #region Instance variables

        private Guid SupportedTypeId = new Guid("013E87E5-604E-4e45-A7A4-F12DCC08DCA3");

        #endregion
        
        public void Render(EntityBase labelEntity, DirectRenderData renderData)
        {
            if (labelEntity == null)
            {
                throw new ArgumentNullException("LabelObject", "LabelObject cannot be null.");
            }

            if (labelEntity.TypeId != this.SupportedTypeId)
            {
                throw new NotSupportedException();
            }

            LineEntity lineUDFObj = labelEntity as LineEntity;

            PointF[] cutPoints = new PointF[2];
            cutPoints[0].X = (float)(renderData.Location.X + lineUDFObj.Point1.X * renderData.xUPI);
            cutPoints[0].Y = (float)(renderData.Location.Y + lineUDFObj.Point1.Y * renderData.yUPI);
            cutPoints[1].X = (float)(renderData.Location.X + lineUDFObj.Point2.X * renderData.xUPI);
            cutPoints[1].Y = (float)(renderData.Location.Y + lineUDFObj.Point2.Y * renderData.yUPI);

            if (labelEntity.Rotation != 0)
            {
                PointF center = new PointF();
                // The entity rotation turns the line about its midpoint, so its center stays in
                // place.
                center.X = (cutPoints[0].X + cutPoints[1].X) / 2;
                center.Y = (cutPoints[0].Y + cutPoints[1].Y) / 2;

                DirectPrintUtilityFunctions.RotateEntityPoints(cutPoints, 2, lineUDFObj.Rotation, center);
            }

            // Calculate the rotation of the entity (specified by the user)
            if (renderData.groupEntityRotationAngle != 0)
            {
                // The group rotation is applied after the entity's own rotation, about the group's
                // anchor.
                DirectPrintUtilityFunctions.RotateEntityPoints(cutPoints, 2, renderData.groupEntityRotationAngle, renderData.groupEntityRotationAnchor);
            }

            // Adjust the entity points
            DirectPrintUtilityFunctions.AdjustEntityPoints(cutPoints, 2, renderData);
            
            // Finalize the cut points
            Point[] finalCutPoints = new Point[2];
            DirectPrintUtilityFunctions.FinalizeCutPoints(cutPoints, 2, finalCutPoints);
            // The last argument is false here, while the rectangle cut in DirectBaseRenderer
            // passes true.
            renderData.plGenerator.CutPath(renderData, finalCutPoints, 2, false);
        }
    }
}
