using System.Drawing;
using CymeNia.UDF;
using PE.Renderers;

namespace PE.BarcodeLibrary.Phase2Renderers
{
    /// <summary>
    /// Defines a barcode renderer interface, can be used to render and measure
    /// barcode objects.
    /// </summary>
    public interface IRenderer
    {
        // rendering methods
        void Render(DrawingContext drawingContext, Brush brush, Pen pen, EntityBase labelObject, DrawMode drawMode, RenderOverride renderOverrides);
        /// <summary>
        /// Overload without render overrides, for callers that need no per-call changes.
        /// </summary>
        void Render(DrawingContext drawingContext, Brush brush, Pen pen, EntityBase labelObject, DrawMode drawMode);

        // measuring methods
        SizeF Measure(EntityBase labelObject, object variableData);
        /// <summary>
        /// Measures using the object's own data; the other overload measures supplied variable data
        /// instead.
        /// </summary>
        SizeF Measure(EntityBase labelObject);

        /// <summary>
        /// Calculates the bounds of an object using the vector data, this method
        /// should be considered fast, espcially with vector data, as it won't
        /// actually render or concatenate any paths.
        /// </summary>
        RectangleF CalculateBounds(EntityBase labelObject);

        /// <summary>
        /// Calculates the bounds of an object using the vector data, this method
        /// should be considered fast, espcially with vector data, as it won't
        /// actually render or concatenate any paths.
        /// </summary>
        RectangleF CalculateBounds(EntityBase labelObject, bool includeRotation);

        /// <summary>
        /// Calculates the bounds of an object using the vector data, this method
        /// should be considered fast, espcially with vector data, as it won't
        /// actually render or concatenate any paths.
        /// </summary>
        RectangleF CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation);

        /// <summary>
        /// Checks to see if the data inside of the labelObject is valid when 
        /// passed to the renderer without having to actually render the object.
        /// </summary>
        bool IsDataValid(EntityBase labelObject);

        /// <summary>
        /// Checks to see if the data inside of the labelObject is valid when 
        /// passed to the renderer without having to actually render the object.
        /// </summary>
        bool IsDataValid(EntityBase labelObject, object variableData);
    }
}
