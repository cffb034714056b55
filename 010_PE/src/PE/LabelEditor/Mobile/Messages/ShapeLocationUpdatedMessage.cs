namespace PE.LabelEditor.Mobile.Messages
{
    using Microsoft.Maui.Controls;
    using PE.LabelEditor.Mobile.Shapes;

    /// <summary>
    /// A class representing a message sent when a <see cref="Shape" /> has been moved or resized.
    /// https://learn.microsoft.com/en-us/dotnet/communitytoolkit/mvvm/messenger
    /// </summary>
    public sealed class ShapeLocationUpdatedMessage
    {
        /// <summary>
        /// Gets a <see cref="Label" /> for which an event occurred.
        /// </summary>
        public Mobile.Label Label
        {
            // Set only by the constructor; the label that holds the moved or resized shape.
            get;
        }

        /// <summary>
        /// Gets a <see cref="Shape" /> that was moved or resized.
        /// </summary>
        public ShapeBase Shape
        {
            // The shape whose bounds changed.
            get;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeLocationUpdatedMessage" /> class.
        /// </summary>
        /// <param name="label">The label holding the shape.</param>
        /// <param name="shape">The shape that was moved or resized.</param>
        public ShapeLocationUpdatedMessage(Mobile.Label label, ShapeBase shape)
        {
            Label = label;
            Shape = shape;
        }
    }
}
