/*
 * Shape for line entities that pads near-zero bounds and picks the resize handles along the line's
 * main direction. Any axis thinner than 0.1 inch is given a fixed 0.2 inch extent, centred on the
 * line. Handle creation gives left and right handles to horizontal lines and top and bottom
 * handles to vertical ones.
 */
using CymeNia.UDF;
using System.Collections.Generic;
using System.Drawing;
using Color = Microsoft.Maui.Graphics.Color;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Handles;

namespace PE.LabelEditor.Mobile.Shapes
{
    public class LineShape : ShapeBase
    {
        public const float DefaultLineWidthHeight = 0.2f;

        /// <summary>
        /// A dimension under 0.1 inch is widened to DefaultLineWidthHeight and the origin moved
        /// back by half of it, keeping the line centred: a vertical line at X 1.0 with width 0
        /// gives X 0.9 and width 0.2.
        /// </summary>
        public override System.Drawing.RectangleF BoundsInInches
        {
            get
            {
                var bounds = base.BoundsInInches;
                var x = bounds.X; var y = bounds.Y; var w = bounds.Width; var h = bounds.Height;
                if (w < 0.1)
                {
                    w = DefaultLineWidthHeight;
                    x -= w / 2;
                }

                if (h < 0.1)
                {
                    h = DefaultLineWidthHeight;
                    y -= h / 2;
                }

                return new RectangleF(x, y, w, h);
            }
        }

        public LineShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
        }

        #region resize handles

        protected override IList<HandleBase> CreateHandles(Color handleColor, Color secondaryColor, HandleType desiredHandles = HandleType.All)
        {
            // Polylines rely on their IsHorizontalLine flag; any polyline that is not horizontal
            // gets top and bottom handles.
            if (LabelEntity is PolyPolyLineEntity polyPolyLineEntity)
            {
                //we need to figure out if this a very thin, tall, or horizontal polyline 
                if (polyPolyLineEntity.IsHorizontalLine)
                {
                    // left/right
                    desiredHandles = HandleType.CenterLeft | HandleType.CenterRight;
                }
                else
                {
                    // up/down
                    desiredHandles = HandleType.TopCenter | HandleType.BottomCenter;
                }
            }
            else if (LabelEntity is LineEntity lineEntity)
            {
                // Exact vertical and horizontal lines are checked first. A diagonal line then
                // follows its larger extent: width 0.5 and height 2.0 gives top and bottom
                // handles, and equal extents give left and right.
                if (lineEntity.Point1.X == lineEntity.Point2.X)
                {
                    desiredHandles = HandleType.TopCenter | HandleType.BottomCenter;
                }
                else if (lineEntity.Point1.Y == lineEntity.Point2.Y)
                {
                    desiredHandles = HandleType.CenterLeft | HandleType.CenterRight;
                }
                else if (lineEntity.Width < lineEntity.Height)
                {
                    desiredHandles = HandleType.TopCenter | HandleType.BottomCenter;
                }
                else // width >= height
                {
                    desiredHandles = HandleType.CenterLeft | HandleType.CenterRight;
                }
            }

            // Entities of other types keep the handle set the caller passed.
            return base.CreateHandles(handleColor, secondaryColor, desiredHandles);
        }
        #endregion
    }
}
