namespace CymeNia.UDF
{
    /// <summary>
    /// Names of the dynamic properties an entity carries for its object copies (see
    /// EntityBaseExtensions.GetObjectCopiedId and GetObjectCopiedLayoutType).
    /// </summary>
    public static class UdfPropertyKeys
    {
        public const string ObjectCopyIdKey = "ObjectCopiedSetIdKey";

        public const string ObjectCopyLayoutTypeKey = "ObjectCopyLayoutType";
    }
}
