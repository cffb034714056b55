namespace BelneNor
{
    /// <summary>
    /// State of the ELM Lite first-time coaching that the editor's layout follows.
    /// </summary>
    static class ElmLiteFirstTimeCoaching
    {
        /// <summary>
        /// Whether the ribbon guide is open in its side layout (a tablet in landscape: the guide and its
        /// scrim stand to the right of the vertical ribbon), so that a new size lays it out again.
        /// </summary>
        internal static bool IsRightSidePanelOpen { get; set; }
    }
}
