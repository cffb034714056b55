namespace CymeNia.UDF
{
    // The type "config" class which configures 
    // the global default values for tools and shapes.
    public static class ConfigConstants
    {
        // Entry node constant strings
        public const string Entry = "Entry";
        /// <summary>
        /// Each string must match the configuration's element names exactly. PackUriSyntax includes
        /// the scheme separator, so it can be used directly as a prefix.
        /// </summary>
        public const string Description = "Description";
        public const string TypeId = "TypeId";
        public const string Assembly = "Assembly";
        public const string ClassName = "ClassName";
        public const string Tool = "Tool";
        public const string Entity = "Entity";
        public const string Renderer = "Renderer";
        public const string Shape = "Shape";
        public const string ShapePreview = "ShapePreview";
        public const string PrintRenderer = "PrintRenderer";

        // The pack syntax
        public const string PackUriSyntax = "pack://";
    }
}
