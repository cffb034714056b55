namespace CymeNia.UDF
{
    /// <summary>
    /// Keys of dynamic properties that several parts read and write.
    /// </summary>
    public static class DynamicPropertyConstants
    {
        /// <summary>
        /// Boolean: the entity is a placeholder the user fills in on each label.
        /// </summary>
        public const string Placeholder = "PLACEHOLDER";
    }
}
