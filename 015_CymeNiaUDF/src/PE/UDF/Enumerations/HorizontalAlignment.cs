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
        Stretch
    }
}
