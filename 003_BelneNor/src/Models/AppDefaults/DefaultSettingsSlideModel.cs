using BelneNor.ExtensionMethods;
using Newtonsoft.Json;
using PE.LabelEditor.Mobile;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using System.Runtime.CompilerServices;

namespace BelneNor.Models.AppDefaults
{
    /// <summary>
    /// Label-setup defaults for the Slide app, which can run in graphic mode or in line mode with a
    /// row count.
    /// </summary>
    public class DefaultSettingsSlideModel : DefaultSettingsSupportsNumberOfRowsBaseModel
    {
        [JsonConstructor]
        public DefaultSettingsSlideModel(string yNumber = null)
            : base(AppType.Slide, yNumber)
        {
            IsGraphicMode = true;

            var partDetails = Common.GetPartsDb().GetLabelPartByYNumber(yNumber);

            // Fit to content defaults on only for a known continuous part printed in the Down
            // orientation.
            FitToContent = partDetails != null && partDetails.IsContinuous && partDetails.OutputOrientation == LabelOutputOrientation.Landscape;
            LabelLength = AppSettings.IsUnitOfMeasureInInches ? 2.0 : 50.0.MMToInches();
        }

        public DefaultSettingsSlideModel(LabelDesignFile labelDesignFile)
            : base(AppType.Slide, labelDesignFile)
        {
            // A design holding any zone container is treated as line mode, and one without is
            // graphic.
            IsGraphicMode = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<CymeNia.UDF.ZoneContainerEntity>().Any() is false;

            if (IsGraphicMode)
            {
                return;
            }

            // In line mode the row count is the number of entities in the first zone container.
            NumberOfRows = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<CymeNia.UDF.ZoneContainerEntity>().FirstOrDefault().LabelEntities.Count;
            IsWiremarkMode = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<CymeNia.UDF.ZoneContainerEntity>().Any(zc => zc.IsWiremarked);
        }

        /// <summary>
        /// Decides whether setup changes break, scale or keep the design, checking mode and row
        /// changes before geometry and length.
        /// </summary>
        public override ModelChangeType BreakingChangesMadeInLabelSetupPage(DefaultSettingsBaseModel originalModel)
        {
            // Return early if either model is null, or the YNumber/SystemName is null
            if (originalModel is null || string.IsNullOrEmpty(originalModel.YNumber) || string.IsNullOrEmpty(YNumber))
            {
                return ModelChangeType.Safe;
            }

            // Breaking change - Switching from Graphic to Line mode, or row count changes in Line mode
            var originalLineModel = (DefaultSettingsSupportsNumberOfRowsBaseModel)originalModel;
            // A switch between graphic and line mode is always breaking, and so is a row change,
            // but only in line mode.
            if (IsGraphicMode != originalModel.IsGraphicMode ||
                (!IsGraphicMode && NumberOfRows != originalLineModel.NumberOfRows))
            {
                return ModelChangeType.Breaking;
            }

            // Breaking change - A different part number/system name was selected
            if (ArePartGeometriesDifferent(YNumber, originalModel.YNumber))
            {
                // If the design is in graphical mode, we can scale the design for the user. Breaking otherwise.
                return IsGraphicMode ? ModelChangeType.Scalable : ModelChangeType.Breaking;
            }

            // Breaking change - In Portrait mode, the part number and system don't affect the contents. However, changing label length does.
            // If the LabelLength is the same, then we're not going to modify the original model.
            if (Orientation == LabelOutputOrientation.Portrait && LabelLength != originalModel.LabelLength)
            {
                // If the design is in graphical mode, we can scale the design for the user. Breaking otherwise.
                return IsGraphicMode ? ModelChangeType.Scalable : ModelChangeType.Breaking;
            }

            // Down orientation with the same part geometry never rescales, even when the label
            // length differs.
            return ModelChangeType.Safe;
        }

        public override string IncompatibleSupplyMessage => string.Format("IncompatibleSupplyMessageLab".Localize(), "Laboratory_Slide".Localize().ToLower());
    }
}
