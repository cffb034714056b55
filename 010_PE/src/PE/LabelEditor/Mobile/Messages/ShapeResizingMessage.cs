using CommunityToolkit.Mvvm.Messaging.Messages;

namespace PE.LabelEditor.Mobile.Messages
{
    /// <summary>
    /// A class representing a message sent when a shape on a <see cref="LabelSurface">label</see> is being resized.
    /// </summary>
    public sealed class ShapeResizingMessage : ValueChangedMessage<bool>
    {
        /// <summary>
        /// True while a resize is in progress, false once it ends.
        /// </summary>
        public ShapeResizingMessage(bool isResizing) : base(isResizing)
        {
        }
    }
}
