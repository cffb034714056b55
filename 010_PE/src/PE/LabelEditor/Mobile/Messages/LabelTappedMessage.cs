namespace PE.LabelEditor.Mobile.Messages
{
    using Microsoft.Maui.Controls;

    /// <summary>
    /// A class representing a message sent when a <see cref="Label" /> has been tapped.
    /// https://learn.microsoft.com/en-us/dotnet/communitytoolkit/mvvm/messenger
    /// </summary>
    public sealed class LabelTappedMessage
    {
        /// <summary>
        /// Gets a <see cref="Label" /> for which an event occured.
        /// </summary>
        public Mobile.Label Label
        {
            // Set only by the constructor.
            get;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelTappedMessage" /> class.
        /// </summary>
        /// <param name="label">The label that was tapped.</param>
        /// <param name="touchGestureArg">A TouchGestureArg containing information about the touch event.</param>
        public LabelTappedMessage(TouchGestureArg touchGestureArg, Mobile.Label label = null)
        {
            // The tapped label is optional and may be null when no label is supplied.
            TouchGestureArg = touchGestureArg;
            Label = label;
        }
        public TouchGestureArg TouchGestureArg { get; }
    }
}
