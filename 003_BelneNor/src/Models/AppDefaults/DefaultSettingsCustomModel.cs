/*
 * Holds the defaults for Custom labels and rates how much a change made on the label setup page
 * affects an existing design. Built from a part number, the model starts in graphic mode with a 2
 * in or 50 mm default length. Built from a design file, it reads the mode, rows, wiremarking,
 * length and fit-to-content back from the design's first side. BreakingChangesMadeInLabelSetupPage
 * compares the model with its original settings and returns Breaking, Scalable or Safe; graphic
 * designs usually scale where text designs break.
 */
using BelneNor.ExtensionMethods;
using Newtonsoft.Json;
using PE.LabelEditor.Mobile;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using System.Linq;

namespace BelneNor.Models.AppDefaults
{
    /// <summary>
    /// Contains the default settings for creating Custom Labels.
    /// </summary>
    public sealed class DefaultSettingsCustomModel : DefaultSettingsSupportsNumberOfRowsBaseModel
    {

        /// <inheritdoc />
        public override string IncompatibleSupplyMessage => "IncompatibleSupplyMessageTextForCustom".Localize();

        #region Constructors
        /// <inheritdoc />
        [JsonConstructor]
        public DefaultSettingsCustomModel(string yNumber = null) : base(AppType.Custom, yNumber)
        {
            IsGraphicMode = true;
            // This uses the constructor argument rather than the YNumber property; fit-to-content
            // needs a part that is continuous and printed in portrait.
            var partInfo = Common.GetPartsDb().GetLabelPartByYNumber(yNumber);
            FitToContent = partInfo != null && partInfo.IsContinuous && partInfo.OutputOrientation == LabelOutputOrientation.Portrait;
            // Metric users get exactly 50 mm, stored in inches as about 1.97; inch users get 2.0.
            LabelLength = AppSettings.IsUnitOfMeasureInInches ? 2.0 : 50.0.MMToInches();
        }

        /// <inheritdoc />
        public DefaultSettingsCustomModel(LabelDesignFile labelDesignFile):base(AppType.Custom, labelDesignFile)
        {
            // A design with no zone container on its first side is treated as graphic.
            IsGraphicMode = !labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>().Any();
            // Non-continuous parts keep the base length and fit-to-content.
            if (labelDesignFile.PartInfo.IsContinuous)
            {
                LabelLength = labelDesignFile.PartInfo.LabelPageLength;

                var firstLabelContent = labelDesignFile.UdfDesign.FirstSide.LabelContents.FirstOrDefault();
                // This is true only when the first label content carries an override length.
                FitToContent = firstLabelContent?.OverrideLabelLength != null;
            }

            if(!IsGraphicMode)
            {
                // Rows come from the entity count of the first zone container, which exists here
                // because graphic mode is false.
                NumberOfRows = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault().LabelEntities.Count;
                // Wiremarking is on if any zone container is wiremarked.
                IsWiremarkMode = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>().Any(zc => zc.IsWiremarked);
            }
        }
        #endregion

        /// <inheritdoc />
        public override ModelChangeType BreakingChangesMadeInLabelSetupPage(DefaultSettingsBaseModel originalModel)
        {
            // Changes are compared only when both models have a part number; otherwise the result
            // falls through to Safe.
            if (originalModel != null &&
                !string.IsNullOrEmpty(originalModel.YNumber) &&
                !string.IsNullOrEmpty(YNumber))
            {
                // Switching between graphic and text mode always breaks the design.
                if (IsGraphicMode != originalModel.IsGraphicMode)
                    return ModelChangeType.Breaking;

                // The original is expected to be a model that supports a number of rows.
                var originalModelSupportsNumberOfRows = (DefaultSettingsSupportsNumberOfRowsBaseModel)originalModel;
                // A different row count matters only in text mode.
                if (!IsGraphicMode && NumberOfRows != originalModelSupportsNumberOfRows.NumberOfRows)
                {
                    return ModelChangeType.Breaking;
                }

                // For a part with different geometry, graphic content can be rescaled, but text
                // rows must be rebuilt.
                if (ArePartGeometriesDifferent(YNumber, originalModel.YNumber))
                {
                    if (IsGraphicMode)
                    {
                        return ModelChangeType.Scalable;
                    }

                    return ModelChangeType.Breaking;
                }
                else if (Orientation == LabelOutputOrientation.Landscape)
                {
                    // For the same geometry, only a landscape length change counts; a portrait
                    // length change, or a landscape length that stays at 2.0, is Safe.
                    if (LabelLength != originalModel.LabelLength)
                    {
                        if (IsGraphicMode)
                        {
                            return ModelChangeType.Scalable;
                        }

                        return ModelChangeType.Breaking;
                    }
                }
            }
            return ModelChangeType.Safe;
        }
    }
}
