//Resources/Enums/FrameTypes.cs


namespace PE.LabelEditor.Mobile.Enums
{
    /// <summary>
    /// No values are assigned, so they run from 0 for RectangleFrame through 13 for Border12, with
    /// Border1 at 2.
    /// </summary>
    public enum FrameTypes
    {
        RectangleFrame,
        RoundedRectangleFrame,
        Border1,
        Border2,
        Border3,
        Border4,
        Border5,
        Border6,
        Border7,
        Border8,
        Border9,
        Border10,
        Border11,
        Border12
    }
}
