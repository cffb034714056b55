/*
 * Records deleting a label's frame. Redo clears the frame and sets its width to zero on the editor
 * surface, and Undo restores the saved type and width. Each then broadcasts a FrameUpdatedMessage
 * through the default weak-reference messenger, carrying null after a delete. EditorSurface must
 * be set before either call.
 */
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Messages;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using CymeNia.LabelEditor.CommandHistory;

namespace BelneNor.Models
{
	public class DeleteFrameHistoryItem : IHistoryItemEx
	{
		private readonly FrameTypes _frameType;
		private readonly double _frameWidth;
		public IEditorSurface EditorSurface { get; set; }

		public DeleteFrameHistoryItem(FrameTypes frameType, double frameWidth)
		{
			_frameType = frameType;
			_frameWidth = frameWidth;
		}

		public void Redo()
		{
			EditorSurface.Frame = null;
			EditorSurface.FrameWidth = 0;
			WeakReferenceMessenger.Default.Send(new FrameUpdatedMessage(null));
		}

		public void Undo()
		{
			// Undo restores the frame type and then the width, in points, the frame had when deleted.
			EditorSurface.Frame = _frameType;
			EditorSurface.FrameWidth = _frameWidth;
			WeakReferenceMessenger.Default.Send(new FrameUpdatedMessage(_frameType));
		}
	}
}
