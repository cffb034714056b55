/*
 * Reacts to a tap on a flag layout option in the flag setup view. The chosen flag type is written
 * into the shared settings model and the parts database is reloaded. Only when that type differs
 * from the flag model's current type is the first matching part applied, its length capped and the
 * supply text chosen against the printer's loaded part, before bound properties are refreshed.
 */
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models.AppDefaults;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using static BelneNor.Models.AppDefaults.DefaultSettingsCableFlagModel;

namespace BelneNor.PartialViews.LabelSetupViews;

public partial class FlagSetupView : LabelSetupViewBase
{
    private async Task OnFlagLayoutTapped(SetupPageItemControl setupPageItemControl)
    {
        // Taps on an already selected item do nothing, so repeated taps skip the database reload.
        if (!setupPageItemControl.IsSelected)
        {
            setupPageItemControl.IsSelected = true;
            FlagTypes flagTypes = (FlagTypes)setupPageItemControl.Data;
            ((DefaultSettingsCableFlagModel)_partSelectionViewModel.AppSettingsModel).FlagType = flagTypes;
            // The reload is awaited before FullPartInfos is filtered below.
            await _partSelectionViewModel.LoadPartsDatabase();
            if (FlagModel.FlagType != flagTypes)
            {
                LabelPartInfo labelPartInfo = ExtraFamilyFiltering(_partSelectionViewModel.FullPartInfos, flagTypes).FirstOrDefault();
                if (labelPartInfo != null)
                {
                    // Only the first related part of the first match is used; First throws if
                    // RelatedParts is empty.
                    FlagModel.YNumber = labelPartInfo.RelatedParts.First().YNumber;
                    FlagModel.InitializeFlagTypeBasedOnPart(FlagModel.YNumber);
                    // The new part's length may exceed MaximumFlagLength(), so the length is
                    // capped to it.
                    if (FlagModel.FlagLengthInInches > MaximumFlagLength())
                    {
                        FlagModel.FlagLengthInInches = MaximumFlagLength();
                    }
                    if ((await PrinterConnectionHelper.GetPartLoadedInPrinter(false, false))?.DefaultYNumber == FlagModel.YNumber)
                    {
                        LabelSize = "PrinterSupply_UseInstalled".Localize();
                    }
                    else
                    {
                        SupplyTwoLines.IsVisible = true;
                        UpdateLabelSizeStringBasedOnPart();
                    }
                    OnPropertyChanged("DoShowCableDiameterFlagLengthOptions");
                    OnPropertyChanged("LabelOrientationString");
                    OnPropertyChanged("PreviewSvgImage");
                }
                else
                {
                    ProxyLogger.Instance.Warn(GetType(), $"Unable to find compatible part for flag type {flagTypes}");
                }
                // Raised whether or not a compatible part was found.
                OnPropertyChanged("BottomDrawerHeight");
            }
        }
    }
}
