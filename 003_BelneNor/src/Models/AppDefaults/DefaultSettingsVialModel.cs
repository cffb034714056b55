/*
 * Builds the default label settings for the vial application and rates how a label setup change
 * affects an existing design. New defaults come from a part number, and a saved design supplies
 * its region mode, its row count and its wiremark state. The change check goes from mode, to rows,
 * to part shape, to portrait length, and returns at the first difference it finds.
 */
using BelneNor.ExtensionMethods;
using Newtonsoft.Json;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using System.Linq;

namespace BelneNor.Models.AppDefaults
{
    public class DefaultSettingsVialModel : DefaultSettingsSupportsNumberOfRowsBaseModel
    {
        #region Localized Strings

        public override string IncompatibleSupplyMessage
        {
            get
            {
                // The vial word is localized and lower-cased before it is inserted into the shared
                // message format.
                return string.Format("IncompatibleSupplyMessageLab".Localize(), "Laboratory_Vial".Localize().ToLower());
            }
        }
        #endregion

        #region Constructor

        [JsonConstructor]
        public DefaultSettingsVialModel(string yNumber = null) : base(AppType.Vial, yNumber)
        {
            IsGraphicMode = true;
            // A part that isn't found gives null, and then FitToContent is false.
            LabelPartInfo selectedLabelPart = Common.GetPartsDb().GetLabelPartByYNumber(yNumber, true);
            // Only continuous landscape parts default to fitting their content.
            FitToContent = (selectedLabelPart != null && selectedLabelPart.IsContinuous && selectedLabelPart.OutputOrientation == LabelOutputOrientation.Landscape);
            LabelLength = AppSettings.IsUnitOfMeasureInInches ? 2 : 50.0.MMToInches();
        }

        public DefaultSettingsVialModel(LabelDesignFile labelDesignFile) : base(AppType.Vial, labelDesignFile)
        {
            // Graphic mode means the first side has no zone container at all.
            IsGraphicMode = !labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>().Any();
            if (!IsGraphicMode)
            {
                // At least one zone container exists on this path, so zone is not null. Rows come
                // from the first zone alone.
                ZoneContainerEntity zone = (labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<ZoneContainerEntity>()).FirstOrDefault();
                NumberOfRows = zone.LabelEntities.Count;
                // Wiremark mode is set if any zone container is wiremarked, not only the first
                // one.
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
                // A row count change breaks a region design. Graphic designs skip this check.
                if (this.NumberOfRows != origAsNumberOfRowsModel.NumberOfRows) return ModelChangeType.Breaking;
            }

            // A different part geometry scales a graphic design but breaks a region one.
            if (ArePartGeometriesDifferent(this.YNumber, originalModel.YNumber))
                return this.IsGraphicMode ? ModelChangeType.Scalable : ModelChangeType.Breaking;

            // Only portrait parts compare length. With an equal part and an equal portrait length,
            // the method reaches Safe.
            if (this.Orientation == LabelOutputOrientation.Portrait && this.LabelLength != originalModel.LabelLength)
                return this.IsGraphicMode ? ModelChangeType.Scalable : ModelChangeType.Breaking;

            return ModelChangeType.Safe;
        }

        #endregion
    }
}
