/*
 * Handles the flag layout choice and the size controls on the flag setup screen. Choosing a flag
 * type reloads the parts database, picks the first compatible part and clamps the flag length.
 * Step buttons and a shared popup adjust the cable diameter and the flag length within bounds. The
 * popup view model is kept in _customFlagLengthView: each time the popup opens it subscribes one
 * save handler plus the cancel handler, and whichever event fires unsubscribes them and clears the
 * field. MaximumFlagLength links the two sizes, so for continuous supply a larger cable diameter
 * lowers the allowed flag length.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models.AppDefaults;
using BelneNor.ViewModels;
using Microsoft.Maui.ApplicationModel;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;

namespace BelneNor.PartialViews.LabelSetupViews {
    
    public partial class FlagSetupView : global::BelneNor.PartialViews.LabelSetupViews.LabelSetupViewBase {

        /// <summary>
        /// Applies a newly tapped flag layout. The item's Data is cast to a flag type and stored in
        /// the app settings before the parts database is reloaded. BottomDrawerHeight is raised
        /// only when the model's type differs, including when no compatible part is found.
        /// </summary>
        private async Task OnFlagLayoutTapped(SetupPageItemControl setupPageItemControl) {
            // A repeated tap on the already selected item returns before any reload.
            if (setupPageItemControl.IsSelected) {
                return;
            }
            setupPageItemControl.IsSelected = true;
            var selectedFlagType = (DefaultSettingsCableFlagModel.FlagTypes)setupPageItemControl.Data;
            ((DefaultSettingsCableFlagModel)_partSelectionViewModel.AppSettingsModel).FlagType = selectedFlagType;
            await _partSelectionViewModel.LoadPartsDatabase();
            // When the model already has this flag type, its part and length are left unchanged.
            if (FlagModel.FlagType == selectedFlagType) {
                return;
            }
            // Takes the first part kept by the extra family filter for this type, and the YNumber
            // comes from that part's first related part.
            LabelPartInfo part = DefaultSettingsCableFlagModel.ExtraFamilyFiltering(_partSelectionViewModel.FullPartInfos, selectedFlagType).FirstOrDefault();
            if (part == null) {
                ProxyLogger.Instance.Warn(GetType(), $"Unable to find compatible part for flag type {selectedFlagType}");
            } else {
                FlagModel.YNumber = part.RelatedParts.First().YNumber;
                FlagModel.InitializeFlagTypeBasedOnPart(FlagModel.YNumber);
                // Clamps the length because the new part can lower the maximum; for example, a 4
                // inch flag on a part whose maximum is 3 becomes 3.
                if (FlagModel.FlagLengthInInches > MaximumFlagLength()) {
                    FlagModel.FlagLengthInInches = MaximumFlagLength();
                }
                // When the printer's loaded part has the same default YNumber, the size reads as
                // the installed supply. Otherwise the two-line supply text is shown and built from
                // the part. A null result from the printer query also takes the else branch.
                if ((await PrinterConnectionHelper.GetPartLoadedInPrinter(false, false))?.DefaultYNumber == FlagModel.YNumber) {
                    LabelSize = "PrinterSupply_UseInstalled".Localize();
                } else {
                    SupplyTwoLines.IsVisible = true;
                    UpdateLabelSizeStringBasedOnPart();
                }
                OnPropertyChanged(nameof(DoShowCableDiameterFlagLengthOptions));
                OnPropertyChanged(nameof(LabelOrientationString));
                OnPropertyChanged(nameof(PreviewSvgImage));
            }
            OnPropertyChanged(nameof(BottomDrawerHeight));
        }

        /// <summary>
        /// Sets both end options together and raises all four combination properties plus the
        /// preview, so every option button re-evaluates its state.
        /// </summary>
        private void SetDuplicateRotate(bool doDuplicate, bool doRotate) {
            FlagModel.DoDuplicateEnds = doDuplicate;
            FlagModel.DoRotateEnds = doRotate;
            OnPropertyChanged(nameof(IsDuplicateEndsNotRotated));
            OnPropertyChanged(nameof(IsDuplicateEndsRotated));
            OnPropertyChanged(nameof(IsDifferentEndsNotRotated));
            OnPropertyChanged(nameof(IsDifferentEndsRotated));
            OnPropertyChanged(nameof(PreviewSvgImage));
        }

        private async Task OnCableDiameterTapped() {
            try {
                // Bounds the popup by the cable diameter limits and starts it at the current
                // value. The view model is kept in the field so the save or cancel handler can
                // unsubscribe from it.
                _customFlagLengthView = new CustomLengthViewModel(MinimumCableDiameter, MaximumCableDiameter, FlagModel.CableDiameterInInches, "LabelSetupPage_CableDiameter".Localize(), false, false, true);
                _customFlagLengthView.SavedLengthEvent += OnUserSetCustomCableDiameterEventHandler;
                _customFlagLengthView.CancelEvent += CustomValueCancelled;
                var popup = new CustomLengthPopup(_customFlagLengthView);
                await Common.CustomNavigation.OpenPopup(popup, null);
                await MainThread.InvokeOnMainThreadAsync(_customFlagLengthView.SetFocus);
            } catch (Exception ex) {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping cable diameter.");
            }
        }

        private void OnUserSetCustomCableDiameterEventHandler(object sender, double cableDiameter) {
            // Both events are detached before the value is applied, so the same view model cannot
            // trigger this handler again. The update then runs fire-and-forget, with errors
            // logged.
            _customFlagLengthView.SavedLengthEvent -= OnUserSetCustomCableDiameterEventHandler;
            _customFlagLengthView.CancelEvent -= CustomValueCancelled;
            OnUserSetCustomCableDiameter(cableDiameter).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when setting cable diameter."), false);
        }

        private async Task OnUserSetCustomCableDiameter(double cableDiameter) {
            _customFlagLengthView = null;
            FlagModel.CableDiameterInInches = cableDiameter;
            await Common.CustomNavigation.ClosePopupAsync();
        }

        private void OnUserSetCustomFlagFlagLengthEventHandler(object sender, double customFlagLength) {
            _customFlagLengthView.SavedLengthEvent -= OnUserSetCustomFlagFlagLengthEventHandler;
            _customFlagLengthView.CancelEvent -= CustomValueCancelled;
            OnUserSetCustomFlagFlagLength(customFlagLength).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when setting custom flag length."), false);
        }

        private async Task OnUserSetCustomFlagFlagLength(double customFlagLength) {
            _customFlagLengthView = null;
            FlagModel.FlagLengthInInches = customFlagLength;
            await Common.CustomNavigation.ClosePopupAsync();
        }

        /// <summary>
        /// Cancel is shared by both popups, so it detaches both possible save handlers; removing a
        /// handler that was never added has no effect. The close is started but not awaited before
        /// the field is cleared.
        /// </summary>
        private void CustomValueCancelled(object sender, EventArgs e) {
            Common.CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when canceling the setting of custom value."), false);
            _customFlagLengthView.SavedLengthEvent -= OnUserSetCustomFlagFlagLengthEventHandler;
            _customFlagLengthView.SavedLengthEvent -= OnUserSetCustomCableDiameterEventHandler;
            _customFlagLengthView.CancelEvent -= CustomValueCancelled;
            _customFlagLengthView = null;
        }

        /// <summary>
        /// Steps by 0.1 inch, capped at the maximum; for example, 0.95 with a maximum of 1.0
        /// becomes 1.0.
        /// </summary>
        private void OnCableDiameterUp() {
            FlagModel.CableDiameterInInches = Math.Min(MaximumCableDiameter, FlagModel.CableDiameterInInches + 0.1);
        }

        private void OnCableDiameterDown() {
            FlagModel.CableDiameterInInches = Math.Max(MinimumCableDiameter, FlagModel.CableDiameterInInches - 0.1);
        }

        /// <summary>
        /// Steps by 0.25 inch, and the maximum is recomputed from the current part and diameter on
        /// every press.
        /// </summary>
        private void OnFlagLengthUp() {
            FlagModel.FlagLengthInInches = Math.Min(MaximumFlagLength(), FlagModel.FlagLengthInInches + 0.25);
        }

        private void OnFlagLengthDown() {
            FlagModel.FlagLengthInInches = Math.Max(FlagModel.MinimumSupportedFlagLength, FlagModel.FlagLengthInInches - 0.25);
        }

        /// <summary>
        /// Opens the same popup for the flag length, bounded by the model's minimum and the current
        /// maximum. Unlike the cable diameter tap, exceptions are not caught here.
        /// </summary>
        private async Task OnFlagLengthTapped() {
            _customFlagLengthView = new CustomLengthViewModel(FlagModel.MinimumSupportedFlagLength, MaximumFlagLength(), FlagModel.FlagLengthInInches, "CustomLengthView_Length".Localize(), false, false, true);
            _customFlagLengthView.SavedLengthEvent += OnUserSetCustomFlagFlagLengthEventHandler;
            _customFlagLengthView.CancelEvent += CustomValueCancelled;
            var popup = new CustomLengthPopup(_customFlagLengthView);
            await Common.CustomNavigation.OpenPopup(popup, null);
            await MainThread.InvokeOnMainThreadAsync(_customFlagLengthView.SetFocus);
        }

        /// <summary>
        /// For a non-continuous part the flag is limited to half the part's height. For continuous
        /// supply, the cable circumference (diameter times pi) is subtracted from the maximum label
        /// length and the rest is halved; for example, a 10 inch maximum with a 1 inch diameter
        /// gives (10 - 3.14) / 2 ≈ 3.43 inches.
        /// </summary>
        private double MaximumFlagLength() {
            LabelPartInfo part = Common.GetPartsDb().GetLabelPartByYNumber(FlagModel.YNumber, true);
            if (!part.IsContinuous) {
                return part.Height.PartDimensionInInches() / 2d;
            }
            return (_labelLengthMax - FlagModel.CableDiameterInInches * Math.PI) / 2d;
        }
    }
}
