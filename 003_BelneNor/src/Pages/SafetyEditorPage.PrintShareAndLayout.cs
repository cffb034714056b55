/*
 * Handles printing, storing a label on the printer, sharing, zooming and layout changes for the
 * safety label editor page. OnPrint clears CanPrint on entities whose shapes are hidden. When the
 * loaded part is pre-printed, it also clears CanPrint on the graphic and custom header entities,
 * then sends a clone of the first side through a PrintOptionsViewModel and restores those flags in
 * a finally block. OnStoreOnPrinter reuses OnPrint with a file name. Status events from the job
 * reach OnPrintStatusChanged, which drives the spinner and the shared Common.IsPrinting flag.
 * OnAppearing and OnSizeAllocated reposition the printer status view, popup menu and printer
 * button, partly after short delays on the main thread.
 */
using System.Text;
using AsyncAwaitBestPractices;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.UI.Mobile.ViewModels;
using BelneNor.BaseClasses;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Shapes;
using PE.PrinterServices;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using Timer = System.Timers.Timer;
using AppDefaults = BelneNor.Models.AppDefaults;

namespace BelneNor.Pages;

public partial class SafetyEditorPage
{
    #region Behaviors

    /// <summary>
    /// A null fileName means an ordinary print; a non-null name switches the job to
    /// store-on-printer under that name. The loading spinner shown here is hidden again in the
    /// finally block.
    /// </summary>
    private async Task OnPrint(string fileName = null)
    {
        HideAllSlideViews(true, true);
        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

        if (_printerStatusView.IsVisible)
        {
            CollapsePrinterStatusView();
        }

        // Flag any non-displaying entities as to not be printed
        foreach (var entity in LabelDesignFile.Instance.UdfDesign.Regions.First().LabelEntities)
        {
            // Only entities whose shape exists and is hidden get CanPrint cleared; entities with
            // no shape are left as they are.
            var shape = EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(entity);
            if (shape != null && !shape.IsVisible)
            {
                entity.CanPrint = false;
            }
        }

        var resetGraphicHeader = false;
        var resetCustomHeader = false;
        EntityBase graphicHeaderEntity = null;
        EntityBase customHeaderEntity = null;
        // If no part information comes back, the pre-printed branch is skipped and both headers
        // keep their current CanPrint value.
        var partInfo = await PrinterConnectionHelper.GetPartLoadedInPrinter(false, true);

        // check if the part loaded in the printer is pre-printed; if it is, don't print the headers
        if (partInfo != null && partInfo.IsPrePrinted)
        {
            graphicHeaderEntity = LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities
                .FirstOrDefault(e => e.Name.Equals(_safetyViewModel.GraphicHeaderID, StringComparison.OrdinalIgnoreCase));
            // The header is only disabled if it was printable, and the reset flag records that.
            // The finally block then re-enables only what this method turned off.
            if (graphicHeaderEntity != null && graphicHeaderEntity.CanPrint)
            {
                graphicHeaderEntity.CanPrint = false;
                resetGraphicHeader = true;
            }

            customHeaderEntity = LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities
                .FirstOrDefault(e => e.Name.Equals(_safetyViewModel.CustomHeaderID, StringComparison.OrdinalIgnoreCase));
            if (customHeaderEntity != null && customHeaderEntity.CanPrint)
            {
                customHeaderEntity.CanPrint = false;
                resetCustomHeader = true;
            }
        }
        // The first side is cloned only after the CanPrint changes above, so the clone is made
        // from the adjusted entities. The print options are cloned as well, so the
        // store-on-printer settings below do not alter the status view's options.
        var printOptionsViewModel = new PrintOptionsViewModel(LabelDesignFile.Instance.UdfDesign.FirstSide.Clone(false),
                                                              _printerStatusView.ViewModel,
                                                              AppDefaults.AppType.Safety.ToString(),
                                                              GetSafetyLabelDataPrintTimeAnalytics())
        {
            PrintOptions = _printerStatusView.PrintOptions.Clone(),
            StoreOnPrinterFileName = fileName
        };
        // Progress, success and failure for this job are reported through OnPrintStatusChanged.
        printOptionsViewModel.PrintStatusChanged += OnPrintStatusChanged;

        if (fileName != null)
        {
            printOptionsViewModel.PrintOptions.StoreToPrinter = true;
            // The substrate is the related part whose YNumber equals the default YNumber; if none
            // matches, SubstratePart becomes null.
            printOptionsViewModel.PrintOptions.SubstratePart = LabelDesignFile.Instance.PartInfo.RelatedParts.FirstOrDefault(p => p.YNumber == LabelDesignFile.Instance.PartInfo.DefaultYNumber)?.PartName;
        }

        // Restoring CanPrint and hiding the spinner run in the finally block, so they also happen
        // when SendToPrinter throws.
        try
        {
            await printOptionsViewModel.SendToPrinter(false);
        }
        finally
        {
            // Restore any entities flagged as to not be printed (non-displaying)
            foreach (var entity in LabelDesignFile.Instance.UdfDesign.Regions.First().LabelEntities)
            {
                // Mirrors the first loop: every entity whose shape is still hidden has CanPrint
                // set back to true.
                var shape = EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(entity);
                if (shape != null && !shape.IsVisible)
                {
                    entity.CanPrint = true;
                }
            }

            // restore any entities that were flagged as not to print for this print
            if (resetGraphicHeader)
            {
                // resetGraphicHeader is only true after graphicHeaderEntity was found non-null, so
                // no null check is needed here.
                graphicHeaderEntity.CanPrint = true;
            }

            if (resetCustomHeader)
            {
                customHeaderEntity.CanPrint = true;
            }

            await Common.CustomNavigation.HideLoadingSpinner();
        }
    }

