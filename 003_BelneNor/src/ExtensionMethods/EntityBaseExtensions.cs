/*
 * Checks whether a label entity lies outside its allowed area, computes rotated bounds, orders
 * zones by distance and copies an entity onto labels. The bounds check measures the entity either
 * against the printable area passed in or, when the entity sits in a zone container, against that
 * zone's rotated bounds. It grows that area by a small tolerance and stores the result in
 * HasError. Zone ordering and the bounds check both rely on GetRotatedBoundsInInches.
 */
using System.Drawing;
using PE.LabelEditor.Mobile;
using PE.Renderers;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using CymeNia.UDF;
using BelneNor.Pages;

namespace BelneNor.ExtensionMethods
{
	public static class EntityBaseExtensions
	{
		/// <summary>
		/// About 0.0104 inch, added to each side of the allowed area before the containment test.
		/// </summary>
		private static double _tolerance = 0.010416666666666666;

		public static bool CheckIfEntityHasBoundsError(this EntityBase entity, EditorSurface editorSurface,
			RectangleF printableBoundsInInches)
		{
			try
			{
				// When the type has no renderer, the method returns false and leaves HasError
				// unchanged.
				IRenderer renderer = RendererFactory.GetRenderer(entity.TypeId);
				if (renderer is null)
				{
					return false;
				}

				if (editorSurface.IsLineMode)
				{
					// In line mode, an auto-fitting rich text entity is never flagged, and any
					// earlier error is cleared.
					if (entity is RichTextEntity { AutoFit: true })
					{
						entity.HasError = false;
						return false;
					}
				}

				RectangleF bounds;
				if (entity.Parent is ZoneContainerEntity zoneContainerEntity)
				{
					// A rich text entity with no text inside a zone counts as in bounds.
					if (entity is RichTextEntity { Value.Text: null or "" })
					{
						entity.HasError = false;
						return false;
					}

					bounds = entity.GetRotatedBoundsInInches();
					var masterZoneBounds = zoneContainerEntity.GetRotatedBoundsInInches();

					if (zoneContainerEntity.IsWiremarked)
					{
						if (entity is RichTextEntity richTextEntity)
						{
							// Rich text lines after the zone's last original text line collapse to
							// a zero-height box at the zone's top, so in effect only their
							// horizontal extent is tested.
							if (richTextEntity.LineNumber > zoneContainerEntity.LineNumberOfLastOriginalText)
							{
								bounds.Height = 0;
								bounds.Y = masterZoneBounds.Top;
							}
						}
					}

					// RectangleF is a struct passed by value, so replacing it here leaves the
					// caller's rectangle unchanged.
					printableBoundsInInches = masterZoneBounds;
				}
				else
				{
					if (entity is BarcodeEntity barcode)
					{
						// Barcode bounds come from the renderer in dots and are converted to
						// inches; the entity's rotation is not applied to them.
						var barcodeBounds = renderer.CalculateBounds(barcode);
						bounds = barcodeBounds.DotsToInches();
					}
					else
					{
						bounds = entity.GetRotatedBoundsInInches();
					}
				}

				printableBoundsInInches.Inflate((float)_tolerance, (float)_tolerance);
				// A zero-height entity is never flagged, whatever its position.
				entity.HasError = !printableBoundsInInches.Contains(bounds) && !(entity.Height == 0);

				return entity.HasError;
			}
			catch (Exception ex)
			{
				// Any exception is logged, and the method then returns false.
				ProxyLogger.Instance.Error(entity.GetType(), ex, "Error while checking if an entity has bounds errors.");
			}

			return false;
		}

		public static RectangleF GetRotatedBoundsInInches(this EntityBase entity)
		{
			RectangleF bounds = entity.GetBounds();
			// The box is rotated about its own center by entity.Rotation.
			return bounds.Rotate(bounds.GetCenter(), entity.Rotation);
		}

		public static IEnumerable<RectangleF> SortZonesByClosestCenterToEntityCenter(
			this EntityBase entity,
			IEnumerable<RectangleF> printableZoneBoundsInInches)
		{
			if (entity is null || printableZoneBoundsInInches is null)
			{
				// Thrown without a parameter name, for either null argument.
				throw new ArgumentNullException();
			}

			var entityCenterPoint = entity.GetRotatedBoundsInInches().GetCenter();

			var tupleList = new List<Tuple<double, RectangleF>>();
			foreach (var zoneBounds in printableZoneBoundsInInches)
			{
				// Euclidean distance between centers: for an entity centered at (1,1), zones
				// centered at (4,5) and (1,2) get 5 and 1, so the second zone comes first.
				tupleList.Add(new Tuple<double, RectangleF>((Math.Sqrt(Math.Pow(entityCenterPoint.X - zoneBounds.GetCenter().X, 2) + Math.Pow(entityCenterPoint.Y - zoneBounds.GetCenter().Y, 2))), zoneBounds));
			}

			// OrderBy is stable, so zones at equal distances keep their input order; the
			// projection itself is deferred until enumerated.
			IEnumerable<RectangleF> rectanglesOrdered =
				from x in tupleList.OrderBy(d => d.Item1).ToList()
				select x.Item2;

			return rectanglesOrdered;
		}
		
		public static CreatedAndDeletedEntityModel TurnOnObjectCopyToAllLabels(this EntityBase entity, EditorSurface editorSurface)
		{
			if (editorSurface == null)
			{
				throw new ArgumentNullException(nameof(editorSurface));
			}
			// The affected labels run with a step of 1 from the entity's start label number
			// through the count of label contents.
			var affectedLabels = ObjectCopiesHelper.GetAffectedLabelNumbersForEveryX(entity.ParentRegion.LabelContents.FindLabelEntity(entity).StartLabelNbr, 1, entity.ParentRegion.LabelContents.Count);
			
			// For a placeholder, template placeholders on the affected labels are removed before
			// the copy is made.
			if (entity.IsPlaceholder())
			{
				EditorPage.RemoveTemplatePlaceholdersForCopiedObject(editorSurface, entity, affectedLabels);
			}
			
			return ObjectCopiesHelper.CopyObject(entity.ParentRegion.OwnerDesign, entity, affectedLabels, ObjectCopyLayoutType.None, 0);
		}
	}
}
