/*
 * Opens the label setup editor for the current label, blocking re-entry and sending five special
 * label types to their own setup flows. OnLabelSetup sets a busy flag under a lock that it shares
 * with other single UI actions, then dispatches on CurrentAppType. Every other type gets a generic
 * LabelSetupView. Before building that view, it clears the editor's overlays, writes the printable
 * zone container's row count back to the settings, and checks whether the printer's loaded part
 * matches the settings' Y number. Phones show the view inside a pushed LabelSetupPage, and other
 * idioms overlay it on MainLayout.
 */
using AsyncAwaitBestPractices.MVVM;
using SyranexWebAPI.Models;
using CommunityToolkit.Maui.Alerts;
using BelneNor.BaseClasses;
using BelneNor.Helpers;
using BelneNor.Models.AppDefaults;
using BelneNor.PartialViews;
using BelneNor.PartialViews.LabelSetupViews;
using BelneNor.Pages.SetupPages;
using BelneNor.Services;
using ImageProcessing;
using LocalizationResourceManager.Maui;
using PE.Ble;
using PE.DataValidation;
using PE.LabelEditor.Mobile;
using PE.LabelProperties;
using PE.PrinterServices;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.Printing;
using CymeNia.UDF;
using SkiaSharp;
using System.Linq;
using Pipemarkers;
using Rectangle = Microsoft.Maui.Graphics.Rect;
using Microsoft.Maui.Devices;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using Rect = Microsoft.Maui.Graphics.Rect;
using Color = Microsoft.Maui.Graphics.Color;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Layouts;
using CommunityToolkit.Maui.Core;

namespace BelneNor.Pages;

public partial class EditorPage 
{
	/// <summary>
	/// When openLabelSetupPartSelection is true, the part selection page opens right after the
	/// setup view is shown.
	/// </summary>
	private async Task OnLabelSetup(bool openLabelSetupPartSelection = false)
	{
        // This return happens before the busy flag is taken, so nothing needs resetting.
        if (Common.IsELMLite)
        {
            return;
        }

        // Checking and setting the flag under one lock stops two near-simultaneous taps from both
        // getting through. A LabelSetupPage already on the navigation stack also rejects the call.
        lock (_singleUiActionLockObject)
        {
            if (_isProcessingSingleUiAction ||
                Common.CustomNavigation.NavigationStack.Any(p => p is LabelSetupPage))
            {
                return;
            }
            _isProcessingSingleUiAction = true;
        }

        try
        {
            // The command is told to re-query its state while the busy flag is set.
            LabelSetupCommand.RaiseCanExecuteChanged();

            // An early return here still runs the finally block, so the busy flag is cleared.
            if (!CanSetupLabel) return;

            switch (CurrentAppType)
            {
                case AppType.CableWrap:
                {
                    await OnSetupWrap();
                    break;
                }

                case AppType.BreakerBox:
                {
                    await OnSetupBreakerBox();
                    break;
                }

                case AppType.PatchPanel:
                {
                    await OnSetupPatchPanel();
                    break;
                }

                case AppType.TerminalBlock:
                {
                    await OnSetupTerminalBlock();
                    break;
                }

                case AppType.CableFlag:
                {
                    await OnSetupFlag();
                    break;
                }

                default:
                {
                    // The selection, popup menu, scrim and slide views are cleared first so none
                    // of them remain around the setup view.
                    EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();

                    RemovePopupMenu();

                    FullPageDarkScrim.IsVisible = false;

                    await HideAllSlideViews();

                    var editorSurface = EditorControlInstance.EditorSurfaceInstance;

                    // If this label uses "NumberOfRows" and the zone container
                    // available here now has a different number of rows, then save
                    // this zone container's number of rows value to the settings model
                    // and app defaults file.
                    if (CurrentSettingsModel is DefaultSettingsSupportsNumberOfRowsBaseModel model &&
                        editorSurface.CurrentSelectedLabel is { } currentSelectedLabel &&
                        currentSelectedLabel.Region?.LabelContents[editorSurface.CurrentSelectedLabel.LabelNumber]
                            ?.LabelEntities.OfType<ZoneContainerEntity>().ToList() is { } zoneContainers &&
                        zoneContainers.Any())
                    {
                        // Only the first container whose zone is printable is used, because the
                        // break leaves the loop whether or not the count changed. For example, a
                        // container holding 3 entities with NumberOfRows at 2 sets NumberOfRows to
                        // 3 and saves the defaults once.
                        foreach (var zc in zoneContainers)
                        {
                            if (editorSurface.CurrentSelectedLabel.Zones.Any(z => z.Type == ZoneType.Printable && z.Id == zc.ZoneId))
                            {
                                if (model.NumberOfRows != zc.LabelEntities.Count)
                                {
                                    model.NumberOfRows = zc.LabelEntities.Count;

                                    AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
                                }

                                break;
                            }
                        }
                    }

                    var loadedPart = await PrinterConnectionHelper.GetPartLoadedInPrinter(false);

                    // Both conditions must hold: the status view reports a valid supply, and the
                    // loaded part's default Y number equals the settings' YNumber.
                    bool useDefaultsFromHost = _printerStatusView.ViewModel.ValidSupply &&
                                               loadedPart?.DefaultYNumber == CurrentSettingsModel.YNumber;

                    // The view takes its frame options from the editor surface. Exceptions raised
                    // from Done are logged instead of propagating.
                    var labelSetupView = new LabelSetupView(CurrentSettingsModel,
                        editorSurface.Frame,
                        editorSurface.FrameWidth,
                        useDefaultsFromHost, 
                        editorSurface.IsFramePrint,
                        editorSurface.IsFrameCut)
                    {
                        DoneCommand = new AsyncCommand<LabelSetupView>(OnLabelSetupDone,
                            onException: ex => _logger.Error(GetType(), ex,
                                $"Error when tapping done from label setup.", nameof(OnLabelSetup)))
                    };

                    // On tablets, we'll show the label setup as an overlay on the editor page.
                    // On phones, we'll show the label setup as a separate page.
                    if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                    {
                        // The page wraps the same view instance, so Done runs OnLabelSetupDone in
                        // both idioms. Only phones add a discard command.
                        var labelSetupPage = new LabelSetupPage(labelSetupView)
                        {
                            DiscardChangesCommand = new AsyncCommand<LabelSetupPage>(OnLabelSetupDiscardChanges,
                                onException: ex => _logger.Error(GetType(), ex,
                                    "Error when attempting to discard label setup page changes.", nameof(OnLabelSetup)))
                        };

                        await Common.CustomNavigation.PushAsync(labelSetupPage);
                    }
                    else
                    {
                        FullPageDarkScrim.IsVisible = true;
                        // The view has to be in MainLayout before PositionTabletLabelSetupView
                        // places it.
                        MainLayout.Children.Add(labelSetupView);

                        PositionTabletLabelSetupView();
                    }

                    if (openLabelSetupPartSelection)
                    {
                        // This runs after the view is shown in either idiom, so part selection
                        // opens on top of it.
                        await labelSetupView.ShowPartSelectionPage();
                    }

                    break;
                }
            }

            // This is reached after any branch of the switch finishes without an exception,
            // including the dedicated setup flows.
            _isLabelSetupPageOpen = true;
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown, so callers awaiting this method see it
            // complete normally.
            _logger.Error(GetType(), ex,
                $"Error navigating to Label Setup.", nameof(OnLabelSetup));
        }
        finally
        {
            // Always clears the busy flag, even on early return or error, so later UI actions are
            // not blocked.
            _isProcessingSingleUiAction = false;
        }
	}
}
