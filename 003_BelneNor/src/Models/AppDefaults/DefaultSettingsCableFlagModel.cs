/*
 * Holds the default settings for a cable-flag label: two printable end zones separated by a band
 * that wraps around the cable. For die-cut parts the flag length and cable diameter are coupled
 * through the part height, which equals two flag lengths plus the cable circumference, so each
 * setter recomputes the other. BuildLabel makes sure the part has two printable zones and then
 * fills each zone with one text entity per row. The constructor that takes a LabelDesignFile works
 * the other way, reading the flag length, diameter, end options and row count back out of an
 * existing design. Most members look the part up again by YNumber each time they run, rather than
 * caching it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using Newtonsoft.Json;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.Renderers;
using PE.UDF;
using PE.UDF.Enumerations;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;
using TextAlignment = PE.UDF.Enumerations.TextAlignment;

namespace BelneNor.Models.AppDefaults;

public sealed class DefaultSettingsCableFlagModel : DefaultSettingsSupportsNumberOfRowsBaseModel
{
	public enum FlagTypes
	{
		Continuous = 0,
		PreSizedFlag = 1,
		PreSizedBlank = 2,
	}

	private const string _cableFlagEntityDynamicProperty = "CableFlagEntity";

	/// <summary>
	/// Diameter bounds are exposed for callers. The setters shown here cap the diameter at 0.25
	/// only for die-cut parts.
	/// </summary>
	public const double MinimumSupportedCableDiameter = 0.0;

	public const double MaximumSupportedCableDiameter = 8.0;

	/// <summary>
	/// Floor for any flag length, in inches, used both by the FlagLengthInInches setter and by
	/// MinimumSupportedFlagLength.
	/// </summary>
	private const double _minimumFlagLength = 0.25;

	private double _flagLengthInInches;

	private double _cableDiameterInInches;

	private bool _doDuplicateEnds;

	private bool _doRotateEnds;

	private FlagTypes _flagType = FlagTypes.PreSizedFlag;

	public double MinimumSupportedFlagLength
	{
		get
		{
			// Computed from the minimum label length for the part and the selected printer, minus
			// one circumference, split between the two flags, plus the unprintable top margin.
			// Example: a width of 3.0 and a diameter of 0.25 give (3.0 - 0.785) / 2 = 1.107, plus
			// the margin. The result depends on CableDiameterInInches, so the diameter must be set
			// before this is read.
			double printableWidth = global::PE.LabelEditor.Mobile.EditorSurface.GetMinLabelLength(YNumber, AppSettings.SelectedPrinterInformation);
			LabelPartInfo labelPartInfo = Common.GetPartsDb().GetLabelPartByYNumber(YNumber, true);
			labelPartInfo.PrinterLength = global::BelneNor.Helpers.PartDefinitionHelper.GetPrinterLength(labelPartInfo, UsePrinterLength);
			double continuousFlagLength = (printableWidth - CableDiameterInInches * Math.PI) / 2.0 + labelPartInfo.UnPrintableTop.PartDimensionInInches();
			if (continuousFlagLength < _minimumFlagLength)
			{
				continuousFlagLength = _minimumFlagLength;
			}
			return continuousFlagLength;
		}
	}

	[JsonIgnore]
	public override double LabelLength
	{
		get
		{
			// The total length is two flags plus the wrap around the cable. Example: a flag of 1.0
			// and a diameter of 0.25 give 2.0 + 0.785 = 2.785.
			return 2.0 * FlagLengthInInches + CableDiameterInInches * Math.PI;
		}
		// Assignments are discarded, so the length always follows the flag length and the
		// diameter.
		set
		{
		}
	}

	public double FlagLengthInInches
	{
		get
		{
			return _flagLengthInInches;
		}
		set
		{
			LabelPartInfo labelPartInfo = Common.GetPartsDb().GetLabelPartByYNumber(YNumber, true);
			labelPartInfo.PrinterLength = global::BelneNor.Helpers.PartDefinitionHelper.GetPrinterLength(labelPartInfo, UsePrinterLength);
			if (_flagLengthInInches != value)
			{
				_flagLengthInInches = value;
				// Values below the floor are clamped instead of rejected, so the stored value can
				// differ from the value that was assigned.
				if (_flagLengthInInches < _minimumFlagLength)
				{
					_flagLengthInInches = _minimumFlagLength;
				}
				if (!labelPartInfo.IsContinuous)
				{
					// On a die-cut part the height is fixed, so the diameter is whatever is left
					// after both flags. Example: a height of 2.0 and a flag of 0.75 give (2.0 -
					// 1.5) / π ≈ 0.159. The result is capped at 0.25 and floored at 0.
					double cableDiameter = (labelPartInfo.Height.PartDimensionInInches() - 2.0 * FlagLengthInInches) / Math.PI;
					if (cableDiameter > 0.25)
					{
						// Setting the diameter may call back into this setter. The change check at
						// the top of each setter stops the back-and-forth once the value no longer
						// changes.
						CableDiameterInInches = 0.25;
					}
					else
					{
						CableDiameterInInches = Math.Max(cableDiameter, 0.0);
					}
				}
				OnPropertyChanged("FlagLengthInInches");
				OnPropertyChanged("CableDiameterInInches");
			}
		}
	}

	public double PrintableFlagLengthInInches
	{
		get
		{
			LabelPartInfo labelPartInfo = Common.GetPartsDb().GetLabelPartByYNumber(YNumber, true);
			labelPartInfo.PrinterLength = global::BelneNor.Helpers.PartDefinitionHelper.GetPrinterLength(labelPartInfo, UsePrinterLength);
			// Only the part of the flag below the unprintable top margin can be printed. This
			// value sizes the zones that CreateZonesForContinuousParts builds.
			return _flagLengthInInches - labelPartInfo.UnPrintableTop.PartDimensionInInches();
		}
	}

	public double CableDiameterInInches
	{
		get
		{
			return _cableDiameterInInches;
		}
		set
		{
			if (_cableDiameterInInches != value)
			{
				double prevCableDiameter = _cableDiameterInInches;
				_cableDiameterInInches = value;
				LabelPartInfo labelPartInfo = Common.GetPartsDb().GetLabelPartByYNumber(YNumber, true);
				labelPartInfo.PrinterLength = global::BelneNor.Helpers.PartDefinitionHelper.GetPrinterLength(labelPartInfo, UsePrinterLength);
				if (!labelPartInfo.IsContinuous)
				{
					// On a die-cut part the new diameter decides the flag length. Example: a
					// height of 2.0 and a diameter of 0.25 give (2.0 - 0.785) / 2 ≈ 0.607.
					double continuousFlagLength = (labelPartInfo.Height.PartDimensionInInches() - value * Math.PI) / 2.0;
					if (continuousFlagLength < MinimumSupportedFlagLength)
					{
						// If the resulting flags would fall below the supported minimum, the
						// assignment is undone and the previous diameter is kept.
						_cableDiameterInInches = Math.Max(prevCableDiameter, 0.0);
					}
					else
					{
						FlagLengthInInches = continuousFlagLength;
					}
				}
				OnPropertyChanged("CableDiameterInInches");
				OnPropertyChanged("FlagLengthInInches");
			}
		}
	}

	public bool DoDuplicateEnds
	{
		get
		{
			return _doDuplicateEnds;
		}
		set
		{
			if (_doDuplicateEnds != value)
			{
				_doDuplicateEnds = value;
				OnPropertyChanged("DoDuplicateEnds");
			}
		}
	}

	public bool DoRotateEnds
	{
		get
		{
			return _doRotateEnds;
		}
		set
		{
			if (_doRotateEnds != value)
			{
				_doRotateEnds = value;
				OnPropertyChanged("DoRotateEnds");
			}
		}
	}

	public override bool IsLayoutFixed => true;

	/// <summary>
	/// Adds the two end options to the base analytics text as T/F flags.
	/// </summary>
	[JsonIgnore]
	public override string AnalyticsString => base.AnalyticsString + ",DE=" + (DoDuplicateEnds ? "T" : "F") + ",RE=" + (DoRotateEnds ? "T" : "F");

	public override string IncompatibleSupplyMessage => "IncompatibleSupplyMessageTextForCableFlag".Localize();

	public FlagTypes FlagType
	{
		get
		{
			return _flagType;
		}
		set
		{
			if (_flagType != value)
			{
				_flagType = value;
				OnPropertyChanged("FlagType");
				// Moving to a continuous flag resets the flag length to 1.0, overwriting any
				// earlier value.
				if (_flagType == FlagTypes.Continuous)
				{
					FlagLengthInInches = 1.0;
					OnPropertyChanged("FlagLengthInInches");
				}
			}
		}
	}

	[JsonConstructor]
	public DefaultSettingsCableFlagModel(string yNumber = null)
		: base(AppType.CableFlag, yNumber)
	{
		base.FitToContent = false;
		base.IsGraphicMode = true;
		base.NumberOfRows = 1;
		// The diameter is set before the flag length, because MinimumSupportedFlagLength, read
		// further down, depends on it.
		CableDiameterInInches = 0.25;
		DoDuplicateEnds = true;
		DoRotateEnds = true;
		if (YNumber != null)
		{
			// This may set FlagType, which decides below whether the flag length starts at 1.0 or
			// at the part's minimum.
			InitializeFlagTypeBasedOnPart(YNumber);
		}
		FlagLengthInInches = ((FlagType == FlagTypes.Continuous) ? 1.0 : MinimumSupportedFlagLength);
	}

	public DefaultSettingsCableFlagModel(LabelDesignFile labelDesignFile)
		: base(AppType.CableFlag, labelDesignFile)
	{
		// This assigns the field directly, so the FlagType setter's reset of the flag length does
		// not run here.
		_flagType = FlagTypes.PreSizedFlag;
		// Graphic mode applies only when the first side contains no zone container entities.
		base.IsGraphicMode = !labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>().Any();
		base.FitToContent = false;
		List<LabelZoneInfo> labelZones = labelDesignFile.PartInfo.Zones.Where((LabelZoneInfo z) => z.ZoneType == ZoneType.Printable).ToList();
		// The flag length and diameter are read from the first two printable zones, so a part with
		// fewer zones cannot be loaded.
		if (labelZones.Count < 2)
		{
			throw new ArgumentNullException("labelDesignFile", "There must be at least two printable zones.");
		}
		InitializeFlagTypeBasedOnPart(YNumber);
		FlagLengthInInches = labelZones[0].Height.PartDimensionInInches();
		if (labelDesignFile.PartInfo.IsContinuous)
		{
			LabelLength = labelDesignFile.PartInfo.LabelPageLength;
			LabelContent labelContent = labelDesignFile.UdfDesign.FirstSide.LabelContents.FirstOrDefault();
			base.FitToContent = labelContent?.OverrideLabelLength.HasValue ?? false;
			// On a continuous part, the second zone starts after the first flag plus the wrap, so
			// the diameter is that gap divided by π, rounded to two decimals. Example: an offset
			// of 1.785 and a flag of 1.0 give 0.785 / π = 0.25.
			CableDiameterInInches = Math.Round((labelZones[1].OffsetY.PartDimensionInInches() - FlagLengthInInches) / Math.PI, 2);
		}
		else
		{
			// On a die-cut part, the diameter comes from the part height in the same way as in the
			// FlagLengthInInches setter, rounded to two decimals and capped at 0.25.
			double cableDiameter = Math.Round((labelDesignFile.PartInfo.Height.PartDimensionInInches() - 2.0 * FlagLengthInInches) / Math.PI, 2);
			if (cableDiameter > 0.25)
			{
				CableDiameterInInches = 0.25;
			}
			else
			{
				CableDiameterInInches = cableDiameter;
			}
		}
		CableDiameterInInches = Math.Max(CableDiameterInInches, 0.0);
		// Duplicated ends are recognised by the mirror-link property that UpdateDesignForNewLabel
		// writes, and rotated ends by any text turned 180 degrees.
		DoDuplicateEnds = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<RichTextEntity>().Any((RichTextEntity rte) => rte.ContainsStringPropertyKey("MirrorLinksToEntities"));
		DoRotateEnds = labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Any((RichTextEntity rte) => rte.Rotation == 180.0);
		// Each row has one text entity in each zone, so the row count is half the text count.
		// Example: four text entities give two rows.
		base.NumberOfRows = labelDesignFile.UdfDesign.FirstSide.LabelContents[0].LabelEntities.OfType<RichTextEntity>().Count() / 2;
	}

	public override (LabelPartInfo, Design) BuildLabel()
	{
		var (labelPartInfo, design) = base.BuildLabel();
		// Zones are created only when the part lacks two printable zones, so parts that already
		// have them keep their own geometry.
		if (labelPartInfo.Zones.Count((LabelZoneInfo z) => z.ZoneType == ZoneType.Printable) < 2)
		{
			if (labelPartInfo.IsContinuous)
			{
				CreateZonesForContinuousParts(labelPartInfo);
			}
			else
			{
				CreateZonesForDiecutParts(labelPartInfo);
			}
		}
		// The design is filled for label number 0 only.
		UpdateDesignForNewLabel(labelPartInfo, design, 0);
		return (labelPartInfo, design);
	}

	public IEnumerable<CreatedEntity> UpdateDesignForNewLabel(LabelPartInfo part, Design labelDesign, int labelNumber)
	{
		List<CreatedEntity> createdEntities = new List<CreatedEntity>();
		List<LabelZoneInfo> labelZones = part.Zones.Where((LabelZoneInfo z) => z.ZoneType == ZoneType.Printable).ToList();
		LabelZoneInfo zone1 = labelZones[0];
		RectangleF zone1BoundsInInches = zone1.CreateFromLabelInfoZone();
		RectangleF zone2BoundsInInches = labelZones[1].CreateFromLabelInfoZone();
		LabelPartInfo labelPartInfo = Common.GetPartsDb().GetLabelPartByYNumber(YNumber, true);
		labelPartInfo.PrinterLength = global::BelneNor.Helpers.PartDefinitionHelper.GetPrinterLength(labelPartInfo, UsePrinterLength);
		if (base.Orientation == LabelOutputOrientation.Portrait)
		{
			// In portrait, the zone bounds are turned 90 degrees about the origin. Shifting by the
			// part height then moves them back to positive X.
			RotateTransform rotatedFlag = new RotateTransform(90.0, 0.0, 0.0);
			zone1BoundsInInches = rotatedFlag.TransformBounds(zone1BoundsInInches);
			zone1BoundsInInches.X += (float)part.Height.PartDimensionInInches();
			zone2BoundsInInches = rotatedFlag.TransformBounds(zone2BoundsInInches);
			zone2BoundsInInches.X += (float)part.Height.PartDimensionInInches();
		}
		double lineHeight = zone1BoundsInInches.Height / (double)base.NumberOfRows;
		EditorSurface editorSurface = new EditorSurface();
		double fontHeightInDots = LineModeHelper.GetFontHeightForRowCount(base.NumberOfRows, AppSettings.SavedFontName, zone1BoundsInInches.Height.InchesToDots(), zone1BoundsInInches.Width.InchesToDots());
		global::PE.LabelProperties.DefaultProperties editorDefaultProperties = editorSurface.GetDefaultProperties(zone1.Id);
		editorDefaultProperties.LabelEntityProperties.BackColor = RibbonColor;
		editorDefaultProperties.LabelEntityProperties.ForeColor = RibbonColor;
		// The font height comes in dots and is converted to points at 96 dots per inch and 72
		// points per inch.
		editorDefaultProperties.FontProperties.FontSize = fontHeightInDots / 96.0 * 72.0;
		editorDefaultProperties.FontProperties.FontFamily = AppSettings.SavedFontName;
		LabelContent labelContents = labelDesign.FirstSide.LabelContents.FirstOrDefault((LabelContent lc) => lc.LabelNumber == labelNumber);
		for (int i = 0; i < base.NumberOfRows; i++)
		{
			string suffix = (i + 1).ToString();
			if (!DoDuplicateEnds)
			{
				// Without duplicated ends, the second zone's numbering continues after the first
				// zone's. Example: with 3 rows, zone 2 shows 4, 5 and 6.
				suffix = (base.NumberOfRows + i + 1).ToString();
			}
			RichTextEntity zone1RichTextEntity = CreateRichTextEntity(i, (i + 1).ToString(), doRotate: false, zone1BoundsInInches, lineHeight, labelDesign.Regions[0], editorDefaultProperties);
			// With rotated ends, the rows in zone 2 are placed in reverse order, so they read in
			// the same order as zone 1 once the text is turned 180 degrees. Example: with 3 rows,
			// row 0 goes to position 2.
			RichTextEntity zone2RichTextEntity = CreateRichTextEntity(DoRotateEnds ? (base.NumberOfRows - i - 1) : i, suffix, DoRotateEnds, zone2BoundsInInches, lineHeight, labelDesign.Regions[0], editorDefaultProperties);
			zone1RichTextEntity.SetProperty("IsAppDefaultText", "1");
			zone2RichTextEntity.SetProperty("IsAppDefaultText", "1");
			zone1RichTextEntity.SetProperty("CableFlagEntity", value: true);
			zone2RichTextEntity.SetProperty("CableFlagEntity", value: true);
			if (DoDuplicateEnds)
			{
				// Each pair of row entities is linked by ID and tagged with its flag side (1 or 2)
				// and with the rotation to use for the linked copy.
				zone1RichTextEntity.SetProperty("MirrorLinksToEntities", zone2RichTextEntity.ID.ToString());
				zone1RichTextEntity.SetProperty("MirroredEntityFlagSide", 1);
				zone2RichTextEntity.SetProperty("MirrorLinksToEntities", zone1RichTextEntity.ID.ToString());
				zone2RichTextEntity.SetProperty("MirroredEntityFlagSide", 2);
				double rotationToApply = DoRotateEnds ? 180 : 0;
				zone1RichTextEntity.SetProperty("RotationForLinkedEntity", rotationToApply);
				zone2RichTextEntity.SetProperty("RotationForLinkedEntity", rotationToApply);
			}
			// An entity is added only if no cable-flag entity already sits at the same bounds,
			// within a tolerance of 3. This keeps repeated calls on an existing label from
			// stacking duplicates.
			if (labelContents == null || !labelContents.LabelEntities.Any((EntityBase e) => ((EntityWithDynamicProperties)e).ContainsBooleanPropertyKey("CableFlagEntity") && global::CymeNia.Common.ExtensionMethods.RectangleExtensions.AreEqual(e.GetBounds(), zone1RichTextEntity.GetBounds(), 3)))
			{
				labelDesign.FirstSide.AddLabelEntity(zone1RichTextEntity, labelNumber);
				createdEntities.Add(new CreatedEntity(labelDesign.FirstSide, zone1RichTextEntity, labelNumber));
			}
			if (labelContents == null || !labelContents.LabelEntities.Any((EntityBase e) => ((EntityWithDynamicProperties)e).ContainsBooleanPropertyKey("CableFlagEntity") && global::CymeNia.Common.ExtensionMethods.RectangleExtensions.AreEqual(e.GetBounds(), zone2RichTextEntity.GetBounds(), 3)))
			{
				labelDesign.FirstSide.AddLabelEntity(zone2RichTextEntity, labelNumber);
				createdEntities.Add(new CreatedEntity(labelDesign.FirstSide, zone2RichTextEntity, labelNumber));
			}
			// If a data-bound entity already occupies a row's position, the matching placeholder
			// text there is removed.
			RemoveExistingDefaultTextEntityIfDataboundEntityAlreadyExists(labelDesign, zone1RichTextEntity, labelContents);
			RemoveExistingDefaultTextEntityIfDataboundEntityAlreadyExists(labelDesign, zone2RichTextEntity, labelContents);
		}
		return createdEntities;
	}

	public bool InitializeFlagTypeBasedOnPart(string yNumber)
	{
		if (string.IsNullOrWhiteSpace(yNumber))
		{
			return false;
		}
		// Types are tried in declaration order, and the first type whose filtered parts list the
		// YNumber as a related part wins. A null or blank YNumber, or no match, returns false and
		// leaves FlagType unchanged.
		FlagTypes[] flagTypes = (FlagTypes[])Enum.GetValues(typeof(FlagTypes));
		foreach (FlagTypes flagType in flagTypes)
		{
			if (ExtraFamilyFiltering(AppDefaultsPartsFilter.GetAppDefaultsParts(ApplicationType), flagType).Any((LabelPartInfo p) => p.RelatedParts.Any((RelatedPart rp) => rp.YNumber.Equals(yNumber, StringComparison.OrdinalIgnoreCase))))
			{
				FlagType = flagType;
				return true;
			}
		}
		return false;
	}

	public override IEnumerable<LabelPartInfo> ExtraFamilyFiltering(IEnumerable<LabelPartInfo> parts)
	{
		return ExtraFamilyFiltering(parts, FlagType);
	}

	public static IEnumerable<LabelPartInfo> ExtraFamilyFiltering(IEnumerable<LabelPartInfo> parts, FlagTypes flagType)
	{
		if (parts == null)
		{
			// A null input yields null rather than an empty sequence.
			return null;
		}
		return flagType switch
		{
			FlagTypes.PreSizedFlag => parts.Where((LabelPartInfo p) => p.Tags.Contains("elm-flag")), 
			FlagTypes.Continuous => parts.Where((LabelPartInfo p) => p.FamilyInfo.Id == LabelFamilyInfo.ContinuousPartFamilyId || p.FamilyInfo.Id == LabelFamilyInfo.TerminalBlockPartFamilyId), 
			FlagTypes.PreSizedBlank => parts.Except(parts.Where((LabelPartInfo p) => p.Tags.Contains("elm-flag") || p.FamilyInfo.Id == LabelFamilyInfo.ContinuousPartFamilyId || p.FamilyInfo.Id == LabelFamilyInfo.TerminalBlockPartFamilyId)), 
			_ => parts, 
		};
	}

	public void RemoveDefaultTextObjectsAfterSoELIsTurnedOn(List<EntityBase> copiedObjects, LabelContentCollection labelContents)
	{
		foreach (LabelContent labelContent in labelContents)
		{
			// Only non-data-bound placeholder text that carries the cable-flag marker is collected
			// for removal.
			List<RichTextEntity> defaultTextEntities = (from rte in labelContent.LabelEntities.OfType<RichTextEntity>()
				where rte.HasIsAppDefaultTextKey() && rte.ContainsBooleanPropertyKey("CableFlagEntity") && !rte.IsDataBound
				select rte).ToList();
			foreach (RichTextEntity copiedRichTextEntity in copiedObjects.OfType<RichTextEntity>())
			{
				RectangleF copiedBounds = copiedRichTextEntity.GetBounds();
				foreach (RichTextEntity defaultTextEntity in defaultTextEntities)
				{
					RectangleF defaultBounds = defaultTextEntity.GetBounds();
					// A placeholder is removed when a copied text entity has exactly the same
					// bounds. When DoRotateEnds is set, every collected placeholder is removed as
					// long as there is at least one copied text entity, whatever its bounds.
					if (copiedBounds == defaultBounds || DoRotateEnds)
					{
						labelContent.LabelEntities.Remove(defaultTextEntity);
					}
				}
			}
		}
	}

	public static bool EntityIsCableFlagEntity(EntityBase entity)
	{
		// Entities without dynamic properties can never carry the marker, so they return false.
		EntityWithDynamicProperties entityWithDynamicProperties = entity as EntityWithDynamicProperties;
		if (entityWithDynamicProperties != null)
		{
			return entityWithDynamicProperties.ContainsBooleanPropertyKey("CableFlagEntity");
		}
		return false;
	}

	public override DefaultSettingsBaseModel Clone()
	{
		// The backing fields are copied directly, so the setters' part lookups and
		// flag-length/diameter recalculation do not run on the clone.
		DefaultSettingsCableFlagModel model = (DefaultSettingsCableFlagModel)base.Clone();
		model._flagType = _flagType;
		model._flagLengthInInches = _flagLengthInInches;
		model._cableDiameterInInches = _cableDiameterInInches;
		model._doDuplicateEnds = _doDuplicateEnds;
		model._doRotateEnds = _doRotateEnds;
		return model;
	}

	public override ModelChangeType BreakingChangesMadeInLabelSetupPage(DefaultSettingsBaseModel originalModel)
	{
		// If the original is a different model type, only a change of part counts as breaking.
		if (!(originalModel is DefaultSettingsCableFlagModel originalOfSameType))
		{
			if (YNumber != originalModel.YNumber)
			{
				return ModelChangeType.Breaking;
			}
			return ModelChangeType.Safe;
		}
		// Every listed setting is compared with exact equality, so any difference, including a
		// tiny floating-point one in length or diameter, is reported as breaking.
		if (YNumber == originalModel.YNumber && FlagType == originalOfSameType.FlagType && Orientation == originalModel.Orientation && FlagLengthInInches == originalOfSameType.FlagLengthInInches && CableDiameterInInches == originalOfSameType.CableDiameterInInches && DoRotateEnds == originalOfSameType.DoRotateEnds && DoDuplicateEnds == originalOfSameType.DoDuplicateEnds)
		{
			return ModelChangeType.Safe;
		}
		return ModelChangeType.Breaking;
	}

	private static RichTextEntity CreateRichTextEntity(int rowNum, string textSuffix, bool doRotate, RectangleF zoneBoundsInInches, double lineHeightInInches, global::CymeNia.UDF.Region parentRegion, global::PE.LabelProperties.DefaultProperties editorDefaultProperties)
	{
		// Each row is a horizontal strip of the zone, offset by the row index times the line
		// height.
		RectangleF rowZoneBoundsInInches = new RectangleF(zoneBoundsInInches.X, (float)(zoneBoundsInInches.Y + rowNum * lineHeightInInches), zoneBoundsInInches.Width, (float)lineHeightInInches);
		// The localized prefix is added only when the strip is at least four times as wide as it
		// is high. Example: a 1.0 × 0.2 strip gets the prefix, while a 0.5 × 0.2 strip shows only
		// the suffix.
		string newRichTextEntityContent = ((!(rowZoneBoundsInInches.Width >= rowZoneBoundsInInches.Height * 4f)) ? textSuffix : ("NewObject_Text".Localize() + " " + textSuffix));
		RichTextEntity rte = UdfObjectCreationHelper.CreateTextEntity(parentRegion, editorDefaultProperties, rowZoneBoundsInInches, newRichTextEntityContent);
		rte.IsWrapText = true;
		rte.Width = rowZoneBoundsInInches.Width;
		rte.Height = rowZoneBoundsInInches.Height;
		rte.VerticalTextAlignment = VerticalAlignment.Center;
		rte.Value.TextAlignment = (rte.Value.Paragraphs[0].TextAlignment = TextAlignment.Center);
		rte.Collapse = false;
		rte.CanResize = true;
		rte.CanMove = true;
		rte.AutoFit = true;
		if (doRotate)
		{
			rte.Rotation = 180.0;
		}
		return rte;
	}

	private static void RemoveExistingDefaultTextEntityIfDataboundEntityAlreadyExists(Design labelDesign, RichTextEntity defaultTextEntity, LabelContent labelContent)
	{
		// This does nothing unless a data-bound cable-flag entity already sits at exactly the same
		// bounds as the new entity. Any null argument also ends it early.
		if (labelDesign == null || defaultTextEntity == null || labelContent == null || labelContent.LabelEntities.OfType<RichTextEntity>().FirstOrDefault((RichTextEntity e) => e.IsDataBound && e.ContainsBooleanPropertyKey("CableFlagEntity") && e.GetBounds() == defaultTextEntity.GetBounds()) == null)
		{
			return;
		}
		// The placeholder to remove must also match the new entity's text, so user-edited text at
		// the same position stays.
		RichTextEntity existingDefaultText = labelContent.LabelEntities.OfType<RichTextEntity>().FirstOrDefault((RichTextEntity e) => !e.IsDataBound && e.ContainsBooleanPropertyKey("CableFlagEntity") && e.GetBounds() == defaultTextEntity.GetBounds() && e.Value.Text == defaultTextEntity.Value.Text);
		if (existingDefaultText != null)
		{
			labelDesign.FirstSide.RemoveLabelEntity(existingDefaultText, new int[1] { labelContent.LabelNumber });
		}
	}

	private void CreateZonesForContinuousParts(LabelPartInfo part)
	{
		// The existing first printable zone, if there is one, supplies the width and horizontal
		// offset. Otherwise the full part width at offset 0 is used.
		LabelZoneInfo printableZone = part.Zones.FirstOrDefault((LabelZoneInfo z) => z.ZoneType == ZoneType.Printable);
		LabelPosition labelPosition = new LabelPosition
		{
			width = printableZone?.Width ?? part.Width,
			offsetX = printableZone?.OffsetX ?? 0,
			offsetY = 0,
			height = PrintableFlagLengthInInches.PartDimensionInTenThousandths()
		};
		part.AdjustLabelPosition(ref labelPosition);
		LabelZoneInfo continuousFlag = new LabelZoneInfo
		{
			Id = Guid.NewGuid(),
			ZoneType = ZoneType.Printable,
			Shape = ZoneShape.Rectangle,
			LabelSide = 0,
			Width = labelPosition.width,
			Height = labelPosition.height,
			OffsetX = labelPosition.offsetX,
			OffsetY = 0,
			LabelPartId = part.Id,
			ParentLabelPart = part
		};
		LabelZoneInfo continuousFlag2 = new LabelZoneInfo
		{
			Id = Guid.NewGuid(),
			ZoneType = ZoneType.Printable,
			Shape = ZoneShape.Rectangle,
			LabelSide = 0,
			Width = labelPosition.width,
			Height = labelPosition.height,
			OffsetX = labelPosition.offsetX,
			OffsetY = labelPosition.height + (CableDiameterInInches * Math.PI).PartDimensionInTenThousandths(),
			LabelPartId = part.Id,
			ParentLabelPart = part
		};
		if (printableZone != null)
		{
			// The original printable zone is replaced by the two flag zones instead of being kept
			// alongside them.
			part.Zones.Remove(printableZone);
		}
		part.Zones.Add(continuousFlag);
		part.Zones.Add(continuousFlag2);
	}

	private void CreateZonesForDiecutParts(LabelPartInfo part)
	{
		int zonesWidth = part.PrintableWidth;
		// By default, the zones are pushed right by the non-printable width. When printer length
		// data exists, landscape uses the first-dot location instead, and portrait subtracts it.
		int diecutHorizontalOffset = part.Width - zonesWidth;
		if (part.PrinterLength != null)
		{
			if (part.OutputOrientation == LabelOutputOrientation.Landscape)
			{
				diecutHorizontalOffset = part.PrinterLength.LocationOfFirstDotFromDatumEdge;
			}
			else
			{
				diecutHorizontalOffset += -part.PrinterLength.LocationOfFirstDotFromDatumEdge;
			}
		}
		LabelZoneInfo zone = new LabelZoneInfo
		{
			Id = Guid.NewGuid(),
			ZoneType = ZoneType.Printable,
			Shape = ZoneShape.Rectangle,
			LabelSide = 0,
			Width = zonesWidth,
			Height = FlagLengthInInches.PartDimensionInTenThousandths(),
			OffsetX = diecutHorizontalOffset,
			OffsetY = 0,
			LabelPartId = part.Id,
			ParentLabelPart = part
		};
		LabelZoneInfo zone2 = new LabelZoneInfo
		{
			Id = Guid.NewGuid(),
			ZoneType = ZoneType.Printable,
			Shape = ZoneShape.Rectangle,
			LabelSide = 0,
			Width = zonesWidth,
			Height = FlagLengthInInches.PartDimensionInTenThousandths(),
			OffsetX = diecutHorizontalOffset,
			OffsetY = part.Height - FlagLengthInInches.PartDimensionInTenThousandths(),
			LabelPartId = part.Id,
			ParentLabelPart = part
		};
		part.Zones.Add(zone);
		part.Zones.Add(zone2);
	}
}
