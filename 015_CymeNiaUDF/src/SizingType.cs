namespace CymeNia.UDF
{
    /// <summary>
    /// KeepOriginalSize is 0, the value of an unset field.
    /// </summary>
    public enum SizingType
    {
        KeepOriginalSize,
        AllowSizing,
        AllowStretching,
        /// <summary>
        /// The image keeps its aspect ratio: it fills the entity's width or height and is centred
        /// along the other.
        /// </summary>
        AspectFit
    }
}
