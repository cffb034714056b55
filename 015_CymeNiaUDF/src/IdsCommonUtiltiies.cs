namespace CymeNia.UDF
{
    /// <summary>
    /// UDF schema versions at which the layout of stored data changed.
    /// </summary>
    public static class IdsCommonUtiltiies
    {
        /// <summary>The last version that keeps image bytes inside the image entity.</summary>
        public const int SchemaVersion49 = 49;

        /// <summary>The first version with data binding on images and groups.</summary>
        public const int SchemaVersion51 = 51;

        /// <summary>The first version with the unique flag on bound entities.</summary>
        public const int SchemaVersion53 = 53;
    }
}
