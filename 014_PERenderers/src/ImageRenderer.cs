/*
 * Draws an image entity onto a DrawingContext using a fixed 96 units per inch. In print mode the
 * image is placed at its entity position plus the static print offsets. In other modes it is
 * centered on the rasterized surface. Aspect-fit sizing letterboxes the bitmap inside the entity
 * box. Render pushes an optional opacity and then an optional rotation. It then draws a bitmap, a
 * monochrome bitmap or a placeholder, adds error and cut outlines, and pops the rotation and
 * opacity in reverse order. Measure and CalculateBounds use the same 96 factor but ignore print
 * offsets and centering.
 */
using System;
using System.Drawing;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using SharedCommonUtilities;
using Brushes = PE.Renderers.Brushes;
using DrawingContext = PE.Renderers.DrawingContext;

namespace PE.Renderers
{
    /// <summary>
    /// Converts inches with a literal 96 instead of the InchesToDots helper that
    /// GroupEntityRenderer uses.
    /// </summary>
    public class ImageRenderer : IRenderer
    {
        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode)
        {
            // A new default RenderOverride stands in for caller overrides.
            RenderOverride renderOverrides = new RenderOverride();
            this.Render(drawingContext, labelObject, drawMode, renderOverrides);
        }

        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode, IRenderOverrides renderOverrides)
        {
            if (drawingContext == null)
                throw new ArgumentNullException("DrawingContext", "DrawingContext cannot be null.");

            // A non-null entity of another type also yields null here, and it is reported as an
            // ArgumentNullException.
            var imageObject = labelObject as ImageEntity;
            if (imageObject == null)
            {
                throw new ArgumentNullException("imageObject", "imageObject cannot be null.");
            }

            // Render nothing if not positive printable and not printing
            if (!imageObject.CanShowOnScreen && drawMode == DrawMode.Design)
                return;

            // The foreground color starts as the entity's own ForeColor. It is replaced only when
            // OverrideForeColor has a value, and is used only for monochrome conversion.
            Color forColor = labelObject.ForeColor;
            PointF position;
            SizeF size;

            if (renderOverrides.OverrideForeColor != null)
                forColor = (Color)renderOverrides.OverrideForeColor;

            if (drawMode == DrawMode.Print)
            {
                // Print position is (entity inches + static print offset) × 96. For example, X =
                // 1.5 and PrintOffsetX = 0.25 give 168.
                position = new PointF((float)((imageObject.Position.X + RenderOverride.PrintOffsetX) * 96),
                    (float)(imageObject.Position.Y + RenderOverride.PrintOffsetY) * 96);
            }
            else
            {
                position = new PointF(0, 0);
            }

            // PositionOffset is added in whatever units position is already in, with no inch
            // conversion.
            if (renderOverrides.PositionOffset != null)
                position = position.Offset(renderOverrides.PositionOffset.Value.X, renderOverrides.PositionOffset.Value.Y);

            // Aspect fit applies only to non-empty images. Every other case stretches the bitmap
            // to the full entity box.
            if (imageObject.SizeType == SizingType.AspectFit && !imageObject.IsEmpty)
            {
                // This compares the height the bitmap would need at full box width with the box
                // height. For a 2×2 in box and a 400×200 bitmap, 2·200/400 = 1 < 2. The width
                // limits the image, giving 192×96 with a downward shift of (192−96)/2 = 48.
                if ((imageObject.Width * imageObject.OriginalBitmapHeight / imageObject.OriginalBitmapWidth) < imageObject.Height)
                {
                    double newHeight = (imageObject.Width * imageObject.OriginalBitmapHeight / imageObject.OriginalBitmapWidth) * 96;
                    double newWidth = imageObject.Width * 96;
                    position = position.Offset(0, (imageObject.Height * 96-newHeight)/2);
                    size = new SizeF((float)newWidth, (float)newHeight);
                }
                else
                {
                    // Otherwise the height limits the image. For a 2×1 in box and a 200×200
                    // bitmap, the width becomes 96 and the height 96, centered with an x shift of
                    // (192−96)/2 = 48.
                    double newWidth = (imageObject.Height * imageObject.OriginalBitmapWidth / imageObject.OriginalBitmapHeight) * 96;
                    double newHeight = imageObject.Height * 96;
                    position = position.Offset((imageObject.Width*96-newWidth)/2,0);
                    size = new SizeF((float)newWidth, (float)newHeight);

                }
            }
            else
            {
                size = new SizeF((float)imageObject.Width * 96, (float)imageObject.Height * 96);
            }

            // Outside print mode, the position computed above is discarded, including
            // PositionOffset and the aspect-fit shift. The image is instead centered on the
            // surface at its computed size.
            if (drawMode != DrawMode.Print)
            {
                // Non-print rendering needs a RasterizedDrawingContext. With any other context the
                // cast gives null, and the next line throws.
                var rasterizedContext = drawingContext as RasterizedDrawingContext;
                // Surface size is divided by the context scale to get unscaled units.
                var width = rasterizedContext.Width / rasterizedContext.ScaleX;
                var height = rasterizedContext.Height / rasterizedContext.ScaleY;
                // On iOS the surface size is multiplied by the display scale before centering.
                if (DI.Container.GetInstance<IDevice>().IsiOS())
                {
                    height = height * DI.Container.GetInstance<IDevice>().Display.Scale;
                    width = width * DI.Container.GetInstance<IDevice>().Display.Scale;
                }
                // The image is centered on the surface. For example, a 400×300 surface and a
                // 192×96 image give the top-left corner (104, 102).
                position = new PointF((float)((width / 2) - (size.Width / 2)),
                                                 (float)((height / 2) - (size.Height / 2)));
            }

            // Gray out if allowed, necessary and level is Design
            if ((drawMode == DrawMode.Design) && (!labelObject.CanPrint || labelObject.IsTemplate && renderOverrides.GrayTemplateObjects.GetValueOrDefault()))
            {
                // Pushed before the rotation, so it must be popped after it.
                drawingContext.PushOpacity(0.5);
            }

            var rect = new RectangleF(position, size);

            // Rotation
            if (labelObject.Rotation != 0)
            {
                // The rotation pivots on the center of the final rectangle, so the image turns in
                // place.
                var center = rect.GetCenter();
                drawingContext.PushTransform(new RotateTransform(
                    labelObject.Rotation,
                    center.X, center.Y));

            }

            // Draw transparent background for label pad here.
            if (renderOverrides.DrawTransparentBackground != null &&
                renderOverrides.DrawTransparentBackground.Value)
            {
                // Fills the rectangle with a transparent brush and no pen.
                drawingContext.DrawRectangle(Brushes.Transparent, null, rect);
            }

            IBitmapImage bitmapOutput;
            // A monochrome bitmap is used when either the entity flag is set or the override is
            // explicitly true.
            if (imageObject.MonochormizeImage || (renderOverrides.MonochromizeImage != null && renderOverrides.MonochromizeImage.Value))
            {
                // The background comes from OverrideBackColor when set. Otherwise it comes from
                // the parent region, which must then exist.
                Color backColor = renderOverrides.OverrideBackColor != null ?
                    (Color)renderOverrides.OverrideBackColor :
                    labelObject.ParentRegion.BackColor;

                try
                {
                    // Foreground and background colors are passed for the monochrome conversion.
                    bitmapOutput = imageObject.GetBitmapImage(true,
                                                    forColor,
                                                    backColor);
                }
                catch (Exception)
                {
                    // Any exception from the monochrome path falls back to the plain bitmap, so a
                    // conversion failure still draws the image in color.
                    bitmapOutput = imageObject.GetBitmapImage(false);
                }
                
            }
            else
            {
                bitmapOutput = imageObject.GetBitmapImage(false);
            }

            // With no bitmap, a placeholder is drawn according to the mode flags. DrawImage wins
            // over DrawX when both are set, and with neither flag nothing is drawn.
            if (bitmapOutput == null)
            {
                var imageArea = rect;
                if ((renderOverrides.ImagePlaceholderMode & ImagePlaceholderMode.DrawImage) == ImagePlaceholderMode.DrawImage)
                {
                    System.Drawing.RectangleF effectiveArea = rect;
                    effectiveArea.X -= 1;
                    effectiveArea.Y -= 1;
                    effectiveArea.Width -= 1;
                    effectiveArea.Height -= 1;

                    // The ratio is the larger of pixels-per-unit across and down, so the
                    // placeholder fits inside while keeping its aspect. For example, a 64×32
                    // placeholder in a 99×49 area gives ratio 32/49 ≈ 0.653 and a size of about
                    // 98×49.
                    var ratio = Math.Max(renderOverrides.ImagePlaceholderSource.PixelWidth / effectiveArea.Width,
                        renderOverrides.ImagePlaceholderSource.PixelHeight / effectiveArea.Height);
                    var imageSize = new SizeF((float)(renderOverrides.ImagePlaceholderSource.PixelWidth / ratio)
                        , (float)(renderOverrides.ImagePlaceholderSource.PixelHeight / ratio));
                    // The fitted image is centered in the area. Here the offsets are ((99−98)/2,
                    // 0) = (0.5, 0), applied from the rectangle's origin.
                    var imageOffset = new PointF((float)((effectiveArea.Width - imageSize.Width) / 2),
                        (float)((effectiveArea.Height - imageSize.Height) / 2));
                    imageArea = new RectangleF(new PointF(rect.X + imageOffset.X, rect.Y + imageOffset.Y), imageSize);

                    drawingContext.DrawImage(renderOverrides.ImagePlaceholderSource, imageArea);
                    // A 1-wide gray outline marks the full entity rectangle around the
                    // placeholder.
                    drawingContext.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Gray, 1), rect);
                }
                else if ((renderOverrides.ImagePlaceholderMode & ImagePlaceholderMode.DrawX) == ImagePlaceholderMode.DrawX)
                {
                    // Draws an X from corner to corner, plus a black outline of the rectangle.
                    var xPen = new Pen(Brushes.Black, 1);
                    drawingContext.DrawLine(xPen, rect.Location, RectangleExtensions.BottomRight(rect));
                    drawingContext.DrawLine(xPen, RectangleExtensions.BottomLeft(rect), RectangleExtensions.TopRight(rect));
                    drawingContext.DrawRectangle(null, xPen, rect);
                }
            }

            else if (bitmapOutput is not null)
            {
                // The bitmap is drawn into the computed rectangle. Under aspect fit the rectangle
                // is already letterboxed, so the image is not distorted.
                drawingContext.DrawImage(bitmapOutput, rect);
            }

            // The error border is drawn only in design mode, for an entity with HasError, and only
            // when both the color and width overrides have values.
            if ((drawMode == DrawMode.Design) &&
                (labelObject.HasError &&
                renderOverrides.OverrideErrorBorderColor != null && renderOverrides.OverrideErrorBorderWidth != null))
            {
                // Outline with the error border color
                drawingContext.DrawRectangle(null,
                    new Pen(new SolidColorBrush((Color)renderOverrides.OverrideErrorBorderColor),
                        (double)renderOverrides.OverrideErrorBorderWidth), rect);
            }

            if (labelObject.CanCut)
            {
                // The cut outline is a solid black 1-wide rectangle, overdrawn by a yellow 2-wide
                // dotted one, so yellow dots show over a black line.
                Color backColor = Color.FromArgb(255, 0, 0, 0);
                Pen bPen = new Pen(new SolidColorBrush(backColor), 1);
                drawingContext.DrawRectangle(null, bPen, rect);
                backColor = Color.Yellow;
                bPen = new Pen(new SolidColorBrush(backColor), 2);
                // DashStyles.Dot uses the pattern {0, 2}.
                bPen.DashStyle = DashStyles.Dot;
                drawingContext.DrawRectangle(null, bPen, rect);
            }

            if (labelObject.Rotation != 0)
            {
                // The rotation is popped first because it was pushed last.
                drawingContext.Pop();
            }

            // Gray out if allowed, necessary and level is Design
            if ((drawMode == DrawMode.Design) && (!labelObject.CanPrint || labelObject.IsTemplate && renderOverrides.GrayTemplateObjects.GetValueOrDefault()))
            {
                // This condition repeats the push condition exactly. If the two differ, the
                // context stack is left unbalanced.
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// This method does a rotaion 
        /// </summary>
        /// <param name="sourceImage">Source image</param>
        /// <param name="angle">angle in degrees to rotate</param>
        /// <returns>Transformed Image</returns>
        private static TransformedBitmap GetTransformedBitmap(IBitmapImage sourceImage, double angle)
        {
            // Source and Transform are set between BeginInit and EndInit, so the rotation applies
            // as part of one initialization.
            var bitmapTransform = new TransformedBitmap();
            bitmapTransform.BeginInit();
            bitmapTransform.Source = sourceImage;
            // The rotation has no center given, unlike the rotations used in Render.
            bitmapTransform.Transform = new RotateTransform(angle);
            bitmapTransform.EndInit();

            return bitmapTransform;
        }

        #region Measure

        /// <param name="variableData">Not Used</param>
        public SizeF Measure(EntityBase labelObject, object variableData)
        {
            // Size in units is inches × 96, and variableData is ignored.
            return new SizeF((float)(labelObject.Width * 96), (float)(labelObject.Height * 96));
        }

        public SizeF Measure(EntityBase labelObject)
        {
            return new SizeF((float)(labelObject.Width * 96), (float)(labelObject.Height * 96));

        }

        #endregion

        #region Calculate Bounds

        /// <summary>
        /// Calculates the bounds of the object.
        /// Includes the rotation of the object.
        /// </summary>
        public RectangleF CalculateBounds(EntityBase labelObject)
        {
            // The single-argument form always includes rotation.
            return CalculateBounds(labelObject, true);
        }

        public RectangleF CalculateBounds(EntityBase labelObject, bool includeRotation)
        {
            // A non-image entity is reported as an ArgumentNullException.
            var imageObject = labelObject as ImageEntity;
            if (imageObject == null)
            {
                throw new ArgumentNullException("imageObject", "imageObject cannot be null.");
            }

            // Bounds use the raw entity position × 96, without print offsets, aspect fit or
            // centering, so they can differ from the rectangle Render draws.
            var position = new PointF(imageObject.Position.X * 96, imageObject.Position.Y * 96);
            var size = new SizeF((float)(imageObject.Width * 96), (float)(imageObject.Height * 96));

            var bounds = new RectangleF(position, size);

            if (includeRotation)
            {
                var center = bounds.GetCenter();
                // The rotation pivots on the center of the unrotated box, matching how Render
                // rotates.
                var transform = new RotateTransform(labelObject.Rotation, center.X, center.Y);
                bounds = transform.TransformBounds(bounds);
            }

            return bounds;
        }

        /// <param name="variableData">Not Used</param>
        public RectangleF CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation)
        {
            return CalculateBounds(labelObject, includeRotation);
        }

        #endregion

        #region IData

        /// <summary>
        /// Image data is always reported as valid, with or without variable data.
        /// </summary>
        public bool IsDataValid(EntityBase labelObject)
        {
            return true;
        }

        public bool IsDataValid(EntityBase labelObject, object variableData)
        {
            return true;
        }

        #endregion
    }
}
