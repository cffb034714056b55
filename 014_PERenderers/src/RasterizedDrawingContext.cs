namespace PE.Renderers
{
    /// <summary>
    /// The base for contexts that draw to a pixel surface of a fixed size and resolution.
    /// </summary>
    public abstract class RasterizedDrawingContext : DrawingContext
    {
        protected RasterizedDrawingContext(double width, double height, double dpix, double dpiy)
        {
            Width = width;
            Height = height;
            DpiX = dpix;
            DpiY = dpiy;
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public double Width { get; private set; }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public double Height { get; private set; }

        /// <summary>
        /// Gets the dpix.
        /// </summary>
        /// <value>
        /// The dpix.
        /// </value>
        public double DpiX { get; private set; }

        /// <summary>
        /// Gets the dpiy.
        /// </summary>
        /// <value>
        /// The dpiy.
        /// </value>
        public double DpiY { get; private set; }

        /// <summary>
        /// Gets the standard DPIX value.
        /// </summary>
        public static double StandardDpiX
        {
            get
            {
                // Entity sizes in inches are multiplied by this value to get device-independent
                // units, so one inch equals 96 units.
                return 96;
            }
        }

        /// <summary>
        /// Gets the standard DPIY value.
        /// </summary>
        public static double StandardDpiY
        {
            get
            {
                return 96;
            }
        }

        /// <summary>
        /// Gets the ScaleX.
        /// </summary>
        /// <value>
        /// The ScaleX.
        /// </value>
        public double ScaleX { get { return this.DpiX / 96; } }

        /// <summary>
        /// Gets the ScaleY.
        /// </summary>
        /// <value>
        /// The ScaleY.
        /// </value>
        public double ScaleY { get { return this.DpiY / 96; } }

        public abstract object GetDrawingArea();
    }
}
