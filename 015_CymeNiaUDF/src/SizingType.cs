namespace CymeNia.UDF
{
    /// <summary>
    /// KeepOriginalSize is 0, the value of an unset field.
    /// </summary>
    public enum SizingType
    {
        KeepOriginalSize,
        AllowSizing,
        AllowStretching
    }
}
