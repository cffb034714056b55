namespace PE.UDF.Enumerations
{
    /// <summary>
    /// Describes the various modes for alignment text within multiline textbox.
    /// </summary>
    public enum TextAlignment
    {
        /// <summary>
        /// Text is aligned to left.
        /// </summary>
        Left,

        /// <summary>
        /// Text is aligned to right.
        /// </summary>
        Right,

        /// <summary>
        /// Text is aligned to center.
        /// </summary>
        Center,

        /// <summary>
        /// Text is justified.
        /// </summary>
        Justify,
    }
}
