using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Messages;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using CymeNia.LabelEditor.CommandHistory;

namespace BelneNor.Models
{
	/// <summary>
	/// Undo record for removing a frame. EditorSurface must be set before Undo or Redo.
	/// </summary>
	public class DeleteFrameHistoryItem : IHistoryItemEx
	{
		private readonly FrameTypes _frameType;
		public IEditorSurface EditorSurface { get; set; }

		public DeleteFrameHistoryItem(FrameTypes frameType)
		{
			_frameType = frameType;
		}

		public void Redo()
		{
			EditorSurface.Frame = null;
			EditorSurface.FrameWidth = 0;
			// Listeners are told that no frame is present.
			WeakReferenceMessenger.Default.Send(new FrameUpdatedMessage(null));
		}

		public void Undo()
		{
			// Undo restores the frame type but not FrameWidth, which redo set to 0.
			EditorSurface.Frame = _frameType;
			WeakReferenceMessenger.Default.Send(new FrameUpdatedMessage(_frameType));
		}
	}
}
