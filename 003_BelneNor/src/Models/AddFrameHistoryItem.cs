/*
 * Records the addition of a frame to the editor surface as an undoable history entry. Redo applies
 * the stored frame type. Undo goes back to the frame that was active before, or clears the frame
 * when there was none. Listeners are told through the default weak-reference messenger, so they
 * need no reference to the item. EditorSurface must be assigned before either call.
 */
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Messages;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using CymeNia.LabelEditor.CommandHistory;


namespace BelneNor.Models
{
    public class AddFrameHistoryItem : IHistoryItemEx
    {
        #region Class

        #region Private Fields
        private readonly FrameTypes _frameType;
        private readonly FrameTypes? _previousFrame;
        #endregion

        #region Constructors
        public AddFrameHistoryItem(FrameTypes frameType, FrameTypes? previousFrame)
        {
            _frameType = frameType;
            _previousFrame = previousFrame;
        }
        #endregion

        #region Public Properties

        public IEditorSurface EditorSurface { get; set; } = null!;
        #endregion

        #endregion

        #region Interface
        #region Public Constants
        public const string FrameUpdatedMessage = nameof(FrameUpdatedMessage);
        #endregion

        #region IHistoryItem

        public void Redo() => SetFrame(_frameType);

        public void Undo()
        {
            // A null previous frame means this item added the first frame, so undo has to remove
            // the frame and reset its width rather than switch back.
            if (_previousFrame is {} previousFrame)
            {
                SetFrame(previousFrame);
            }
            else if (EditorSurface.Frame != null)
            {
                EditorSurface.Frame = null;
                EditorSurface.FrameWidth = 0;

                WeakReferenceMessenger.Default.Send(new FrameUpdatedMessage(null));
            }
        }
        #endregion

        private void SetFrame(FrameTypes frameType)
        {
            // True only when the surface had no frame yet, so switching from one frame type to
            // another sets the frame without sending a message.
            var isDifferentFrame = !EditorSurface.Frame.HasValue;
            EditorSurface.Frame = frameType;

            if (isDifferentFrame)
            {
                WeakReferenceMessenger.Default.Send(new FrameUpdatedMessage(frameType));
            }
        }
        
        #endregion
    }
}
