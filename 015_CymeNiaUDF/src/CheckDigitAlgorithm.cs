namespace CymeNia.UDF
{
    /// <summary>
    /// None is 0, so an unset field applies no check digit. Values follow declaration order.
    /// </summary>
    public enum CheckDigitAlgorithm
    {
        None,
        MOD10,
        MOD10IBM,
        BIMOD10IBM,
        MOD10Pattern212,
        MOD11,
        MOD1110IBM,
        MOD11IBM,
        BIMOD11,
        MOD43,
        MOD47,
        BIMOD47,
        MOD103,
        POSTNET,
        CodablockF,
        MOD10103,
        /// <summary>
        /// The barcode type's own check digit, whichever its encoder uses: what an unset (None) algorithm gets
        /// from the encoders, so a type whose check digit is built in (EAN, UPC, Code 93, ITF-14) encodes with it.
        /// </summary>
        Default = None
    }
}
