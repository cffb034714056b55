/*
 * Gathers the image and group entities of a selection, reduces their settings to shared values,
 * and keeps a baseline copy in original so that edits can be detected and written back.
 * LoadFromEntities sets both the current values and the baseline, while ReloadNewValues refreshes
 * only the current values. ApplyPropertiesToEntities pushes the current values to every collected
 * image and group through ApplyTo, and ApplyChangesToEntities does so only when IsChanged reports
 * a difference from the baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CymeNia.UDF;

namespace PE.LabelProperties.PropertyHolders
{
	public class ImagePropertyHolder : ImageProperties, IPropertyHolder
	{
		private IEnumerable<ImageEntity> graphicEntities;
		private readonly ImageProperties original;
		public ImageProperties Original
		{
			get { return original; }
		}

		private IEnumerable<GroupEntity> groupEntities;

		public ImagePropertyHolder()
		{
			graphicEntities = new List<ImageEntity>();
			groupEntities = new List<GroupEntity>();
			original = new ImageProperties();
		}

		public ImagePropertyHolder(ImagePropertyHolder properties)
		{
			// The entity arrays are shared with the source holder; the baseline is cloned and the
			// current values are copied.
			graphicEntities = properties.graphicEntities;
			groupEntities = properties.groupEntities;
			original = properties.original.Clone();
			properties.CopyTo(this);
		}

		public void LoadFromEntities(IEnumerable<EntityBase> labelEntities)
		{
			ReloadNewValues(labelEntities);

			// Copying after the reload makes the baseline equal the freshly loaded values, so
			// IsChanged starts out false.
			CopyTo(original);
		}

		public void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
		{
			graphicEntities = GetAllGraphicEntities(labelEntities);
			groupEntities = GetAllGroupEntities(labelEntities);
			MonochromizeImage = GetMonochromize(graphicEntities);
			FileName = GetFileName(graphicEntities);
			SizeType = GetSizeType(graphicEntities);

			// Aspect ratio combines two sources, each null when it has no data: images give true
			// if any uses AllowSizing, and groups give true only if every flagged group is true.
			// With both present the result is their AND; otherwise it is whichever exists, or
			// null. Example: one AllowSizing image and groups flagged true and false give true &&
			// false = false.
			bool? containsCropToSizeType = null;
			bool? maintainAspectRatioInGroup = null;
			
			if (graphicEntities.Any())
				 containsCropToSizeType = graphicEntities.Any(x => x.SizeType == SizingType.AllowSizing);
			 
			maintainAspectRatioInGroup = GetMaintainAspectRatio(groupEntities);

			if (containsCropToSizeType.HasValue && maintainAspectRatioInGroup.HasValue)
			{
				this.MaintainAspectRatio = containsCropToSizeType.Value && maintainAspectRatioInGroup.Value;
			}
			else if (containsCropToSizeType.HasValue && !maintainAspectRatioInGroup.HasValue)
			{
				this.MaintainAspectRatio = containsCropToSizeType.Value;	
			}
			else if (!containsCropToSizeType.HasValue && maintainAspectRatioInGroup.HasValue)
			{
				this.MaintainAspectRatio = maintainAspectRatioInGroup.Value;	
			}
			else if (!containsCropToSizeType.HasValue && !maintainAspectRatioInGroup.HasValue)
			{
				this.MaintainAspectRatio = null;	
			}
		}

		private IEnumerable<ImageEntity> GetAllGraphicEntities(IEnumerable<EntityBase> labelEntities)
		{
			// Images are collected from the top level and from one level inside each group; groups
			// nested deeper are not searched.
			var entities = labelEntities.OfType<ImageEntity>().ToList();
			foreach (var entity in labelEntities.Where(x => x is GroupEntity))
			{
				entities.AddRange((entity as GroupEntity).EntityList.OfType<ImageEntity>());
			}

			// The array snapshot keeps later enumerations from re-running the query.
			var entitiesArray = entities.ToArray();
			return entitiesArray;
		}

		private IEnumerable<GroupEntity> GetAllGroupEntities(IEnumerable<EntityBase> labelEntities)
		{
			// Only top-level groups are collected.
			var entities = labelEntities.OfType<GroupEntity>().ToList();

			var entitiesArray = entities.ToArray();
			return entitiesArray;
		}

		private static string GetFileName(IEnumerable<ImageEntity> entities)
		{
			// One distinct value is reported as shared, while several values or no entities at all
			// give null; the next two helpers follow the same rule.
			var distincs = entities.Select(e => e.FilePath).Distinct();
			return distincs.Count() == 1 ? distincs.First() : null;
		}

		private static bool? GetMonochromize(IEnumerable<ImageEntity> entities)
		{
			var distincs = entities.Select(e => e.MonochormizeImage).Distinct();
			return distincs.Count() == 1 ? distincs.First() : (bool?)null;
		}

		private static SizingType? GetSizeType(IEnumerable<ImageEntity> entities)
		{
			var distincs = entities.Select(e => e.SizeType).Distinct();
			return distincs.Count() == 1 ? distincs.First() : (SizingType?)null;
		}
		
		private static bool? GetMaintainAspectRatio(IEnumerable<EntityWithDynamicProperties> entities)
		{
			// Groups without the flag are ignored; the result is null when none has it, and true
			// only when every group that has it is true.
			List<bool> booleans = new List<bool>();
			foreach (var entity in entities)
			{
				if (entity.ContainsBooleanPropertyKey(MAINTAIN_ASPECT_RATIO_IMAGE_FLAG))
				{
					booleans.Add(entity.GetBoolProperty(MAINTAIN_ASPECT_RATIO_IMAGE_FLAG));
				}
			}

			return booleans.Count > 0 ? booleans.All(x => x == true) : (bool?)null;
		}

		public bool IsChanged()
		{
			// Uses the overridden Equals, so only MonochromizeImage, SizeType and
			// MaintainAspectRatio count as changes.
			return !Equals(original);
		}

		public void ApplyChangesToEntities()
		{
			if (!IsChanged())
				return;

			ApplyPropertiesToEntities();
		}

		public void ApplyPropertiesToEntities()
		{
			foreach (var entity in graphicEntities)
			{
				ApplyTo(entity);
			}
			
			foreach (var entity in groupEntities)
			{
				ApplyTo(entity);
			}

		}

		public void ResetOriginal()
		{
			// Makes the current values the new baseline against which IsChanged compares.
			CopyTo(original);
		}

		public IEntityProperties CloneOriginalState()
		{
			return original.Clone();
		}

		public IEntityProperties CloneNewState()
		{
			return Clone();
		}
	}
}
