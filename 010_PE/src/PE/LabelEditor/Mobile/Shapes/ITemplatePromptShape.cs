//Resources/Shapes/ITemplatePromptShape.cs
namespace PE.LabelEditor.Mobile.Shapes
{
    /// <summary>
    /// Shape with editable prompt text that is updated when a template runs.
    /// </summary>
    public interface ITemplatePromptShape
    {
        string PromptText { get; set; }

        void UpdateForTemplateRun();
    }
}
