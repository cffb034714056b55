namespace CymeNia.UDF
{
    /// <summary>
    /// Quick Response Codes can have one of four error correction levels.
    /// This enumerated type lets us define them in a readable/human friendly way.
    /// </summary>
    public enum QRErrorCorrection
    {
        /// <summary>
        /// Levels run from L to H as values 0 to 3.
        /// </summary>
        L,
        M,
        Q,
        H
    }
}
