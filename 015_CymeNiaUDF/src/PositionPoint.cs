namespace CymeNia.UDF
{
    /// <summary>
    /// This is an enumeration to describe the possible values for specifying a position with
    /// an entity to control the entity's movement and/or scaling.
    /// </summary>
    public enum PositionPoint
    {
        // Normal un-adjusted points
        None,
        /// <summary>
        /// Plain points come first, and their print-resolution (HR) counterparts follow from
        /// HRTopLeft. The TopOfChar points have no HR counterpart. Values follow position, so
        /// inserting a point renumbers everything after it.
        /// </summary>
        TopLeft,
        TopLeftInner,
        TopMiddle,
        TopRight,
        TopRightInner,
        MiddleLeft,
        MiddleRight,
        BottomLeft,
        BottomLeftInner,
        BottomMiddle,
        BottomRight,
        BottomRightInner,
        BaseLeft,
        BaseLeftInner,
        BaseMiddle,
        BaseRight,
        BaseRightInner,
        TopOfCharLeft,
        TopOfCharLeftInner,
        TopOfCharRight,
        TopOfCharRightInner,
        BottomOfDescenderLeft,
        BottomOfDescenderLeftInner,
        BottomOfDescenderRight,
        BottomOfDescenderRightInner,
        TopOfNotchLeft,
        TopOfNotchRight,

        // Print Resolution adjusted points
        HRTopLeft,
        HRTopLeftInner,
        HRTopMiddle,
        HRTopRight,
        HRTopRightInner,
        HRMiddleLeft,
        HRMiddleRight,
        HRBottomLeft,
        HRBottomLeftInner,
        HRBottomMiddle,
        HRBottomRight,
        HRBottomRightInner,
        HRBaseLeft,
        HRBaseLeftInner,
        HRBaseMiddle,
        HRBaseRight,
        HRBaseRightInner,
        HRBottomOfDescenderLeft,
        HRBottomOfDescenderLeftInner,
        HRBottomOfDescenderRight,
        HRBottomOfDescenderRightInner,
        HRTopOfNotchLeft,
        HRTopOfNotchRight,

        // End of normal and adjusted points.
        Center,
        /// <summary>
        /// LAST follows both point groups and Center. The members after it belong to neither group.
        /// </summary>
        LAST,
        BeginMiddle,
        EndMiddle,
        BeginInnerMiddle,
        EndInnerMiddle,
        BeginLeft,
        BeginRight,
        EndLeft,
        EndRight,
        Free,
        /// <summary>
        /// The lower left corner of the entity's box as laid out before rotation.
        /// </summary>
        LowerLeft,
        /// <summary>
        /// EAN/UPC human readable text set between the guard bars, below the bars (AutoText) or
        /// above them (AutoTextTop).
        /// </summary>
        AutoText,
        AutoTextTop
    }
}
