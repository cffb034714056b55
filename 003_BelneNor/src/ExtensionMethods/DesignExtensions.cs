/*
 * Two helpers over a design. One reads the fore color of the first non-container entity on the
 * design's first side and returns null when the design, side or entity is missing. The other
 * visits every region and strips object-copy properties from entities whose copy layout is set to
 * something other than None.
 */
using Microsoft.Maui.Controls;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using Color = System.Drawing.Color;
using Region = CymeNia.UDF.Region;

namespace BelneNor.ExtensionMethods
{
	public static class DesignExtensions
	{
		public static Color? GetFirstEntityForeColor(this Design design)
		{
			if (design is null)
			{
				return null;
			}

			Region firstSide = design.FirstSide;
			if (firstSide is null)
			{
				return null;
			}

			// FirstOrDefault gives null on a side with no such entities, and the ?. then returns
			// null instead of throwing.
			EntityBase entity = firstSide.LabelEntities.GetNonContainerEntities().FirstOrDefault();
			return entity?.ForeColor;
		}

		public static void RemoveAdvancedObjectCopiesProperties(this Design design)
		{
			foreach (var region in design.Regions)
			{
				// Entities whose layout type cannot be read, or whose layout is None, are left
				// untouched.
				foreach (var entity in region.LabelEntities.GetNonContainerEntities()
					.OfType<EntityWithDynamicProperties>()
					.Where(e => e.GetObjectCopiedLayoutType(out ObjectCopyLayoutType? layoutType) && layoutType != ObjectCopyLayoutType.None))
				{
					entity.RemoveObjectCopiedPropertiesFromEntity();
				}
			}
		}
	}
}
