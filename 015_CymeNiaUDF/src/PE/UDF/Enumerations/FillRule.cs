namespace PE.UDF.Enumerations
{
    /// <summary>
    /// Defines interior fill algorithm for self-intersecting polygons
    /// </summary>
    public enum FillRule
    {
        /// <summary>
        /// Alternate mode
        /// </summary>
        EvenOdd,

        /// <summary>
        /// Fill mode
        /// </summary>
        Nonzero
    }
}
