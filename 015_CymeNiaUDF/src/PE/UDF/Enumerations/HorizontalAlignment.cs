namespace PE.UDF.Enumerations
{
    /// <summary>
    /// Defines horizontal alignment in a container
    /// </summary>
    public enum HorizontalAlignment
    {
        /// <summary>
        /// Left is 0, so an unset field means Left. Values follow declaration order.
        /// </summary>
        Left,
        Center,
        Right,
        Stretch,
        /// <summary>
        /// Placements in a row of laid-out elements (the pipe marker layouts): against the element
        /// before, centred in the room between its neighbours, or against the element after.
        /// </summary>
        LeftTop,
        LeftCentered,
        RightCentered
    }
}
