/*
 * Holds the defaults for Cable Wrap Sleeve labels, built either from a part number alone or from a
 * saved label design file. The part-number constructor starts in text mode without wiremarking,
 * turns on fit-to-content only for continuous parts and takes the minimum label length for the
 * selected printer. The design-file constructor reads graphic mode, length, fit-to-content, row
 * count and wiremarking back from the design's first side.
 */
using BelneNor.ExtensionMethods;
using Newtonsoft.Json;
using PE.LabelEditor.Mobile;
using System.Linq;
using System.Runtime.CompilerServices;
using CymeNia.UDF;

namespace BelneNor.Models.AppDefaults
{
    /// <summary>
    /// Contains the default settings for creating Cable Wrap Sleeve Labels.
    /// </summary>
    public sealed class DefaultSettingsCableWrapSleeveModel : DefaultSettingsSupportsNumberOfRowsBaseModel
    {
        /// <inheritdoc />
        public override string IncompatibleSupplyMessage => "IncompatibleSupplyMessageTextForSleeve".Localize();

        /// <inheritdoc />
        [JsonConstructor]
        public DefaultSettingsCableWrapSleeveModel(string yNumber = null) : base(AppType.CableWrapSleeve, yNumber)
        {
            IsGraphicMode = false;
            IsWiremarkMode = false;

            // A null part leaves FitToContent false instead of throwing.
            var partInfo = Common.GetPartsDb().GetLabelPartByYNumber(YNumber);
            FitToContent = partInfo != null &&  partInfo.IsContinuous;
            LabelLength = EditorSurface.GetMinLabelLength(YNumber, AppSettings.SelectedPrinterInformation);
        }

        /// <inheritdoc />
        public DefaultSettingsCableWrapSleeveModel(LabelDesignFile labelDesignFile):base(AppType.CableWrapSleeve, labelDesignFile)
        {
            // A first side with no zone container is graphic; any zone container puts the model in
            // text (row) mode.
            IsGraphicMode = !labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>().Any();
            // Only continuous parts take their length and fit-to-content from the design; other
            // parts keep the values the base constructor set.
            if (labelDesignFile.PartInfo.IsContinuous)
            {
                LabelLength = labelDesignFile.PartInfo.LabelPageLength;

                // FitToContent is true only when the first label content has an override length;
                // no content or no override gives false.
                var firstLabelContent = labelDesignFile.UdfDesign.FirstSide.LabelContents.FirstOrDefault();
                FitToContent = firstLabelContent?.OverrideLabelLength != null;
            }

            if (!IsGraphicMode)
            {
                // The row count is the number of entities in the first zone container, so a
                // container holding 3 entities gives 3 rows.
                NumberOfRows = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault().LabelEntities.Count;
                // Wiremarking is on if any zone container is wiremarked, not just the first.
                IsWiremarkMode = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>().Any(zc => zc.IsWiremarked);
            }
        }
    }
}
