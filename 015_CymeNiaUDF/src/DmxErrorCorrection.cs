namespace CymeNia.UDF
{
    /// <summary>
    /// Stored values are positions, not the digits in the names. ECC000 is 0 and ECC200 is 5.
    /// </summary>
    public enum DmxErrorCorrection
    {
        /// <summary>
        /// No ECC is applied. Only for DmxShape.Rectangular.
        /// </summary>
        ECC000,

        /// <summary>
        /// 50% error correction. Only for DmxShape.Rectangular.
        /// </summary>
        ECC050,

        /// <summary>
        /// 80% error correction. Only for DmxShape.Rectangular.
        /// </summary>
        ECC080,

        /// <summary>
        /// 100% error correction. Only for DmxShape.Rectangular.
        /// </summary>
        ECC100,

        /// <summary>
        /// 140% error correction. Only for DmxShape.Rectangular.
        /// </summary>
        ECC140,

        /// <summary>
        /// Error correction is applied. Only for DmxShape.Square.
        /// </summary>
        ECC200
    }
}
