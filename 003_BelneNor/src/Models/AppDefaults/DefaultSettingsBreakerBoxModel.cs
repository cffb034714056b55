/*
 * Rebuilds and updates breaker-box label designs from a list of breaker box models, one entry per
 * pole. A pole can be a whole breaker width or a half slot of 0.5. From a saved design file, the
 * model reads back its box width, separator style, orientation and pole count. It then pairs the
 * existing text entities with per-pole bounds. When a model changes, UpdateDesignForNewLabel picks
 * one of four paths, by continuous or die-cut part and by vertical or horizontal layout. Each path
 * returns the created and deleted entities and labels as history data. Continuous parts hold all
 * poles on one label whose length is set from the poles. Die-cut parts use one label per pole and
 * add or delete labels to match.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using BelneNor.Controls;
using BelneNor.Models.BreakerBox;
using Newtonsoft.Json;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using PE.LabelEditor.Mobile;
using CymeNia.Common.ExtensionMethods;
using Label = PE.LabelEditor.Mobile.Label;
using Region = CymeNia.UDF.Region;

namespace BelneNor.Models.AppDefaults;

public sealed class DefaultSettingsBreakerBoxModel : DualEntitySettingsBaseModel
{
	private int _numberOfBoxes;

	private double _boxWidth;

	private BreakerSeparatorType _separatorType;

	public int NumberOfBoxes
	{
		get
		{
			return _numberOfBoxes;
		}
		set
		{
			// The equality check means PropertyChanged is raised only on a real change, so setting
			// the same value again notifies nothing.
			if (_numberOfBoxes != value)
			{
				_numberOfBoxes = value;
				OnPropertyChanged("NumberOfBoxes");
			}
		}
	}

	public double BoxWidth
	{
		get
		{
			return _boxWidth;
		}
		set
		{
			if (_boxWidth != value)
			{
				_boxWidth = value;
				OnPropertyChanged("BoxWidth");
			}
		}
	}

	public BreakerSeparatorType SeparatorType
	{
		get
		{
			return _separatorType;
		}
		set
		{
			if (_separatorType != value)
			{
				_separatorType = value;
				OnPropertyChanged("SeparatorType");
			}
		}
	}

	/// <summary>
	/// Derived from the box settings, so it is excluded from JSON and the setter discards any
	/// value. For example, BoxWidth 0.5 and NumberOfBoxes 4 give 2.0.
	/// </summary>
	[JsonIgnore]
	public override double LabelLength
	{
		get
		{
			return BoxWidth * NumberOfBoxes;
		}
		set
		{
		}
	}

	/// <summary>
	/// Appends pole count, width rounded to two decimals and separator, e.g.
	/// ",#B=4,W=0.44,Sep=Solid" for a width of 0.4375.
	/// </summary>
	[JsonIgnore]
	public override string AnalyticsString => base.AnalyticsString + ",#B=" + NumberOfBoxes + ",W=" + Math.Round(BoxWidth, 2) + ",Sep=" + SeparatorType;

	/// <summary>
	/// Used for JSON deserialization and fresh settings; it reads no breaker box models and leaves
	/// the box properties at their defaults.
	/// </summary>
	[JsonConstructor]
	public DefaultSettingsBreakerBoxModel(string yNumber = null)
		: base(AppType.BreakerBox, yNumber)
	{
		IsGraphicMode = true;
		FitToContent = false;
		IsLegacyModelFile = false;
		SelectedDualEntity = null;
	}

	/// <summary>
	/// Restores settings from a saved design; the breaker box model list stored with the UdfDesign
	/// must hold at least one model, since index 0 is read unconditionally.
	/// </summary>
	public DefaultSettingsBreakerBoxModel(LabelDesignFile labelDesignFile)
		: base(AppType.BreakerBox, labelDesignFile)
	{
		IsGraphicMode = true;
		FitToContent = false;
		IsLegacyModelFile = false;
		IList<BreakerBoxModel> breakerBoxModels = BreakerBoxModelAppData.GetAppDataInstance(labelDesignFile.UdfDesign).BreakerBoxModels;
		// The first model alone sets the box properties; here the width comes from Width, while
		// UpdateDesignForNewLabel uses BreakerWidth.
		BoxWidth = breakerBoxModels[0].Width;
		SeparatorType = breakerBoxModels[0].Separator;
		// Vertical models print in Landscape and horizontal ones in Portrait; the same mapping is
		// used in BuildLabel and UpdateDesignForNewLabel.
		base.Orientation = (breakerBoxModels[0].IsVertical ? LabelOutputOrientation.Landscape : LabelOutputOrientation.Portrait);
		NumberOfBoxes = breakerBoxModels[0].PoleConfiguration.Count();
		// Continuous parts keep one label per model; die-cut parts keep one label per pole of the
		// first model, so entities are gathered for that many labels.
		int numberOfLabels = breakerBoxModels.Count;
		if (!labelDesignFile.PartInfo.IsContinuous)
		{
			numberOfLabels = breakerBoxModels[0].PoleConfiguration.Count;
		}
		List<IEnumerable<EntityWithDynamicProperties>> listEntitiesOnSavedDesign = FindEntitiesOnSavedLabelDesign(numberOfLabels, labelDesignFile.UdfDesign);
		LabelPosition partPosition = GetLabelPosition(labelDesignFile.PartInfo);
		if (!labelDesignFile.PartInfo.IsContinuous)
		{
			// Die-cut parts need a label for every pole, so labels are appended until the region
			// holds at least as many as the first model has poles; extra labels are left alone.
			Region region = labelDesignFile.UdfDesign.FirstSide;
			for (int i = region.LabelContents.Count; i < breakerBoxModels[0].PoleConfiguration.Count; i++)
			{
				region.LabelContents.InsertLabel(i);
			}
		}
		// Each pole of each model gets a DualEntity whose index is the pole index within its
		// model.
		for (int j = 0; j < breakerBoxModels.Count; j++)
		{
			double dualEntityBoundsOffset = 0.0;
			for (int k = 0; k < breakerBoxModels[j].PoleConfiguration.Count(); k++)
			{
				DualEntity dualEntity = new DualEntity(k);
				// On a continuous part a pole spans BreakerWidth times its pole value, e.g. 0.75 ×
				// 2 = 1.5; on a die-cut part every pole fills the printable length of its own
				// label.
				float width = (labelDesignFile.PartInfo.IsContinuous ? ((float)(breakerBoxModels[j].BreakerWidth * breakerBoxModels[j].PoleConfiguration[k])) : ((float)labelDesignFile.PartInfo.LabelPagePrintableLength));
				SetDualEntityBounds(dualEntity, breakerBoxModels[j].IsVertical, width, dualEntityBoundsOffset, partPosition);
				if (labelDesignFile.PartInfo.IsContinuous)
				{
					// Continuous poles take entities from their model's label and are laid end to
					// end. With BreakerWidth 1 and poles [1, 2, 0.5], the offsets are 0, 1 and 3.
					SetDualEntitiesOfLabel(listEntitiesOnSavedDesign[j], k, dualEntity, breakerBoxModels[j]);
					dualEntityBoundsOffset += breakerBoxModels[j].BreakerWidth * breakerBoxModels[j].PoleConfiguration[k];
				}
				else
				{
					// Die-cut poles take entities from the label with the same index, and the
					// offset stays 0 because each pole starts its own label.
					SetDualEntitiesOfLabel(listEntitiesOnSavedDesign[k], k, dualEntity, breakerBoxModels[j]);
					dualEntity.Label = k;
				}
			}
		}
		SelectedDualEntity = null;
	}

	/// <summary>
	/// Reads the models from the design held by the shared LabelDesignFile instance, not from any
	/// design passed in.
	/// </summary>
	public override List<IDualEntityModel> GetDualEntityModelList()
	{
		return BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).BreakerBoxModels.Cast<IDualEntityModel>().ToList();
	}

	public override (LabelPartInfo, Design) BuildLabel()
	{
		// Orientation must be set before base.BuildLabel so the base builds the part in the
		// matching direction.
		base.Orientation = (AppSettings.LastUsedOrDefaultBreakerBoxModelSettings.IsVertical ? LabelOutputOrientation.Landscape : LabelOutputOrientation.Portrait);
		(LabelPartInfo, Design) result = base.BuildLabel();
		// An already-open design replaces the one just built, so its entities are kept and updated
		// rather than recreated.
		if (LabelDesignFile.Instance.UdfDesign != null)
		{
			result.Item2 = LabelDesignFile.Instance.UdfDesign;
		}
		// Always lays out label 0 with no Label object, using the last-used or default model
		// settings.
		UpdateDesignForNewLabel(AppSettings.LastUsedOrDefaultBreakerBoxModelSettings, result.Item1, result.Item2, 0, null);
		return result;
	}

	/// <summary>
	/// Entry point after a model change: copies the model's width, separator, orientation and pole
	/// count into this settings object, then dispatches on continuous versus die-cut and horizontal
	/// versus vertical.
	/// </summary>
	public BreakerBoxModelChangedHistoryItemData UpdateDesignForNewLabel(BreakerBoxModel breakerBoxModel, LabelPartInfo part, Design labelDesign, int labelNumber, Label label)
	{
		// The model's DualEntities are cleared first, because the update paths rebuild them from
		// the design.
		breakerBoxModel.DualEntities.Clear();
		BoxWidth = breakerBoxModel.BreakerWidth;
		SeparatorType = breakerBoxModel.Separator;
		base.Orientation = (breakerBoxModel.IsVertical ? LabelOutputOrientation.Landscape : LabelOutputOrientation.Portrait);
		NumberOfBoxes = breakerBoxModel.PoleConfiguration.Count();
		if (part.IsContinuous)
		{
			if (!breakerBoxModel.IsVertical)
			{
				return UpdateHorizontalDesignForNewLabel(breakerBoxModel, part, labelDesign, labelNumber, label);
			}
			return UpdateVerticalDesignForNewLabel(breakerBoxModel, part, labelDesign, labelNumber, label);
		}
		if (!breakerBoxModel.IsVertical)
		{
			return UpdateHorizontalDesignForNewDieCutLabel(breakerBoxModel, part, labelDesign, labelNumber, label);
		}
		return UpdateVerticalDesignForNewDieCutLabel(breakerBoxModel, part, labelDesign, labelNumber, label);
	}

	/// <summary>
	/// Continuous vertical layout: resizes the label to fit the poles, redraws separators, then
	/// repositions the per-pole entities.
	/// </summary>
	private BreakerBoxModelChangedHistoryItemData UpdateVerticalDesignForNewLabel(BreakerBoxModel breakerBoxModel, LabelPartInfo part, Design labelDesign, int labelNumber, Label label)
	{
		Region firstSide = labelDesign.FirstSide;
		// Half poles round up to a full slot. Poles [1, 0.5, 2] with BreakerWidth 0.5 give (1 + 1
		// + 2) × 0.5 = 2.0 inches, converted with PartDimensionInTenThousandths.
		int newLabelLength = (breakerBoxModel.PoleConfiguration.Sum(Math.Ceiling) * breakerBoxModel.BreakerWidth).PartDimensionInTenThousandths();
		// The previous override is read before it is overwritten, so the history data can restore
		// the old length.
		int? overrideLabelLength = firstSide.LabelContents.Find(labelNumber).OverrideLabelLength;
		firstSide.LabelContents.Find(labelNumber).OverrideLabelLength = newLabelLength;
		LabelPosition labelPosition = GetLabelPosition(part);
		part.AdjustLabelPosition(ref labelPosition);
		double length = labelPosition.width.PartDimensionInInches();
		double xOffsetInInches = labelPosition.offsetX.PartDimensionInInches();
		(IEnumerable<CreatedEntity>, IEnumerable<DeletedEntity>) separatorChangeData = AddVerticalModeSeparators(breakerBoxModel, length, xOffsetInInches, labelDesign, labelNumber);
		IEnumerable<DeletedEntity> deletedDualEntities = UpdateModelDualEntities(breakerBoxModel, labelDesign, labelNumber, label, labelPosition, part);
		return new BreakerBoxModelChangedHistoryItemData
		{
			LabelDesign = labelDesign,
			PartInfo = part,
			LabelNumber = labelNumber,
			PreviousLabelLength = overrideLabelLength,
			NewLabelLength = newLabelLength,
			CreatedEntities = separatorChangeData.Item1,
			DeletedEntities = separatorChangeData.Item2.Concat(deletedDualEntities)
		};
	}

	/// <summary>
	/// Shared by all four paths: drops text entities for poles that no longer exist, then
	/// recomputes bounds for each remaining pole and moves its entities.
	/// </summary>
	protected override IEnumerable<DeletedEntity> UpdateModelDualEntities(IDualEntityModel newBoxModel, Design labelDesign, int labelNumber, Label label, LabelPosition labelPosition, LabelPartInfo part)
	{
		List<DeletedEntity> deletedEntities = new List<DeletedEntity>();
		// Only BreakerBoxModel is accepted; any other IDualEntityModel throws ArgumentException
		// before the design is touched.
		if (!(newBoxModel is BreakerBoxModel newBreakerBoxModel))
		{
			throw new ArgumentException($"Expected model type to be {typeof(BreakerBoxModel)}");
		}
		IEnumerable<EntityWithDynamicProperties> labelEntities = FindEntitiesOnDesign(labelNumber, labelDesign);
		// Text entities store their pole index as a double property. Indices at or past the new
		// pole count are removed, e.g. entities 3 and 4 when going from 5 poles to 3.
		List<EntityWithDynamicProperties> entitiesToRemove = labelEntities.Where((EntityWithDynamicProperties e) => e.ContainsDoublePropertyKey("TextEntity") && e.GetDoubleProperty("TextEntity") >= newBreakerBoxModel.PoleConfiguration.Count).ToList();
		if (entitiesToRemove.Any())
		{
			labelDesign.FirstSide.RemoveLabelEntites(entitiesToRemove);
			foreach (EntityWithDynamicProperties entity in entitiesToRemove)
			{
				deletedEntities.Add(new DeletedEntity(entity, labelDesign.FirstSide, labelNumber));
			}
		}
		// The position is adjusted here only while its width still equals the part width.
		if (part.Width == labelPosition.width)
		{
			part.AdjustLabelPosition(ref labelPosition);
		}
		double dualEntityBoundsOffset = 0.0;
		for (int i = 0; i < newBreakerBoxModel.PoleConfiguration.Count; i++)
		{
			float width = (part.IsContinuous ? ((float)(newBreakerBoxModel.BreakerWidth * newBreakerBoxModel.PoleConfiguration[i])) : ((float)part.LabelPagePrintableLength));
			DualEntity dualEntity = new DualEntity(i);
			if (part.IsContinuous)
			{
				// Continuous poles use the running offset; die-cut poles always start at 0 on
				// their own label.
				SetDualEntityBounds(dualEntity, newBreakerBoxModel.IsVertical, width, dualEntityBoundsOffset, labelPosition);
			}
			else
			{
				SetDualEntityBounds(dualEntity, newBreakerBoxModel.IsVertical, width, 0.0, labelPosition);
			}
			SetDualEntitiesOfLabel(labelEntities, i, dualEntity, newBreakerBoxModel);
			// A pole with two entities splits its space, Entity1 taking the top bounds and Entity2
			// the bottom; a single entity takes the whole bounds, and a pole with none is skipped.
			if (dualEntity.Entity2 != null)
			{
				UpdateEntity(dualEntity.Entity2, dualEntity.BottomBounds, label);
				UpdateEntity(dualEntity.Entity1, dualEntity.TopBounds, label);
			}
			else if (dualEntity.Entity1 != null)
			{
				UpdateEntity(dualEntity.Entity1, dualEntity.Bounds, label);
			}
			if (!part.IsContinuous)
			{
				// Die-cut poles are tied to the label with the same index.
				dualEntity.Label = i;
			}
			// The offset advances on die-cut parts too but is only read on the continuous branch.
			dualEntityBoundsOffset += newBreakerBoxModel.BreakerWidth * newBreakerBoxModel.PoleConfiguration[i];
		}
		return deletedEntities;
	}

	/// <summary>
	/// Continuous horizontal layout: like the vertical path, but the computed length is also
	/// written to the part height before the label position is read.
	/// </summary>
	private BreakerBoxModelChangedHistoryItemData UpdateHorizontalDesignForNewLabel(BreakerBoxModel breakerBoxModel, LabelPartInfo part, Design labelDesign, int labelNumber, Label label)
	{
		Region firstSide = labelDesign.FirstSide;
		int newLabelLength = (breakerBoxModel.PoleConfiguration.Sum(Math.Ceiling) * breakerBoxModel.BreakerWidth).PartDimensionInTenThousandths();
		int? overrideLabelLength = firstSide.LabelContents.Find(labelNumber).OverrideLabelLength;
		// The part height is set before GetLabelPosition so the position reflects the new length.
		part.Height = newLabelLength;
		firstSide.LabelContents.Find(labelNumber).OverrideLabelLength = newLabelLength;
		LabelPosition labelPosition = GetLabelPosition(part);
		part.AdjustLabelPosition(ref labelPosition);
		double length = labelPosition.width.PartDimensionInInches();
		double xOffsetInInches = labelPosition.offsetX.PartDimensionInInches();
		(IEnumerable<CreatedEntity>, IEnumerable<DeletedEntity>) separatorChangeData = AddHorizontalModeSeparators(breakerBoxModel, length, xOffsetInInches, labelDesign, labelNumber);
		IEnumerable<CreatedEntity> createdEntities = separatorChangeData.Item1;
		IEnumerable<DeletedEntity> deletedEntities = separatorChangeData.Item2;
		IEnumerable<DeletedEntity> deletedDualEntities = UpdateModelDualEntities(breakerBoxModel, labelDesign, labelNumber, label, labelPosition, part);
		return new BreakerBoxModelChangedHistoryItemData
		{
			LabelDesign = labelDesign,
			PartInfo = part,
			LabelNumber = labelNumber,
			PreviousLabelLength = overrideLabelLength,
			NewLabelLength = newLabelLength,
			CreatedEntities = createdEntities,
			DeletedEntities = deletedEntities.Concat(deletedDualEntities)
		};
	}

	/// <summary>
	/// Die-cut vertical layout: matches the label count to the pole count, then updates the
	/// entities on the remaining labels.
	/// </summary>
	private BreakerBoxModelChangedHistoryItemData UpdateVerticalDesignForNewDieCutLabel(BreakerBoxModel breakerBoxModel, LabelPartInfo part, Design labelDesign, int labelNumber, Label label)
	{
		List<int> createdLabels = new List<int>();
		List<int> deletedLabels = new List<int>();
		IEnumerable<CreatedEntity> createdEntities = new List<CreatedEntity>();
		IEnumerable<DeletedEntity> deletedEntities = new List<DeletedEntity>();
		Region region = labelDesign.FirstSide;
		LabelPosition labelPosition = GetLabelPosition(part);
		part.AdjustLabelPosition(ref labelPosition);
		// New labels are appended up to the pole count and their indices recorded for the history.
		for (int i = region.LabelContents.Count; i < breakerBoxModel.PoleConfiguration.Count; i++)
		{
			region.LabelContents.InsertLabel(i);
			createdLabels.Add(i);
		}
		// Labels beyond the pole count are deleted from the last one down. For 5 labels and 3
		// poles, labels 4 then 3 are deleted, so lower indices stay valid.
		for (int labelIndex = region.LabelContents.Count - 1; labelIndex > breakerBoxModel.PoleConfiguration.Count - 1; labelIndex--)
		{
			(from e in region.LabelContents[labelIndex].LabelEntities.OfType<EntityWithDynamicProperties>()
				where e.ContainsBooleanPropertyKey("TextEntity")
				select e).ToList().ForEach(delegate(EntityWithDynamicProperties e)
			{
				((List<DeletedEntity>)deletedEntities).Add(new DeletedEntity(e, region, labelIndex));
			});
			region.LabelContents.DeleteLabel(labelIndex);
			deletedLabels.Add(labelIndex);
		}
		// The entities removed by the model update are appended to those collected from deleted
		// labels above, so both are part of the returned history data.
		deletedEntities = deletedEntities.Concat(UpdateModelDualEntities(breakerBoxModel, labelDesign, labelNumber, label, labelPosition, part)).ToList();
		// No label number or length is recorded here; the label count change is carried by
		// CreatedLabels and DeletedLabels, and CreatedEntities stays empty.
		return new BreakerBoxModelChangedHistoryItemData
		{
			LabelDesign = labelDesign,
			PartInfo = part,
			CreatedEntities = createdEntities,
			DeletedEntities = deletedEntities,
			CreatedLabels = createdLabels,
			DeletedLabels = deletedLabels
		};
	}

	/// <summary>
	/// Die-cut horizontal layout, with the same label insertion, deletion and history recording as
	/// the vertical die-cut path.
	/// </summary>
	private BreakerBoxModelChangedHistoryItemData UpdateHorizontalDesignForNewDieCutLabel(BreakerBoxModel breakerBoxModel, LabelPartInfo part, Design labelDesign, int labelNumber, Label label)
	{
		List<int> createdLabels = new List<int>();
		List<int> deletedLabels = new List<int>();
		IEnumerable<CreatedEntity> createdEntities = new List<CreatedEntity>();
		IEnumerable<DeletedEntity> deletedEntities = new List<DeletedEntity>();
		Region region = labelDesign.FirstSide;
		LabelPosition labelPosition = GetLabelPosition(part);
		part.AdjustLabelPosition(ref labelPosition);
		for (int i = region.LabelContents.Count; i < breakerBoxModel.PoleConfiguration.Count; i++)
		{
			region.LabelContents.InsertLabel(i);
			createdLabels.Add(i);
		}
		for (int labelIndex = region.LabelContents.Count - 1; labelIndex > breakerBoxModel.PoleConfiguration.Count - 1; labelIndex--)
		{
			(from e in region.LabelContents[labelIndex].LabelEntities.OfType<EntityWithDynamicProperties>()
				where e.ContainsBooleanPropertyKey("TextEntity")
				select e).ToList().ForEach(delegate(EntityWithDynamicProperties e)
			{
				((List<DeletedEntity>)deletedEntities).Add(new DeletedEntity(e, region, labelIndex));
			});
			region.LabelContents.DeleteLabel(labelIndex);
			deletedLabels.Add(labelIndex);
		}
		// As in the vertical die-cut case, this appends to the entities recorded from removed
		// labels.
		deletedEntities = deletedEntities.Concat(UpdateModelDualEntities(breakerBoxModel, labelDesign, labelNumber, label, labelPosition, part)).ToList();
		return new BreakerBoxModelChangedHistoryItemData
		{
			LabelDesign = labelDesign,
			PartInfo = part,
			CreatedEntities = createdEntities,
			DeletedEntities = deletedEntities,
			CreatedLabels = createdLabels,
			DeletedLabels = deletedLabels
		};
	}

	/// <summary>
	/// Replaces every separator on one label with new ones running across the label and stacked
	/// down its length.
	/// </summary>
	private static (IEnumerable<CreatedEntity>, IEnumerable<DeletedEntity>) AddVerticalModeSeparators(BreakerBoxModel breakerBoxModel, double partWidthInInches, double xOffsetInInches, Design labelDesign, int labelNumber)
	{
		List<CreatedEntity> createdEntities = new List<CreatedEntity>();
		List<DeletedEntity> deletedEntities = new List<DeletedEntity>();
		Region region = labelDesign.FirstSide;
		// All existing separators are removed and recorded first, so repeated updates never stack
		// old and new lines; the key is matched exactly as spelled.
		List<EntityWithDynamicProperties> entitiesToRemove = (from e in region.LabelContents[labelNumber].LabelEntities.OfType<EntityWithDynamicProperties>()
			where e.ContainsBooleanPropertyKey("SepartorEntity")
			select e).ToList();
		entitiesToRemove.ForEach(delegate(EntityWithDynamicProperties e)
		{
			deletedEntities.Add(new DeletedEntity(e, region, labelNumber));
		});
		region.RemoveLabelEntites(entitiesToRemove);
		// With no separator style, only the removals are returned.
		if (breakerBoxModel.Separator == BreakerSeparatorType.None)
		{
			return (createdEntities, deletedEntities);
		}
		// The frame spans the full label length, using the same half-pole rounding as the label
		// length, and lines are still drawn between poles.
		if (breakerBoxModel.Separator == BreakerSeparatorType.FullFrame)
		{
			double height = breakerBoxModel.PoleConfiguration.Sum(Math.Ceiling) * breakerBoxModel.BreakerWidth;
			RectangleF rect = new RectangleF((float)xOffsetInInches, 0f, (float)partWidthInInches, (float)height);
			RectangleEntity rectangleEntity = MakeCoreEntities.CreateRectangle(region, rect);
			DualEntitySettingsBaseModel.ConfigureSeparatorEntity(rectangleEntity);
			region.AddLabelEntity(rectangleEntity, labelNumber);
			createdEntities.Add(new CreatedEntity(region, rectangleEntity, labelNumber));
		}
		double cumulativeYOffset = 0.0;
		for (int i = 0; i < breakerBoxModel.PoleConfiguration.Count; i++)
		{
			// A half pole is half of a full slot: it gets a line at its middle and one at its end,
			// so the slot advances by a full BreakerWidth. With BreakerWidth 1 and poles [1, 0.5,
			// 2], lines fall at 1, 1.5 and 2.
			if (breakerBoxModel.PoleConfiguration[i] == 0.5)
			{
				cumulativeYOffset += breakerBoxModel.BreakerWidth * 0.5;
				CreateAndAddSeparatorEntity(xOffsetInInches, cumulativeYOffset, partWidthInInches, breakerBoxModel, region, labelNumber, createdEntities);
				cumulativeYOffset += breakerBoxModel.BreakerWidth * 0.5;
				CreateAndAddSeparatorEntity(xOffsetInInches, cumulativeYOffset, partWidthInInches, breakerBoxModel, region, labelNumber, createdEntities);
			}
			else if (i < breakerBoxModel.PoleConfiguration.Count - 1)
			{
				cumulativeYOffset += breakerBoxModel.BreakerWidth * breakerBoxModel.PoleConfiguration[i];
				CreateAndAddSeparatorEntity(xOffsetInInches, cumulativeYOffset, partWidthInInches, breakerBoxModel, region, labelNumber, createdEntities);
			}
		}
		return (createdEntities, deletedEntities);
	}

	/// <summary>
	/// Draws one separator at the given point in the model's style, configures each piece as a
	/// separator, adds it to the label and records its creation.
	/// </summary>
	private static void CreateAndAddSeparatorEntity(double xOffset, double yOffset, double length, BreakerBoxModel breakerBoxModel, Region region, int labelNumber, List<CreatedEntity> createdEntities)
	{
		List<PolyPolyLineEntity> separatorEntities;
		switch (breakerBoxModel.Separator)
		{
		case BreakerSeparatorType.FullFrame:
		// FullFrame draws solid lines between poles, and its rectangle is added by the caller.
		case BreakerSeparatorType.Solid:
			separatorEntities = DualEntitySettingsBaseModel.CreateSolidLine(xOffset, yOffset, length, region, breakerBoxModel.IsVertical);
			break;
		case BreakerSeparatorType.Dashed:
			separatorEntities = DualEntitySettingsBaseModel.CreateDashedLines(xOffset, yOffset, length, region, breakerBoxModel.IsVertical);
			break;
		case BreakerSeparatorType.Ticks:
			separatorEntities = DualEntitySettingsBaseModel.CreateTickLines(xOffset, yOffset, length, region, breakerBoxModel.IsVertical);
			break;
		// None, or any other value, throws; callers return early for None, so it never gets here.
		default:
			throw new ArgumentOutOfRangeException();
		}
		foreach (PolyPolyLineEntity separatorEntity in separatorEntities)
		{
			DualEntitySettingsBaseModel.ConfigureSeparatorEntity(separatorEntity);
			region.AddLabelEntity(separatorEntity, labelNumber);
			createdEntities.Add(new CreatedEntity(region, separatorEntity, labelNumber));
		}
	}

	/// <summary>
	/// Horizontal counterpart of AddVerticalModeSeparators: separators are spaced along the x axis
	/// at the given cross offset.
	/// </summary>
	private static (IEnumerable<CreatedEntity>, IEnumerable<DeletedEntity>) AddHorizontalModeSeparators(BreakerBoxModel breakerBoxModel, double partHeightInInches, double yOffsetInInches, Design labelDesign, int labelNumber)
	{
		List<CreatedEntity> createdEntities = new List<CreatedEntity>();
		List<DeletedEntity> deletedEntities = new List<DeletedEntity>();
		Region region = labelDesign.FirstSide;
		List<EntityWithDynamicProperties> entitiesToRemove = (from e in region.LabelContents[labelNumber].LabelEntities.OfType<EntityWithDynamicProperties>()
			where e.ContainsBooleanPropertyKey("SepartorEntity")
			select e).ToList();
		entitiesToRemove.ForEach(delegate(EntityWithDynamicProperties e)
		{
			deletedEntities.Add(new DeletedEntity(e, region, labelNumber));
		});
		region.RemoveLabelEntites(entitiesToRemove);
		if (breakerBoxModel.Separator == BreakerSeparatorType.None)
		{
			return (createdEntities, deletedEntities);
		}
		if (breakerBoxModel.Separator == BreakerSeparatorType.FullFrame)
		{
			double width = breakerBoxModel.PoleConfiguration.Sum(Math.Ceiling) * breakerBoxModel.BreakerWidth;
			// The frame starts at x 0 and spans the rounded pole total in width and the given
			// length in height.
			RectangleF rect = new RectangleF(0f, (float)yOffsetInInches, (float)width, (float)partHeightInInches);
			RectangleEntity rectangleEntity = MakeCoreEntities.CreateRectangle(region, rect);
			DualEntitySettingsBaseModel.ConfigureSeparatorEntity(rectangleEntity);
			region.AddLabelEntity(rectangleEntity, labelNumber);
			createdEntities.Add(new CreatedEntity(region, rectangleEntity, labelNumber));
		}
		// Offsets start at 0, so separator positions are measured from the label's left edge with
		// no added x offset.
		double cumulativeXOffset = 0.0;
		for (int i = 0; i < breakerBoxModel.PoleConfiguration.Count; i++)
		{
			if (breakerBoxModel.PoleConfiguration[i] == 0.5)
			{
				cumulativeXOffset += breakerBoxModel.BreakerWidth * 0.5;
				CreateAndAddSeparatorEntity(cumulativeXOffset, yOffsetInInches, partHeightInInches, breakerBoxModel, region, labelNumber, createdEntities);
				cumulativeXOffset += breakerBoxModel.BreakerWidth * 0.5;
				CreateAndAddSeparatorEntity(cumulativeXOffset, yOffsetInInches, partHeightInInches, breakerBoxModel, region, labelNumber, createdEntities);
			}
			else if (i < breakerBoxModel.PoleConfiguration.Count - 1)
			{
				cumulativeXOffset += breakerBoxModel.BreakerWidth * breakerBoxModel.PoleConfiguration[i];
				CreateAndAddSeparatorEntity(cumulativeXOffset, yOffsetInInches, partHeightInInches, breakerBoxModel, region, labelNumber, createdEntities);
			}
		}
		return (createdEntities, deletedEntities);
	}
}
