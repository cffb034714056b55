/*
 * Binds rectangle shapes to the generic composite handler with no added behavior.
 */
using PE.LabelEditor.Mobile.Platforms.Android;
using PE.LabelEditor.Mobile.Shapes;

namespace PE.LabelEditor.Mobile.Handlers
{
	public class RectangleViewHandler : CompositeBaseHandler<RectangleShape>
	{
		public RectangleViewHandler()
		{
		}
	}
}
