/*
 * Holds the terminal-block settings (number of pitches, pitch width, separator type) on top of the
 * dual-entity settings base, and rebuilds a label design from a TerminalBlockModel. A new instance
 * is either a blank default or is read from a loaded design file; a legacy BWS file is first
 * converted into a stored model. UpdateDesignForNewLabel copies a model's settings into the
 * properties and then takes the vertical or horizontal path. Each path sets the label length to
 * the sum of the pitches and replaces the separator line entities. It then lays the dual entities
 * out pitch by pitch. The created and deleted entities and the old and new lengths are returned as
 * a history item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneNor.Models.TerminalBlock;
using CymeNia.Common;
using BelneNor.ExtensionMethods;
using CymeNia.LabelPartsDB;
using PE.LabelEditor.Mobile;
using BelneNor.Controls;
using Newtonsoft.Json;
using CymeNia.UDF;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.Common.ExtensionMethods;
using Region = CymeNia.UDF.Region;
using Label = PE.LabelEditor.Mobile.Label;

namespace BelneNor.Models.AppDefaults
{
    /// <summary>
    /// Sealed settings model for the terminal block app; the geometry it reports is derived from
    /// the pitch properties rather than stored separately.
    /// </summary>
    public sealed class DefaultSettingsTerminalBlockModel : DualEntitySettingsBaseModel
	{
		[JsonIgnore]
		public override string AnalyticsString
		{
			get
			{
				// Appends pitch data to the base analytics text, so 4 pitches of 0.2345 with solid
				// separators add ",#P=4,DBP=0.23,Sep=Solid"; the width is rounded to two decimals.
				return base.AnalyticsString + $",#P={NumberOfPitches},DBP={Math.Round(PitchWidth,2)},Sep={SeparatorType}";
			}
		}
		
		private int _numberOfPitches;

		public override string IncompatibleSupplyMessage => "IncompatibleSupplyMessageTextForTerminalBlock".Localize();

		public int NumberOfPitches
		{
			get { return _numberOfPitches; }
			set
			{
				// Change notification is raised only when the value really differs, so setting the
				// same count again triggers no property-changed event.
				if (_numberOfPitches != value)
				{
					_numberOfPitches = value;
					OnPropertyChanged(nameof(NumberOfPitches));
				}
			}
		}

		private double _pitchWidth;

		public double PitchWidth
		{
			get { return _pitchWidth; }
			set
			{
				if (_pitchWidth != value)
				{
					_pitchWidth = value;
					OnPropertyChanged(nameof(PitchWidth));
				}
			}
		}

		private TerminalBlockSeparatorType _separatorType;

		public TerminalBlockSeparatorType SeparatorType
		{
			get { return _separatorType; }
			set
			{
				if (_separatorType != value)
				{
					_separatorType = value;
					OnPropertyChanged(nameof(SeparatorType));
				}
			}
		}
		
		[JsonIgnore]
		public override double LabelLength
		{
			// Length is derived from the pitches, for example 5 pitches of 0.2 give 1.0.
			get { return PitchWidth * NumberOfPitches; }
			// The setter discards any value, so the length always follows PitchWidth and
			// NumberOfPitches.
			set { }
		}

		/// <summary>
		/// Used by Newtonsoft.Json when deserializing; the optional yNumber goes straight to the
		/// base together with the terminal block app type.
		/// </summary>
		[JsonConstructor]
		public DefaultSettingsTerminalBlockModel(string yNumber = null) : base(AppType.TerminalBlock, yNumber)
		{
			IsGraphicMode = true;
			FitToContent = false;
			IsLegacyModelFile = false;
			LabelLength = AppSettings.IsUnitOfMeasureInInches ? 2 : 50.0.MMToInches();
			FitToContent = false;
			SelectedDualEntity = null;
		}

		/// <summary>
		/// Rebuilds settings and dual entities from a loaded design file, converting a BWS terminal
		/// block file into the model format first.
		/// </summary>
		public DefaultSettingsTerminalBlockModel(LabelDesignFile labelDesignFile) : base(AppType.TerminalBlock, labelDesignFile)
		{
			IsGraphicMode = true;
			FitToContent = false;
			IsLegacyModelFile = false;
			
			if (labelDesignFile.IsBwsTerminalBlockApp)
			{
				// Conversion must run before the app data is read below, because it is what stores
				// a terminal block model in the design for such files.
				ConvertBwsTerminalBlockFileToElmFile(labelDesignFile, null);
			}
			
			// Indexing models[0] below requires the design to hold at least one terminal block
			// model.
			var models = TerminalBlockModelAppData.GetAppDataInstance(labelDesignFile.UdfDesign, false).TerminalBlockModels;
			
			// The pitch settings come from the loaded file's first model.
			PitchWidth = models[0].Width;
			SeparatorType = models[0].Separator;
			Orientation = models[0].IsVertical ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;
			NumberOfPitches = models[0].PitchConfiguration.Count();

			var numberOfLabels = models.Count;

            // Entities are gathered per label, so listEntitiesOnSavedDesign[i] pairs with
            // models[i] in the loop below.
            var listEntitiesOnSavedDesign = FindEntitiesOnSavedLabelDesign(numberOfLabels, labelDesignFile.UdfDesign);

            var currentLabelPosition = GetLabelPosition(labelDesignFile.PartInfo);

            for (var i = 0; i < models.Count; i++)
            {
                var dualEntityBoundsOffset = 0.0;
                // Each pitch gets a dual entity whose bounds start at the running sum of earlier
                // pitches; pitches 0.2, 0.3, 0.25 start at 0, 0.2 and 0.5.
                for (var j = 0; j < models[i].PitchConfiguration.Count(); j++)
                {
                    var dualEntity = new DualEntity(j);
                    var entityValue = (float) models[i].PitchConfiguration[j];
                    SetDualEntityBounds(dualEntity, models[i].IsVertical, entityValue, dualEntityBoundsOffset, currentLabelPosition);
                    SetDualEntitiesOfLabel(listEntitiesOnSavedDesign[i], j, dualEntity, models[i]);
                    dualEntityBoundsOffset += models[i].PitchConfiguration[j];
                }
            }
            // Cleared after building so no dual entity starts out selected.
            SelectedDualEntity = null;
        }

		public override (LabelPartInfo part, Design design) BuildLabel()
		{
			// Orientation follows the last-used or default model before the base builds the part,
			// so the part is built in the matching orientation.
			Orientation = AppSettings.LastUsedOrDefaultTerminalBlockModelSettings.IsVertical ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;

			var (part, udf) = base.BuildLabel();
			// When a design is already loaded it replaces the one the base just built, so the
			// update below works on the current design.
			if (LabelDesignFile.Instance.UdfDesign != null)
			{
				udf = LabelDesignFile.Instance.UdfDesign;
			}

			// Lays out label 0 from the last-used or default model; no Label object is passed.
			UpdateDesignForNewLabel(AppSettings.LastUsedOrDefaultTerminalBlockModelSettings, part, udf, 0, null);
			return (part, udf);
		}

		/// <summary>
		/// Central update step shared by BuildLabel and the BWS conversion; the model's
		/// DualEntities are cleared first so layout starts from an empty list.
		/// </summary>
		public TerminalBlockModelChangedHistoryItemData UpdateDesignForNewLabel(TerminalBlock.TerminalBlockModel terminalBlockModel, LabelPartInfo part, Design labelDesign, int labelNumber, Label label)
		{
			terminalBlockModel.DualEntities.Clear();
			PitchWidth = terminalBlockModel.Width;
			SeparatorType = terminalBlockModel.Separator;
			Orientation = terminalBlockModel.IsVertical ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;
			NumberOfPitches = terminalBlockModel.PitchConfiguration.Count();
			
			// A non-vertical model takes the horizontal path, a vertical one the vertical path.
			return !terminalBlockModel.IsVertical 
				? UpdateHorizontalDesignForNewLabel(terminalBlockModel, part, labelDesign, labelNumber, label) 
				: UpdateVerticalDesignForNewLabel(terminalBlockModel, part, labelDesign, labelNumber, label);
		}

		/// <summary>
		/// True if any printable zone name starts with "TB_PRINTABLE_ZONE_"; other printable zones
		/// and non-printable zones do not count.
		/// </summary>
		public static bool HasBwsTerminalBlockSpacers(LabelDesignFile labelDesignFile)
		{
			// BWS app had several printable zones to act as separators.
			return labelDesignFile.PartInfo.Zones.Any(z => 
				z.ZoneType == ZoneType.Printable && z.Name.StartsWith("TB_PRINTABLE_ZONE_"));
		}

        /// <summary>
        /// Reads the terminal block models from the current design's app data and returns them as a
        /// new list of IDualEntityModel.
        /// </summary>
        public override List<IDualEntityModel> GetDualEntityModelList()
        {
			var terminalBlockModelList = TerminalBlockModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign, false).TerminalBlockModels;
            List<IDualEntityModel> dualEntityModelList = terminalBlockModelList.Cast<IDualEntityModel>().ToList();

            return dualEntityModelList;
        }

        /// <summary>
        /// Vertical layout: only the label's override length changes, to the pitch sum (0.2 + 0.3
        /// gives 0.5 before conversion to ten-thousandths), and the old value is kept for the
        /// history item.
        /// </summary>
        private TerminalBlockModelChangedHistoryItemData UpdateVerticalDesignForNewLabel(TerminalBlock.TerminalBlockModel terminalBlockModel, LabelPartInfo part, Design labelDesign, int labelNumber, Label label)
		{
			var region = labelDesign.FirstSide;
			var currentLabelLengthInTenThousandths = terminalBlockModel.PitchConfiguration.Sum().PartDimensionInTenThousandths();
			var previousLabelLength = region.LabelContents.Find(labelNumber).OverrideLabelLength;
			region.LabelContents.Find(labelNumber).OverrideLabelLength = currentLabelLengthInTenThousandths;

			var labelPosition = GetLabelPosition(part);
			// The adjusted position supplies the width and x offset that every separator spans, so
			// it must be computed before the separators are drawn.
			part.AdjustLabelPosition(ref labelPosition);
			var partWidthInInches = labelPosition.width.PartDimensionInInches();
			var xOffsetInInches = labelPosition.offsetX.PartDimensionInInches();

			// Separators are replaced before the dual entities are updated, and both deletion
			// lists are merged into the returned history data.
			var separatorChangeData = AddVerticalModeSeparators(terminalBlockModel, partWidthInInches, xOffsetInInches, labelDesign, labelNumber);
			var deletedDualEntities = UpdateModelDualEntities(terminalBlockModel, labelDesign, labelNumber, label, labelPosition, part);
			return new TerminalBlockModelChangedHistoryItemData
			{
				LabelDesign = labelDesign,
				PartInfo = part,
				LabelNumber = labelNumber,
				PreviousLabelLength = previousLabelLength,
				NewLabelLength = currentLabelLengthInTenThousandths,
				CreatedEntities = separatorChangeData.createdEntities,
				DeletedEntities = separatorChangeData.deletedEntities.Concat(deletedDualEntities),
			};
		}

		/// <summary>
		/// Horizontal layout: unlike the vertical path, the part height is also set to the pitch
		/// sum, along with the label's override length.
		/// </summary>
		private TerminalBlockModelChangedHistoryItemData UpdateHorizontalDesignForNewLabel(TerminalBlock.TerminalBlockModel terminalBlockModel, LabelPartInfo part, Design labelDesign, int labelNumber, Label label)
		{
			var region = labelDesign.FirstSide;
			var currentLabelLengthInTenThousandths = terminalBlockModel.PitchConfiguration.Sum().PartDimensionInTenThousandths();
			var newHeight = terminalBlockModel.PitchConfiguration.Sum().PartDimensionInTenThousandths();
			var previousLength = region.LabelContents.Find(labelNumber).OverrideLabelLength;
            part.Height = newHeight;
            region.LabelContents.Find(labelNumber).OverrideLabelLength = newHeight;
            var labelPosition = GetLabelPosition(part);
            part.AdjustLabelPosition(ref labelPosition);
			var partWidthInInches = labelPosition.width.PartDimensionInInches();
            var xOffsetInInches = labelPosition.offsetX.PartDimensionInInches();

            // The position's width and x offset are passed in as this method's partHeightInInches
            // and yOffsetInInches, giving each separator's length and fixed offset.
            var separatorChangeData = AddHorizontalModeSeparators(terminalBlockModel, partWidthInInches, xOffsetInInches, labelDesign, labelNumber);
			var createdEntities = separatorChangeData.createdEntities;
			var deletedEntities = separatorChangeData.deletedEntities;

			var deletedDualEntities = UpdateModelDualEntities(terminalBlockModel, labelDesign, labelNumber, label, labelPosition, part);

            return new TerminalBlockModelChangedHistoryItemData
			{
				LabelDesign = labelDesign,
				PartInfo = part,
				LabelNumber = labelNumber,
				PreviousLabelLength = previousLength,
				NewLabelLength = currentLabelLengthInTenThousandths,
				CreatedEntities = createdEntities,
				DeletedEntities = deletedEntities.Concat(deletedDualEntities),
			};
		}

		/// <summary>
		/// Removes every entity on this label flagged with the "SepartorEntity" boolean key, then
		/// draws one separator at each boundary between pitches.
		/// </summary>
		private static (IEnumerable<CreatedEntity> createdEntities, IEnumerable<DeletedEntity> deletedEntities) AddVerticalModeSeparators(TerminalBlock.TerminalBlockModel terminalBlockModel, double partWidthInInches, double xOffsetInInches, Design labelDesign, int labelNumber)
		{
			var createdEntities = new List<CreatedEntity>();
			var deletedEntities = new List<DeletedEntity>();

			var region = labelDesign.FirstSide;
			// get any separator entities
			var entitiesToRemove = region.LabelContents[labelNumber].LabelEntities.OfType<EntityWithDynamicProperties>()
				.Where(e => e.ContainsBooleanPropertyKey("SepartorEntity"))
				.ToList();
			// Store data about entities that we are going to remove, and then remove entities from the region
			entitiesToRemove.ForEach(e => deletedEntities.Add(new DeletedEntity(e, region, labelNumber)));
			region.RemoveLabelEntites(entitiesToRemove, false);

			// With no separator type, only the removal is recorded and nothing is drawn.
			if (terminalBlockModel.Separator == TerminalBlockSeparatorType.None)
			{
				return (createdEntities, deletedEntities);
			}

			var cumulativeYOffset = 0.0;
			// n pitches give n - 1 separators at the running sums; pitches 0.2, 0.3, 0.25 put
			// lines at y = 0.2 and 0.5, and an empty pitch list draws none.
			for (var i = 0; i < terminalBlockModel.PitchConfiguration.Count - 1; i++)
			{
				cumulativeYOffset += terminalBlockModel.PitchConfiguration[i];
				CreateAndAddSeparatorEntity(xOffsetInInches, cumulativeYOffset, partWidthInInches, terminalBlockModel, region, labelNumber, createdEntities);
			}
			return (createdEntities, deletedEntities);
		}

		/// <summary>
		/// Builds the separator geometry for one boundary, then adds each resulting polyline to the
		/// label and records it as created.
		/// </summary>
		private static void CreateAndAddSeparatorEntity(double xOffset, double yOffset, double length, TerminalBlock.TerminalBlockModel terminalBlockModel, Region region, int labelNumber, List<CreatedEntity> createdEntities)
		{
			List<PolyPolyLineEntity> separatorEntities;
			switch (terminalBlockModel.Separator)
			{
				case TerminalBlockSeparatorType.Solid:
					separatorEntities = CreateSolidLine(xOffset, yOffset, length, region, terminalBlockModel.IsVertical);
					break;
				case TerminalBlockSeparatorType.Ticks:
					separatorEntities = CreateTickLines(xOffset, yOffset, length, region, terminalBlockModel.IsVertical);
					break;
				// None and any other value throw here; both separator methods return early for
				// None so it is never passed in.
				default:
					throw new ArgumentOutOfRangeException();
			}

			foreach (var separatorEntity in separatorEntities)
			{
				// Each entity is configured before it is added to the label, and then recorded in
				// createdEntities so the history item can list it.
				ConfigureSeparatorEntity(separatorEntity);
				region.AddLabelEntity(separatorEntity, labelNumber);
				createdEntities.Add(new CreatedEntity(region,separatorEntity, labelNumber));
			}
		}

		/// <summary>
		/// Reconciles the label's entities with the new pitch list and lays each pitch's dual
		/// entity into its slot; a model of any other type throws ArgumentException.
		/// </summary>
		protected override IEnumerable<DeletedEntity> UpdateModelDualEntities (IDualEntityModel newBlockModel, Design labelDesign, int labelNumber, Label label, LabelPosition labelPosition, LabelPartInfo part)
		{
			var deletedEntities = new List<DeletedEntity>();
			if (!(newBlockModel is TerminalBlockModel newTerminalBlockModel))
			{
				throw new ArgumentException($"Expected model type to be {typeof(TerminalBlockModel)}");
			}

			var listLabelEntities = FindEntitiesOnDesign(labelNumber, labelDesign);
			// Text entities store the pitch index they belong to; shrinking from 5 pitches to 3
			// removes those tagged 3 and 4.
			var entitiesToRemove = listLabelEntities.Where(e => e.ContainsDoublePropertyKey(TextEntityProperty) && e.GetDoubleProperty(TextEntityProperty) >= newTerminalBlockModel.PitchConfiguration.Count).ToList();

            if (entitiesToRemove.Any())
			{
				labelDesign.FirstSide.RemoveLabelEntites(entitiesToRemove, false);
				
				foreach (var entity in entitiesToRemove)
				{
					deletedEntities.Add(new DeletedEntity(entity, labelDesign.FirstSide, labelNumber));
				}
			}

			// Adjust OffsetX and Width of the part based on selected orientation
			if (part.Width == labelPosition.width)
			{
				// The position is adjusted here only when its width still equals the part width.
				part.AdjustLabelPosition(ref labelPosition);
			}

			// Bounds accumulate as in the constructor, so each pitch's dual entity starts where
			// the previous pitch ended.
			var dualEntityBoundsOffset = 0.0;
			for (int dualEntityIndex = 0; dualEntityIndex < newTerminalBlockModel.PitchConfiguration.Count; dualEntityIndex++)
			{
				var entityValue = (float)newTerminalBlockModel.PitchConfiguration[dualEntityIndex];
				var dualEntity = new DualEntity(dualEntityIndex);
				SetDualEntityBounds(dualEntity, newTerminalBlockModel.IsVertical, entityValue, dualEntityBoundsOffset, labelPosition);
				SetDualEntitiesOfLabel(listLabelEntities, dualEntityIndex, dualEntity, newTerminalBlockModel);
                
                // When a pitch holds two entities, the second takes the bottom half of the bounds
                // and the first the top half; a lone first entity takes the whole bounds, and an
                // empty pitch is skipped.
                if ((dualEntity.Entity2) != null)
				{
					UpdateEntity(dualEntity.Entity2, dualEntity.BottomBounds, label);
					UpdateEntity(dualEntity.Entity1, dualEntity.TopBounds, label);
				}
                else if (dualEntity.Entity1 != null)
                {
                    UpdateEntity(dualEntity.Entity1, dualEntity.Bounds, label);
                }

                dualEntityBoundsOffset += newTerminalBlockModel.PitchConfiguration[dualEntityIndex];
            }

			return deletedEntities;
		}

		/// <summary>
		/// Horizontal counterpart of AddVerticalModeSeparators: same removal of flagged entities,
		/// but separators are placed along x at the running pitch sums with a fixed y offset.
		/// </summary>
		private static (IEnumerable<CreatedEntity> createdEntities, IEnumerable<DeletedEntity>deletedEntities) AddHorizontalModeSeparators(TerminalBlock.TerminalBlockModel terminalBlockModel, double partHeightInInches, double yOffsetInInches, Design labelDesign, int labelNumber)
		{
			var createdEntities = new List<CreatedEntity>();
			var deletedEntities = new List<DeletedEntity>();
			var region = labelDesign.FirstSide;

			// get any separator entities
			var entitiesToRemove = region.LabelContents[labelNumber].LabelEntities.OfType<EntityWithDynamicProperties>()
				.Where(e => e.ContainsBooleanPropertyKey("SepartorEntity"))
				.ToList();
			// Store data about entities that we are going to remove, and then remove entities from the region
            entitiesToRemove.ForEach(e => deletedEntities.Add(new DeletedEntity(e, region, labelNumber)));
			region.RemoveLabelEntites(entitiesToRemove, false);

			// If no separators are wanted, return early
			if (terminalBlockModel.Separator == TerminalBlockSeparatorType.None)
			{
				return (createdEntities, deletedEntities);
			}

			var cumulativeXOffset = 0.0;
			// With pitches 0.2 and 0.3 a single separator is drawn at x = 0.2.
			for (var i = 0; i < terminalBlockModel.PitchConfiguration.Count - 1; i++)
			{
				cumulativeXOffset += terminalBlockModel.PitchConfiguration[i];
				CreateAndAddSeparatorEntity(cumulativeXOffset, yOffsetInInches, partHeightInInches, terminalBlockModel, region, labelNumber, createdEntities);
			}
			return (createdEntities, deletedEntities);
		}

		/// <summary>
		/// Turns a BWS terminal block file into a stored terminal block model and lays out label 0
		/// from it; the file's zones, non-rich-text entities and extra labels are discarded along
		/// the way.
		/// </summary>
		private void ConvertBwsTerminalBlockFileToElmFile(LabelDesignFile labelDesignFile, Label label)
		{
			// Find all printable zones 
			// Store their height into pitchConfiguration
			// Create terminal block model
			var terminalBlockModel = new TerminalBlock.TerminalBlockModel
			{
				IsVertical = labelDesignFile.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait,
				Separator = ParseBwsTerminalBlockSeparator(labelDesignFile),
			};
			

			// Only printable zones with a non-negative OffsetX are read as pitches, and sorting by OffsetY
			// keeps the pitches in top-to-bottom order whatever order the file lists them in.
			var printableZones = labelDesignFile.PartInfo.Zones.Where(z => z.ZoneType == ZoneType.Printable && z.OffsetX >= 0).OrderBy(z => z.OffsetY);
			foreach (var zoneInfo in printableZones)
			{
				// Zone heights are divided by 10000.0, so a height of 2500 becomes a pitch of
				// 0.25.
				terminalBlockModel.PitchConfiguration.Add(zoneInfo.Height / 10000.0);
			}
			// Zones are cleared only after all pitches have been read from them.
			labelDesignFile.PartInfo.Zones.Clear();

			terminalBlockModel.DefaultPitch = 0.15;

			// Clear all elements except rich text from design
			labelDesignFile.UdfDesign.FirstSide.RemoveLabelEntites(labelDesignFile.UdfDesign.FirstSide.LabelEntities
				.Where(e => !(e is RichTextEntity)).ToList(), false);

			// add new model
			TerminalBlockModelAppData.GetAppDataInstance(labelDesignFile.UdfDesign, true).TerminalBlockModels.Add(terminalBlockModel);

			// Update part to have defaultSize
			var part = Common.GetPartsDb().GetLabelPartById(labelDesignFile.PartInfo.Id).Clone();
			// Removes every label except index 0, walking down from the last index so the
			// remaining indexes stay valid during removal.
			for (var i = labelDesignFile.UdfDesign.FirstSide.LabelContents.Count - 1; i > 0; i--)
			{
				labelDesignFile.UdfDesign.FirstSide.LabelContents.Remove(labelDesignFile.UdfDesign.FirstSide.LabelContents[i]);
			}

			// Runs the normal update path on the fresh part and the cleaned design so the
			// converted file matches a newly built label.
			UpdateDesignForNewLabel(terminalBlockModel, part, labelDesignFile.UdfDesign, 0, label);
		}

		/// <summary>
		/// This constant is defined and used in BWS Terminal Block app
		/// and it is used to determine separator type.
		/// </summary>
		/// <param name="labelDesignFile">This is semi-raw access to the bwsdesign file and the header in particular. 
		/// As such it is accessed with a string which is risky. However since BWS is no longer being developped
		/// this risk is acceptable and continuing to use BWS files will now depend on backwards compatibility
		///	and the use of this software to parse.</param>
		private static TerminalBlockSeparatorType ParseBwsTerminalBlockSeparator(LabelDesignFile labelDesignFile)
		{
			// A missing header or any value other than "Line" or "Tick" gives None; the string
			// match is exact and case-sensitive.
			var separatorType = TerminalBlockSeparatorType.None;
			var separator = labelDesignFile.GetHeaderValue("TerminalBlockSeparator");
			if (separator != null)
			{
				switch (separator)
				{
					case "Line": separatorType = TerminalBlockSeparatorType.Solid;
						break;
					case "Tick": separatorType = TerminalBlockSeparatorType.Ticks;
						break;
				}
			}

			return separatorType;
		}
	}
}
