/*
 * Adapts the open label design when a printer reports its loaded supply. It builds default
 * settings for the reported number, copies the ribbon color from the printer status view and
 * recolors the design, then takes one path: rescale existing objects into a new label when the
 * part names match, stop when the numbers are compatible, ask the user through a delayed popup
 * when the design holds user content, or else replace the label silently. The popup path is fired
 * and forgotten so editing goes on while it waits.
 */
using AsyncAwaitBestPractices;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using PE.LabelEditor.Mobile;
using CymeNia.UDF;
using AppDefaults = BelneNor.Models.AppDefaults;
using CymeNia.LabelPartsDB;

namespace BelneNor.Pages
{
    public partial class EditorPage : BaseContentPage
    {
        public async Task CheckIsPrinterChange(LabelDesignFile labelDesignFile, string yNumber, LabelPartInfo printerPartInfo)
            {
            await HideAllSlideViews();
            var newAppDefaultSettings = AppSettings.GetAppDefaultSettings(CurrentAppType, yNumber);
                // Graphic mode follows the design file's mode: any design not in line mode gets
                // graphic-mode settings.
                newAppDefaultSettings.IsGraphicMode = !labelDesignFile.IsLineMode;
                var ribbonColor = _printerStatusView.ViewModel.RibbonColor;
                // The status view gives channels as 0–1 floats; each is scaled to 0–255 and
                // truncated, so Alpha 1.0 gives 255 and Red 0.5 gives 127.
                System.Drawing.Color newRibbonColor = System.Drawing.Color.FromArgb((int)(ribbonColor.Alpha * 255f), (int)(ribbonColor.Red * 255f), (int)(ribbonColor.Green * 255f), (int)(ribbonColor.Blue * 255f));
                newAppDefaultSettings.RibbonColor = newRibbonColor;

                // Recoloring happens before any branch, so every path below, including the early
                // returns, keeps the new ribbon color.
                EditorSurface.ChangeAllObjectsToColor(EditorControlInstance.EditorSurfaceInstance.LabelDesign, newRibbonColor, null, true);

                Common.CustomNavigation.CloseAllPopups();
            // Same part name in graphic mode, with IsFlag unset, keeps the content by rescaling it
            // into a new label without asking the user.
            if(labelDesignFile.PartInfo.Name.Equals(printerPartInfo.Name, StringComparison.InvariantCultureIgnoreCase) && (!labelDesignFile.IsLineMode && !this.IsFlag))
                {
                    CreateNewLabelAndScaleExistingObjects(newAppDefaultSettings,
                                                         EditorControlInstance.EditorSurfaceInstance.Frame,
                                                         EditorControlInstance.EditorSurfaceInstance.FrameWidth,
                                                         EditorControlInstance.EditorSurfaceInstance.IsFramePrint,
                                                         EditorControlInstance.EditorSurfaceInstance.IsFrameCut,
                                                         true, newRibbonColor);
                return;
                }

            // If IsPartMismatchWithNewYNumber reports no mismatch in either argument order, the
            // current label is kept unchanged and nothing further happens.
            if (!string.IsNullOrWhiteSpace(yNumber) && !string.IsNullOrWhiteSpace(labelDesignFile.PartInfo.DefaultYNumber) && (!Common.IsPartMismatchWithNewYNumber(yNumber, labelDesignFile.PartInfo.DefaultYNumber) || !Common.IsPartMismatchWithNewYNumber(labelDesignFile.PartInfo.DefaultYNumber, yNumber)))
                return;

            if (CurrentSettingsModel != null)
                {
                // User content means any non-container entity without the app-default text key in
                // graphic mode; in text mode only such rich text entities whose text is not empty
                // count.
                if (CurrentSettingsModel.IsGraphicMode && LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().Any(e => !e.HasIsAppDefaultTextKey()) || !CurrentSettingsModel.IsGraphicMode && LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().Any(r => !r.HasIsAppDefaultTextKey() && r is RichTextEntity && ((RichTextEntity)r).Value?.Text != string.Empty))
                    {
                    // Going from graphic to text mode drops the settings built above and uses a
                    // fresh default model for the same number.
                    if (CurrentSettingsModel.IsGraphicMode && !newAppDefaultSettings.IsGraphicMode)
                        {
                        newAppDefaultSettings = AppSettings.CreateDefaultSettingsModel(CurrentAppType, newAppDefaultSettings.YNumber, null);
                        }
                    // Scaling is offered only when both old and new settings are graphic and the
                    // app type is Custom, Slide, Tube or Vial; otherwise the popup only offers a
                    // new label.
                    var canScaleLabel = CurrentSettingsModel.IsGraphicMode && newAppDefaultSettings.IsGraphicMode && (CurrentAppType == AppDefaults.AppType.Custom || CurrentAppType == AppDefaults.AppType.Slide || CurrentAppType == AppDefaults.AppType.Tube || CurrentAppType == AppDefaults.AppType.Vial);

                    // The popup appears half a second later and is not awaited, so this method
                    // returns at once.
                    Task.Delay(500).ContinueWith((_ =>
                        {
                            if (canScaleLabel)
                                {
                                return ShowCreateNewLabelPopUp("KeepAndScaleExistingContent_Title".Localize(), "KeepAndScaleExistingContent_UserChangedPrinterSupply_TitleMessage".Localize(), newAppDefaultSettings,
                                    EditorControlInstance.EditorSurfaceInstance.Frame,
                                    EditorControlInstance.EditorSurfaceInstance.FrameWidth, EditorControlInstance.EditorSurfaceInstance.IsFramePrint, EditorControlInstance.EditorSurfaceInstance.IsFrameCut, showScaleToNewLabelButton: true, isShowingDueToPartChangeInPrinter: true);
                                }
                            return ShowCreateNewLabelPopUp("CreateNewLabel_SupplyDetected_Title".Localize(), "CreateNewLabel_SupplyChanged_Message".Localize(), newAppDefaultSettings,
                                EditorControlInstance.EditorSurfaceInstance.Frame,
                                    EditorControlInstance.EditorSurfaceInstance.FrameWidth, EditorControlInstance.EditorSurfaceInstance.IsFramePrint, EditorControlInstance.EditorSurfaceInstance.IsFrameCut);
                        })).SafeFireAndForget(); // Do not await this method so the user can continue editing the layout

                    return;
                    }
                }

            if (_printerStatusView != null)
                {
                // Snackbar messages are muted while the label is replaced, then turned back on 500
                // ms later on the main thread.
                _printerStatusView.ViewModel.ShowSnackbarMessages = false;
                this.CurrentSettingsModel = newAppDefaultSettings;
                // The new settings become current and are saved before the label is built from
                // them.
                AppSettings.SaveAppDefaultSettings(this.CurrentSettingsModel);
                await CreateNewLabel(CurrentSettingsModel);
                RibbonFooter?.Refresh();
                Task.Delay(500).ContinueWith(t => MainThread.BeginInvokeOnMainThread(() => { _printerStatusView.ViewModel.ShowSnackbarMessages = true; })).SafeFireAndForget();
                }
            }
        }
}
