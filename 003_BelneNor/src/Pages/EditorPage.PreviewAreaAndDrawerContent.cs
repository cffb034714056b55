/*
 * Runs the editor page's preview area, the bottom drawer content for the selected label entity,
 * and the first-time coaching overlays, which are all children added to and removed from
 * MainLayout. A scanned value or an edit request flows through CreatePreviewAreaContent into
 * DisplayPreviewAreaContent. That method replaces the preview presenter, wires entry-completed and
 * settings handlers, and may start the input-types coaching. A text-changed completion calls
 * ProcessBarcodeReading, which moves editing to the next text or barcode entity through
 * StartEditMode and can auto-print. HidePreviewArea undoes the display. The methods share
 * _previewAreaContentPresenter, _currentlySelectedEntity, _isTextInputPreviewShowing and
 * _settingsModelPropertyChangedHandler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Drawing;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using CommunityToolkit.Mvvm.Input;
using AppAction = System.Action;
using Application = Microsoft.Maui.Controls.Application;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Data;
using BelneNor.Helpers;
using BelneNor.ViewModels;
using BelneNor.Models.AppDefaults;
using BelneNor.PartialViews;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.PlatformDependencies;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using static BelneNor.ExtensionMethods.StringExtensions;
using Point = Microsoft.Maui.Graphics.Point;
using Rectangle = Microsoft.Maui.Graphics.Rect;
using Size = Microsoft.Maui.Graphics.Size;
using Color = Microsoft.Maui.Graphics.Color;

namespace BelneNor.Pages
{
    /// <summary>
    /// Editor Page.
    /// </summary>
    public partial class EditorPage : BaseContentPage
    {
        /// <summary>
        /// Keeps the last settings-model handler so that DisplayPreviewAreaContent can detach it
        /// from CurrentSettingsModel before attaching a new one. This leaves a single handler
        /// there, bound to the newest text input view.
        /// </summary>
        private PropertyChangedEventHandler _settingsModelPropertyChangedHandler;

                /// <summary>
        /// Initial Hide FirstTimeElmLiteInsertDrawerArea Area.
        /// </summary> 

        private void HideFirstTimeElmLiteInsertDrawerArea(bool userDismissed)
        {
            // Only a user dismissal clears the stored coaching flag; a hide requested by code just
            // removes the overlay, so the coaching can be shown again later.
            if (userDismissed)
            {
                FirstTimeCoachingManager.ShowFirstTimeElmLiteInsertDrawerArea = false;
            }

            // The Any check keeps Remove from being called with null; only the first insert drawer
            // view found is removed.
            if (MainLayout.Children.OfType<FirstTimeElmLiteInsertDrawerView>().Any())
            {
                var insertDrawerView = MainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(FirstTimeElmLiteInsertDrawerView));
                MainLayout.Children.Remove(insertDrawerView);
            }

            // Every scrim box in the collection is taken off the layout, whether or not the user
            // dismissed the coaching; the collection itself is not cleared here.
            foreach (var boxView in _firstTimeBubbleScrims)
            {
                MainLayout.Children.Remove(boxView);
            }

            // The add-button coaching follows only a user dismissal, and only when that coaching
            // is still due for this app type, in ELM Lite, with the new-template button visible
            // and no FirstTimeELMLiteView already present. This keeps the two overlays from
            // stacking.
            if (userDismissed && FirstTimeCoachingManager.ShouldShowFirstTimeAddCoaching(CurrentAppType) && IsELMLite && NewTemplateButton.IsVisible && !MainLayout.Children.OfType<FirstTimeELMLiteView>().Any())
            {
                // The pending flag for opening the add-objects drawer on new-label creation is
                // cleared before the add-button coaching is set up.
                if (_needToDisplayAddObjectsDrawerOnNewLabelCreation)
                {
                    _needToDisplayAddObjectsDrawerOnNewLabelCreation = false;
                }
                
                SetUpFirstTimeELMLiteAddButtonView();
            }

            // On tablets, hiding this coaching always sets the insert panel to display always,
            // whether the hide came from the user or from code.
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                AppSettings.InsertPanelDisplaySetting = InsertPanelDisplaySettingEnum.InsertPanelDisplay_Always;
            }
        }

        /// <summary>
        /// Set up initial first time input types view.
        /// </summary>
        private bool SetUpFirstTimeInputTypesView(TextInputPreviewAreaView textInputPreviewArea)
        {
            // The button position is taken in MainLayout coordinates because the coaching view is
            // placed in that same layout.
            var inputButtonPosition = textInputPreviewArea.InputTypesButton.GetPositionRelativeToAncestor(MainLayout);

            // This method is also the Dispatcher timer callback in DisplayPreviewAreaContent, so
            // returning true keeps the 5 ms timer running. It returns true only while both
            // coordinates are non-positive (button not laid out yet). Example: (0, 0) returns true
            // and retries; (0, 340) or (12, 340) go on to place the overlay and return false.
            if (inputButtonPosition.X <= 0 && inputButtonPosition.Y <= 0)
            {
                return true;
            }

            // An existing coaching view is reused and only repositioned, so repeated calls never
            // add a second one; the tap handler is attached once, at creation.
            var firstTimeInputTypesView = MainLayout.Children.OfType<FirstTimeInputTypesView>().FirstOrDefault();

            if (firstTimeInputTypesView == null)
            {
                firstTimeInputTypesView = new FirstTimeInputTypesView(inputButtonPosition.X, inputButtonPosition.Y);
                firstTimeInputTypesView.InputTypesButtonTappedEvent += FirstTimeInputTypesTappedEvent;
                MainLayout.Children.Add(firstTimeInputTypesView);
            }

            // LayoutElements is applied to both new and reused views, so a reused view moves to
            // the button's current position.
            firstTimeInputTypesView.LayoutElements(inputButtonPosition.X, inputButtonPosition.Y);

            // The full-page scrim stays up until HideFirstTimeInputTypesView turns it off.
            FullPageDarkScrim.IsVisible = true;

            firstTimeInputTypesView.TranslateBlueHalo();
            
            // Returning false stops the timer when this runs as its callback; a direct caller
            // ignores the value.
            return false;
        }

        /// <summary>
        /// Set up first time Input Types tapped event.
        /// </summary>
        private void FirstTimeInputTypesTappedEvent(object sender, EventArgs e)
        {
            // Errors are logged, not rethrown, because this runs as an event handler.
            try
            {
                // The overlay is removed and the coaching marked done for this app type before any
                // preview-area checks. A failure further down still leaves the coaching dismissed.
                HideFirstTimeInputTypesView();
                FirstTimeCoachingManager.DontShowFirstTimeInputTypesCoachingAgainForThisApp(CurrentAppType);

                // Only a text input view in the preview presenter goes on to the caps-lock check;
                // with any other content, the coaching is just dismissed.
                if (_previewAreaContentPresenter.Content is TextInputPreviewAreaView textInputView)
                {
                    // ShowInputTypesCommand runs only when CheckFirstTimeCapsLock returns false,
                    // the same gate DisplayPreviewAreaContent uses before focusing the input.
                    bool hasCapsLockBeenToggled = textInputView.CheckFirstTimeCapsLock(MainLayout, FullPageDarkScrim);

                    if (!hasCapsLockBeenToggled)
                    {
                        ShowInputTypesCommand?.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when handling first time input types tapped event.");
            }
        }

        /// <summary>
        /// Hide First Time Input Types View.
        /// </summary>
        private void HideFirstTimeInputTypesView()
        {
            // The scrim is turned off only when a coaching view exists, so calling this with none
            // shown leaves FullPageDarkScrim as it was.
            if (MainLayout.Children.OfType<FirstTimeInputTypesView>().Any())
            {
                FullPageDarkScrim.IsVisible = false;
                var firstTimeInputTypesView = MainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(FirstTimeInputTypesView));
                MainLayout.Children.Remove(firstTimeInputTypesView);
            }
        }

        /// <summary>
        /// Sets up the tap again bubble above the info area
        /// </summary>
        private void ShowFirstTimeTapAgainToEditBubble()
        {
            // The flag is cleared before the bubble is built, so each time the flag is set the
            // bubble is shown at most once.
            FirstTimeCoachingManager.ShowFirstTimeTapAgainToEditBubble = false;

            var tapAgainBubble = new FirstTimeTapToEditBubble
            {
                TextLabel = "FirstTimeCoaching_TapAgain".Localize()
            };

            // The bubble sits just below the part info area, offset by the header height. Example:
            // PartInfoArea.Y 20, Height 60, BlueHeader.Height 56 gives startY 136; PartInfoArea.X
            // 40 gives startX 20.
            var startY = PartInfoArea.Y + PartInfoArea.Height + BlueHeader.Height;
            var startX = PartInfoArea.X / 2;

            // The bubble is not measured yet, so its Width and Height are still -1, the same value
            // as AbsoluteLayout.AutoSize. The bounds therefore let the bubble size itself.
            MainLayout.Children.Add(tapAgainBubble);
            AbsoluteLayout.SetLayoutFlags(tapAgainBubble, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(tapAgainBubble, new Rect(startX, startY, tapAgainBubble.Width, tapAgainBubble.Height));

            tapAgainBubble.IsVisible = true;
        }

        /// <summary>
        /// Hides the first time tap again to edit bubble
        /// </summary>
        private void HideFirstTimeTapAgainToEditBubble()
        {
            // Only the first bubble found is removed; with none shown, nothing happens.
            var tapAgainBubble = MainLayout.Children.OfType<FirstTimeTapToEditBubble>().FirstOrDefault();

            if (tapAgainBubble != null)
            {
                MainLayout.Children.Remove(tapAgainBubble);
            }
        }

        /// <summary>
        /// Handles the scanner input.
        /// </summary>
        /// <param name="resultText">The resulting text.</param>
        private async void OnReturnFromScanner(string resultText)
        {
            try
            {
                // With no design, no scan result or no selected entity, the method returns and
                // nothing on the page changes.
                if (LabelDesignFile.Instance == null || resultText == null || _currentlySelectedEntity == null)
                {
                    return;
                }

                // Designs that prompt at print skip applying the scanned value here.
                if (LabelDesignFile.Instance.IsPromptAtPrint())
                {
                    return;
                }

                // A preview view is built for the Scanner input type. Only a
                // TextInputPreviewAreaView result receives the text. The text is set before
                // display so the view opens with it; the view is then focused and the entity
                // panned to stay visible above the preview.
                if (CreatePreviewAreaContent(_currentlySelectedEntity, InputDataType.Scanner) is TextInputPreviewAreaView textInputView)
                {
                    textInputView.TextValue = resultText;
                    DisplayPreviewAreaContent(textInputView);
                    textInputView.Focus();
                    PanEntityUnderPreview(_currentlySelectedEntity);
                }

                // For non-template labels the drawer is opened as if double-tapped, with a height
                // chosen by the selected shape's config type id.
                if (!LabelDesignFile.Instance.IsTemplate)
                {
                    var currentShape = EditorControl.EditorSurfaceInstance.GetCurrentlySelectedShape();
                    if (currentShape != null)
                    {
                        // With no selected shape on the surface, no drawer is opened, but
                        // analytics are still logged.
                        double drawerHeight = PropertyViewFactory.GetSlideViewHeightForObjectProperties(currentShape.ConfigTypeId);
                        var drawerContent = CreateBottomDrawerContent(true, _currentlySelectedEntity);
                        await DisplayBottomDrawerContent(drawerContent, drawerHeight);
                    }
                }

                // The analytics value lists barcode settings or font settings; any other entity
                // type logs an empty string. Example: Density 0.5 is written as "0.500" by the F3
                // format.
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    string values = string.Empty;

                    if (_currentlySelectedEntity is BarcodeEntity barcodeEntity)
                    {
                        values = $"ToB-S:{barcodeEntity.BarcodeType},D:{barcodeEntity.Density:F3},R:{barcodeEntity.Ratio},HR:{barcodeEntity.HumanReadableLocation},CD:{barcodeEntity.CheckDigitAlgorithm}";
                    }
                    else if (_currentlySelectedEntity is RichTextEntity richTextEntity)
                    {
                        values = $"ToT-F:{richTextEntity.Value.Font.FontFamily},S:{richTextEntity.Value.Font.Size.Round(2)},A:{richTextEntity.AutoFit}";
                    }

                    Common.Analytics?.LogEvent("Editing", "Barcode_Scanned", values);
                });
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, and the method returns without
                // changing the page further.
                ProxyLogger.Instance.Error(GetType(), ex.Message, "Error when returning from scanner input.");
                return;
            }
        }

        /// <summary>
        /// One time loader for TopBarInputTypeContent
        /// </summary>
        public TopBarInputTypeView TopBarInputTypeContent => _topBarInputTypeViewInstance ?? (_topBarInputTypeViewInstance = new TopBarInputTypeView(ShowBottomSlideViewCommand, EditorControlInstance.EditorSurfaceInstance));

        /// <summary>
        /// This method controls which properties are shown when you select an object
        /// </summary>
        /// <param name="doubleTap">Did they double tap to get into this state</param>
        /// <param name="entity">the entity go get the properties of</param>
        /// <param name="overrideInputType">Used if you want to override which "input" is opened by default, Note: must come from the InputDataType Enum</param>
        /// <param name="showTemplateFormatDrawer">Used to show the template format drawer</param>
        /// <returns></returns>
        private View CreateBottomDrawerContent(bool doubleTap, EntityBase entity, InputDataType? overrideInputType = null, bool showTemplateFormatDrawer = false)
        {
            // A null entity means no drawer content, and the caller receives null.
            if (entity == null)
            {
                return null;
            }

            // Passed to PropertyViewFactory: calling it places the given view in the bottom slide
            // presenter and returns whatever content was there before.
            Func<View, View> cache = (e) =>
            {
                var cachedValue = _bottomSlideViewContentPresenter.Content;
                _bottomSlideViewContentPresenter.Content = e;
                return cachedValue;
            };

            View panel = null;

            // Entities that do not implement IDataBoundEntity skip all three factory branches
            // below and reach the ObjectPropertyView fallback.
            var doubleEntity = entity as IDataBoundEntity;

            // False only when the part is continuous, settings exist with FitToContent on,
            // orientation is Landscape and line mode is on, or when a barcode is selected.
            // Example: continuous, fit-to-content, landscape and line mode gives false even for
            // text.
            var showAutofitPropertyForeTextEntity = (!EditorControl.EditorSurfaceInstance.PartInfo.IsContinuous ||
                                                     CurrentSettingsModel == null ||
                                                     !CurrentSettingsModel.FitToContent ||
                                                     CurrentSettingsModel.Orientation !=
                                                     LabelOutputOrientation.Landscape ||
                                                     !EditorControl.EditorSurfaceInstance.IsLineMode) &&
                                                    EditorControl.EditorSurfaceInstance.SelectionPropertiesInstance
                                                        .SelectionType != typeof(BarcodeEntity);

            //rather than try and manage all input types like bar code, sequence, spread sheet etc.
            //we will simply resort to the text input type for double entity approach
            if (overrideInputType != null)
            {
                panel = PropertyViewFactory.CreatePropertyView(entity, EditorControl.EditorSurfaceInstance, showAutofitPropertyForeTextEntity, CurrentAppType, cache, overrideInputType);

                // A Spreadsheet override also loads the spreadsheet tab into the panel the factory
                // built.
                if (overrideInputType == InputDataType.Spreadsheet)
                {
                    LoadSpreadsheetTab(panel);
                }
            }
            else if (doubleTap && doubleEntity != null)
            {
                // On a double tap, only Sequence, Spreadsheet and DateTime input types, or
                // template entities with a pick list, get a property view. Anything else returns
                // null here without reaching the ObjectPropertyView fallback.
                var inputDataType = SerializedDataUtilities.GetInputDataType(doubleEntity);
                if (inputDataType != InputDataType.Sequence &&
                    inputDataType != InputDataType.Spreadsheet &&
                    inputDataType != InputDataType.DateTime &&
                    (!LabelDesignFile.Instance.IsTemplate ||
                     !TemplateObjectHelper.GetHasPickList(entity as EntityWithDynamicProperties)))
                {
                    return panel;
                }

                panel = PropertyViewFactory.CreatePropertyView(entity, EditorControl.EditorSurfaceInstance, showAutofitPropertyForeTextEntity,CurrentAppType, cache);
                // Spreadsheet data gets its tab loaded here, as in the override branch.
                if (inputDataType == InputDataType.Spreadsheet)
                {
                    LoadSpreadsheetTab(panel);
                }
            }
            else if (!doubleTap && doubleEntity != null && !showTemplateFormatDrawer)
            {
                // A single tap on a data-bound entity opens the Text input property view unless
                // the template format drawer was requested.
                panel = PropertyViewFactory.CreatePropertyView(entity, EditorControl.EditorSurfaceInstance, showAutofitPropertyForeTextEntity, CurrentAppType, cache, InputDataType.Text);
            }

            // A panel from the factory is returned as is. When it is tabbed, its first
            // ObjectPropertyView gets the wiremarker handler; other panel types get no handler.
            if (panel != null)
            {
                ObjectPropertyView objectPropertyView = null;
                var tabbedPropertyView = panel as TabbedPropertyView;
                if (tabbedPropertyView != null)
                {
                    objectPropertyView = tabbedPropertyView.ChildViews.OfType<ObjectPropertyView>().FirstOrDefault();
                }

                if (objectPropertyView != null)
                {
                    objectPropertyView.WiremarkerToggledEventHandler += ObjectPropertyView_WiremarkerToggledEvent;
                }

                return panel;
            }

            // Reached only for entities that are not IDataBoundEntity, or for a single tap that
            // requests the template format drawer.
            ObjectPropertyView objectPropertyViewResult = null;
            var isTextNotDbt = true;

            // For a bound entity the flag turns false unless the surface's currently selected
            // shape is a rich text date-time entity. That check reads the selected shape, not the
            // entity argument.
            if (doubleEntity != null && doubleEntity.IsDataBound)
            {
                if (!(EditorControlInstance.EditorSurfaceInstance.GetCurrentlySelectedShape()?.LabelEntity is RichTextEntity currentTextEntity)
                    || !currentTextEntity.IsDateTimeEntity(LabelDesignFile.Instance.UdfDesign)) //but not DTE
                {
                    isTextNotDbt = false;
                }
            }

            // Rectangles and lines count as special shapes only when the template format drawer is
            // not requested.
            bool specialShapeEntity = false;
            if (!showTemplateFormatDrawer)
            {
                if (entity is RectangleEntity ||
                entity is LineEntity)
                {
                    specialShapeEntity = true;
                }
            }

            // A flag still true at this point is cleared when object addition is bounded.
            if (isTextNotDbt)
            {
                isTextNotDbt = !IsObjectAdditionBounded;
            }

            // No view is built when none of the three conditions holds. Example: a bound
            // non-date-time text in a template, not a rectangle or line, gives false, false, false
            // and returns null.
            if (specialShapeEntity || isTextNotDbt || !IsTemplate)
            {
                // forBounded and forPartBuilder are computed from the same two values and are
                // always equal.
                var forBounded = IsObjectAdditionBounded || IsTemplate;
                var forPartBuilder = IsTemplate || IsObjectAdditionBounded;

                objectPropertyViewResult = new ObjectPropertyView(EditorControl.EditorSurfaceInstance, specialShapeEntity, isTextNotDbt, forPartBuilder, forBounded);
                objectPropertyViewResult.WiremarkerToggledEventHandler += ObjectPropertyView_WiremarkerToggledEvent;
            }
            return objectPropertyViewResult;
        }

        /// <summary>
        /// Creates the Preview Area Content.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="inputDataType"></param>
        /// <returns></returns>
        private View CreatePreviewAreaContent(EntityBase entity, InputDataType? inputDataType)
        {
            // Returns null with no input type, no entity, or a template entity with a pick list;
            // CreateBottomDrawerContent gives that pick-list case a property view instead.
            if (inputDataType == null || entity == null ||
                (LabelDesignFile.Instance.IsTemplate &&
                 TemplateObjectHelper.GetHasPickList(entity as EntityWithDynamicProperties)))
            {
                return null;
            }
            // For dual-entity settings, Sequence or Spreadsheet input can raise a warning 500 ms
            // later on the main thread. The preview view is still created and returned at once.
            if (CurrentSettingsModel is DualEntitySettingsBaseModel)
            {
                if (inputDataType == InputDataType.Sequence || inputDataType == InputDataType.Spreadsheet)
                {

                    if (AppSettings.ShowDualEntitySequenceCSVWarning)
                    {
                        Task.Delay(500).ContinueWith(t =>
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                var checkSuccess = await Common.ShowPopupWithSwitch("Warning".Localize(),
                                    "DualEntitySequenceCSVWarning".Localize());
                                // The switch result becomes the stored setting, and OnAppearing
                                // then runs again on the page.
                                AppSettings.ShowDualEntitySequenceCSVWarning = checkSuccess;
                                OnAppearing();
                            });
                        });

                    }
                }
            }
            // The factory builds the view, passing along the input-types command and the
            // show-on-every-label callback.
            return PropertyViewFactory.CreatePreviewAreaView(entity, EditorControl.EditorSurfaceInstance,
                ShowInputTypesCommand, inputDataType, TurnOnShowOnEveryLabelForAllObjects);
        }

        /// <summary>
        ///     Displays the preview area content.
        /// </summary>
        /// <param name="contentOfPreviewArea">The content of preview area.</param>
        private void DisplayPreviewAreaContent(View contentOfPreviewArea)
        {
            // Null content is ignored, so the current preview stays as it is.
            if (contentOfPreviewArea == null)
            {
                return;
            }

            // The old content is cleaned up and the old presenter removed. Each display then
            // creates a fresh ContentView rather than reusing the old one.
            if (_previewAreaContentPresenter != null && MainLayout.Children.Contains(_previewAreaContentPresenter))
            {
                (_previewAreaContentPresenter.Content as InputPreviewAreaBase)?.Cleanup(true);
                MainLayout.Children.Remove(_previewAreaContentPresenter);
            }

            // The presenter starts hidden and becomes visible only after its content is set.
            _previewAreaContentPresenter = new ContentView
            {
                BackgroundColor = (Color)Application.Current.Resources["BottomSheetHeaderColor"],
                StyleId = _previewAreaStyleId,
                IsVisible = false
            };

            MainLayout.Children.Add(_previewAreaContentPresenter);
            // X and width are proportional: 0 and 1 give a full-width strip. Y is the absolute
            // DistanceOfExpandedControlFromRightEdge, and the height sizes to the content.
            AbsoluteLayout.SetLayoutFlags(_previewAreaContentPresenter,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(_previewAreaContentPresenter,
                new Rectangle(0, DistanceOfExpandedControlFromRightEdge, 1, AbsoluteLayout.AutoSize));

            _previewAreaContentPresenter.Content = contentOfPreviewArea;
            _previewAreaContentPresenter.IsVisible = true;

            // Uses to determine to have a space for button controls surface - this value is also used in switching panels for zoomin and phone

            _isTextInputPreviewShowing = contentOfPreviewArea is TextInputPreviewAreaView;

            ((Command)UndoCommand).ChangeCanExecute();
            ((Command)RedoCommand).ChangeCanExecute();

            // The content is read back from the presenter for the coaching and event wiring below.
            var currentPreviewAreaContent = _previewAreaContentPresenter.Content;

            if (currentPreviewAreaContent is TextInputPreviewAreaView textInputView)
            {
                // When input-types coaching is due, it takes priority over the caps-lock check and
                // input focus.
                if (FirstTimeCoachingManager.ShouldShowFirstTimeInputTypesCoaching(CurrentAppType))
                {
                    // An existing coaching view is removed and re-added so it becomes the last
                    // child and is drawn above the presenter just added.
                    if (MainLayout.Children.OfType<FirstTimeInputTypesView>().Any())
                    {
                        var firstTimeInputTypesView = MainLayout.Children.OfType<FirstTimeInputTypesView>().First();
                        MainLayout.Children.Remove(firstTimeInputTypesView);
                        MainLayout.Children.Add(firstTimeInputTypesView);
                    }
                    else if (textInputView.InputTypesButton.X <= 0 || textInputView.InputTypesButton.Y <= 0)
                    {
                        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), () => SetUpFirstTimeInputTypesView(textInputView));
                    }
                    else
                    {
                        SetUpFirstTimeInputTypesView(textInputView);
                    }
                }
                else
                {
                    // Without coaching, the input is focused only when the caps-lock check returns
                    // false.
                    var hasCapsLockBeenToggled = textInputView.CheckFirstTimeCapsLock(MainLayout, FullPageDarkScrim);
                    if (!hasCapsLockBeenToggled)
                    {
                        textInputView.SetFocusToInput();
                    }
                }
            }

            // Event wiring for the new text input view; each display attaches these handlers to
            // the freshly created view.
            if (currentPreviewAreaContent is TextInputPreviewAreaView tiv)
            {
                // On completion the preview scrim is dismissed first. Only a TextChangedEventArgs
                // completion then moves on to the next entity through ProcessBarcodeReading.
                tiv.EntryCompletedEvent += async (s,e) =>  {
                    await OnDismissPreviewAreaDarkScrim();
                    if(e is TextChangedEventArgs)
                    {
                        ProcessBarcodeReading();
                    }
                };

                // Toggling wrap text on the selected rich text entity re-runs SetUpTextChange,
                // which decides whether typing zooms to fit.
                if (_currentlySelectedEntity is RichTextEntity currentRichTextEntity)
                {
                    currentRichTextEntity.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(currentRichTextEntity.IsWrapText))
                        {
                            SetUpTextChange(tiv);
                        }
                    };
                }

                // The previous handler is detached first; detaching a null handler has no effect,
                // so the first call is harmless.
                CurrentSettingsModel.PropertyChanged -= _settingsModelPropertyChangedHandler;
                _settingsModelPropertyChangedHandler = (s, e) =>
                {
                    // Changes to FitToContent or Orientation re-evaluate the zoom-to-fit
                    // subscription for this view.
                    if (e.PropertyName == nameof(CurrentSettingsModel.FitToContent))
                    {
                        SetUpTextChange(tiv);
                    }
                    else if (e.PropertyName == nameof(CurrentSettingsModel.Orientation))
                    {
                        SetUpTextChange(tiv);
                    }
                };
                CurrentSettingsModel.PropertyChanged += _settingsModelPropertyChangedHandler;

                // The first evaluation runs now, so the subscription matches the current settings
                // before any change event.
                SetUpTextChange(tiv);
            }

            // The preview dark scrim shows for every content type except MultiActionView.
            PreviewAreaDarkScrim.IsVisible = contentOfPreviewArea is not MultiActionView;
        }

        /// <summary>
        /// Moves editing on to the next text or barcode entity after the current one and prints automatically when enabled.
        /// </summary>
        /// <returns>the task when complete</returns>
        private async Task ProcessBarcodeReading()
        {
            // Set once the current entity has been passed in the list; the next text or barcode
            // entity after it is then edited.
            var toggleEnabled = false;
            // Only rich text and barcode entities of the active region are considered, in the
            // order GetAllEntities returns them.
            var entities = EditorControlInstance.EditorSurfaceInstance.ActiveRegion.LabelEntities.GetAllEntities().Where(e => e is RichTextEntity || e is BarcodeEntity).ToList();
            foreach (var entity in entities)
            {
                // Moving to the next entity returns at once, so auto-print happens only when the
                // current entity was last or the loop broke.
                if(toggleEnabled)
                {
                    StartEditMode(entity);
                    return;
                }

                if(entity == _currentlySelectedEntity)
                {
                    toggleEnabled = true;
                    // In a wiremarked zone container, reaching the last original text line breaks
                    // the loop, so editing does not move on and the auto-print check follows.
                    if(entity.Parent is ZoneContainerEntity zoneContainerEntity && zoneContainerEntity.IsWiremarked)
                    {
                        if(entity is RichTextEntity text && zoneContainerEntity.LineNumberOfLastOriginalText == text.LineNumber)
                        {
                            break;
                        }
                    }
                }
            }

            // Example with entities A, B, C: current B starts editing C and does not print;
            // current C ends the loop and prints when AutoPrint is on, then restarts at A. A
            // current entity not in the list does nothing.
            if (toggleEnabled && _printerStatusView.PrintOptions.AutoPrint)
            {
                await OnPrint();
                // After printing, editing restarts at the first text or barcode entity of the
                // active region.
                var nextText = EditorControlInstance.EditorSurfaceInstance.ActiveRegion.LabelEntities.GetAllEntities().Where(e => e is RichTextEntity || e is BarcodeEntity).FirstOrDefault();
                StartEditMode(nextText);
            }
        }

        private void StartEditMode(EntityBase entity)
        {
            // The shape is selected and marked double-tapped, and a message is queued for the
            // shape-tapped helper, so editing opens through the same path a tap uses.
            var shape = (ShapeBase)EditorControlInstance.EditorSurfaceInstance.GetShapeOnCurrentLabelByEntityId(entity.ID);
            EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.SelectShape(shape);
            shape.IsDoubleTapped = true;
            _editorPageShapeTappedMessageHelper.AddMessage(shape, EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel);
        }

        /// <summary>
        /// Setups the text change.
        /// </summary>
        /// <param name="textInputView">The text input view.</param>
        private void SetUpTextChange(TextInputPreviewAreaView textInputView)
        {
            // The handler is always detached first, so repeated calls never leave duplicate
            // subscriptions.
            textInputView.PropertyChanged -= TextInputViewPropertyChanged;        

            var richText = _currentlySelectedEntity as RichTextEntity;
            var partInfo = LabelDesignFile.Instance?.PartInfo;

            // Subscribes only for non-wrapping rich text with fit-to-content on, and either a
            // continuous landscape part or line mode. Example: continuous, Landscape, no wrap:
            // each TextValue change calls OnZoomToFit.
            if (richText != null && partInfo != null && !richText.IsWrapText && CurrentSettingsModel.FitToContent)
            {
                if ((partInfo.IsContinuous && CurrentSettingsModel.Orientation == LabelOutputOrientation.Landscape) || EditorControlInstance.EditorSurfaceInstance.IsLineMode)
                {
                    textInputView.PropertyChanged += TextInputViewPropertyChanged;
                }
            }
        }

        private void TextInputViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only TextValue changes trigger a zoom to fit; other property changes on the view are
            // ignored.
            if (e.PropertyName == nameof(TextInputPreviewAreaView.TextValue))
            {
                OnZoomToFit();
            }
        }

        /// <summary>
        /// Hides the preview area content.
        /// </summary>
        private void HidePreviewArea()
        {
            // The floating bar and the preview dark scrim are hidden even when no presenter
            // exists.
            HideFloatingBar();

            // hide the preview dark scrim
            PreviewAreaDarkScrim.IsVisible = false;

            // The presenter is hidden before its content is cleaned up and cleared.
            if (_previewAreaContentPresenter != null)
            {
                _previewAreaContentPresenter.IsVisible = false;
                // For text input, focus and the keyboard are dropped first. The surface then
                // updates combined fields for templates and finishes line editing on the selected
                // vertically centered zone container.
                if (_previewAreaContentPresenter.Content is TextInputPreviewAreaView textInputView)
                {
                    // unfocus any text inputs:
                    textInputView.UnFocusToInput();
                    Common.GetInstance<IKeyboardService>().DismissKeyboard();

                    EditorControlInstance.EditorSurfaceInstance.UpdateCombinedFieldsForTemplates();
                    EditorControlInstance.EditorSurfaceInstance.FinishEditingLinesForSelectedVerticallyCenteredZoneContainer();
                }

                (_previewAreaContentPresenter.Content as InputPreviewAreaBase)?.Cleanup(true);
                // The content is cleared after Cleanup, so the view is not left attached to the
                // presenter.
                _previewAreaContentPresenter.Content = null;
                // The flag is reset and undo/redo availability refreshed only when the presenter
                // was in the layout. The next DisplayPreviewAreaContent builds a new presenter.
                if (_previewAreaContentPresenter != null && MainLayout.Children.Contains(_previewAreaContentPresenter))
                {
                    MainLayout.Children.Remove(_previewAreaContentPresenter);

                    _isTextInputPreviewShowing = false;

                    ((Command)UndoCommand).ChangeCanExecute();
                    ((Command)RedoCommand).ChangeCanExecute();
                }
            }
        }
    }
}
