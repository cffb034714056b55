using System;
using System.Drawing;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls;
using CymeNia.UDF;


namespace PE.Renderers
{
    /// <summary>
    /// Specifies the parameters with which a visual is to be rendered.
    /// </summary>
    public abstract class DrawingContext : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrawingContext"/> class.
        /// </summary>
        protected DrawingContext() { }

        /// <summary>
        /// Gets/Sets Anti-Aliasing Property.
        /// </summary>
        public abstract bool UseAntiAlias { get; set; }

        /// <summary>
        /// Draws an ellipse utilizing the specified brush and pen.
        /// </summary>
        /// <param name="brush">Specifies the solid color with which to fill the ellipse.</param>
        /// <param name="pen">Specifies the outline of the ellipse, should it be stroked.</param>
        /// <param name="center">Specifies the center point of the ellipses.</param>
        /// <param name="radiusX">Specifies the X radius of the ellipse.</param>
        /// <param name="radiusY">Specifies the Y radius of the ellipse.</param>
        public abstract void DrawEllipse(Brush brush, Pen pen, PointF center, double radiusX, double radiusY);

        /// <summary>
        /// Draws a Geometry utilizing the specified brush and pen.
        /// </summary>
        /// <param name="brush">Specifies the solid color with which to fill the geometry.</param>
        /// <param name="pen">Specifies the outline of the geometry, should it be stroked.</param>
        /// <param name="geometry">Specifies the geometry to draw.</param>
        public abstract void DrawGeometry(Brush brush, Pen pen, Geometry geometry);

        /// <summary>
        /// Draws a line utilizing the specified pen.
        /// </summary>
        /// <param name="pen">Specifies the outline of the line.</param>
        /// <param name="pointStart">Specifies the 2D coordinates, which identify where to start the line's rendering.</param>
        /// <param name="pointStop">Specifies the 2D coordinates, which identify where to end the line's rendering.</param>
        public abstract void DrawLine(Pen pen, PointF pointStart, PointF pointStop);

        /// <summary>
        /// Draws a rectangle utilizing the specified brush and pen.
        /// </summary>
        /// <param name="brush">Specifies the solid color with which to fill the rectangle.</param>
        /// <param name="pen">Specifies the outline of the rectangle, should it be stroked.</param>
        /// <param name="bounds">Specifies the width by height as well as the upper left coordiates, describing the rectangular area to draw.</param>
        public abstract void DrawRectangle(Brush brush, Pen pen, RectangleF bounds);

        /// <summary>
        /// Fills the entire background of the view using the specified color.
        /// </summary>
        /// <param name="color">Describes the color to fill the background with.</param>
        public abstract void FillBackgroundWithColor(Color color);

        /// <summary>
        /// Renders a rounded rectangle utilizing the specified brush and pen.
        /// </summary>
        /// <param name="brush">Specifies the solid color with which to fill the rectangle.</param>
        /// <param name="pen">Specifies the outline of the rectangle, should it be stroked.</param>
        /// <param name="bounds">Specifies the width by height as well as the upper left coordiates, describing the rectangular area to draw.</param>
        /// <param name="radiusX">Specifies the X or horizontal radius of the arc used to round the corners of the rectangle.</param>
        /// <param name="radiusY">Specifies the Y or vertical radius of the arc used to round the corners of the rectangle.</param>
        public abstract void DrawRoundedRectangle(Brush brush, Pen pen, RectangleF bounds, double radiusX, double radiusY);

        /// <summary>
        /// Pops/removes the last state, which was pushed onto the stack
        /// for this instance of drawing context (clip, opacity, or transform).
        /// </summary>
        public abstract void Pop();

        /// <summary>
        /// Pushes a clip onto the drawing context stack.
        /// </summary>
        /// <param name="clipRect">The clip geometry - this transfers ownership</param>
        public abstract void PushClip(RectangleGeometry clipRect);

        /// <summary>
        /// Pushes an opacity onto the drawing context stack.
        /// </summary>
        /// <param name="opacity">Defines the amount of opacity to be applied.
        /// This should be in the range [0.0(transparent),1.0(opaque)].</param>
        public abstract void PushOpacity(double opacity);

        /// <summary>
        /// Pushes a transform onto the drawing context stack.
        /// </summary>
        /// <param name="transform">The transform to be pushed</param>
        public abstract void PushTransform(Transform transform);

        /// <summary>
        /// Renders an image for the specified object.
        /// </summary>
        /// <param name="imagePlaceholderSource">The image to draw.</param>
        /// <param name="placeholderRect">The area to draw the image into.</param>
        public abstract void DrawImage(IBitmapImage imagePlaceholderSource, RectangleF placeholderRect);

        /// <summary>
        /// Rotate and image and return the transformed image
        /// </summary>
        /// <param name="image">The image to rotate.</param>
        /// <param name="rotation">The rotation to apply.</param>
        /// <returns>rotated image</returns>
        public abstract IBitmapImage RotateImage(IBitmapImage image, double rotation);

        /// <summary>
        /// Allows to dispose any resources related to image rendering once
        /// all printers have completed print and can no longer use that resource.
        /// </summary>
        public abstract void PrintingRenderingCompleted();

        /// <summary>
        /// IDispose pattern - Set to true once Dispose() has been called.
        /// </summary>
        private bool _disposed;
        
        /// <summary>
        /// IDispose pattern.
        /// </summary>
        public void Dispose()
        {
            // The flag is checked and set before cleanup runs, so a second Dispose call does
            // nothing and Dispose(true) runs at most once per instance.
            if(!_disposed)
            {
                // Setting the flag first means an exception thrown from Dispose(true) still leaves
                // the instance marked as disposed, and a retry will not run cleanup again.
                _disposed = true;
                Dispose(true);
                // Suppressing finalization stops the finalizer from calling Dispose(false) after
                // managed cleanup has already run.
                GC.SuppressFinalize(this);
            }
        }
        
        /// <summary>
        /// IDispose pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // No finalizable child members besides base.
        }

        /// <summary>
        /// IDispose pattern.
        /// </summary>
        ~DrawingContext()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

    }

}