    /// <summary>
    /// When printing is not yet possible, it tries to connect and then checks CanPrint again. If
    /// the connection fails or CanPrint stays false, nothing is printed.
    /// </summary>
    private async Task OnPrintButtonTapped()
    {
        if (CanPrint)
        {
            await OnPrint();
        }
        else
        {
            if (await PrinterConnectionHelper.ConnectToPrinter(null))
            {
                if (CanPrint)
                {
                    await OnPrint();
                }
            }
        }
    }

    /// <summary>
    /// The event can be raised off the UI thread, so all handling is marshalled to the main thread.
    /// Only three statuses are handled; any other status changes nothing.
    /// </summary>
    private void OnPrintStatusChanged(object sender, PrintJobStatusEventArgs e)
    {
        DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            try
            {
                bool done = false;
                switch (e.PrintJobStatus)
                {
                    case PrintJobStatus.Printing:
                        {
                            // Swaps the spinner text to the printing message and marks the app as
                            // busy printing until the job succeeds or fails.
                            await Common.CustomNavigation.ShowLoadingSpinner("PrintQueueStatus_Printing");
                            Common.IsPrinting = true;
                            break;
                        }
                    case PrintJobStatus.PrintingSucceeded:
                        {
                            await Common.CustomNavigation.ShowSnackbarMessage("PrintOptionsPage_SentToPrinter".Localize());
                            await Common.CustomNavigation.HideLoadingSpinner();
                            done = true;
                            break;
                        }
                    case PrintJobStatus.PrintingFailed:
                        {
                            // On failure the printer status view model handles the error; the
                            // spinner is not hidden in this branch.
                            await _printerStatusView.ViewModel.HandlePrintFailureAsync(e);
                            done = true;
                            break;
                        }
                }

                if (done)
                {
                    Common.IsPrinting = false;

                    // When the job finishes while the app is sleeping, monitoring of the selected
                    // printer is stopped.
                    if (Common.IsSleeping)
                    {
                        var selectedPrinterInformation = AppSettings.SelectedPrinterInformation;

                        if (selectedPrinterInformation != null)
                        {
                            await PrinterConnectionHelper.StopMonitoringPrinter(selectedPrinterInformation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The lambda's task is not awaited, so errors are logged here rather than allowed
                // to escape.
                ProxyLogger.Instance.Error(GetType(), ex, "Error occurred during printer status change.");
            }
        });
    }

    private void OnZoomActualSize()
    {
        // Set zoom to 100%
        EditorControl.ZoomTo(1.0);

        AnalyticsHelper.TryLogAnalytics(() =>
        {
            Common.Analytics?.LogEvent("Editing", "Zoom Controls Used", "Zoom: Show Actual Size");
        });
    }

    private void OnZoomToFit()
    {
        EditorControl.ZoomToFit(ZoomType.Both, new Size());
    }

    #endregion

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Printer information loads on a thread-pool task that is not awaited, so the rest of
        // OnAppearing runs at once.
        Task.Run(async () =>
        {
            await _printerStatusView.ViewModel.LoadPrinterInformation(AppSettings.SelectedPrinterInformation);
        });

        if (_promptToChooseAnotherPart)
        {
            // The flag is cleared before the popup opens. The popup's callback calls OnAppearing
            // again, and that second call then skips this branch.
            _promptToChooseAnotherPart = false;

            HideAllSlideViews(true, true);

            // The popup opens after 2000 ms on iOS and 100 ms elsewhere; the continuation is not
            // awaited.
            Task.Delay(DeviceInfo.Platform == DevicePlatform.iOS ? 2000 : 100).ContinueWith(t => Common.CustomNavigation.OpenPopupMessage(
                "IncompatibleSupplyMessageCaption".Localize(),
                "IncompatibleSupplyMessageTextForCustom".Localize(),
                "OK".Localize(),
                null,
                false,
                () => OnAppearing()));
        }
        else if (_launchTemplateSelectionSetupOnCreateNew)
        {
            _launchTemplateSelectionSetupOnCreateNew = false;
            // Template setup opens once, 100 ms later, on the main thread.
            Task.Delay(100)
                .ContinueWith(t => MainThread.InvokeOnMainThreadAsync(OnSafetySetupTapped))
                .SafeFireAndForget();
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Layout work only runs when the size actually changes. Orientation and the printer button
        // position are updated on every call.
        if (_sizeAllocatedWidth != width || _sizeAllocatedHeight != height)
        {
            _sizeAllocatedWidth = width;
            _sizeAllocatedHeight = height;

            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                PositionTabletLabelSetupView();
            }

            // Keeps the status view at least DistanceOfExpandedControlFromRightEdge from the left
            // side. For example, with a width of 500, a view width of 400 and a distance of 150,
            // 500 - 400 = 100 is less than 150, so the width becomes 500 - 150 = 350.
            var printerStatusViewWidth = MainLayout.Width - WidthOfPrinterStatusView < DistanceOfExpandedControlFromRightEdge
                ? MainLayout.Width - DistanceOfExpandedControlFromRightEdge
                : WidthOfPrinterStatusView;

            AbsoluteLayout.SetLayoutFlags(_printerStatusView, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
            // X and width are absolute, anchoring the view to the right edge, while Y 0 and height
            // 1 are proportional, so it spans the full height.
            AbsoluteLayout.SetLayoutBounds(_printerStatusView, new Rect(MainLayout.Width - printerStatusViewWidth, 0, printerStatusViewWidth, 1));
            if (PopupMenu.Content != null)
            {
                // An open popup menu is removed and shown again so it is rebuilt for the new size.
                RemovePopupMenu();
                ShowPopupMenu().SafeFireAndForget(ex =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when showing popup menu.");
                });
            }
        }

        DeviceIsLandscape = !Common.GetInstance<SharedCommonUtilities.IDevice>().IsPortraitOrientation;
        // The printer button is placed 100 ms later on the main thread, after the zoom-to-fit it
        // triggers.
        Task.Delay(100)
            .ContinueWith(t => MainThread.InvokeOnMainThreadAsync(PositionPrinterButton))
            .SafeFireAndForget();
    }

    private void PositionPrinterButton()
    {
        OnZoomToFit();
        if (_bottomSlideViewContentPresenter != null &&
            MainLayout.Children.Contains(_bottomSlideViewContentPresenter) &&
            _bottomSlideViewContentPresenter.IsVisible &&
            _bottomSlideViewContentPresenter.Y > 0)
        {
            AbsoluteLayout.SetLayoutFlags(PrinterButton, AbsoluteLayoutFlags.XProportional);
            // X is proportional at 90% of the width. Y is absolute: the button's bottom sits 18
            // units below the top of the bottom slide view, overlapping it.
            AbsoluteLayout.SetLayoutBounds(PrinterButton, new Rect(.9, _bottomSlideViewContentPresenter.Y - PrinterButton.Height + 18, PrinterButton.Width,
                PrinterButton.Height));
        }
        else
        {
            AbsoluteLayout.SetLayoutFlags(PrinterButton, AbsoluteLayoutFlags.PositionProportional);
            // With position-proportional flags, Y = 1 pins the button to the bottom edge.
            AbsoluteLayout.SetLayoutBounds(PrinterButton, new Rect(.9, 1, PrinterButton.Width, PrinterButton.Height));
        }

        // Raising CanPrint here makes bindings re-read it after each layout pass.
        OnPropertyChanged(nameof(CanPrint));
    }

    /// <summary>
    /// Builds a compact comma-separated key=value string, for example "L=...,P=...,N=3,HC=F".
    /// </summary>
    private string GetSafetyLabelDataPrintTimeAnalytics()
    {
        StringBuilder sbSafetyLabelProperties = new StringBuilder();
        try
        {
            //L covers both L and LN if that's what the safety sign is
            sbSafetyLabelProperties = new StringBuilder($"L={_safetyViewModel.LayoutName},P={_safetyViewModel.YNumber},N={_safetyViewModel.NumberOfTextBoxes},");

            bool usesCustomHeaderText = !string.IsNullOrEmpty(_safetyViewModel.CustomHeaderText?.Text);
            // bool.ToString() is "True" or "False", so HC is recorded as T or F.
            sbSafetyLabelProperties.Append($"HC={usesCustomHeaderText.ToString().First()}");
            //find whether a header image file is being used
            if (!usesCustomHeaderText && !string.IsNullOrEmpty(_safetyViewModel.HeaderImageFilePath))
            {
                //skip the first two parts of the file path
                sbSafetyLabelProperties.Append($",HP={String.Join(".", _safetyViewModel.HeaderImageFilePath.Split('.').Skip(2))}");
                // HP is only added when no custom header text is used. For a path "a.b.c.png" it
                // records "c.png". HL is only added when the header language differs from the
                // app's selected culture.
                if (_safetyViewModel.HeaderLanguage != AppSettings.SelectedLanguage.CultureCode)
                {
                    sbSafetyLabelProperties.Append($",HL={_safetyViewModel.HeaderLanguage}");
                }
            }
        }
        catch (Exception ex)
        {
            // On failure the string built so far is returned, which may be partial or empty.
            ProxyLogger.Instance.Error(GetType(), ex, "Error gathering analytics string for safety sign.");
        }

        return sbSafetyLabelProperties.ToString();
    }

    private async Task OnShareLabelTapped(Label labelView)
    {
        await ClosePopups();
        var fileService = Common.GetInstance<ILocalFileService>();
        var labelSaveBehavior = AppSettings.LabelSaveSetting;

        var fullLocalFilePath = fileService.GetPathRelativeToUserFilesDirectory(LabelDesignFile.Instance.FileName);
        var exists = fileService.FileExistsNonAsync(fullLocalFilePath);
        // Because && binds tighter than ||, this means: a save is needed or the file is missing,
        // and the setting is not Always. In that case the user is asked to save first.
        if (_safetyViewModel.FileSaveNeeded && labelSaveBehavior != SaveSettingEnum.SaveSetting_Always || 
            !exists && labelSaveBehavior != SaveSettingEnum.SaveSetting_Always)
        {
            await Common.CustomNavigation.OpenPopupMessage("SaveToShareTitle".Localize(), "SaveToShareText".Localize(), "SAVE".Localize(), "CANCEL".Localize(), true, async () =>
            {
                // The file is only shared after SaveLabel reports success.
                if (await SaveLabel(true))
                {
                    await Common.ShareFile(fullLocalFilePath, labelView);
                }
            },
            null, false);
            return;
        }

        // With the Always setting, the label is saved automatically when needed; a failed save
        // cancels the share. Otherwise the existing file is shared directly.
        var saveLabelIfAuto = true;
        if (labelSaveBehavior == SaveSettingEnum.SaveSetting_Always)
        {
            if (_safetyViewModel.FileSaveNeeded || !exists)
            {
                saveLabelIfAuto = await SaveLabel(true);
            }
        }

        if (saveLabelIfAuto)
        {
            await Common.ShareFile(fullLocalFilePath, labelView);
        }
    }

    private async Task OnStoreOnPrinter()
    {
        if (_printerStatusView.IsVisible)
        {
            CollapsePrinterStatusView();
        }

        var fileName = await SaveFileHelper.PromptForUniqueFilename("SaveLabelView_StoreOnPrinter".Localize(), LabelDesignFile.Instance.FileName, SaveLabelViewModel.FilenameRestriction.FileMayExist, true);
        // A cancelled or blank name ends the operation without printing.
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return;
        }
        // OnPrint is not awaited, so the analytics event is logged before the store job completes,
        // whatever its outcome.
        _ = OnPrint(fileName);

        Common.Analytics?.LogEvent("Files", "Store On Printer", "Store_On_Printer");
    }
}
