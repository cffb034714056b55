//Resources/Enums/CutOutlineType.cs

namespace PE.LabelEditor.Mobile.Enums
{
    /// <summary>
    /// Cut outline shapes: circle, rectangle, rounded triangle, or plain CutOutline.
    /// </summary>
    public enum CutOutlineType
    {
        CutOutlineCircle, 
        CutOutlineRectangle,
        CutOutlineRoundedTriangle,
        CutOutline,
    }
}
