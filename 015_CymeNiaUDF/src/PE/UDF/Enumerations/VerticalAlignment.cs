namespace PE.UDF.Enumerations
{
    /// <summary>
    /// Defines vertical alignment in a container
    /// </summary>
    public enum VerticalAlignment
    {
        /// <summary>
        /// Top is 0, so an unset field means Top. Values follow declaration order.
        /// </summary>
        Top,
        Center,
        Bottom,
        Stretch,
        /// <summary>
        /// Centred on the height of the frame a row of laid-out elements stands in (the pipe marker
        /// layouts).
        /// </summary>
        StandardCentered
    }
}
