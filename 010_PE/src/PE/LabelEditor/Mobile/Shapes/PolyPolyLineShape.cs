/*
 * Shape whose frame tracks a polyline entity's bounds padded by its line thickness. BoundsInInches
 * adds the thickness on every side. SetShapeBounds removes that padding again, turns the new size
 * into scale factors for the entity's Resize, and then refreshes the layout. Handle creation gives
 * corner handles only to the three shape type IDs that ToolFactory maps to CircleTool, SquareTool
 * and PolygonTool.
 */
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Maui.Graphics.Platform;
using Color = Microsoft.Maui.Graphics.Color;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Handles;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.LabelEditor.Mobile.Tools;
using CymeNia.Common.ExtensionMethods;
using Microsoft.Maui.Graphics;

namespace PE.LabelEditor.Mobile.Shapes
{
    public class PolyPolyLineShape : ShapeBase
    {
        /// <summary>
        /// We need to override calculation for PolyPolyLineShape, since its main frame 
        /// should strictly follow bounds defined by points of polyline.
        /// </summary>
        public override RectangleF BoundsInInches
        {
            get
            {
                var shape = (PolyPolyLineEntity)LabelEntity;
                // Each side is at least one line thickness, then the rectangle is inflated by the
                // thickness all round: position (1, 1), size 2 x 0 and thickness 0.05 give (0.95,
                // 0.95) sized 2.1 x 0.15.
                var ret = new RectangleF(LabelEntity.Position, new System.Drawing.SizeF((float)Math.Max(LabelEntity.Width, shape.LineThickness), (float)Math.Max(LabelEntity.Height, shape.LineThickness)));
                ret.Inflate((float)shape.LineThickness, (float)shape.LineThickness);
                return ret;
            }
        }

        internal PolyPolyLineEntity PolyLineEntity => LabelEntity as PolyPolyLineEntity;

        public PolyPolyLineShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {

        }

        #region resize handles

        protected override  IList<HandleBase> CreateHandles(Color handleColor, Color secondaryColor, HandleType desiredHandles = HandleType.All)
        {
            // These are the IDs ToolFactory maps to CircleTool, SquareTool and PolygonTool; they
            // get corner handles only, and other polylines keep the requested set.
            if (PolyLineEntity.ShapeTypeId == new Guid("42E4C69D-05E6-4FA1-9935-E4B3BDCD35F6") ||
                PolyLineEntity.ShapeTypeId == new Guid("C01BD149-5545-42E4-B1BA-F1D6A3F9286B") ||
                PolyLineEntity.ShapeTypeId == new Guid("8AEEC083-B35F-4C2C-8045-579CAD1D234E"))
            {
                desiredHandles = HandleType.TopLeft | HandleType.TopRight | HandleType.BottomLeft | HandleType.BottomRight;
            }

            return base.CreateHandles(handleColor, secondaryColor, desiredHandles);
        }

        public override void SetShapeBounds(Rect boundsInScreenDots)
        {
            var shape = (PolyPolyLineEntity)LabelEntity;
            RectangleF newShapeBounds = boundsInScreenDots.ScreenDotsToInches(true).ToCymeNiaRectangle();
            //deflate bounds by line thickness, because label entity itself does not have borders
            newShapeBounds.Inflate((float)-shape.LineThickness, (float)-shape.LineThickness);
            // The deflated origin becomes the entity position directly.
            LabelEntity.Position = newShapeBounds.Location;
            double newWidth = newShapeBounds.Width;
            double newHeight = newShapeBounds.Height;

            //calculate scale factor
            double scaleFactorWidth = LabelEntity.Width == 0 ? 1 : newWidth / LabelEntity.Width;
            // A zero width or height gives a factor of 1 instead of a division by zero, so a flat
            // line keeps that dimension. Otherwise, for example, a width of 2 dragged to 3 inches
            // scales by 1.5.
            double scaleFactorHeight = LabelEntity.Height == 0 ? 1 : newHeight / LabelEntity.Height;

            //resize the entity
            LabelEntity.Resize(scaleFactorWidth, scaleFactorHeight);
            // Layout bounds are recomputed from the entity after Resize, so the view matches the
            // resized entity rather than the raw requested rectangle.
            Microsoft.Maui.Controls.AbsoluteLayout.SetLayoutBounds(this, RotatedBoundsInScreenDots.ToMauiRectangle());
        }

        #endregion
    }
}
