//Resources/Shapes/ISupportText.cs
namespace PE.LabelEditor.Mobile.Shapes.Interfaces
{
    /// <summary>
    /// Text capability: permission to set alignment, an emptiness check and an untyped value.
    /// </summary>
    public interface ISupportText
    {
        bool CanUserSetHorizontalAlign { get; }

        bool HasValue();

        object ValueAsObject { get; set; }
    }
}
