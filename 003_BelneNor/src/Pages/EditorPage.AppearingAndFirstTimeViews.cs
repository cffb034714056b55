using CloudFileProvider.ServiceProxy;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Helpers.FirstTimeSetup;
using BelneNor.Models;
using BelneNor.PartialViews;
using Microsoft.Maui.Layouts;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.PrinterServices;
using CymeNia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Devices;
using PE.BarcodeLibrary;
using static PE.LabelEditor.Mobile.ExtensionMethods.ElementExtensions;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Platform;
using static BelneNor.Common;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Dispatching;
using PE.Common.Framework;
using SkiaSharp.Extended.Svg;
using static BelneNor.Pages.FileLocationPage;
using Rect = Microsoft.Maui.Graphics.Rect;
using AsyncAwaitBestPractices;
using AppDefaults = BelneNor.Models.AppDefaults;

namespace BelneNor.Pages;

public partial class EditorPage : BaseContentPage
{

    /// <summary>
    /// Re-entered after each prompt or setup step: the popup callbacks call OnAppearing again, so
    /// every branch clears its own flag before the delay, or the same prompt would loop forever.
    /// </summary>
    protected override async void OnAppearing()
    {
        OnPropertyChanged(nameof(CanSaveLabelAs));
        int logicalDelayForMobilePlatforms = 100;
        // This is a hack for iOS: for some reason, App Review has problems when attempting to go to the application store from within the editor page, aside from the single case when you open the application
        // store to rate the app using the action sheet 'rate me' button. If we have a delay that is reasonably large and matches the delay that occurs when they 'rate me' from within the action sheet, then this problem goes away,
        // otherwise, if we have a logical delay of like 100ms, then the app review team has problems with our application review, so adding a delay of 2000ms for iOS to fix the issue at least temporarily.
        // Not sure why this happens, our best guess is when a call to Navigation.PushAsync() occurs, but the presenting view controller is actually off screen transitioning to the foreground, it silently fails on PushAsync(). We have to wait for the foreground
        // transition to complete before allowing the call to PushAsync() to occur on iOS.
        int delayForMobilePlatforms = (DeviceInfo.Platform == DevicePlatform.iOS) ? 2000 : logicalDelayForMobilePlatforms;

        if (_promptToChooseAnotherPart)
        {
            _promptToChooseAnotherPart = false;
            await HideAllSlideViews();
            _showLineModeEditModeAfterIncompatibleSupply = true;
            // Only these app types open the label setup after the incompatible-supply popup. For
            // other types the flag stays false and the next pass runs the normal appearing logic.
            _launchCustomSetup = (CurrentAppType == AppDefaults.AppType.Custom
                                || (CurrentAppType == AppDefaults.AppType.Slide || CurrentAppType == AppDefaults.AppType.Vial || CurrentAppType == AppDefaults.AppType.Tube || CurrentAppType == AppDefaults.AppType.CableWrapSleeve));
            string message = (AppSettings.SelectedPrinterInformation.DriverName == "i7500") ? "IncompatibleSupplyMessageTextForCustom".Localize() : CurrentSettingsModel.IncompatibleSupplyMessage;

            // The popup's callback calls OnAppearing again. _launchCustomSetup, set above, is then
            // handled in the else branch on that second pass.
            Task.Delay(delayForMobilePlatforms).ContinueWith(t => Common.CustomNavigation.OpenPopupMessage("IncompatibleSupplyMessageCaption".Localize(), message, "OK".Localize(), null, false, () => OnAppearing()));
        }
        else if (_promptDoubleSidedPart)
        {
            _promptDoubleSidedPart = false;
            // The popup must run on the main thread because this continuation runs on a pool
            // thread. Its switch result is stored before OnAppearing runs again.
            Task.Delay(delayForMobilePlatforms).ContinueWith(t =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    AppSettings.ShowDoubleSidedPartWarning = await ShowPopupWithSwitch("Warning", "Two_Sided_Part_Warning");
                    OnAppearing();
                });

            });
        }
        else
        {

            // Each setup wizard returns straight away, so the coaching, printer loading and drawer
            // logic below wait for a later appearance. Only one wizard starts per pass, in this
            // order.
            if (_launchBreakerBoxSetup && IsBreakerBox)
            {
                OnSetupBreakerBox(true);
                return;
            }

            if (_launchTerminalBlockSetup && IsTerminalBlock)
            {
                OnSetupTerminalBlock(true);
                return;
            }

            if (_launchPatchPanelSetup && IsPatchPanel)
            {
                OnSetupPatchPanel(true);
                return;
            }

            if (_launchWrapSetup && IsWrap)
            {
                OnSetupWrap(true);
                return;
            }

            if (_launchFlagSetup && IsFlag)
            {
                OnSetupFlag(true);
                return;
            }

            if (_launchCustomSetup)
            {
                _launchCustomSetup = false;
                OnLabelSetup(false);
                return;
            }
        }

        // Checked again after the await, because OnAppearing can re-enter while the first-time
        // setup is awaited. Without the second check, the handlers below could be subscribed
        // twice.
        if (_hasEditorPageAppeared == false)
        {
            if (IsELMLite)
            {
                await FirstTimeSetupHelper.Instance.RunFirstTimeELMLiteLASetupIfNotComplete();
            }

            if (_hasEditorPageAppeared == false)
            {
                _hasEditorPageAppeared = true;

                // The handlers are added once for the page's lifetime and never removed here,
                // which is why the _hasEditorPageAppeared guard matters.
                BlePrinterDiscoveryHelper.PrintersListChangedEvent += (sender, e) =>
                {
                    // The original implementation of this code was just OnBlePrinterListChanged(e), however since the 'async void' requires
                    // that the returned 'Task' of OnBlePrinterListChanged(e) does not throw an exception, it will kill the application if exceptions
                    // occur during the execution of this method.
                    SafeFireAndForgetExtensions.SafeFireAndForget(OnBlePrinterListChanged(e), ex => ProxyLogger.Instance.Error(this.GetType(), ex, "Error when handling printer list changed event.", nameof(OnAppearing), CurrentFilePath(), LineNumber()));
                };

                PrinterConnectionHelper.PrinterForgottenEvent += (s, e) =>
                {
                    // The original implementation of this code was just OnBlePrinterListChanged(BlePrinterDiscoveryHelper.Printers), however since the 'async void' requires
                    // that the returned 'Task' of OnBlePrinterListChanged(e) does not throw an exception, it will kill the application if exceptions
                    // occur during the execution of this method.
                    SafeFireAndForgetExtensions.SafeFireAndForget(OnBlePrinterListChanged(BlePrinterDiscoveryHelper.Printers), ex => ProxyLogger.Instance.Error(this.GetType(), ex, "Error when handling printer forgotten list change.", nameof(OnAppearing), CurrentFilePath(), LineNumber()));
                };
                // Populates the printer list once at first appearance, before any change event
                // arrives.
                OnBlePrinterListChanged(BlePrinterDiscoveryHelper.Printers);
            }
        }

        // Loads the printer status of the last used printer so as to poplulate the printer info on the printer menu section
        // Stop load printer is printer status details page is navigated
        if (LoadPrinterInfoOnAppearing && !(CustomNavigation.NavigationStack.Last() is PrinterStatusDetailsPage))
        {
            // Runs off the UI thread and is not awaited, so the rest of OnAppearing does not wait
            // for printer status.
            Task.Run(async () => await _printerStatusView.ViewModel.LoadPrinterInformation(AppSettings.SelectedPrinterInformation));
        }
        else
        {
            LoadPrinterInfoOnAppearing = true;
        }

        // If the decision thread created a new object, we automatically will open the add panel.
        if (_needToDisplayAddObjectsDrawerOnNewLabelCreation && IsObjectAdditionBounded == false && !FirstTimeCoachingManager.ShouldShowFirstTimeAddCoaching(CurrentAppType))
        {
            _needToDisplayAddObjectsDrawerOnNewLabelCreation = false;
            OnAddNewObject();
        }

        // Check if first time non-ELMLite coaching disabled and the current app type is ELMLite
        if (!FirstTimeCoachingManager.ShouldShowFirstTimeAddCoaching(CurrentAppType) && IsELMLite
            && !(CustomNavigation.NavigationStack.Last() is ScannerPage)
            && !(CustomNavigation.NavigationStack.Last() is FileBrowserPage)
            && !(CustomNavigation.NavigationStack.Last() is FileLocationPage))
        {
            await OnAddNewObject();

            if (IsELMLite)
            {
                // There appears to be a defect in MAUI where the printer button will not
                // be positioned properly on iOS sometimes despite using the settings editor
                // position settings to properly set the position. This works around the issue.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    PositionPrinterButton();
                }
            }
        }

        // First time ELMLite coaching turned on and the current app type is ELM/ELMLite
        if (FirstTimeCoachingManager.ShouldShowFirstTimeAddCoaching(CurrentAppType) && AddButton.IsVisible
            && !MainLayout.Children.OfType<FirstTimeAddView>().Any())
        {
            // The coaching replaces the automatic drawer, so the pending request is dropped.
            if (_needToDisplayAddObjectsDrawerOnNewLabelCreation)
            {
                _needToDisplayAddObjectsDrawerOnNewLabelCreation = false;
            }

            // Initial position (0,0) of the AddButton will delay & continuously check for new coordinate
            if (AddButton.X <= 0 || AddButton.Y <= 0)
            {
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), SetUpFirstTimeAddButtonView);
            }
            else
            {
                SetUpFirstTimeAddButtonView();
            }
        }

        // First time: ELM lite coaching not complete and the current app type is ELM lite, but Help is still needed
        if (FirstTimeSetupHelper.Instance.IsFirstTimeSetupComplete
            && FirstTimeCoachingManager.ShowFirstTimeElmLiteLabelEditorArea
            && IsELMLite && EditorControl.IsVisible
            && !MainLayout.Children.OfType<FirstTimeElmLiteLabelEditorAreaView>().Any())
        {
            if (EditorControl.X <= 0 || EditorControl.Y <= 0)
            {
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), SetUpFirstTimeElmLiteLabelEditorArea);
            }
            else
            {
                SetUpFirstTimeElmLiteLabelEditorArea();
            }
        }
    }

    /// <summary>
    /// Returns true to keep polling while status is unknown or still connecting, and false after
    /// logging once, matching the dispatcher timer convention.
    /// </summary>
    private bool LogOnNavigateAnalytics()
    {
        if (_printerStatusView?.ViewModel?.PrinterStatusDetails == null
            || _printerStatusView?.ViewModel?.PrinterStatusDetails?.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Connecting)
        {
            return true;
        }

        AnalyticsHelper.TryLogAnalytics(() =>
        {
            string printerReadyStatus = string.Empty;
            // Any status not listed here is logged with an empty string.
            switch (_printerStatusView.ViewModel.PrinterStatusDetails.CurrentStatus)
            {
                case PrinterStatusDetailsModel.PrinterStatus.Connected:
                    printerReadyStatus = "Printer Ready";
                    break;
                case PrinterStatusDetailsModel.PrinterStatus.Warning:
                    printerReadyStatus = "Printer Warning";
                    break;
                case PrinterStatusDetailsModel.PrinterStatus.Error:
                    printerReadyStatus = "Printer Error";
                    break;
                case PrinterStatusDetailsModel.PrinterStatus.NoPrinter:
                    printerReadyStatus = "Printer Not Set";
                    break;
                case PrinterStatusDetailsModel.PrinterStatus.Disconnected:
                    printerReadyStatus = "Printer Disconnected";
                    break;
            }

            Analytics?.LogEvent("Editing", "Printer Status", printerReadyStatus);
        });

        return false;
    }

    private bool SetUpFirstTimeAddButtonView()
    {
        // Returning true keeps the dispatcher timer running until layout has given the button a
        // position.
        if (AddButton.X <= 0 || AddButton.Y <= 0)
        {
            return true;
        }

        AddButton.GetPositionRelativeToAncestor(MainLayout);

        var firstTimeView = MainLayout.Children.OfType<FirstTimeAddView>().FirstOrDefault();
        // Reuses an existing overlay so that repeated calls do not stack overlays on top of each
        // other.
        if (firstTimeView != null)
        {
            firstTimeView.ClearElements();
            firstTimeView.LayoutElements(AddButton.X, AddButton.Y);
        }
        else
        {
            firstTimeView = new FirstTimeAddView(AddButton.X, AddButton.Y);
            firstTimeView.AddButtonTappedEvent += FirstTimeAddButtonTappedEvent;
            MainLayout.Children.Add(firstTimeView);
        }

        // The full-page scrim is hidden again only in HideFirstTimeAddView.
        FullPageDarkScrim.IsVisible = true;
        firstTimeView.TranslateBlueHalo();
        return false;
    }

    private bool SetUpFirstTimeELMLiteAddButtonView()
    {
        if (NewTemplateButton.X < 0 || NewTemplateButton.Y < 0)
        {
            return true;
        }

        var firstTimeELMLiteView = MainLayout.Children.OfType<FirstTimeELMLiteView>().FirstOrDefault();
        if (firstTimeELMLiteView != null)
        {
            firstTimeELMLiteView.ClearElements();
            firstTimeELMLiteView.LayoutElements(NewTemplateButton.X, NewTemplateButton.Y);
        }
        else
        {
            firstTimeELMLiteView = new FirstTimeELMLiteView(NewTemplateButton.X, NewTemplateButton.Y);
            firstTimeELMLiteView.AddNewTemplateButtonTappedEvent += FirstTimeNewTemplateButtonTappedEvent;
            MainLayout.Children.Add(firstTimeELMLiteView);
        }

        FullPageDarkScrim.IsVisible = true;
        firstTimeELMLiteView.TranslateBlueHalo();
        return false;
    }


    private bool SetUpFirstTimeElmLiteLabelEditorArea()
    {
        if (EditorControl.Width <= 0 || EditorControl.Height <= 0)
        {
            return true;
        }

        double editorControlX = 0.0D;
        double editorControlY = 0.0D;
        double editorSurfaceWidth = 0.0D;
        double editorSurfaceHeight = 0.0D;
        // Sums offsets from the selected label surface up to MainLayout, so the result is in
        // MainLayout's coordinates. The walk stops at a null parent if MainLayout is not an
        // ancestor.
        for (VisualElement p = EditorControl.EditorSurfaceInstance.CurrentSelectedLabelSurface; p != null && !ReferenceEquals(p, MainLayout); p = p.Parent as VisualElement)
        {
            var scale = p.Scale;

            if (scale == 1)
            {
                editorControlX += p.X + p.TranslationX;
                editorControlY += p.Y + p.TranslationY;
            }
            else
            {
                // With a scale other than 1 the element grows about its center, so its top-left
                // moves left and up by (center - origin) * (scale - 1). For example, X 10 with
                // center X 60 and scale 1.5 gives 10 - 50 * 0.5 = -15 before translation.
                editorControlX += p.X - ((p.Bounds.Center.X - p.X) * (scale - 1)) + p.TranslationX;
                editorControlY += p.Y - ((p.Bounds.Center.Y - p.Y) * (scale - 1)) + p.TranslationY;
            }

            // Only the EditorSurface's scaled size is kept. If no ancestor on the walk is an
            // EditorSurface, width and height stay 0 and the scrims frame a point.
            if (p is EditorSurface)
            {
                editorSurfaceWidth = p.Width * scale;
                editorSurfaceHeight = p.Height * scale;
            }
        }

        // Four scrims surround the editor surface with a 5-unit gap on each side, leaving a clear
        // window over the label. All four go into _firstTimeBubbleScrims so
        // HideFirstTimeElmLiteLabelEditorArea can remove them together.
        var topScrim = new BoxView { Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"] };
        _firstTimeBubbleScrims.Add(topScrim);
        MainLayout.Children.Add(topScrim);
        AbsoluteLayout.SetLayoutFlags(topScrim, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
        AbsoluteLayout.SetLayoutBounds(topScrim, new Rect(0, 0, 1, editorControlY - 5));

        var bottomScrim = new BoxView { Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"] };
        _firstTimeBubbleScrims.Add(bottomScrim);
        MainLayout.Children.Add(bottomScrim);
        AbsoluteLayout.SetLayoutFlags(bottomScrim, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);
        // The bottom scrim starts 5 below the surface's bottom edge.
        AbsoluteLayout.SetLayoutBounds(bottomScrim, new Rect(0, editorControlY + editorSurfaceHeight + 5, 1, Height - editorControlY + editorSurfaceHeight + 5));

        var leftScrim = new BoxView { Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"] };
        _firstTimeBubbleScrims.Add(leftScrim);
        MainLayout.Children.Add(leftScrim);
        AbsoluteLayout.SetLayoutFlags(leftScrim, AbsoluteLayoutFlags.XProportional);
        AbsoluteLayout.SetLayoutBounds(leftScrim, new Rect(0, editorControlY - 5, editorControlX - 5, editorSurfaceHeight + 10));

        var rightScrim = new BoxView { Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"] };
        _firstTimeBubbleScrims.Add(rightScrim);
        MainLayout.Children.Add(rightScrim);
        AbsoluteLayout.SetLayoutFlags(rightScrim, AbsoluteLayoutFlags.None);
        // AbsoluteLayoutFlags.None means these bounds are absolute device-independent units,
        // unlike the proportional scrims.
        AbsoluteLayout.SetLayoutBounds(rightScrim, new Rect(editorControlX + editorSurfaceWidth + 5, editorControlY - 5, Width - editorControlX + editorSurfaceWidth + 5, editorSurfaceHeight + 10));

        var adjustedLocation = new Microsoft.Maui.Graphics.Point(editorControlX, editorControlY);

        var firstTimeEditorArea = MainLayout.Children.OfType<FirstTimeElmLiteLabelEditorAreaView>().FirstOrDefault();
        if (firstTimeEditorArea != null)
        {
            firstTimeEditorArea.ClearElements();
            firstTimeEditorArea.LayoutElements(new Rect(adjustedLocation.X, adjustedLocation.Y, editorSurfaceWidth, editorSurfaceHeight));
        }
        else
        {
            firstTimeEditorArea = new FirstTimeElmLiteLabelEditorAreaView(new Rect(adjustedLocation.X, adjustedLocation.Y, editorSurfaceWidth, editorSurfaceHeight));
            firstTimeEditorArea.AddGotItButtonTappedEvent += (o, e) =>
            {
                HideFirstTimeElmLiteLabelEditorArea(true);
            };
            MainLayout.Children.Add(firstTimeEditorArea);
        }

        return false;
    }

    /// <summary>
    /// Opens the add drawer first, so the drawer view exists before its position is read.
    /// </summary>
    private async Task<bool> SetUpFirstTimeElmLiteInsertDrawerArea()
    {
        await OnAddNewObject();
        Microsoft.Maui.Graphics.Point adjustedLocation;
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            var firstTimeBottomSlideView = MainLayout.Children.OfType<Microsoft.Maui.Controls.Frame>().FirstOrDefault(
                f => f.StyleId == _bottomSlideViewStyleId);
            // If the drawer is not found, no overlay is shown and the coaching flag is left
            // unchanged, so it can appear another time.
            if (firstTimeBottomSlideView == null) return false;

            adjustedLocation = firstTimeBottomSlideView.GetPositionRelativeToAncestor(MainLayout);
            var firstTopScrim = new BoxView { Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"] };
            _firstTimeBubbleScrims.Add(firstTopScrim);
            MainLayout.Children.Add(firstTopScrim);
            AbsoluteLayout.SetLayoutFlags(firstTopScrim, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
            AbsoluteLayout.SetLayoutBounds(firstTopScrim, new Rect(0, 0, adjustedLocation.X, 1));

            // Drawer is placed with a fixed width of 200 and a margin of 5
            adjustedLocation = new Microsoft.Maui.Graphics.Point(adjustedLocation.X - 200 - 5, 448);

            var firstTimeInsertDrawer = MainLayout.Children.OfType<FirstTimeElmLiteInsertDrawerView>().FirstOrDefault();
            if (firstTimeInsertDrawer != null)
            {
                firstTimeInsertDrawer.ClearElements();

                // Ensure up to date layout & label text on re-visiting coaching sessions
                firstTimeInsertDrawer.LayoutElements(adjustedLocation.X, adjustedLocation.Y, 200);
            }
            else
            {

                firstTimeInsertDrawer = new FirstTimeElmLiteInsertDrawerView(adjustedLocation.X, adjustedLocation.Y, 200);
                firstTimeInsertDrawer.AddGotItButtonTappedEvent += (o, e) =>
                {
                    HideFirstTimeElmLiteInsertDrawerArea(true);
                };
                MainLayout.Children.Add(firstTimeInsertDrawer);
            }
        }
        else // Smartphone
        {
            if (_bottomSlideViewContentPresenter?.Content is not NewObjectView firstNewObjectView) return false;

            adjustedLocation = firstNewObjectView.GetPositionRelativeToAncestor(MainLayout);

            var firstTopScrim = new BoxView { Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"] };
            _firstTimeBubbleScrims.Add(firstTopScrim);
            MainLayout.Children.Add(firstTopScrim);
            AbsoluteLayout.SetLayoutFlags(firstTopScrim, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            // On phones the drawer lies across the bottom, so only the area above it is dimmed.
            // The bubble spans the full page width, starting at X 0.
            AbsoluteLayout.SetLayoutBounds(firstTopScrim, new Rect(0, 0, 1, adjustedLocation.Y - 5));

            adjustedLocation = new Microsoft.Maui.Graphics.Point(0, adjustedLocation.Y);

            var firstTimeInsertDrawer = MainLayout.Children.OfType<FirstTimeElmLiteInsertDrawerView>().FirstOrDefault();
            if (firstTimeInsertDrawer != null)
            {
                firstTimeInsertDrawer.ClearElements();
                firstTimeInsertDrawer.LayoutElements(adjustedLocation.X, adjustedLocation.Y, this.Width);
            }
            else
            {
                firstTimeInsertDrawer = new FirstTimeElmLiteInsertDrawerView(adjustedLocation.X, adjustedLocation.Y, this.Width);
                firstTimeInsertDrawer.AddGotItButtonTappedEvent += (o, e) =>
                {
                    HideFirstTimeElmLiteInsertDrawerArea(true);
                };
                MainLayout.Children.Add(firstTimeInsertDrawer);
            }
        }

        return false;
    }

    private void FirstTimeAddButtonTappedEvent(object sender, EventArgs e)
    {
        HideFirstTimeAddView();
        OnAddNewObject();
    }

    private void HideFirstTimeAddView()
    {
        // Marked as done before the view is removed, so the coaching does not come back even if no
        // overlay was present.
        FirstTimeCoachingManager.DontShowFirstTimeAddCoachingAgainForThisApp(CurrentAppType);

        // Dispose of FirstTimeAddButtonView
        if (MainLayout.Children.OfType<FirstTimeAddView>().Any())
        {
            FullPageDarkScrim.IsVisible = false;
            var firstTimeView = MainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(FirstTimeAddView));
            MainLayout.Children.Remove(firstTimeView);
        }
    }

    private void FirstTimeNewTemplateButtonTappedEvent(object sender, EventArgs e)
    {
        HideFirstTimeELMLiteView();
        OnAddNewObject();
    }

    private void HideFirstTimeELMLiteView()
    {
        FirstTimeCoachingManager.DontShowFirstTimeAddCoachingAgainForThisApp(CurrentAppType);

        // Dispose of FirstTimeELMLiteView
        if (MainLayout.Children.OfType<FirstTimeELMLiteView>().Any())
        {
            FullPageDarkScrim.IsVisible = false;
            var firstTimeView = MainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(FirstTimeELMLiteView));
            MainLayout.Children.Remove(firstTimeView);
        }
    }


    /// <summary>
    /// When userDismissed is false, the editor-area coaching is only hidden, not marked done, so it
    /// can show again after the label changes.
    /// </summary>
    private void HideFirstTimeElmLiteLabelEditorArea(bool userDismissed)
    {
        if (userDismissed)
        {
            FirstTimeCoachingManager.ShowFirstTimeElmLiteLabelEditorArea = false;
        }

        if (MainLayout.Children.OfType<FirstTimeElmLiteLabelEditorAreaView>().Any())
        {
            var firstTimeEditorArea = MainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(FirstTimeElmLiteLabelEditorAreaView));
            MainLayout.Children.Remove(firstTimeEditorArea);
        }

        // Removes the scrims without clearing the list, so the entries are kept. Removing a view
        // that is no longer in the layout has no effect.
        foreach (var bubbleScrim in _firstTimeBubbleScrims)
        {
            MainLayout.Children.Remove(bubbleScrim);
        }

        // Show FirstTimeElmLiteInsertDrawerArea only when 'Got it' is pressed and not because of label change
        if (userDismissed && FirstTimeCoachingManager.ShowFirstTimeElmLiteInsertDrawerArea && IsELMLite && EditorControl.IsVisible
            && !MainLayout.Children.OfType<FirstTimeElmLiteInsertDrawerView>().Any())
        {
            // Not awaited, so the drawer coaching is set up after this method has returned.
            SetUpFirstTimeElmLiteInsertDrawerArea();
        }
    }
}
