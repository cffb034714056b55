namespace PE.LabelEditor.Mobile.Messages
{
    /// <summary>
    /// A class representing a message sent when the Mirror Linked Text box has been updated
    /// https://learn.microsoft.com/en-us/dotnet/communitytoolkit/mvvm/messenger
    /// </summary>
    internal sealed class MirrorLinkedPropertiesUpdatedMessage
    {
    }
}
