using System;
using System.Drawing;
using CymeNia.UDF;

namespace CymeNia.Printing
{
        
    /// <summary>
    /// Shared base for cut renderers; it draws nothing itself and sends a rectangle's four corners
    /// as a cut path.
    /// </summary>
    public class DirectBaseRenderer : IDirectLabelObjectRenderer
    {
        public DirectBaseRenderer()
		{
		}
        public virtual void Render(EntityBase labelEntity, DirectRenderData renderData)
        { }
        #region IDirectLabelObjectRenderer Members

        public void RectangleRender(EntityBase labelEntity, DirectRenderData renderData)
        {
            if (labelEntity == null)
            {
                throw new ArgumentNullException("labelEntity", "labelEntity cannot be null.");
            }

            // Calculate the width and height
            float fCutWidth = (float)(labelEntity.Width * renderData.xUPI);
            float fCutHeight = (float)(labelEntity.Height * renderData.yUPI);

            // Calculate the top-left-corner of the entity
            // This is the location relative to the label.
            float fTop = (float)(renderData.Location.X + labelEntity.Position.X * renderData.xUPI);
            float fLeft = (float)(renderData.Location.Y + labelEntity.Position.Y * renderData.yUPI);

            // Calculate other three corners of the entity
            // These are relative to the label.
            PointF[] cutPoints = new PointF[4];
            cutPoints[0].X = fTop;
            cutPoints[0].Y = fLeft;
            cutPoints[1].X = fTop + fCutWidth;
            cutPoints[1].Y = fLeft;
            cutPoints[2].X = fTop + fCutWidth;
            cutPoints[2].Y = fLeft + fCutHeight;
            cutPoints[3].X = fTop;
            cutPoints[3].Y = fLeft + fCutHeight;
            // Rotates about the item's own centre first, then about the group anchor, so group
            // rotation applies to the item after its own turn.
            if (labelEntity.Rotation != 0)
            {
                PointF center = new PointF();
                center.X = fTop + fCutWidth / 2;
                center.Y = fLeft + fCutHeight / 2;

                DirectPrintUtilityFunctions.RotateEntityPoints(cutPoints, 4, labelEntity.Rotation, center);
            }

            // Calculate the rotation of the entity (specified by the user)
            if (renderData.groupEntityRotationAngle != 0)
            {
                DirectPrintUtilityFunctions.RotateEntityPoints(cutPoints, 4, renderData.groupEntityRotationAngle, renderData.groupEntityRotationAnchor);
            }

            // Adjust the entity points
            DirectPrintUtilityFunctions.AdjustEntityPoints(cutPoints, 4, renderData);
            // Finalize the cut points
            Point[] finalCutPoints = new Point[4];
            DirectPrintUtilityFunctions.FinalizeCutPoints(cutPoints, 4, finalCutPoints);
            // The last argument marks the path as closed, so the cut returns from the fourth
            // corner to the first.
            renderData.plGenerator.CutPath(renderData, finalCutPoints, 4, true);
        }

        #endregion
    }
}
