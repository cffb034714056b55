using AsyncAwaitBestPractices;
using BelneNor.BaseClasses;
using BelneNor.PartialViews;
using BelneNor.Services;
using Microsoft.Maui.Layouts;
using PE.LabelEditor.Mobile.ExtensionMethods;
using SharedCommonUtilities;
using Rect = Microsoft.Maui.Graphics.Rect;

namespace BelneNor.Pages;

public partial class EditorPage : BaseContentPage
{
   
    /// <summary>
    /// Runs on every size change. Work done only on an orientation flip, work done only on a real
    /// size change, and coaching repositioning run as three separate stages.
    /// </summary>
    private async void OnSizeChanged(double width, double height)
    {
        DirectlyHandleOrientationOrSizeChanged(width, height);

        // While the app is sleeping only the direct handler runs, and the remembered orientation
        // stays unchanged, so a flip that happens during sleep is handled on the next size change
        // after waking.
        if (Common.IsSleeping)
        {
            return;
        }

        //Prevent nav hide when opening Bluetooth on portrait device
        var commonDevice = Common.GetInstance<SharedCommonUtilities.IDevice>();
        DeviceIsLandscape = !commonDevice.IsPortraitOrientation;
        // Comparing with the remembered orientation means this block runs once per flip, however
        // many size events follow it.
        if (commonDevice.IsPortraitOrientation != _oldIsPortraitOrientation)
        {
            _oldIsPortraitOrientation = commonDevice.IsPortraitOrientation;
            // A zero width or height comes before the page is measured, and zoom and overlay
            // layout would use that empty size.
            if (height > 0 && width > 0)
            {
                EditorControl.EditorSurfaceInstance.CanZoomToFit = true;
                
                OnZoomToFit();
                AssignThumbnailPresenterContent(false);

                // Remove the first time add button tooltip if it is still on screen
                if (MainLayout.Children.OfType<FirstTimeAddView>().Any() && _isFirstTimeLaunch)
                {
                    // iOS can draw on the wrong thread
                    if (DeviceInfo.Idiom == DeviceIdiom.Tablet && DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        // The setup is deferred 100 ms and the task is discarded, so the method
                        // goes on before the bubble is rebuilt.
                        _ = Task.Delay(100).ContinueWith(
                            continuationAction: task => SetUpFirstTimeAddButtonView(),
                            cancellationToken: CancellationToken.None,
                            continuationOptions: TaskContinuationOptions.OnlyOnRanToCompletion,
                            scheduler: TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else
                    {
                        SetUpFirstTimeAddButtonView();
                    }
                }

                // Remove the first time ELM Lite add button tooltip if it is still on screen
                if (MainLayout.Children.OfType<FirstTimeELMLiteView>().Any() && !_isFirstTimeLaunch)
                {
                    // iOS can draw on the wrong thread
                    if (DeviceInfo.Idiom == DeviceIdiom.Tablet && DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        // This repeats the deferred, unawaited setup used for the add button
                        // bubble.
                        _ = Task.Delay(100).ContinueWith(
                            continuationAction: task => SetUpFirstTimeELMLiteAddButtonView(),
                            cancellationToken: CancellationToken.None,
                            continuationOptions: TaskContinuationOptions.OnlyOnRanToCompletion,
                            scheduler: TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else
                    {
                        SetUpFirstTimeELMLiteAddButtonView();
                    }
                }
               
                // Remove the first time ELM Lite label editor area if it is still on screen
                if (MainLayout.Children.OfType<FirstTimeElmLiteLabelEditorAreaView>().Any() && !_isFirstTimeLaunch)
                {
                    // The overlay is hidden and then set up again so it is positioned for the new
                    // orientation.
                    HideFirstTimeElmLiteLabelEditorArea(false);

                    // iOS can draw on the wrong thread
                    if (DeviceInfo.Idiom == DeviceIdiom.Tablet && DeviceInfo.Platform == DevicePlatform.iOS)
                    {  
                        // Unlike the add button bubbles, this delay is awaited, so later overlays
                        // are rebuilt only after this one.
                        await Task.Delay(100).ContinueWith(
                            continuationAction: task => SetUpFirstTimeElmLiteLabelEditorArea(),
                            cancellationToken: CancellationToken.None,
                            continuationOptions: TaskContinuationOptions.OnlyOnRanToCompletion,
                            scheduler: TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else
                    {
                        SetUpFirstTimeElmLiteLabelEditorArea();
                    }
                }

                // Remove the first time ELM Lite insert drawer area if it is still on screen
                if (MainLayout.Children.OfType<FirstTimeElmLiteInsertDrawerView>().Any() && !_isFirstTimeLaunch)
                {
                    HideFirstTimeElmLiteInsertDrawerArea(false);

                    // iOS can draw on the wrong thread
                    if (DeviceInfo.Idiom == DeviceIdiom.Tablet && DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        await Task.Delay(100).ContinueWith(
                            continuationAction: task => SetUpFirstTimeElmLiteInsertDrawerArea(),
                            cancellationToken: CancellationToken.None,
                            continuationOptions: TaskContinuationOptions.OnlyOnRanToCompletion,
                            scheduler: TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else
                    {
                        await SetUpFirstTimeElmLiteInsertDrawerArea();
                    }
                }
                  
                // Remove the first time ELM Lite ribbon area if it is still on screen
                if (IsELMLite && FirstTimeCoachingManager.ShowFirstTimeElmLiteRibbonArea && MainLayout.Children.OfType<FirstTimeElmLiteRibbonView>().Any())
                {
                    FirstTimeCoachingManager.HideFirstTimeElmLiteRibbonArea(
                        MainLayout,
                        RibbonFooter,
                        _firstTimeBubbleScrims,
                        false);

                    // iOS can draw on the wrong thread
                    if (DeviceInfo.Idiom == DeviceIdiom.Tablet && DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        await Task.Delay(100).ContinueWith(
                            continuationAction: task => FirstTimeCoachingManager.SetUpFirstTimeElmLiteRibbonArea(MainLayout, RibbonFooter, _firstTimeBubbleScrims),
                            cancellationToken: CancellationToken.None,
                            continuationOptions: TaskContinuationOptions.OnlyOnRanToCompletion,
                            scheduler: TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else
                    {
                        FirstTimeCoachingManager.SetUpFirstTimeElmLiteRibbonArea(MainLayout, RibbonFooter, _firstTimeBubbleScrims);
                    }
                }
                
                // Remove the first time ELM Lite ribbon buttons area if it is still on screen
                if (IsELMLite && FirstTimeCoachingManager.ShowFirstTimeElmLiteRibbonButtonsArea && MainLayout.Children.OfType<FirstTimeElmLiteRibbonButtonsView>().Any())
                {
                    FirstTimeCoachingManager.HideFirstTimeElmLiteRibbonButtonsArea(
                        MainLayout,
                        _firstTimeBubbleScrims,
                        false);

                    // iOS can draw on the wrong thread
                    if (DeviceInfo.Idiom == DeviceIdiom.Tablet && DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        await Task.Delay(100).ContinueWith(
                            continuationAction: task => FirstTimeCoachingManager.SetUpFirstTimeElmLiteRibbonButtonsArea(MainLayout, RibbonFooter, _firstTimeBubbleScrims),
                            cancellationToken: CancellationToken.None,
                            continuationOptions: TaskContinuationOptions.OnlyOnRanToCompletion,
                            scheduler: TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else
                    {
                        FirstTimeCoachingManager.SetUpFirstTimeElmLiteRibbonButtonsArea(MainLayout, RibbonFooter, _firstTimeBubbleScrims);
                    }
                }

                // If the input types view is still on screen remove it
                if (MainLayout.Children.OfType<FirstTimeInputTypesView>().Any())
                {
                    HideFirstTimeInputTypesView();
                }

                // Remove the first time tap again bubble if it is still on screen
                if (MainLayout.Children.OfType<FirstTimeTapToEditBubble>().Any())
                {
                    HideFirstTimeTapAgainToEditBubble();
                }

                // Turned off when we know we truly have data to load and we consider it 'complete'
                _isFirstTimeLaunch = false;

                // resizing (particularly on iOS) does not seem to work without reloading the popup page
                if (PopupMenu.IsVisible)
                {
                    // The popup is removed and shown again so it is rebuilt at the new size; a
                    // resize alone does not update it.
                    RemovePopupMenu();
                    ShowPopupMenu().SafeFireAndForget();
                }
            }
        }

        // The cached size keeps repeated events with the same size from laying out the status
        // panel and zooming again.
        if (_width != width || _height != height)
        {
            _width = width;
            _height = height;
            if (_width > 0 && _height > 0)
            {
                if (_ribbonFooterVertical is not null && _ribbonFooterHorizontal is not null)
                {
                    _ribbonFooterVertical.UpdateScrollView();
                    _ribbonFooterHorizontal.UpdateScrollView();
                }
            }
            // The panel keeps its fixed width unless that would leave less than
            // DistanceOfExpandedControlFromRightEdge to its left. For example, a layout 400 wide
            // with a 350 panel and a distance of 80 gives a width of 320.
            var widthOfPrinterStatusView = MainLayout.Width - WidthOfPrinterStatusView < DistanceOfExpandedControlFromRightEdge
            ? MainLayout.Width - DistanceOfExpandedControlFromRightEdge
            : WidthOfPrinterStatusView;
            // X and width are absolute values taken from MainLayout.Width, while Y and height are
            // proportional, so bounds of 0 and 1 make the panel fill the full height.
            AbsoluteLayout.SetLayoutFlags(_printerStatusView, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
            AbsoluteLayout.SetLayoutBounds(_printerStatusView, new Rect(
                MainLayout.Width - widthOfPrinterStatusView,
                0,
                widthOfPrinterStatusView,
                1));
            
            OnZoomToFit();
        }
        
        
        // Position the first time coaching for the input types if needed
        if (_previewAreaContentPresenter?.Content is TextInputPreviewAreaView textInputPreviewAreaView)
        {
            // Move the first time input types button bubble if visible
            var inputTypesButtonLocation = textInputPreviewAreaView.InputTypesButton.GetPositionRelativeToAncestor(MainLayout);
            // Runs on every size event, because the input types button can move without any
            // orientation change.
            var firstTimeInputTypesView = MainLayout.Children.OfType<FirstTimeInputTypesView>().FirstOrDefault();
            firstTimeInputTypesView?.LayoutElements(inputTypesButtonLocation.X, inputTypesButtonLocation.Y);

            var capsLockView = MainLayout.Children.OfType<FirstTimeCapsLockView>().FirstOrDefault();

            if (capsLockView is not null)
            {
                // Move the caps lock button bubble if visible
                var capsLockButtonLocation =
                    textInputPreviewAreaView.FirstTimeCapsLockButton.GetPositionRelativeToAncestor(MainLayout);
                capsLockView.LayoutElements(capsLockButtonLocation.X, capsLockButtonLocation.Y);
            }
        }

        // The body only waits inside a discarded task and changes no state.
        Task.Delay(100).ContinueWith(async task =>
        {
            // It may take a little for the UI to update...
            await Task.Delay(50);
        }).SafeFireAndForget();
    }
}
