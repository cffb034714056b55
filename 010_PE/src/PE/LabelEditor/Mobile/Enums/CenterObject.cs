//Resources/Enums/CenterObject.cs

namespace PE.LabelEditor.Mobile.Enums
{
    /// <summary>
    /// Axis along which to center an object: horizontal or vertical.
    /// </summary>
    public enum CenterObject
    {
        Horizontal,
        Vertical,
    }
}
