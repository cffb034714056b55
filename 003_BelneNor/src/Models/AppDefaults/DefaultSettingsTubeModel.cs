/*
 * Builds the default label settings for the tube application and judges how far a later label
 * setup change affects a design. The yNumber constructor sets fresh defaults, while the
 * design-file constructor reads the mode and row count back from the saved first side.
 * BreakingChangesMadeInLabelSetupPage runs its checks in a fixed order, and the first check that
 * differs decides the result.
 */
using BelneNor.ExtensionMethods;
using Newtonsoft.Json;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using System.Linq;

namespace BelneNor.Models.AppDefaults
{
    public class DefaultSettingsTubeModel : DefaultSettingsSupportsNumberOfRowsBaseModel
    {
        #region Localized Strings

        public override string IncompatibleSupplyMessage
        {
            get
            {
                // The tube word is localized and lower-cased before it is placed into the
                // localized message format.
                return string.Format("IncompatibleSupplyMessageLab".Localize(), "Laboratory_Tube".Localize().ToLower());
            }
        }
        #endregion

        #region Constructor

        [JsonConstructor]
        public DefaultSettingsTubeModel(string yNumber = null) : base(AppType.Tube, yNumber)
        {
            IsGraphicMode = true;
            // A null or unmatched yNumber can leave selectedLabelPart null, and then FitToContent
            // stays false.
            LabelPartInfo selectedLabelPart = Common.GetPartsDb().GetLabelPartByYNumber(yNumber, true);
            // Fit to content is on only when the part is continuous and prints in landscape.
            FitToContent = (selectedLabelPart != null && selectedLabelPart.IsContinuous && selectedLabelPart.OutputOrientation == LabelOutputOrientation.Landscape);
            LabelLength = AppSettings.IsUnitOfMeasureInInches ? 2 : 50.0.MMToInches();
        }

        public DefaultSettingsTubeModel(LabelDesignFile labelDesignFile) : base(AppType.Tube, labelDesignFile)
        {
            // Any zone container on the first side puts the design in region mode rather than
            // graphic mode.
            IsGraphicMode = !labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>().Any();
            if (!IsGraphicMode)
            {
                // This branch runs only when a zone container exists, so FirstOrDefault is not
                // null here. Only the first zone's entities count as rows.
                ZoneContainerEntity zone = (labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>()).FirstOrDefault();
                NumberOfRows = zone.LabelEntities.Count;
                IsWiremarkMode = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>().Any(zc => zc.IsWiremarked == true);
            }
        }
        #endregion

        #region Validation
        public override ModelChangeType BreakingChangesMadeInLabelSetupPage(DefaultSettingsBaseModel originalModel)
        {
            // If no yNumber selected or no config model (i.e. might be an Edit, or a Read-Only label being used)
            // Then... no breaking changes have been made!
            if (originalModel == null || string.IsNullOrEmpty(originalModel.YNumber) || string.IsNullOrEmpty(this.YNumber))
            {
                return ModelChangeType.Safe;
            }

            // Has graphic mode changed between Template/Region, which is always breaking
            if (this.IsGraphicMode != originalModel.IsGraphicMode) return ModelChangeType.Breaking;

            // If a Laboratory wiremark and the number or rows has changed, which is always breaking
            DefaultSettingsSupportsNumberOfRowsBaseModel origAsNumberOfRowsModel = (DefaultSettingsSupportsNumberOfRowsBaseModel)originalModel;
            if (!this.IsGraphicMode)
            {
                // Row count only matters in region mode.
                if (this.NumberOfRows != origAsNumberOfRowsModel.NumberOfRows) return ModelChangeType.Breaking;
            }

            // In a graphic design a change of part shape can be rescaled, but in region mode it
            // cannot.
            if (ArePartGeometriesDifferent(this.YNumber, originalModel.YNumber))
                return this.IsGraphicMode ? ModelChangeType.Scalable : ModelChangeType.Breaking;

            // Length is compared only for portrait parts. For example, a graphic design going from
            // length 2 to 3 is Scalable, and the same change in region mode is Breaking.
            if (this.Orientation == LabelOutputOrientation.Portrait && this.LabelLength != originalModel.LabelLength)
                return this.IsGraphicMode ? ModelChangeType.Scalable : ModelChangeType.Breaking;

            return ModelChangeType.Safe;
        }

        #endregion
    }
}
