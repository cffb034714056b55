using BelneNor.Data;
using BelneNor.ExtensionMethods;
using Newtonsoft.Json;
using PE.LabelEditor.Mobile;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BelneNor.Models.AppDefaults
{
    /// <summary>
    /// Contains the default settings for creating Cable Wrap Labels.
    /// </summary>
    public sealed class DefaultSettingsCableWrapModel : DefaultSettingsSupportsNumberOfRowsBaseModel
    {
        /// <summary>
        /// Defines what kind of Cable Wrap we're using.
        /// Continuous means a continuous marker that needs to be applied along a cable, preSized meaning
        /// it has a specific length and will be printed as such, and ContinuousSelfLam meaning a continuous
        /// marker wrap with a Self Laminating layer.
        /// </summary>
        public enum WrapTypes
        {
            Continuous,
            PreSized,
            ContinuousSelfLam,
            /// <summary>
            /// A wrap whose flag carries only static rows (its text starts at the top); the wrap setup
            /// offers it nowhere, so only a design that names it in its header has it.
            /// </summary>
            CableWrapFlag
        }

        private WrapTypes _wrapType;

        /// <inheritdoc />
        public override string IncompatibleSupplyMessage => "IncompatibleSupplyMessageTextForCableWrap".Localize();

        /// <summary>
        /// Defines what kind of Cable Wrap we're making. (Continuous, PreSized, or ContinuousSelfLam)
        /// </summary>
        public WrapTypes WrapType
        {
            get { return _wrapType; }
            set
            {
                // The setter stores first and then adjusts Orientation and FitToContent;
                // Continuous leaves both as they were, so switching to Continuous keeps the
                // previous kind's values.
                _wrapType = value;
                switch (_wrapType)
                {
                    case WrapTypes.PreSized:
                        // With no part chosen yet, a pre-sized wrap falls back to longitudinal
                        // output instead of asking the parts database.
                        if (string.IsNullOrEmpty(YNumber))
                        {
                            Orientation = LabelOutputOrientation.Landscape;
                        }
                        else
                        {
                            var partInfo = Common.GetPartsDb().GetLabelPartByYNumber(YNumber);
                            Orientation = partInfo.OutputOrientation;
                        }

                        // Pre-sized parts have a fixed length, so the length is never fitted to
                        // content.
                        FitToContent = false;
                        break;
                    case WrapTypes.ContinuousSelfLam:
                        Orientation = LabelOutputOrientation.Portrait;
                        FitToContent = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <inheritdoc />
        [JsonConstructor]
        public DefaultSettingsCableWrapModel(string yNumber = null) : base(AppType.CableWrap, yNumber)
        {
            IsGraphicMode = false;
            IsWiremarkMode = true;
            // Only a known part can pick the wrap type; otherwise the enum default, Continuous,
            // stays in place.
            if (YNumber != null)
            {
                InitializeWrapTypeBasedOnPart(YNumber);
            }

            LabelLength = EditorSurface.GetMinLabelLength(YNumber, AppSettings.SelectedPrinterInformation);
            if (!AppSettings.IsUnitOfMeasureInInches)
            {
                // Rounds up to whole millimetres for metric users; for example 1.01 in is 25.654
                // mm, stored as 26 mm, about 1.0236 in.
                LabelLength = Math.Ceiling(LabelLength.InchesToMM()).MMToInches(); // Convert inches to mm then back to inches to make sure value is in whole-number mm.
            }
        }

        /// <inheritdoc />
        public DefaultSettingsCableWrapModel(LabelDesignFile labelDesignFile):base(AppType.CableWrap, labelDesignFile)
        {
            IsGraphicMode = false;
            IsWiremarkMode = true;
            LabelLength = labelDesignFile.PartInfo.LabelPageLength;
            // Assumes the design holds at least one zone container; the row count is the number of
            // entities inside the first one.
            NumberOfRows = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault().LabelEntities.Count;

            // A wrap type saved in the file wins over one inferred from the part, because several
            // kinds can share a family.
            if (labelDesignFile.WrapType.HasValue)
            {
                WrapType = labelDesignFile.WrapType.Value;
            }
            else if (YNumber != null)
            {
                InitializeWrapTypeBasedOnPart(YNumber);
            }

            // FitToContent is only restored for self-laminating wraps; a label with an override
            // length was fitted to its content.
            if (_wrapType == WrapTypes.ContinuousSelfLam)
            {
                var firstLabelContent = labelDesignFile.UdfDesign.FirstSide.LabelContents.FirstOrDefault();
                FitToContent = firstLabelContent?.OverrideLabelLength != null;
            }
        }

        /// <summary>
        /// Sets the WrapType property by searching through the list of parts that appear in Cable Wrap
        /// and finding which WrapType contains the given part.
        /// </summary>
        /// <param name="yNumber">The part number to test against labels.</param>
        /// <returns>True if a match is found, false if not.</returns>
        public bool InitializeWrapTypeBasedOnPart(string yNumber)
        {
            if (string.IsNullOrWhiteSpace(yNumber))
            {
                return false;
            }

            // Enum order decides ties: a part matching more than one kind takes the first one
            // declared.
            var wrapTypeValues = (WrapTypes[])Enum.GetValues(typeof(WrapTypes));
            foreach (var wrapType in wrapTypeValues)
            {
                if (ExtraFamilyFiltering(AppDefaultsPartsFilter.GetAppDefaultsParts(ApplicationType), wrapType)
                        .Any(p => p.RelatedParts.Any(rp => rp.YNumber.Equals(yNumber, StringComparison.OrdinalIgnoreCase))))
                {
                    // YNumber is set before WrapType, so the PreSized branch of the setter takes
                    // the orientation of the part given here.
                    YNumber = yNumber;
                    WrapType = wrapType;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Filters the parts to those that match the current WrapType.
        /// </summary>
        public override IEnumerable<LabelPartInfo> ExtraFamilyFiltering(IEnumerable<LabelPartInfo> parts)
        {
            return ExtraFamilyFiltering(parts, WrapType);
        }

        /// <inheritdoc />
        public override DefaultSettingsBaseModel Clone()
        {
            var model = (DefaultSettingsCableWrapModel)base.Clone();
            model._wrapType = _wrapType;
            return model;
        }

        #region Helper Methods

        /// <inheritdoc />
        public override ModelChangeType BreakingChangesMadeInLabelSetupPage(DefaultSettingsBaseModel originalModel)
        {
            var partsDb = Common.GetPartsDb();
            // A change of part, of wrap kind, or of length on a continuous wrap breaks the design;
            // other kinds have no partial result, only Breaking or Safe.
            if (partsDb.GetLabelPartByYNumber(YNumber).Id != partsDb.GetLabelPartByYNumber(originalModel.YNumber).Id
                || WrapType != ((DefaultSettingsCableWrapModel)originalModel).WrapType
                || (WrapType == WrapTypes.Continuous && LabelLength != originalModel.LabelLength))
            {
                return ModelChangeType.Breaking;
            }

            return ModelChangeType.Safe;
        }

        /// <summary>
        /// Filters the parts to those that match the given wrap type.
        /// </summary>
        public static IEnumerable<LabelPartInfo> ExtraFamilyFiltering(IEnumerable<LabelPartInfo> parts, WrapTypes wrapType)
        {
            switch (wrapType)
            {
                case WrapTypes.Continuous:
                    // Continuous excludes self-laminating parts and ContinuousSelfLam keeps only
                    // them, so the two kinds never share a part.
                    return parts.Where(p => p.IsContinuous)
                        .Except(parts.Where(p => p.IsSelfLamWrapPart()));
                case WrapTypes.ContinuousSelfLam:
                    return parts.Where(p => p.IsContinuous)
                        .Intersect(parts.Where(p => p.IsSelfLamWrapPart()));
                case WrapTypes.PreSized:
                    return parts.Where(p => p.FamilyInfo.Id == LabelFamilyInfo.DieCutPartFamilyId);
                default:
                    return parts;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <inheritdoc />
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only continuous wraps recompute rows when the length changes, since their length is
            // user-set.
            if (propertyName == nameof(LabelLength) && WrapType == WrapTypes.Continuous)
            {
                var partInfo = Common.GetPartsDb().GetLabelPartByYNumber(YNumber);
                if (partInfo != null)
                {
                    // Wiremark labels lose the unprintable top margin once, two-sided labels
                    // twice.
                    var sides = IsWiremarkMode ? 1 : 2;
                    // UnPrintableTop is in ten-thousandths of an inch; for example 2.0 in with 500
                    // and two sides leaves 2.0 - 0.05 * 2 = 1.9 in.
                    var labelLength = LabelLength - partInfo.UnPrintableTop / 10000d * sides;

                    NumberOfRows = LineModeHelper.GetNumberOfRows(
                        double.Parse(AppSettings.SavedFontSize).PointsToDots(),
                        AppSettings.SavedFontName,
                        labelLength.InchesToDots()
                    );
                }
            }
        }

        #endregion
    }
}
