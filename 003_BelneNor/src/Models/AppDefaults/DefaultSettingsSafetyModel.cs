/*
 * Sets up default label settings for the Safety app type, either from a part identifier or from a
 * saved design file, with graphic mode always on.
 */
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using Newtonsoft.Json;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;

#nullable disable

namespace BelneNor.Models.AppDefaults
{
    public sealed class DefaultSettingsSafetyModel : DefaultSettingsBaseModel
    {
        [JsonConstructor]
        public DefaultSettingsSafetyModel(string yNumber = null)
            : base(AppType.Safety, yNumber)
        {
            IsGraphicMode = true;

            // A part that isn't found is only logged as a warning, and construction still
            // continues.
            var details = Common.GetPartsDb().GetLabelPartByYNumber(yNumber);
            if (details == null)
            {
                CymeNia.Logging.ProxyLogger.Instance.Warn(typeof(DefaultSettingsSafetyModel), $"Unexpected part with YNumber: {YNumber}.");
            }

            // LabelLength is kept in inches, so metric users get 50 mm, which is about 1.97
            // inches, rather than exactly 2.0.
            LabelLength = AppSettings.IsUnitOfMeasureInInches ? 2.0 : 50.0.MMToInches();
        }

        public DefaultSettingsSafetyModel(LabelDesignFile labelDesignFile)
            : base(AppType.Safety, labelDesignFile)
        {
            IsGraphicMode = true;

            // Non-continuous parts keep the length and FitToContent values set by the base
            // constructor.
            if (!labelDesignFile.PartInfo.IsContinuous)
            {
                return;
            }

            // we will only allow Fit to Content for continuous parts
            LabelLength = labelDesignFile.PartInfo.LabelPageLength;

            // If the first label content has no override length, or there are no contents, the
            // result is false.
            bool doesUserDesignContainFTC = labelDesignFile.UdfDesign.FirstSide.LabelContents.FirstOrDefault()?.OverrideLabelLength != null;
            FitToContent = doesUserDesignContainFTC;
        }

        public override string IncompatibleSupplyMessage => "IncompatibleSupplyMessageTextForCustom".Localize();
    }
}
