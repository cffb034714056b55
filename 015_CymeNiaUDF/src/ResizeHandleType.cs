namespace CymeNia.UDF
{
    /// <summary>
    /// Enumerates the special resize behaviours for UDF Visualisation types.
    /// </summary>
    public enum ResizeHandleType
    {
        /// <summary>
        /// The default resizing option, and this will be honored if nothing else is specified.
        /// </summary>
        Both,

        /// <summary>
        /// Both is 0, so an unset field keeps the default resizing. Values follow declaration
        /// order.
        /// </summary>
        HorizontalOnly,

        VerticalOnly,

        RightOnly,

        DownOnly,

        DownAndRightOnly,

        /// <summary>
        /// Allows for disabling resize options.
        /// </summary>
        None
    }
}
