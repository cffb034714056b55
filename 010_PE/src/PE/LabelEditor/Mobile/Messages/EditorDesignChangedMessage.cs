using CommunityToolkit.Mvvm.Messaging.Messages;

namespace PE.LabelEditor.Mobile.Messages
{
    /// <summary>
    /// A class representing a message sent when a <see cref="EditorViewModel.LabelDesigns">design</see> is changed.
    /// https://learn.microsoft.com/en-us/dotnet/communitytoolkit/mvvm/messenger
    /// </summary>
    public sealed class EditorDesignChangedMessage : ValueChangedMessage<int>
    {
        /// <summary>
        /// Creates a new instance of the <see cref="EditorDesignChangedMessage"/> class.
        /// </summary>
        /// <param name="changedLabelNumber">
        /// The number of the label to be printed which was changed. Labels are numbered starting with 1.
        /// </param>
        public EditorDesignChangedMessage(int changedLabelNumber) : base(changedLabelNumber)
        {
        }
    }
}
