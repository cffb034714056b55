namespace CymeNia.UDF.Enumerations
{
    /// <summary>
    /// NoWeeding is 0, so an unset field produces no weeding tabs.
    /// </summary>
    public enum WeedingType
    {
        /// <summary>
        /// No weeding tab is generated
        /// </summary>
        NoWeeding,
        /// <summary>
        /// Weeding tabs are generated around poylines
        /// </summary>
        WeedLine,
        /// <summary>
        /// Weeding tabs are generated around poylines and text
        /// </summary>
        WeedObject,
        /// <summary>
        /// Text is weeded around one box that holds the whole text
        /// </summary>
        Weed_Last_Line,
        /// <summary>
        /// Text is weeded around a box for each paragraph
        /// </summary>
        Weed_By_Item
    }
}
