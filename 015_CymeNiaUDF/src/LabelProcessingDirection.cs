namespace CymeNia.UDF
{
    /// <summary>
    /// These are special enums for tasks in the label processing.
    /// </summary>
    public enum LabelProcessingDirection
    {
        /// <summary>
        /// Values are fixed explicitly, so reordering the members does not change them.
        /// </summary>
        Horizontal = 0,
        Vertical = 1,
    }
}
