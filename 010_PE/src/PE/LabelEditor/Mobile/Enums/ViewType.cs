//Resources/Enums/ViewType.cs
namespace PE.LabelEditor.Mobile.Enums
{
    /// <summary>
    /// Orientation of the view: portrait or landscape.
    /// </summary>
    public enum ViewType
    {
        Portrait,
        Landscape
    }
}
