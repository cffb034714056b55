//Resources/Enums/LineType.cs


namespace PE.LabelEditor.Mobile.Enums
{
    /// <summary>
    /// Orientation of a line: horizontal or vertical.
    /// </summary>
    public enum LineType 
    {
        Horizontal, // = 0
        Vertical // = 1
    }
}
