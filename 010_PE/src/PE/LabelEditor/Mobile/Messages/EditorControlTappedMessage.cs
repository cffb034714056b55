namespace PE.LabelEditor.Mobile.Messages
{
    /// <summary>
    /// A class representing a message sent when an editor control is tapped.
    /// https://learn.microsoft.com/en-us/dotnet/communitytoolkit/mvvm/messenger
    /// </summary>
    public sealed class EditorControlTappedMessage
    {
    }
}
