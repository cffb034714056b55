/*
 * Walks the MAUI element tree upward, either to find the nearest ancestor of a given type or to
 * add up position offsets to a given ancestor.
 */
using Microsoft.Maui.Graphics;

namespace PE.LabelEditor.Mobile.ExtensionMethods
{
	public static class ElementExtensions
	{
		public static T ParentOfType<T>(this Microsoft.Maui.Controls.Element element)
			where T : class
		{
			// The search begins at the parent, so the element itself never matches; a null element
			// or a root element returns null.
			if (element is not { Parent: not null })
			{
				return null;
			}

			Microsoft.Maui.Controls.Element parent = element.Parent;

			// Climbs until a T is found or the root is passed, returning null when no ancestor is
			// a T.
			while (parent is not null and not T)
			{
				parent = parent.Parent;
			}

			return parent as T;
		}

		public static Point GetPositionRelativeToAncestor(this Microsoft.Maui.Controls.VisualElement view, Microsoft.Maui.Controls.VisualElement ancestor)
		{
			var returnValue = new Point(0, 0);

			if (view == null || ancestor == null)
			{
				return returnValue;
			}

			returnValue.X = view.X;
			returnValue.Y = view.Y;
			// Each parent must be a VisualElement or the cast throws; the ancestor's own X and Y
			// are excluded, and if the ancestor is never reached, offsets add up all the way to
			// the root.
			var parent = (Microsoft.Maui.Controls.VisualElement)view.Parent;
			while (parent != null && parent != ancestor)
			{
				returnValue.X += parent.X;
				returnValue.Y += parent.Y;
				parent = (Microsoft.Maui.Controls.VisualElement)parent.Parent;
			}

			return returnValue;
		}
	}
}
