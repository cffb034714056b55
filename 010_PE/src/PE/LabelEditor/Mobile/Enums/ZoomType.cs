//Resources/Enums/ZoomType.cs

namespace PE.LabelEditor.Mobile.Enums
{
    /// <summary>
    /// The axis a zoom applies to, or Both.
    /// </summary>
    public enum ZoomType
    {
        Horizontal,
        Verticle,
        Both
    }
}
