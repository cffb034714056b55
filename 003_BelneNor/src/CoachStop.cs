namespace BelneNor
{
    /// <summary>
    /// The stops of the editor's coaching tour, in the order the tour shows them; None while no tour
    /// runs.
    /// </summary>
    public enum CoachStop
    {
        None = 0,
        SavePrintTemplateButton,
        VerticalThumbnailPresenter
    }
}
