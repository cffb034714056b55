using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using CloudFileProvider;
using CommunityToolkit.Maui.Views;
using BelneNor.BaseClasses;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.PartialViews;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using PE.Fonts;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Shapes;
using PE.MonitoringEngine;
using PE.MonitoringEngine.Protocol;
using PE.PrinterServices;
using CymeNia;
using CymeNia.BuildUDF;
using CymeNia.LabelEditor;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelProperties;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using SharedCommonUtilities;
using Image = Microsoft.Maui.Controls.Image;
using TemplateObjectHelper = CymeNia.UDF.TemplateObjectHelper;
using Application = Microsoft.Maui.Controls.Application;

namespace BelneNor.Pages;

#region Control Definitions

public partial class EditorPage : BaseContentPage
{
    #region Method Definitions

    /// <summary>
    /// Displays the floating bar content and hides the rest of the floating bar.
    /// </summary>
    private void DisplayFloatingBarContent()
    {
        // This code should never run for ELM Lite.
        if (IsELMLite)
            return;

        // Hide the floating bar if visible.
        if (_floatingBarContentPresenter != null && MainLayout.Children.Contains(_floatingBarContentPresenter))
        {
            // The presenter is removed and then added again, so it is always the last child and
            // draws on top of the other children of MainLayout.
            MainLayout.Children.Remove(_floatingBarContentPresenter);
        }

        // Add the floating bar to the page layout if needed.
        if (_floatingBarContentPresenter == null)
        {
            _floatingBarContentPresenter = new ContentView
            {
                BackgroundColor = (Color)Application.Current.Resources["BottomSheetHeaderColor"],
                IsVisible = false
            };

            // The presenter is built only once. After that, the same TopBarInputTypeContent is
            // shown again each time.
            _floatingBarContentPresenter.Content = TopBarInputTypeContent;
        }
        MainLayout.Children.Add(_floatingBarContentPresenter);
        // An AbsoluteLayout places the child with its top-left corner at x 24, 10 units below the
        // bottom of the preview area. A preview at Y 100 with Height 300 puts the bar at Y 410.
        // Its size comes from its content.
        AbsoluteLayout.SetLayoutFlags(_floatingBarContentPresenter, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(_floatingBarContentPresenter,
            new Rect(24, _previewAreaContentPresenter.Y + _previewAreaContentPresenter.Height + 10,
                AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        _floatingBarContentPresenter.IsVisible = true;
    }

    /// <summary>
    /// Hides the floating bar.
    /// </summary>
    private void HideFloatingBar()
    {
        if (_floatingBarContentPresenter != null && MainLayout.Children.Contains(_floatingBarContentPresenter))
        {
            MainLayout.Children.Remove(_floatingBarContentPresenter);
        }
    }

    /// <summary>
    /// Hides the Spinner control so the user can interact with the app again.
    /// </summary>
    private async Task HideSpinner()
    {
        await Common.CustomNavigation.HideLoadingSpinner();
    }

    /// <summary>
    /// Displays the Spinner control so the user knows that the application is performing some 
    /// activity that they can't interact with until completed.
    /// </summary>
    /// <param name="spinnerText">The text to be displayed on the spinner</param>
    private async Task ShowSpinner(string spinnerText)
    {
        await Common.CustomNavigation.ShowLoadingSpinner(spinnerText);
    }

    /// <summary>
    /// Hides the popup type controls currently being displayed (popupmenu, slideview, slideview2).
    /// </summary>
    /// <param name="fromTextInput">
    ///    true if the method was called by the text input 
    ///    for popupmenu (don't exit cut/paste references mode);
    ///    false otherwise.
    /// </param>
    private async Task ClosePopups(bool fromTextInput = false)
    {
        RemovePopupMenu();
        PreviewAreaDarkScrim.IsVisible = false;
        FullPageDarkScrim.IsVisible = false;
        await HideAllSlideViews();
    }

    /// <summary>
    /// Begins the process of displaying the SVG popup window.
    /// </summary>
    private async Task ShowImagePrompt()
    {
        PreviewAreaDarkScrim.IsVisible = true;
        var svg = new NewSvgView(null, false, AppConstants.SVGMetadataFileResourceName);
        svg.SvgSelectedEvent += TemplateSVG_Selected;

        await DisplayBottomDrawerContent(svg, 250);
    }

    /// <summary>
    /// Takes the selected SVG to add it to the label, pushes UndoItems, and takes the user back to the image entity properties page.
    /// </summary>
    private async void TemplateSVG_Selected(object? sender, Tuple<Stream, Stream, string, bool> arg)
    {
        var editorSurface = EditorControlInstance.EditorSurfaceInstance;

        //
        // Create command history item
        //
        var currentTemplateImageShape = editorSurface.GetCurrentlySelectedShape() as TemplateImageShape;
        // The entity reference is taken before UpdateImage so the replace history item gets the
        // entity held before the change.
        var originalEntity = currentTemplateImageShape.LabelEntity;
        currentTemplateImageShape.UpdateImage(editorSurface.ActiveRegion, currentTemplateImageShape.BoundsInInches,
            arg.Item1, true);
        ((EntityWithDynamicProperties)currentTemplateImageShape.LabelEntity).SetProperty("SymbolFilename", arg.Item3);

        // The copy-to-all setting for new objects is applied before the history items are made, so
        // the copy check below can see it.
        if (_copyNewObjectsToAllLabels)
        {
            currentTemplateImageShape.LabelEntity.TurnOnObjectCopyToAllLabels(
                EditorControlInstance.EditorSurfaceInstance);
        }

        using (editorSurface.DeclareChangeBlock())
        {
            // Add to command history
            var historyItem = new ReplaceEntityHistoryItem(originalEntity, currentTemplateImageShape.LabelEntity,
                editorSurface.CurrentSelectedLabelNumber);
            editorSurface.PushUndoItem(historyItem);

            //
            // Check for object copies
            //
            if (currentTemplateImageShape.LabelEntity.IsEntityObjectCopiedToAllOrX())
            {
                // Existing copies of this entity are deleted before fresh ones are made, so the
                // copies are never duplicated.
                ObjectCopiesHelper.DeleteRelatedCopiedEntities(editorSurface.LabelDesign, new[]
                {
                    currentTemplateImageShape.LabelEntity
                });

                // Now create fresh object copies base on settings
                var createInfo = currentTemplateImageShape.LabelEntity.TurnOnObjectCopyToAllLabels(editorSurface);

                var startLabel =
                    currentTemplateImageShape.LabelEntity.ParentRegion.LabelContents
                        .FindLabelEntity(currentTemplateImageShape.LabelEntity).StartLabelNbr;
                // A step of 1 gives every label from the entity's start label through the last
                // label in the region.
                var affectedLabels = ObjectCopiesHelper.GetAffectedLabelNumbersForEveryX(
                    startLabel,
                    1,
                    currentTemplateImageShape.LabelEntity.ParentRegion.LabelContents.Count);

                // Created and deleted copies are pushed as a separate undo item after the replace
                // item, inside the same change block.
                var createDeleteHistoryItem = new CreateAndDeleteEntitiesHistoryItem(
                    createInfo.DeletedEntities,
                    createInfo.CreatedEntities,
                    createInfo.WasWireMarked,
                    () => { RemoveTemplatePlaceholdersForCopiedObject(
                        editorSurface, 
                        currentTemplateImageShape.LabelEntity, 
                        affectedLabels); });
                editorSurface.PushUndoItem(createDeleteHistoryItem);
            }
        }

        PreviewAreaDarkScrim.IsVisible = false;
        await HideAllSlideViews();

        // After the pick, the template options drawer for the selected entity opens again, with
        // the template format options height.
        var templateOptions = CreateBottomDrawerContent(false, _currentlySelectedEntity, null, true);
        var bottomDrawerHeight = CalculateBottomDrawerHeight(_currentlySelectedEntity, true);
        await DisplayBottomDrawerContent(templateOptions, bottomDrawerHeight);
    }

    /// <summary>
    /// Displays the specified content in a top sliding view container.
    /// </summary>
    /// <param name="contentView">
    ///    The content to display in the top bar.
    /// </param>
    private async Task DisplayTopBarContent(View contentView)
    {
        if (contentView == null)
            return;

        // While a top bar swap is running, only the content is replaced. This keeps two
        // translations from overlapping.
        if (!_isAnimatingTopDrawer)
        {
            _isAnimatingTopDrawer = true;
            // A duration of 0 moves the bar 54 up, off screen, at once. The content is then
            // cleared and replaced, and the bar moves back to 0.
            await TopBarContentPresenter.TranslateTo(0, -54, 0);
            TopBarContentPresenter.Content = null;
            TopBarContentPresenter.Content = contentView;
            TopBarContentPresenter.IsVisible = true;
            await TopBarContentPresenter.TranslateTo(0, 0, 0);
            _isAnimatingTopDrawer = false;
        }
        else
        {
            TopBarContentPresenter.Content = contentView;
        }
    }
    
    /// <summary>
    /// Hides the top sliding bar if it's visible.
    /// </summary>
    private async Task HideTopBar()
    {
        // A TranslationY of 0 or more means the bar is on screen. A bar already at -54 is left
        // alone.
        if (TopBarContentPresenter != null && TopBarContentPresenter.TranslationY >= 0)
        {
            await TopBarContentPresenter.TranslateTo(0, -54, 0);
            // The preview is zoomed to fit because the space the top bar used is free again.
            OnZoomToFit();
            TopBarContentPresenter.Content = null;
            TopBarContentPresenter.IsVisible = false;
        }
    }
    
    /// <summary>
    /// Begins panning the preview to a certain entity.
    /// </summary>
    /// <param name="entity">The entity to pan to.</param>
    private void PanEntityUnderPreview(EntityBase entity)
    {
        _entityToPanTo = entity;
        // A 1 ms timer runs the pan on the next dispatcher pass, once layout has given the preview
        // its height.
        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(1), FinishPanSelectedTextUnderPreview);
    }
    
    /// <summary>
    /// Finishes panning the preview to to an entity.
    /// </summary>
    /// <returns>Whether to repeat this method.</returns>
    private bool FinishPanSelectedTextUnderPreview()
    {
        double previewHeight = 0.0;
        if (_previewAreaContentPresenter != null && _previewAreaContentPresenter.IsVisible)
        {
            previewHeight = _previewAreaContentPresenter.Height;
        }

        try
        {
            // A failure to pan is only logged, so it never breaks the editor.
            EditorControlInstance.PanEntityToYPosition(_entityToPanTo, previewHeight);
        }
        catch
        {
            ProxyLogger.Instance.Warn(GetType(), "Failed to pan entity in the preview.");
        }

        // Returning false stops the timer, so the pan runs only once.
        return false;
    }

    /// <summary>
    /// Gets the height of the bottom drawer.
    /// </summary>
    /// <param name="entity">The entity being viewed or edited.</param>
    /// <param name="templateFormatOptions">
    ///   Whether template format options are currently being viewed.
    /// </param>
    /// <param name="isShowingSequencePropertiesDrawer">
    ///   Whether the sequence properties drawer is being shown.
    /// </param>
    private double CalculateBottomDrawerHeight(EntityBase entity, bool templateFormatOptions=false, bool isShowingSequencePropertiesDrawer=false)
    {
        double height;

        if (templateFormatOptions)
        {
            if(IsGraphicMode)
            {
                // Template format options: graphic mode uses 55 on Android and 105 elsewhere.
                // Other modes use 90 on Android and 130 elsewhere.
                height = DeviceInfo.Platform == DevicePlatform.Android ? 55 : 105; 
            }
            else
            {
                height = DeviceInfo.Platform == DevicePlatform.Android ? 90 : 130;
            }
        }
        else if (isShowingSequencePropertiesDrawer)
        {
            height = 355;
        }
        else if (entity is RichTextEntity || entity is BarcodeEntity)
        {
            height = 250;
        }
        else if(LabelDesignFile.Instance.IsTemplate && 
                TemplateObjectHelper.GetHasPickList(entity as EntityWithDynamicProperties))
        {
            //
            // Check this BEFORE Image entities below, because Template Image entities have
            // pick lists as well, so we want to adjust for this special case.
            //
            height = _newObjectHeight;
        }
        else if (entity is ImageEntity)
        {
            // We need a little more room for the drawer on images.
            height = DeviceInfo.Platform == DevicePlatform.Android ? 250 : 280;
        }
        else
        {
            height = 230;
        }

        return height;
    }

    /// <summary>
    /// Animates the bottom drawer with the specified content and height.
    /// </summary>
    /// <param name="bottomDrawerContent">
    ///   The content for the drawer.
    /// </param>
    /// <param name="height">
    ///   The height to animate upward to.
    /// </param>
    private async Task DisplayBottomDrawerContent(View bottomDrawerContent, double height)
    {
        if(bottomDrawerContent == null)
            return;

        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            // On a tablet, the new object view goes into the side panel instead of the bottom
            // drawer.
            if (bottomDrawerContent?.GetType() == typeof(NewObjectView))
            {
                await DisplayTabletDrawerContent(bottomDrawerContent);
                return;   
            }
        }
        
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_bottomDrawerAnimationLock, ref lockTaken);
        if (lockTaken)
        {
            //Close the thumbnail presenter if open
            VerticalThumbnailPresenter.IsVisible = false;
            HorizontalThumbnailPresenter.IsVisible = false;

            CleanupBarcodePropertyTabView();

            // Hide the drawer content if visible.
            if (_bottomSlideViewContentPresenter != null && MainLayout.Children.Contains(_bottomSlideViewContentPresenter))
            {
                MainLayout.Children.Remove(_bottomSlideViewContentPresenter);
            }

            // Add an content presenter to the page layout.
            _bottomSlideViewContentPresenter = new ContentView
            {
                BackgroundColor = Colors.White,
                StyleId = _bottomSlideViewStyleId,
                IsVisible = false
            };
            MainLayout.Children.Add(_bottomSlideViewContentPresenter);

            // With Y proportional at 1, the drawer's bottom edge sits on the bottom of the layout.
            // Proportional width 1 makes it span the full width. Its height stays absolute.
            AbsoluteLayout.SetLayoutFlags(_bottomSlideViewContentPresenter, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(_bottomSlideViewContentPresenter, new Rect(0, 1, 1, height));
            _bottomSlideViewContentPresenter.Content = bottomDrawerContent;
            _bottomSlideViewContentPresenter.Parent = MainLayout;

            // Move the new content below the visible area before sliding it up.
            await _bottomSlideViewContentPresenter.TranslateTo(0, height, 0);
            _bottomSlideViewContentPresenter.IsVisible = true;
            // The drawer slides up over 100 ms on the main thread.
            await MainThread.InvokeOnMainThreadAsync(async () => { return await _bottomSlideViewContentPresenter.TranslateTo(0, 0, 100, Easing.CubicOut); });
            
            PositionPrinterButton();
            // The printer button is raised above the newly added drawer so it stays tappable.
            MainLayout.RaiseChild(PrinterButton);
        }
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error was caught displaying the bottom drawer.");
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_bottomDrawerAnimationLock);
        }
    }
    
    /// <summary>
    /// Animates the bottom drawer down until it is completely hidden.
    /// </summary>
    public async Task HideBottomDrawer()
    {
        // If we are in tablet mode and the new object drawer was showing, remove it from the layout.
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            // On a tablet the side panel is a Frame, found by the StyleId shared with the bottom
            // drawer.
            var newObjectFrame = MainLayout.Children.OfType<Frame>()
                .FirstOrDefault(f => f.StyleId == _bottomSlideViewStyleId);
            // With the Always setting the panel stays in place. It is removed only in AsNeeded
            // mode and never for ELM Lite.
            if (newObjectFrame != null && AppSettings.InsertPanelDisplaySetting == InsertPanelDisplaySettingEnum.InsertPanelDisplay_WhenTapped && !IsELMLite)
            {
                MainLayout.Children.Remove(newObjectFrame);
            }
        }
        
        if (_bottomSlideViewContentPresenter != null)
        {
            var lockTaken = false;
            Monitor.TryEnter(_bottomDrawerAnimationLock, ref lockTaken);
            if (lockTaken)
            {
                try
                {
                    // Sliding by the layout's height plus its Y offset moves the drawer fully
                    // below the visible area, whatever its own height.
                    var height = MainLayout.Height + MainLayout.Y;
                    
                    //Special Case, in graphic mode on ELM Lite, we want to bring the ribbon back by the time we finish the animation.
                    if (IsELMLite && DeviceInfo.Idiom == DeviceIdiom.Phone)
                    {
                        RibbonRow.Height = 0;
                        RibbonColumn.Width = GridLength.Auto;
                    }

                    await _bottomSlideViewContentPresenter?.TranslateTo(0, height, 100, Easing.CubicOut);

                    // The flag is reset only after the slide-down finishes.
                    _insertDrawerShown = false;

                    CleanupBarcodePropertyTabView();

                    // Hide the drawer content if visible.
                    if (_bottomSlideViewContentPresenter != null && MainLayout.Children.Contains(_bottomSlideViewContentPresenter))
                    {
                        // Clearing Content releases the view before the presenter leaves the
                        // layout.
                        _bottomSlideViewContentPresenter.Content = null;
                        MainLayout.Children.Remove(_bottomSlideViewContentPresenter);
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_bottomDrawerAnimationLock);
                }
            }
        }

        // Update the ribbon if needed.
        if (_savedRibbonUpdateNumber != null)
        {
            // The ribbon is refreshed only when an update number was saved while the drawer was
            // open.
            await OnDesignChanged(-1);
        }

        AssignThumbnailPresenterContent(false);
        PositionPrinterButton();
    }

    /// <summary>
    /// Initiates the formatting of the spreadsheet data by making the Edit Data view appear.
    /// </summary>
    /// <param name="bottomDrawerContent">
    ///   The content view for the the bottom drawer.
    /// </param>
    private void LoadSpreadsheetTab(View bottomDrawerContent)
    {
        SpreadsheetTabPropertyView? spreadsheetTab = null;
        // Only a tabbed property view can hold a spreadsheet tab. Any other content leaves this
        // method without effect.
        if (bottomDrawerContent is TabbedPropertyView tabbedView)
        {
            spreadsheetTab = tabbedView.ChildViews.OfType<SpreadsheetTabPropertyView>().FirstOrDefault();
        }

        if (spreadsheetTab != null)
        {
            if (IsELMLite)
            {
                _showFooterRibbon = true;

                //Special Case, in graphic mode on ELM Lite, we want remove the ribbon when we show the bottom drawer.
                if (IsELMLite && DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    RibbonRow.Height = 0;
                    RibbonColumn.Width = GridLength.Auto;
                }
            }

            // If a data scheme is already assigned then leave it as is.
            var scheme = LabelDesignFile.Instance.UdfDesign.GetDataScheme(spreadsheetTab.SpreadsheetDataViewModel.SchemeId)
                ?.Clone();

            // A tab that already has a data scheme is kept as is, and no default is suggested.
            if (scheme != null)
            {
                return;
            }

            // Check for a CSV or Excel data scheme to suggest as a default.
            scheme = LabelDesignFile.Instance.UdfDesign.GetDataSchemes(s =>
                    s.DataAdapter.TypeId.Equals(DataBindingConstants.CsvAdapterTypeId) ||
                    s.DataAdapter.TypeId.Equals(DataBindingConstants.ExcelDataReaderAdapterTypeId))
                .LastOrDefault()?.Clone();

            if (scheme != null)
            {
                spreadsheetTab.SpreadsheetDataViewModel.Scheme = scheme;
                spreadsheetTab.SpreadsheetDataViewModel.Adapter = scheme.DataAdapter;
                spreadsheetTab.SpreadsheetDataViewModel.RefreshDataFromAdapter();
            }
            else
            {
                // Launch the file picker.
                spreadsheetTab.SpreadsheetDataViewModel.SelectFileCommand.Execute(null);
            }
        }
    }

    /// <summary>
    /// Displays the specified content view in the Tablet drawer panel
    /// </summary>
    /// <param name="bottomDrawerContent">
    ///   The content view for the the tablet drawer.
    /// </param>
    private async Task DisplayTabletDrawerContent(View? bottomDrawerContent)
    {
        if(DeviceInfo.Idiom != DeviceIdiom.Tablet)
            return;
        
        var lockTaken = false;
        Monitor.TryEnter(_bottomDrawerAnimationLock, ref lockTaken);
        if (lockTaken)
        {
            try
            {
                // Add the drawer content to the page layout.
                var frame = new Frame()
                {
                    Padding = new Thickness(0),
                    BorderColor = (Color)Application.Current.Resources["EditorBackgroundColor"],
                    HasShadow = true,
                    CornerRadius = 0,
                    Content = bottomDrawerContent,
                    StyleId = _bottomSlideViewStyleId,
                    IsVisible = false
                };

                // With the Always setting the panel sits in grid column 1 across rows 0 and 1,
                // beside the editor. It has no slide animation.
                if (AppSettings.InsertPanelDisplaySetting == InsertPanelDisplaySettingEnum.InsertPanelDisplay_Always)
                {
                    PageGrid.Children.Add(frame);
                    Grid.SetRow(frame, 0);
                    Grid.SetRowSpan(frame, 2);
                    Grid.SetColumn(frame, 1);
                    // The panel is at least 250 wide, or wider if the measured content needs it.
                    frame.WidthRequest = Math.Max(250, bottomDrawerContent.Measure(double.PositiveInfinity, double.PositiveInfinity).Width);
                    frame.IsVisible = true;
                }
                else
                {
                    MainLayout.Children.Add(frame);
                    var contentSize = bottomDrawerContent.Measure(double.PositiveInfinity, double.PositiveInfinity);
                    frame.WidthRequest = Math.Max(250, contentSize.Width);
                    AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.XProportional);
                    AbsoluteLayout.SetLayoutBounds(frame,
                        new Rect(1, DistanceOfExpandedControlFromRightEdge, // control is off the right edge of the screen 
                            Math.Max(250, contentSize.Width), // width
                            Height - BlueHeader.Bounds.Bottom)); // height
                    //slide the panel out
                    await frame.TranslateTo(MainLayout.Width, 0, 0);
                    frame.IsVisible = true;
                    await frame.TranslateTo(1, 0, 100, Easing.CubicOut);
                }
            }
            finally
            {
                if(lockTaken)
                    Monitor.Exit(_bottomDrawerAnimationLock);
            }
        }
    }
    
    /// <summary>
    /// Hides both the bottom drawer content and the top bar content.
    /// </summary>
    internal async Task HideAllSlideViews()
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_bottomDrawerAnimationLock, ref lockTaken);
        if (lockTaken)
        {
            _doNotShowFirstTimeTapToEditBubble = false;
            HideFirstTimeTapAgainToEditBubble();

            // The bottom drawer stays open only on an ELM Lite phone where the label has
            // spreadsheet entities and the drawer shows the new object view.
            if (!IsELMLite || !(DeviceInfo.Idiom == DeviceIdiom.Phone) || !AnySpreadSheetEntitiesOnLabel() || _bottomSlideViewContentPresenter?.Content is not NewObjectView)
            {
                await HideBottomDrawer();
            }

            HidePreviewArea();
            HideFirstTimeInputTypesView();
            await HideTopBar();
            
            // Rulers are hidden together with the slide views.
            RulerTop.IsVisible = false;
            RulerSide.IsVisible = false;
        }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_bottomDrawerAnimationLock);
        }

        // Combined fields for templates are updated even when the lock was not taken.
        EditorControlInstance.EditorSurfaceInstance.UpdateCombinedFieldsForTemplates();
    }

    /// <summary>
    /// Hides the delete row or columns view.
    /// </summary>
    internal async Task HideDeleteLabelView()
    {
        if (TopBarContentPresenter.TranslationY >= 0)
        {
            await TopBarContentPresenter.TranslateTo(0, -54, 0);
            TopBarContentPresenter.Content = null;
        }
        RibbonFooter.Refresh();
    }

    /// <summary>
    /// Handles the not available fonts.
    /// </summary>
    /// <param name="postProcessing">Specifies the action to perform, when fonts are resolved.</param>
    internal async Task HandleNotAvailableFonts(Action<bool> postProcessing)
    {
        var unmappedFonts = FontHelper.GetUnmappedFonts(LabelDesignFile.Instance.UdfDesign).ToList();

        // With no unmapped fonts, the callback gets false at once and no popup is shown.
        if (!unmappedFonts.Any())
        {
            postProcessing(false);
            return;
        }

        // When the user is not always asked, every unmapped font is first mapped to the default
        // font.
        if (!AppSettings.AlwaysAskForFontSubstitutes)
        {
            var noReplacements = false;
            foreach (var font in unmappedFonts)
            {
                // After the first font with no replacement, the remaining fonts are skipped and
                // the prompt below handles all of them.
                if (!noReplacements)
                {
                    try
                    {
                        FontMapper.AddOrReplaceFontMapping(font, AppSettings.DefaultFontSetting, true);
                        AnalyticsHelper.TryLogAnalytics(() =>
                        {
                            var eventParameters = "Original: " + font.FullFontName + ",Replacement: " +
                                                  AppSettings.DefaultFontSetting.FullFontName;
                            Common.Analytics?.LogEvent("Editing", "Font Substituted", eventParameters);
                        });
                    }
                    catch (FontMapper.NoReplacementFontException exp)
                    {
                        ProxyLogger.Instance.Warn(GetType(), exp.Message);
                        noReplacements = true;
                    }
                }
            }

            if (!noReplacements)
            {
                // True tells the callback that fonts were substituted automatically.
                postProcessing(true);
                return;
            }
        }

        var fontsView = new SubstituteFontsView();

        // The spinner is hidden first so it cannot cover the substitution popup.
        await Common.CustomNavigation.HideLoadingSpinner();
        await Common.CustomNavigation.OpenPopup(fontsView);
        await fontsView.PromptForSubstituteFonts(unmappedFonts);
        await Common.CustomNavigation.ClosePopupAsync();
        // The prompt path always reports false, even when the user picks substitutes.
        postProcessing(false);
    }
    
    /// <summary>
    /// Validates the objects on every label.
    /// </summary>
    private async Task ValidateLabelsAndClose()
    {
        await ClosePopups();
        // Read-only designs skip validation and only have their popups closed.
        if (!IsReadOnly)
        {
            CheckLabelsForValidationErrors(-1, false, () =>
            {
                // Out-of-zone errors are checked only after the validation check reports success.
                CheckLabelsForOutOfZoneErrors(-1, false, null);
            });
        }
    }
    #endregion

    #endregion
}
