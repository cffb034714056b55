namespace CymeNia.UDF
{
    /// <summary>
    /// Auto is 0, so an unset field lets the data decide the shape.
    /// </summary>
    public enum DmxShape
    {
        /// <summary>
        /// The size of the barcode is determined by the size of the data to encode.
        /// </summary>
        Auto,

        /// <summary>
        /// The barcode is square.
        /// </summary>
        Square,

        /// <summary>
        /// The barcode is rectangular.
        /// </summary>
        Rectangular
    }
}
