/*
 * Declares the abstract contract for entity renderers: bounds with or without rotation and
 * variable data, data checks, measuring, and rendering with or without a RenderOverride. The base
 * stores only the density passed to its constructor, and every other member is left to subclasses.
 */
using System.Drawing;
using PE.Renderers;
using CymeNia.UDF;
using ZXing;
using ZXing.Common;

namespace PE.BarcodeLibrary.Phase2Renderers
{
    /// <summary>
    /// RendererBase provides a default implementation of the IRenderer interface,
    /// for developers to use when rendering custom EntityBase objects.
    /// </summary>
    public abstract class RendererBase : IRenderer
    {
        /// <summary>
        /// Visible to subclasses and to the rest of the assembly; nothing in this class reads it
        /// after the constructor.
        /// </summary>
        protected internal double Density;

        public RendererBase(double density)
        {
            Density = density;
        }

        public abstract RectangleF CalculateBounds(EntityBase entityBase);

        public abstract RectangleF CalculateBounds(EntityBase entityBase, bool includeRotation);
        public abstract RectangleF CalculateBounds(EntityBase entityBase, object variableData, bool includeRotation);

        public abstract bool IsDataValid(EntityBase entityBase);

        public abstract bool IsDataValid(EntityBase entityBase, object variableData);

        public abstract SizeF Measure(EntityBase entityBase, object variableData);

        public abstract SizeF Measure(EntityBase entityBase);

        public abstract void Render(DrawingContext drawingContext, Brush brush, Pen pen, EntityBase entityBase, DrawMode drawMode, RenderOverride rendererOverride);

        public abstract void Render(DrawingContext drawingContext, Brush brush, Pen pen, EntityBase entityBase, DrawMode drawMode);
    }
}
