namespace PE.MonitoringEngine.Protocol.BMP
{
    /// <summary>
    /// Represents the zone info.
    /// </summary>
    public class BmpZoneInfo
    {
        /// <summary>
        /// Gets or sets the id for use in tracking the zone.
        /// </summary>
        /// <value>The id.</value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        public ushort Width { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public ushort Height { get; set; }

        /// <summary>
        /// Gets or sets the X offset.
        /// </summary>
        /// <value>The X offset.</value>
        public ushort XOffset { get; set; }

        /// <summary>
        /// Gets or sets the Y offset.
        /// </summary>
        /// <value>The Y offset.</value>
        public ushort YOffset { get; set; }

        /// <summary>
        /// Gets or sets the zone shape.
        /// </summary>
        /// <value>The zone shape.</value>
        public ZoneShape ZoneShape { get; set; }

        /// <summary>
        /// Gets or sets the type of the zone.
        /// </summary>
        /// <value>The type of the zone.</value>
        public BMPZoneType BmpZoneType { get; set; }

        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        /// <value>The rotation.</value>
        public Rotation Rotation { get; set; }
    }
}
