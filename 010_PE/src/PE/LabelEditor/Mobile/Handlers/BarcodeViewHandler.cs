/*
 * Gives barcode shapes a view handler through a generic composite handler that adds nothing of its
 * own to the base view handler.
 */
using PE.LabelEditor.Mobile.Platforms.Android;
using PE.LabelEditor.Mobile.Shapes;

namespace PE.LabelEditor.Mobile.Handlers
{
	public class BarcodeViewHandler : CompositeBaseHandler<BarcodeShape>
	{
		public BarcodeViewHandler()
		{
		}
	}

	public class CompositeBaseHandler<T> : BaseViewHandler<T> where T : ShapeBase
	{
		public CompositeBaseHandler()
		{
		}
	}
}
