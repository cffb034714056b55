namespace PE.LabelEditor.Mobile.Messages
{
    /// <summary>
    /// A class representing a message sent when a <see cref="LabelSurface">label</see> fails to render.
    /// https://learn.microsoft.com/en-us/dotnet/communitytoolkit/mvvm/messenger
    /// </summary>
    public sealed class FailedToDisplayLabelMessage
    {
    }
}
