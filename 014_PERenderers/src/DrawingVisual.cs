namespace PE.Renderers
{
    /// <summary>
    /// Defines a visual object for rendering.
    /// </summary>
    public abstract class DrawingVisual
    {
        /// <summary>
        /// Opens a DrawingContext for this instance.
        /// </summary>
        /// <returns>The DrawingContext instance.</returns>
        public abstract DrawingContext RenderOpen();
    }
}
