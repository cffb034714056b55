/*
 * Keeps the editor page's layout in step with its size and orientation. It repositions the print
 * button and first-time coaching bubbles, builds a vertical and a horizontal label thumbnail
 * ribbon once, and shows only the one that fits the current orientation. RibbonFooter holds the
 * active ribbon, and switching ribbons moves the message subscriptions from the old one to the new
 * one. Showing or hiding thumbnails is stored on LabelDesignFile and AppSettings. The back button
 * starts the close or save flow on the main thread, and the new-object drawer sends each added
 * shape to the scanner page, the preview drawer or plain selection messages, depending on its
 * input type.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.Messaging;
using CymeNia;
using CymeNia.BuildUDF;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.PartialViews;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using ZXing.Net.Maui.Controls;
using BarcodeEntity = CymeNia.UDF.BarcodeEntity;
using EntityBase = CymeNia.UDF.EntityBase;
using RectangleEntity = CymeNia.UDF.RectangleEntity;
using LineEntity = CymeNia.UDF.LineEntity;
using SharedCommonUtilities;
using CymeNia.LabelEditor;
using Colors = Microsoft.Maui.Graphics.Colors;
using Point = Microsoft.Maui.Graphics.Point;
using AppDefaults = BelneNor.Models.AppDefaults;

namespace BelneNor.Pages;

public partial class EditorPage : BaseContentPage
{
    protected override async void OnSizeAllocated(double width, double height)
    {
        // The tour is restarted only while first-tap shape selection is disabled and the tour is
        // still at stop 0; when it is restarted, the rest of this handler runs after that await
        // completes.
        if (EditorControlInstance.EditorSurfaceInstance.FirstTimeTapShapeDisabled && FirstTimeCoachingManager.ActiveTourStop == 0)
        {
            await FirstTimeCoachingManager.RestartTourIfNextStepNotAppropriate();
        }
        base.OnSizeAllocated(width, height);

        if (MainLayout is not null && FirstTimeCoachingManager.CurrentTourStopIs(CoachStop.SavePrintTemplateButton))
        {
            FirstTimeCoachingManager.PositionSavePrintTemplateBubbleButton(MainLayout, PrinterButton);
        }

        // On phones the thumbnail coaching bubble is re-anchored to the vertical presenter each
        // time the size changes, so it follows the new layout.
        if (DeviceInfo.Idiom == DeviceIdiom.Phone && FirstTimeCoachingManager.CurrentTourStopIs(CoachStop.VerticalThumbnailPresenter))
        {
            FirstTimeCoachingManager.PositionCurrentThumbnailPresenter(VerticalThumbnailPresenter, MainLayout,
                false);
        }
        
        // For example, 800 by 400 gives landscape. AssignThumbnailPresenterContent reads this flag
        // to choose between the vertical and the horizontal ribbon.
        DeviceIsLandscape = width > height;
        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            if (DeviceIsLandscape)
            {
                // Landscape uses the horizontal ribbon's scroll reset and portrait the vertical
                // one's; each resets the ribbon that is not shown in that orientation.
                _ribbonFooterHorizontal?.PagesControl?.ResetScrollPosition();
            }
            else
            {
                if (HorizontalThumbnailPresenter != null)
                {
                    // In portrait the horizontal presenter is hidden here;
                    // AssignThumbnailPresenterContent is the place that makes a presenter visible
                    // again.
                    HorizontalThumbnailPresenter.IsVisible = false;
                }
                _ribbonFooterVertical?.PagesControl?.ResetScrollPosition();
            }
        }

        if (ElmLiteFirstTimeCoaching.IsRightSidePanelOpen)
        {
            ElmLiteRibbonFooterPositioning(false);
        }

        // Runs last, so it sees the orientation flag already updated for the new size.
        OnSizeChanged(width, height);
    }

    /// <summary>
    /// Places the print button by priority: above a visible bottom drawer, then above the
    /// horizontal thumbnail strip, otherwise in a default corner. The X value is a fraction of the
    /// layout width (0.02 is near the left on tablets, 0.9 near the right on phones).
    /// </summary>
    private void PositionPrinterButton()
    {
        // While the label setup page is open, the button keeps its current position.
        if (_isLabelSetupPageOpen)
        {
            return;
        }
        if (_bottomSlideViewContentPresenter != null && MainLayout.Children.Contains(_bottomSlideViewContentPresenter) && _bottomSlideViewContentPresenter.IsVisible && _bottomSlideViewContentPresenter.Y > 0)
        {
            var position = _bottomSlideViewContentPresenter.GetPositionRelativeToAncestor(MainLayout);
            AbsoluteLayout.SetLayoutFlags(PrinterButton, AbsoluteLayoutFlags.XProportional);
            // The offset lets the button overlap the drawer's top edge. Example: on a phone, with
            // the drawer at Y 600 and a button 50 high, Y is 600 - 50 + 20 = 570.
            var offset = _isTablet ? 5 : 20;
            AbsoluteLayout.SetLayoutBounds(PrinterButton,
                new Rect(
                    _isTablet ? 0.02 : .9,
                    position.Y - PrinterButton.Height + offset, PrinterButton.Width,
                    PrinterButton.Height));
        }
        else if (HorizontalThumbnailPresenter.IsVisible && HorizontalThumbnailPresenter.Y > 0)
        {
            AbsoluteLayout.SetLayoutFlags(PrinterButton, AbsoluteLayoutFlags.XProportional);
            AbsoluteLayout.SetLayoutBounds(PrinterButton, new Rect(
                _isTablet ? .2 : .9,
                HorizontalThumbnailPresenter.Y - PrinterButton.Height, PrinterButton.Width, PrinterButton.Height));
        }
        else
        {
            // Both X and Y are proportional here, so on a phone Y 1 puts the button's bottom edge
            // on the layout's bottom edge; tablets use 0.95.
            AbsoluteLayout.SetLayoutFlags(PrinterButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(PrinterButton, new Rect(
                _isTablet ? 0.02 : .9, _isTablet ? .95 : 1, PrinterButton.Width,
                PrinterButton.Height));
        }
    }

    /// <summary>
    /// True when at least one data scheme in the design uses the CSV or the Excel reader adapter.
    /// </summary>
    private bool AnySpreadSheetEntitiesOnLabel()
    {
        return LabelDesignFile.Instance.UdfDesign.GetDataSchemes(s => s.DataAdapter.TypeId.Equals(DataBindingConstants.CsvAdapterTypeId)
                                                                      || s.DataAdapter.TypeId.Equals(DataBindingConstants.ExcelDataReaderAdapterTypeId)).Count() > 0;
    }

    protected override void LayoutChildren(double x, double y, double width, double height)
    {
        // The tablet label setup view is positioned after the base layout, so it works from the
        // final child sizes.
        base.LayoutChildren(x, y, width, height);
        PositionTabletLabelSetupView();
    }

    /// <summary>
    /// Both ribbons are built against the same editor surface and wired to the same handlers, and
    /// each is added to its presenter. AssignThumbnailPresenterContent then only chooses between
    /// them.
    /// </summary>
    private void FirstTimeRibbonFooterSetup()
    {
        _ribbonFooterVertical = new LabelRibbonViewVertical
        {
            BackgroundColor = Colors.White,
            AutomationId = "LabelEditorFooter",
            AddLabelCommand = new Command(OnAddNewLabel),
            WidthRequest = 100
        };

        // Initialize the label ribbon control with all required parameters
        _ribbonFooterVertical.PagesControl.Initialize(EditorControlInstance.EditorSurfaceInstance);

        // Register event handlers
        _ribbonFooterVertical.PagesControl.LabelPreviewSelectedEvent += OnLabelPreviewSelected;
        // The handler returns at once; a failure inside OnDeleteLabel is logged and does not reach
        // the ribbon control.
        _ribbonFooterVertical.PagesControl.LabelPreviewDeleteEvent += async (sender, previewLabelView) =>
        {
            OnDeleteLabel(previewLabelView).SafeFireAndForget(ex =>
                ProxyLogger.Instance.Error(GetType(), ex,
                    "Error calling to delete label from label preview."));
        };
        _ribbonFooterVertical.PagesControl.LabelPreviewPrintEvent += async (sender, previewLabelView) =>
        {
            OnPrintLabelFromLabelPreview(previewLabelView).SafeFireAndForget(ex =>
                ProxyLogger.Instance.Error(GetType(), ex,
                    "Error calling to print label from label preview."));
        };
        _ribbonFooterVertical.PagesControl.LabelPreviewEditEvent +=
            async (sender, previewLabelView) =>
            {
                OnEditLabelFromLabelPreview(previewLabelView).SafeFireAndForget(ex =>
                    ProxyLogger.Instance.Error(GetType(), ex,
                        "Error calling to edit label from label preview."));
            };
        
        VerticalThumbnailPresenter.Children.Add(_ribbonFooterVertical);
        
        _ribbonFooterHorizontal = new LabelRibbonViewHorizontal
        {
            BackgroundColor = Colors.White,
            AutomationId = "LabelEditorFooter",
            AddLabelCommand = new Command(OnAddNewLabel),
            HeightRequest = 98
        };
        
        // Initialize the label ribbon control with all required parameters
        _ribbonFooterHorizontal.PagesControl.Initialize(EditorControlInstance.EditorSurfaceInstance);
        
        // Register event handlers
        _ribbonFooterHorizontal.PagesControl.LabelPreviewSelectedEvent += OnLabelPreviewSelected;
        // These are the same delete, print and edit wiring as for the vertical ribbon, so both
        // orientations behave alike.
        _ribbonFooterHorizontal.PagesControl.LabelPreviewDeleteEvent += async (sender, previewLabelView) =>
        {
            OnDeleteLabel(previewLabelView).SafeFireAndForget(ex =>  ProxyLogger.Instance.Error(GetType(), ex,
                "Error calling to delete label from label preview."));
        };
        _ribbonFooterHorizontal.PagesControl.LabelPreviewPrintEvent += async (sender, previewLabelView) =>
        {
            OnPrintLabelFromLabelPreview(previewLabelView).SafeFireAndForget(ex =>  ProxyLogger.Instance.Error(GetType(), ex,
                "Error calling to print label from label preview."));
        };
        _ribbonFooterHorizontal.PagesControl.LabelPreviewEditEvent += async (sender, previewLabelView) =>
        {
            OnEditLabelFromLabelPreview(previewLabelView).SafeFireAndForget(ex =>  ProxyLogger.Instance.Error(GetType(), ex,
                "Error calling to edit label from label preview."));
        };
        HorizontalThumbnailPresenter.Children.Add(_ribbonFooterHorizontal);
    }

    private async Task OnPrintLabelFromLabelPreview(PreviewLabelView previewLabelView)
    {
        // The print flow is passed no first argument, only the number of the previewed label.
        await OnPrintImplementation(null, previewLabelView.LabelNumber);
    }

    /// <summary>
    /// Opens the new-object drawer first and then marks the label as multi-label. If the
    /// multi-label coaching area is showing over that drawer, it is hidden and set up again so it
    /// is anchored to MultiLabelButton in the new layout.
    /// </summary>
    private async Task OnEditLabelFromLabelPreview(PreviewLabelView previewLabelView)
    {
        await OnAddNewObject();
        _isLabelHasMultiLabel = true;
        OnPropertyChanged(nameof(IsLabelHasMultiLabel));
        if (FirstTimeCoachingManager.ShowFirstTimeElmLiteMultiLabelButtonsArea)
        {
            if (_bottomSlideViewContentPresenter?.Content is NewObjectView)
            {
                FirstTimeCoachingManager.HideFirstTimeElmLiteMultiLabelButtonsArea(MainLayout, _firstTimeBubbleScrims, false);
                FirstTimeCoachingManager.SetUpFirstTimeElmLiteMultiLabelButtonsArea(MainLayout, MultiLabelButton, _firstTimeBubbleScrims);
            }
        }
    }

    /// <summary>
    /// A ribbon is shown when the caller asks for one, when one is already active, when the file
    /// has several label sets, or when the part is multi-column; &amp;&amp; binds tighter than ||,
    /// so the PartInfo test is a single alternative.
    /// </summary>
    private void AssignThumbnailPresenterContent(bool createRibbonFooter = false)
    {
        var labelFile = LabelDesignFile.Instance;
        // Both ribbons are built on the first call only; after that the flag keeps them from being
        // built again.
        if (_doFirstTimeRibbonFooterSetup)
        {
            FirstTimeRibbonFooterSetup();
            _doFirstTimeRibbonFooterSetup = false;
        }
        if (createRibbonFooter || RibbonFooter != null || labelFile.HasMultipleLabelSets ||
            LabelDesignFile.Instance.PartInfo != null && LabelDesignFile.Instance.PartInfo.IsMultiColumn)
        {
            // Landscape places the vertical ribbon in an auto-width column and collapses the
            // ribbon row to zero height.
            if (DeviceIsLandscape)
            {
                HorizontalThumbnailPresenter.IsVisible = false;
                RibbonRow.Height = 0;
                RibbonColumn.Width = GridLength.Auto;
                EditorControl.Margin = new Thickness(0);
                // This also holds when RibbonFooter is null. The old ribbon is unsubscribed before
                // the new one subscribes, so only the active ribbon handles messages.
                if (RibbonFooter?.GetType() != typeof(LabelRibbonViewVertical))
                {
                    RibbonFooter?.HandleMessageSubscriptions(false);
                    RibbonFooter = VerticalThumbnailPresenter.Children.OfType<LabelRibbonViewVertical>().FirstOrDefault();
                    RibbonFooter?.HandleMessageSubscriptions(true);
                }

                DoFinishSetup = true;
                VerticalThumbnailPresenter.IsVisible = true;
            }
            else
            {
                // Portrait is the mirror case: the horizontal ribbon goes in an auto-height row
                // and the column is collapsed.
                VerticalThumbnailPresenter.IsVisible = false;
                RibbonColumn.Width = 0;
                RibbonRow.Height = GridLength.Auto;
                EditorControl.Margin = new Thickness(0);
                if (RibbonFooter?.GetType() != typeof(LabelRibbonViewHorizontal))
                {
                    RibbonFooter?.HandleMessageSubscriptions(false);
                    RibbonFooter = HorizontalThumbnailPresenter.Children.OfType<LabelRibbonViewHorizontal>().FirstOrDefault();
                    RibbonFooter?.HandleMessageSubscriptions(true);
                }

                DoFinishSetup = true;
                HorizontalThumbnailPresenter.IsVisible = true;
            }
            // The add button is hidden for the data-comm port ID app when it has a single label
            // set and at least two contents on the first side. For breaker-box apps it is shown
            // only for continuous parts. These lines dereference RibbonFooter without a null
            // check.
            if (labelFile.IsBwsDataCommPortIdApp && !labelFile.HasMultipleLabelSets && labelFile.UdfDesign.FirstSide.LabelContents.Count >= 2)
            {
                RibbonFooter.ShowAddButton = false;
            }
            else if (CurrentAppType == AppDefaults.AppType.BreakerBox && LabelDesignFile.Instance.PartInfo != null)
            {
                RibbonFooter.ShowAddButton = LabelDesignFile.Instance.PartInfo.IsContinuous;
            }
            labelFile.ShowThumbnails = true;
            
            // Passes the page's current print permission to the ribbon's pages control.
            RibbonFooter?.PagesControl.CanPrintStatusChanged(CanPrint);
            // A MAUI dispatcher timer keeps firing for as long as its callback returns true, so
            // FinishRibbonFooterSetup controls how often it repeats.
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(50), FinishRibbonFooterSetup); //HACK: something is wrong with the label positioning code during the IsRefreshing animation, this is a workaround to recalculate proper label layout
        }
        else
        {
            // With no ribbon, both presenters are hidden; the row and column sizes are left as
            // they are.
            HorizontalThumbnailPresenter.IsVisible = false;
            VerticalThumbnailPresenter.IsVisible = false;
        }
        OnPropertyChanged(nameof(CanShowThumbnailsOption));
        OnPropertyChanged(nameof(CanHideThumbnailsOption));
        // Refits the label after the ribbon area has changed size.
        OnZoomToFit();
    }

    private void OnShowRibbonFooter()
    {
        FullPageDarkScrim.IsVisible = false;
        RemovePopupMenu();
        // Passes true so the ribbon is shown even when the file has neither several label sets nor
        // a multi-column part; the choice is then stored for the file and for the app.
        AssignThumbnailPresenterContent(true);
        OnPropertyChanged(nameof(CanShowThumbnailsOption));
        OnPropertyChanged(nameof(CanHideThumbnailsOption));
        LabelDesignFile.Instance.ShowThumbnails = true;
        AppSettings.ShowThumbnails = true;
    }

    private void OnHideRibbonFooter()
    {
        FullPageDarkScrim.IsVisible = false;
        RemovePopupMenu();
        // RibbonFooter is cleared before the layout pass so that "one is already active" no longer
        // keeps it visible. A file with several label sets or a multi-column part still gets a
        // ribbon.
        RibbonFooter?.HandleMessageSubscriptions(false);
        RibbonFooter = null;
        AssignThumbnailPresenterContent();
        OnPropertyChanged(nameof(CanShowThumbnailsOption));
        OnPropertyChanged(nameof(CanHideThumbnailsOption));
        LabelDesignFile.Instance.ShowThumbnails = false;
        AppSettings.ShowThumbnails = false;
    }

    /// <summary>
    /// The print button and zoom are recomputed when the horizontal strip becomes visible or moves
    /// vertically, because the button is positioned from the strip's Y.
    /// </summary>
    private void HorizontalThumbnailPresenterPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
    {
        View horThumbnailPresenter = (View)sender;
        if (e.PropertyName == nameof(horThumbnailPresenter.IsVisible) && horThumbnailPresenter.IsVisible)
        {
            PositionPrinterButton();
            OnZoomToFit();
        }

        if (e.PropertyName == nameof(View.Y))
        {
            PositionPrinterButton();
            OnZoomToFit();
        }
    }
    
    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the back press at once. The save check or close runs later on
        // the main thread, and the base handler is called after it even when it failed.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                if (IsELMLite)
                {
                    await ElmLiteCheckForSave();
                }
                else
                {
                    await OnClose();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when using back button to close the editor.");
            }
            base.OnBackButtonPressed();
        });
        return true;
    }
    
    public async Task OnAddNewObject()
    {
        // Without an editor surface there is nothing to add to, so the method logs a warning and
        // stops.
        if (EditorControl == null || EditorControl.EditorSurfaceInstance == null)
        {
            ProxyLogger.Instance.Warn(GetType(), "EditorControl or EditorSurfaceInstance is Null.");
            return;
        }
        
        EditorControl.EditorSurfaceInstance.CanZoomToFit = true;
        // Selection is kept when object addition is bounded; otherwise all shapes on the current
        // label are deselected first.
        if (!IsObjectAdditionBounded)
        {
            EditorControl.EditorSurfaceInstance.CurrentSelectedLabel?.DeselectAllShapes();
        }
        OnZoomToFit();
        await HideAllSlideViews();
        // ELM Lite marks the label as multi-label when spreadsheet data is bound and the active
        // region holds more than one content.
        if (IsELMLite && AnySpreadSheetEntitiesOnLabel() && EditorControl.EditorSurfaceInstance.ActiveRegion.LabelContents.Count > 1)
        {
            _isLabelHasMultiLabel = true;
            OnPropertyChanged(nameof(IsLabelHasMultiLabel));
        }

        // Line mode stops here, after the zoom and drawer cleanup, so no insert drawer opens.
        if (EditorControl.EditorSurfaceInstance.IsLineMode)
        {
            return;
        }
        
        // This stops the insert drawer from being rebuilt when it is already the content shown.
        if (_bottomSlideViewContentPresenter?.Content is NewObjectView && _insertDrawerShown)
        {
            return;
        }
        _insertDrawerShown = true;
        // create and show toolbox here
        var view = new NewObjectView(this, EditorControl.EditorSurfaceInstance, async () =>
        {
            await HideAllSlideViews();
        }, async (shape, purposeForAddingEntity) =>
        {
            // When copying to all labels is on, the copy's created and deleted entities are pushed
            // as one undo item, so a single undo reverses the copy.
            if (_copyNewObjectsToAllLabels && shape.LabelEntity is not null)
            {
                var model = shape.LabelEntity.TurnOnObjectCopyToAllLabels(EditorControlInstance.EditorSurfaceInstance);
                if (model is not null)
                {
                    EditorControlInstance.EditorSurfaceInstance.PushUndoItem(
                        new CreateAndDeleteEntitiesHistoryItem(model.DeletedEntities, model.CreatedEntities,
                            model.WasWireMarked));
                }
                else
                {
                    ProxyLogger.Instance.Warn(GetType(), $"model is null, entity name is: {shape.LabelEntity.Name ?? "null"}.");
                }
            }
            // Scanner and spreadsheet or sequence inputs select the new shape and report the
            // design change directly before opening their follow-up screens. Other shapes only set
            // JustAddedShape and send tap and design-changed messages.
            switch (purposeForAddingEntity)
            {
                case InputDataType.Scanner:
                    EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.SelectShape(shape);
                    _currentlySelectedEntity = shape.LabelEntity;
                    await OnDesignChanged(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber);
                    await ShowScannerPageForSelectedEntity(shape.LabelEntity);
                    break;
                case InputDataType.Spreadsheet:
                case InputDataType.Sequence:
                    EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.SelectShape(shape);
                    _currentlySelectedEntity = shape.LabelEntity;
                    await OnDesignChanged(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber);
                    await ShowPreviewAreaAndBottomDrawer(purposeForAddingEntity);
                    break;
                default:
                    JustAddedShape = true;
                    WeakReferenceMessenger.Default.Send(new ShapeTappedMessage(
                        EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel, shape));
                    WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(
                        EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber));
                    break;
            }
        });

        // On ELM Lite phones the ribbon row is given the drawer's height, so the drawer fits
        // there.
        if (IsELMLite && DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            RibbonRow.Height = _newObjectHeight;
            RibbonColumn.Width = GridLength.Auto;
        }
        await DisplayBottomDrawerContent(view,  _newObjectHeight);
    }

}
