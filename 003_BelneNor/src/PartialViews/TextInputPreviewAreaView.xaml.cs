using System.ComponentModel;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Behaviors;
using BelneNor.Converters;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Messages;
using BelneNor.Models;
using BelneNor.Pages;
using PE.LabelEditor.Mobile;
using NurApiDotNet;
using CymeNia.UDF;
using PE.LabelProperties;
using PE.LabelProperties.PropertyHolders;
using PE.Renderers;
using PE.Renderers.AutoFit;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.DataValidation;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.Logging;
using PE.LabelEditor.Mobile.ExtensionMethods;

namespace BelneNor.PartialViews;

public partial class TextInputPreviewAreaView : InputPreviewAreaBase
{
    private double _currentHeight;
    private bool _hasError;
    private string _errorText;
    private bool _hasMaskWithoutErrors;
    private string _maskText;
    private string _combinedFieldsOriginalValue;
    
    public const string ResizePreviewMessage = nameof(ResizePreviewMessage);
    public const string TextChangedMessage = nameof(TextChangedMessage);

    private bool _textInputNeedsFocusOnInitialize;

    private bool _hideExpandIcon;

    private bool isNurReading = false;
    private bool isNurTriggerDown = false;
    private bool nurJustRelease = false;

    private AbsoluteLayout _mainLayout;
    private View _fullPageDarkScrim;
    public EventHandler NewLineEnteredEventHandler;
    public EventHandler EntryCompletedEvent;
    public EventHandler BackspaceTappedOnEmptyEvent;
    
    /// <summary>
    /// Fired when a user toggles the caps lock button.
    /// </summary>
    private ICommand _capsLockCommand;
    
    public ICommand CapsLockCommand
    {
        get
        {
            // The command is created once on first access. This binding is OneTime.
            return _capsLockCommand ??= new Command(() =>
            {
                // The setting is persisted globally, so the caps-lock state carries over to every
                // input area.
                AppSettings.IsCapLockOn = !IsCapsLockOn;
                OnPropertyChanged(nameof(IsCapsLockOn));
                // The keyboard is swapped before refocusing so the soft keyboard reopens with the
                // new capitalization. SelectAllOnFocus is cleared so the toggle does not select
                // the typed text.
                SetTextEntryKeyboard();
                TextEntry.SelectAllOnFocus = false;
                TextEntry.Focus();
                if (IsCapsLockOn)
                {
                    AnalyticsHelper.TryLogAnalytics(() => { Common.Analytics?.LogEvent("Editing", "Caps Lock", null); });
                }
            });
        }
    }

    public bool IsCapsLockOn => AppSettings.IsCapLockOn;

    public EditorSurface EditorSurfaceInstance { get; }
    
    public string TextLabel
    {
        get
        {
            // The template prompt replaces the default label unless it is empty or the entity has
            // a pick list.
            var actualDisplayName = (Entity as EntityWithDynamicProperties).GetTemplatePrompt();
            if (actualDisplayName != string.Empty && !(Entity as EntityWithDynamicProperties).GetHasPickList())
            {
                return actualDisplayName;
            }
            
            return "TextPropertyView_ValueLabel".Localize();
        }
    }

    private string _textValue;

    public string TextValue
    {
        get
        {
            // With vertical input, lines are stored with '\n' between characters. These are
            // removed so the entry shows one continuous string.
            if (Entity is RichTextEntity)
            {
                var value = SelectionPropertiesInstance.RichTextProperties.TextEntities.Count > 0
                    ? SelectionPropertiesInstance.RichTextProperties.TextEntities[0].Value.Text
                    : string.Empty;
                if (((RichTextEntity)Entity).IsVerticalInputEnabled)
                    value = value.Replace("\n", string.Empty);
                return value;
            }

            if (Entity is BarcodeEntity)
            {
                return SelectionPropertiesInstance.BarcodeProperties.Value;
            }

            return null;
        }
        set
        {
            // Equal values return here. This stops the OnPropertyChanged(TextValue) calls below
            // from re-entering the setter when the editor pushes the same text back.
            if (_textValue == value)
                return;

            // _textValue starts null, so the first value the binding pushes in never counts as a
            // change. This keeps the initial load from clearing a barcode's DataSchemeId.
            var valueChanged = _textValue != null && !_textValue.Equals(value);

            // The rich text is snapshotted before any mutation so the undo items pushed below can
            // restore the exact prior document.
            RichTextDocument oldSavedValue = null;
            if (Entity is RichTextEntity entity)
                oldSavedValue = entity.Value.Clone();

            _textValue = value;

            // Special input validation for combined field editor - if the value was changed but the combined field editor
            // contained a value and the new value doesn't match the original, because its possible the editor can't create
            // a new reference, then break the binding because we don't preserve the scheme during the lifetime of the editor.
            if (Entity is IDataBoundEntity entityWithData)
            {
                var currentScheme = LabelDesignFile.Instance.UdfDesign?.GetDataScheme(entityWithData.DataSchemeId);
                if (currentScheme is { EditorId: "CombineFields" })
                {
                    // The first value seen while a CombineFields scheme is attached becomes the
                    // baseline. Any later value that differs removes the scheme, which unbinds the
                    // entity from its combined fields.
                    if (_combinedFieldsOriginalValue == null)
                    {
                        _combinedFieldsOriginalValue = value;
                    }
                    else if (!_combinedFieldsOriginalValue.Equals(value))
                    {
                        LabelDesignFile.Instance.UdfDesign.RemoveDataScheme(entityWithData.DataSchemeId);
                    }
                }
            }

            if (EditorSurfaceInstance.IsLineMode)
            {

                // If the input contains the carriage return, attempt to jump to the next line, or bear witness and stop the in-progress edit.
                if (value.Contains(Environment.NewLine))
                {
                    var allEntities = EditorSurfaceInstance.SelectionPropertiesInstance.SelectedEntityDictionary.Values
                        .Select(v => v.Entity).ToList();

                    if (!EditorSurfaceInstance.IsLineMode)
                    {
                        // Ignore pressing enter in the middle of filling out fields / places holders. Don't change selection if there are placeholders in entities.
                        if (allEntities.Any(e => e.IsPlaceholderOrHasPickList()))
                        {
                            // The trailing newline is trimmed and pushed back to the editor, so
                            // Enter does not insert a line break while placeholders or pick lists
                            // are being filled.
                            _textValue = value.TrimEnd(Environment.NewLine.ToCharArray());
                            OnPropertyChanged(nameof(TextValue));
                            return;
                        }
                    }

                    // This returns null on the last line. Selection then stays put and only the
                    // displayed text is refreshed.
                    var nextLine = EditorSurfaceInstance.SelectNextLineInLineMode();
                    if (nextLine != null)
                    {
                        Entity = nextLine;
                        SelectionPropertiesInstance.RichTextProperties.Value = nextLine.Value.Text;
                        OnPropertyChanged(nameof(TextLabel));
                    }

                    OnPropertyChanged(nameof(TextValue));

                    // In PAP mode, we need to know when the user is pressing enter to stop editing the current line and
                    // send the editing in process text, then receive the next label's line and send that.
                    if (IsPromptAtPrintMode)
                    {
                        WeakReferenceMessenger.Default.Send(new PromptAtPrintLinemodeNewlineEnteredMessage());
                    }
                }
                else if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                {
                    try
                    {
                        // On a wire-mark line with no data entities, a non-newline edit advances
                        // to the next line before the value is written.
                        if (SelectionPropertiesInstance.StackedTextProperties.WireMark != null)
                        {
                            // If we're editing a line with wire mark, and we're not typing newline,
                            // skip to the next line already.
                            var wireMarkNoDataInput = SelectionPropertiesInstance.StackedTextProperties.WireMark.Value &&
                                                      SelectionPropertiesInstance.RichTextProperties.EntitiesCount == 0;
                            if (wireMarkNoDataInput)
                            {
                                var nextLine = EditorSurfaceInstance.SelectNextLineInLineMode();
                                if (nextLine != null)
                                {
                                    Entity = nextLine;
                                    SelectionPropertiesInstance.RichTextProperties.Value = nextLine.Value.Text;
                                    OnPropertyChanged(nameof(TextLabel));
                                }
                                OnPropertyChanged(nameof(TextValue));
                            }
                        }

                        SelectionPropertiesInstance.RichTextProperties.Value = value;
                        SelectionPropertiesInstance.ApplyChanges(false);
                    }
                    finally
                    {
                        Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                    }
                }
            }
            else
            {
                if (Entity is RichTextEntity entityRich)
                {
                    // Only a rich text entity can be auto-fitted during one line at a time editing. In other modes,
                    // continuous and stacked, and barcode mode, this is unnecessary.
                    if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                    {
                        try
                        {
                            // fit to single line enables auto-growing the text if you enter new text after
                            // the label shape has already formed, upon entering the editor again.
                            // also triggers whenever you hit the magic toggle to grow/shrink to fit a
                            // continuous label.
                            var shouldAutoGrow = !EditorSurfaceInstance.IsLineMode &&
                                                 EditorSurfaceInstance.CanFitToContentForContinuous;
                            // don't auto-scale if nothing changed, keep the bounds how the user left it.
                            var previousLineCount = entityRich.Value.Text.Count(c => c == '\n');
                            var newLineCount = value.Count(c => c == '\n');
                            // Auto-scaling runs only in continuous mode, when the entity is not
                            // already auto-fitting and the number of '\n' characters changed. For
                            // example, going from "A" to "A\nB" changes the count from 0 to 1, so
                            // the grow branch runs. Plain typing on the same line leaves the
                            // bounds as they are.
                            var autoScale = shouldAutoGrow && !entityRich.AutoFit && previousLineCount != newLineCount;

                            /* Slightly different behavior for multi-line-entities in continuous mode for the new
                             * render pipeline:
                             *
                             * Since autofit for multi-line entities now grows height to fit, but has passthrough
                             * for width when wrapping, we need to be more explicit about when we switch between
                             * single-line and multi-line behaviors.
                             *
                             * - For a single line of text with a newline following, this triggers autofit single-
                             * line if the text entity wasn't already in SLAF mode, and updates the text entity
                             * to an explicit SLAF state.
                             * - For MLAF, we want to set the text entity to an explicit MLAF state and rely on
                             * the rendering pipeline to grow height to fit all the text (we artificially
                             * constrain the bounds width in the rendering pipeline in a previous step).
                             *
                             * Both of these states must be between explicit users entries of the UI.
                             * The rendering pipeline will not automatically resize width nor height for
                             * AutoFit for performance, it'll simply re-run through the text render code
                             * that does the actual autofit math.
                             * 
                             * This renders via the continuous render pipeline, not stacked, as the
                             * stack can be wild with fire-wall resizing when you've dropped to 1 line remaining
                             * and are using MLAF, which would result in the construct growing and shrinking
                             * as you continued mutating the content.
                             **/
                            if (value.Contains(Environment.NewLine) && NewLineEnteredEventHandler != null)
                            {
                                var textWithNoNewlines = value.Replace("\n", string.Empty);
                                SelectionPropertiesInstance.RichTextProperties.Value = textWithNoNewlines;
                                SelectionPropertiesInstance.ApplyChanges(false);
                                NewLineEnteredEventHandler.Invoke(this, EventArgs.Empty);
                            }
                            else if (autoScale && newLineCount > previousLineCount)
                            {
                                // Setup pre-conditions to enable multi-line auto fit text, which grows height to
                                // fit. We trigger this only in between UX-driven events to ensure we don't fire-wall
                                // our UX as we run autofit scans across growing the bounds height while
                                // rendering continuous previews as we make UX changes.
                        
                                // With continuous mode, so long as we have newline in text, we will always just
                                // auto size height to compensate for the number of lines in the text.
                                // The text rendering code will then preserve the width constraint, and adjust for
                                // grow to fit.
                                var rotatedBoundsInDots = entityRich.GetRotatedBoundsInInches().InchesToDots();
                                // The entity's rotated bounds in dots are handed to the auto-fit
                                // engine, so the fit respects the shape's on-label orientation.
                                var labelBoundsForAutofitEngine = new Size(rotatedBoundsInDots.Width,
                                    (double)rotatedBoundsInDots.Height).ToCymeNiaSize();
                                entityRich.Value.Text = value;
                                // AutoFit and IsWrapText are set only for the duration of the
                                // engine call. They are switched off again below, so later renders
                                // do not rerun the fit on each edit.
                                entityRich.AutoFit = true;
                                // setup wrap around so we don't lose it, \n as a parsing character to always stack line
                                entityRich.IsWrapText = true;
                                AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(entityRich, entityRich.Value,
                                    labelBoundsForAutofitEngine, false, true);
                                // The undo item is pushed after fitting, so undo restores both the
                                // text and the font size from before the change.
                                EditorSurfaceInstance.PushUndoItem(new ShapeTextChangedHistoryItem(entityRich,
                                    oldSavedValue,
                                    entityRich.Value.Clone()));
                                SelectionPropertiesInstance.RichTextProperties.Value = value;

                                // release single line mode lock so we can grow upon returning and finishing editing.
                                entityRich.AutoFit = false;
                                // turns off newline stripping, so that we can grow text upon returning to editor on
                                // continuous at larger width.
                                entityRich.IsWrapText = false;
                                // The engine changes the font in dots. Mirroring it into
                                // FontProperties in points keeps ApplyChanges from writing the old
                                // size back over it.
                                SelectionPropertiesInstance.FontProperties.FontSize = entityRich.Value.Font.Size.DotsToPoints();
                                SelectionPropertiesInstance.ApplyChanges(false);
                            }
                            else if (autoScale && newLineCount < previousLineCount)
                            {
                                // We removed a newline! We don't want to shrink the MLAF back down in case we
                                // are in a 1-2 line situation, as the text will be unstable when the construct
                                // re-renders, so we instead force AF to SLAF.
                                var rotatedBoundsInDots = entityRich.GetRotatedBoundsInInches().InchesToDots();
                                var labelBoundsForAutofitEngine = new Size(rotatedBoundsInDots.Width,
                                    (double)rotatedBoundsInDots.Height).ToCymeNiaSize();
                                entityRich.Value.Text = value;
                                entityRich.AutoFit = true;
                                // ensure wrap so we don't lose it, \n as a parsing character to always stack line
                                entityRich.IsWrapText = true;
                                // The fit starts from an oversized font and an effectively
                                // unlimited width (10000). Only the height then limits the result,
                                // so removing a line shrinks the text to fit the remaining lines
                                // by height.
                                entityRich.Value.Font = new UdfFont(entityRich.Value.Font.FontFamily, 9999);
                                labelBoundsForAutofitEngine =
                                    new System.Drawing.SizeF(10000, labelBoundsForAutofitEngine.Height);
                                AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(entityRich, entityRich.Value,
                                    labelBoundsForAutofitEngine, false, true);
                                EditorSurfaceInstance.PushUndoItem(new ShapeTextChangedHistoryItem(entityRich,
                                    oldSavedValue,
                                    entityRich.Value.Clone()));
                                SelectionPropertiesInstance.RichTextProperties.Value = value;

                                // Release single line mode lock so we can grow upon returning and finishing editing.
                                entityRich.AutoFit = false;
                                // turns off newline stripping, so that we can grow text upon returning to editor on
                                // continuous at larger width.
                                entityRich.IsWrapText = false;
                                SelectionPropertiesInstance.FontProperties.FontSize = entityRich.Value.Font.Size.DotsToPoints();
                                SelectionPropertiesInstance.ApplyChanges(false);
                            }
                            else if (value.Contains(Environment.NewLine) && entityRich.AutoFit)
                            {
                                // if we added a new line and already know we're autofitting, we probably have already
                                // toggled to a new font size and need to preserve the character so that all subsequent
                                // string editing / placement works, e.g. every string edit on the label doesn't
                                // message scroll it off screen back down to its current size. For example, if you
                                // already hit the thing to go from continuous stacked to one line, you want to
                                // preserve the autofitted state so that you can continue editing the label.
                                // this solves that issue.
                                if (SelectionPropertiesInstance.FontProperties.FontSize !=
                                    entityRich.Value.Font.Size.DotsToPoints())
                                {
                                    SelectionPropertiesInstance.RichTextProperties.Value = value;
                                    SelectionPropertiesInstance.ApplyChanges(false);
                                    SelectionPropertiesInstance.FontProperties.FontSize = entityRich.Value.Font.Size.DotsToPoints();
                                    SelectionPropertiesInstance.RichTextProperties.AutoFit = entityRich.AutoFit = true;
                                }
                                else
                                {
                                    // there was no cross-over, we just happened to be at the same pt size when autofitting.
                                    SelectionPropertiesInstance.RichTextProperties.Value = value;
                                    SelectionPropertiesInstance.ApplyChanges(false);
                                }
                            }
                            else
                            {
                                SelectionPropertiesInstance.RichTextProperties.Value = value;
                                SelectionPropertiesInstance.ApplyChanges(false);
                            }
                        }
                        finally
                        {
                            Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                        }
                    }
                }
                else if (Entity is BarcodeEntity entityBarcode)
                {
                    if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                    {
                        try
                        {
                            // Only the listed 2D types, and the type cast from 1003, accept line
                            // breaks. For all other barcodes the newline is removed and the
                            // cleaned text is pushed back. Returning early here means the property
                            // changes below are not applied for that keystroke.
                            if (value.Contains(Environment.NewLine) &&
                                entityBarcode.BarcodeType != BarcodeType.MicroPDF417 &&
                                entityBarcode.BarcodeType != BarcodeType.PDF417 &&
                                entityBarcode.BarcodeType != BarcodeType.TwoDimensionalMaxiCode &&
                                entityBarcode.BarcodeType != BarcodeType.TwoDimensionalRssComposite &&
                                entityBarcode.BarcodeType != BarcodeType.TwoDimensionalPdf417Composite &&
                                (int)entityBarcode.BarcodeType != 1003)
                            {
                                _textValue = value.Replace(Environment.NewLine, string.Empty);
                                OnPropertyChanged(nameof(TextValue));
                                return;
                            }

                            // If the value has changed, and previously we saved a real schemeId(bound), break the binding.
                            if (valueChanged)
                            {
                                entityBarcode.DataSchemeId = Guid.Empty;
                                SelectionPropertiesInstance.BarcodeProperties.IsDataBound = false;
                            }

                            // The unbinding is applied before the new value is set. The value is
                            // then applied separately, and the shapes are refreshed so the preview
                            // redraws.
                            SelectionPropertiesInstance.ApplyChanges(false);

                            SelectionPropertiesInstance.BarcodeProperties.Value = value;
                            SelectionPropertiesInstance.ApplyChanges(false);
                            EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();

                            try
                            {
                                // Any exception during validation is treated as an invalid
                                // barcode, so the error row is shown instead of the exception
                                // propagating out of the setter.
                                ICommonBarcodeRenderer barcodeRenderer = DI.Container.GetInstance<ICommonBarcodeRenderer>();
                                HasError = !barcodeRenderer.IsBarcodeValid(Entity).ValidBarcode;
                            }
                            catch (Exception)
                            {
                                HasError = true;
                            }

                            if (HasError)
                            {
                                ErrorText = "InvalidBarcodeValue_Error".Localize();
                                AnalyticsHelper.TryLogAnalytics(() => { Common.Analytics?.LogEvent("Error", "Invalid Barcode data", null); });
                            }
                        }
                        finally
                        {
                            Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                        }
                    }
                }
            }
            
            // Needed for arrow movement in linemode, when we select the next line.
            OnPropertyChanged(nameof(TextValue));
        }
    }

    public bool HasError
    {
        get => _hasError;
        // Showing or hiding the error row changes the view's height, so the size is recalculated
        // and a resize message is sent when it differs.
        set
        {
            if (_hasError != value)
            {
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
                RecalculateSizeNeededAndSendMessage();
            }
        }
    }
    
    public string ErrorText
    {
        get => _errorText;
        set
        {
            if (_errorText != value)
            {
                _errorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }
    }

    public bool HasMaskWithoutErrors
    {
        get => _hasMaskWithoutErrors;
        set
        {
            if (_hasMaskWithoutErrors != value)
            {
                _hasMaskWithoutErrors = value;
                OnPropertyChanged(nameof(HasMaskWithoutErrors));
            }
        }
    }

    public string MaskText
    {
        get => _maskText;
        set
        {
            if (_maskText != value)
            {
                _maskText = value;
                OnPropertyChanged(nameof(MaskText));
            }
        }
    }

    public bool IsPromptAtPrintMode { get; set; }

    public Thickness TextLabelMargin
    {
        get
        {
            if (_hideExpandIcon)
                return new Thickness(0);

            // A left margin of 48 lines the label up with the entry, past the 48-wide expand-icon
            // column. It is zero when that column is collapsed.
            return new Thickness(48, 0, 0, 0);
        }
    }

    public ImageButton InputTypesButton => ExpandIconButton;
    public ImageButton FirstTimeCapsLockButton => CapsLockButton;

    public TextInputPreviewAreaView(EntityBase entity, EditorSurface editorSurface,
        ICommand showInputTypesCommand, bool hideExpandIcon = false) : base(
        entity, editorSurface.SelectionPropertiesInstance, showInputTypesCommand)
    {
        EditorSurfaceInstance = editorSurface;
        // BeginChange is paired with EndChange in Cleanup. If entity is null, the constructor
        // returns before setting BindingContext and subscribing to events, but BeginChange has
        // still run.
        EditorSurfaceInstance.BeginChange(this);
        InitializeComponent();

        if (entity == null)
            return;
        
        _hideExpandIcon = hideExpandIcon;
        if (hideExpandIcon)
        {
            Padding = new Thickness(16, 10, 0, 6);
            ExpandIconRow.Width = 0;
            ExpandIconButton.IsVisible = false;
        }
        
        BindingContext = this;
        
        // Line mode edits one line at a time, so the entry is limited to one visible line. Other
        // modes allow up to three.
        TextEntry.MaxNumberOfLines = EditorSurfaceInstance.IsLineMode ? 1 : 3;
        TextEntry.TextChanged += TextEntry_TextChanged;

        // Scanner handlers are attached only if a scanner is connected when the view is built.
        // Cleanup detaches them under the same check.
        if (NordicBarcodeHelper.IsConnected)
        {
            NordicBarcodeHelper.Nur.IOChangeEvent += Nur_IOChangeEvent;
            NordicBarcodeHelper.Nur.OnAccBarcodeResult += Nur_OnAccBarcodeResult;
        }

        // disallow newlines for certain barcode types
        if (entity is BarcodeEntity barcodeEntity
            && barcodeEntity.BarcodeType != BarcodeType.MicroPDF417
            && barcodeEntity.BarcodeType != BarcodeType.PDF417
            && barcodeEntity.BarcodeType != BarcodeType.TwoDimensionalMaxiCode
            && barcodeEntity.BarcodeType != BarcodeType.TwoDimensionalRssComposite
            && barcodeEntity.BarcodeType != BarcodeType.TwoDimensionalPdf417Composite
            && (int)barcodeEntity.BarcodeType != 1003)
        {
            TextEntry.Behaviors.Add(new PreventNewlinesEditorBehavior());
        }
        
        OnPropertyChanged(nameof(TextValue));
    }

    private void SetTextEntryKeyboard()
    {
        if (IsCapsLockOn)
        {
            TextEntry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
        }
        else
        {
            TextEntry.Keyboard = Keyboard.Chat;
        }
    }
    
    public void SetFocusToInput()
    {
        _textInputNeedsFocusOnInitialize = true;
        TextEntry.SelectAllOnFocus = true;
        SetTextEntryKeyboard();
        // The short delay lets the entry attach to the window before focusing. Selecting all the
        // text from position 0 means the first keystroke or scan replaces the old value.
        Task.Delay(100).ContinueWith(t => MainThread.BeginInvokeOnMainThread(() =>
        {
            TextEntry.Focus();
            // Put the cursor at the beginning and select all the text, so we can quick replace.
            TextEntry.CursorPosition = 0;
            TextEntry.SelectionLength = TextEntry.Text?.Length ?? 0;
        })).SafeFireAndForget();
    }

    public void UnFocusToInput()
    {
        _textInputNeedsFocusOnInitialize = false;
        TextEntry.SelectAllOnFocus = false;
        TextEntry.Unfocus();
    }

    public override void Cleanup(bool cleanViewModel = true)
    {
        base.Cleanup(cleanViewModel);

        TextEntry.TextChanged -= TextEntry_TextChanged;

        if (NordicBarcodeHelper.IsConnected)
        {
            NordicBarcodeHelper.Nur.IOChangeEvent -= Nur_IOChangeEvent;
            NordicBarcodeHelper.Nur.OnAccBarcodeResult -= Nur_OnAccBarcodeResult;
        }

        EditorSurfaceInstance.EndChange(this);
    }

    public bool CheckFirstTimeCapsLock(AbsoluteLayout mainLayout, View fullPageDarkScrim)
    {
        _mainLayout = mainLayout;
        _fullPageDarkScrim = fullPageDarkScrim;

        if (FirstTimeCoachingManager.ShowFirstTimeInputTypesCapsLock)
        {
            // Removing and re-adding moves the existing tip to the end of Children, which places
            // it on top of views added since.
            if (_mainLayout.Children.OfType<FirstTimeCapsLockView>().Any())
            {
                var capsLockView = _mainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(FirstTimeCapsLockView));
                _mainLayout.Children.Remove(capsLockView);
                _mainLayout.Children.Add(capsLockView);
            }
            else if (InputTypesButton.X <= 0 || InputTypesButton.Y <= 0)
            {
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), SetUpFirstTimeCapsLockView);
            }
            else
            {
                SetUpFirstTimeCapsLockView();
            }
            // The return value is true whenever the tip is due, even if it has not been placed
            // yet.
            return true;
        }

        return false;
    }

    private bool SetUpFirstTimeCapsLockView()
    {
        var buttonPosition = FirstTimeCapsLockButton.GetPositionRelativeToAncestor(_mainLayout);
        // Returning true keeps the dispatcher timer repeating. The retry happens only while both
        // coordinates are still zero.
        if (buttonPosition.X <= 0 && buttonPosition.Y <= 0)
        {
            return true;
        }

        var capsLockView = _mainLayout.Children.OfType<FirstTimeCapsLockView>().FirstOrDefault();
        if (capsLockView is null)
        {
            capsLockView = new FirstTimeCapsLockView();
            capsLockView.CapsLockButtonTappedEvent += FirstTimeCapsLockTappedEvent;
        
            _mainLayout.Children.Add(capsLockView);
        }

        capsLockView.LayoutElements(buttonPosition.X, buttonPosition.Y);
        _fullPageDarkScrim.IsVisible = true;
        capsLockView.TranslateBlueHalo();
        // Returning false stops the timer once the tip is placed.
        return false;
    }

    private void FirstTimeCapsLockTappedEvent(object sender, EventArgs e)
    {
        HideFirstTimeCapsLockView();
        // Tapping the tip dismisses it permanently and then opens the input types, as the real
        // button would.
        FirstTimeCoachingManager.ShowFirstTimeInputTypesCapsLock = false;
        ShowInputTypesCommand?.Execute(null);
    }

    private void HideFirstTimeCapsLockView()
    {
        // The scrim is hidden and the handler detached only when a tip is present, so calling this
        // with no tip does nothing.
        if(_mainLayout.Children.OfType<FirstTimeCapsLockView>().Any())
        {
            _fullPageDarkScrim.IsVisible = false;
            var capsLockView = _mainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(FirstTimeCapsLockView));
           (capsLockView as FirstTimeCapsLockView).CapsLockButtonTappedEvent -= FirstTimeCapsLockTappedEvent ;
            _mainLayout.Children.Remove(capsLockView);
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // A negative width or height means we weren't given an allocation yet. Wait until we get a solid state.
        if (width > -1 && height > -1 && _textInputNeedsFocusOnInitialize)
        {
            SetTextEntryKeyboard();
            _textInputNeedsFocusOnInitialize = false;
            TextEntry.Focus();
        }

        // The remeasure is deferred so it runs after the current layout pass. Returning false
        // makes the timer one-shot.
        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(25), () =>
        {
            InvalidateMeasure();
            RecalculateSizeNeededAndSendMessage();
            return false;
        });
    }

    private void TextEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            // Validation errors are logged rather than thrown, so a failing rule cannot break text
            // entry.
            ProcessDataValidations();
            WeakReferenceMessenger.Default.Send(new InputTextChangedMessage());
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error was caught while attempting to perform data validation.");
        }

        // Text changes can add lines to the entry, so the height is rechecked after layout
        // settles.
        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), () =>
        {
            InvalidateMeasure();
            RecalculateSizeNeededAndSendMessage();
            return false;
        });
    }

    private void ProcessDataValidations()
    {
        // When the design has no validation objects, HasError, ErrorText and the mask hint are not
        // touched here.
        if (!LabelDesignFile.Instance.HasDataValidationObjects)
        {
            return;
        }
        
        // The mask hint is cleared first, so it appears only on the no-error path.
        HasMaskWithoutErrors = false;
        
        var dataValidations = Entity.GetValidationsForEntity().ToList();
        
        // Data validations take precedence.
        if (dataValidations.Any(v => !v.IsValid(out _)))
        {
            HasError = true;

            var errorMessages = new List<string>();
            var maskValidation = dataValidations.OfType<ValueMaskValidation>().FirstOrDefault();
            if (maskValidation != null)
            {
                errorMessages.Add("DataValidation_MaskPattern".Localize() + " " + ((CymeNia.UDF.DataValidation.ValueMaskValidationProperties)maskValidation.UDFDataValidation).InputMask);
            }
            
            foreach (var dataValidation in dataValidations)
            {
                if (!dataValidation.IsValid(out var errorTypes))
                {
                    // Only show one issue at a time.
                    var firstError = errorTypes.First();
                    switch (firstError)
                    {
                        case ValidationErrorType.MinimumCharError:
                            errorMessages.Add(
                                string.Format(
                                    LocalizedStringErrorHelper.GetErrorMessageFromError(firstError,
                                        System.Globalization.CultureInfo.GetCultureInfo(AppSettings
                                            .SelectedLanguage.CultureCode)),
                                    ((MinimumNumberOfCharactersValidation)dataValidation).MinimumNumberOfCharacters));
                            break;
                        case ValidationErrorType.MaximumCharError:
                            errorMessages.Add(
                                string.Format(
                                    LocalizedStringErrorHelper.GetErrorMessageFromError(firstError,
                                        System.Globalization.CultureInfo.GetCultureInfo(AppSettings
                                            .SelectedLanguage.CultureCode)),
                                    ((MaximumNumberOfCharactersValidation)dataValidation).MaximumNumberOfCharacters));
                            break;
                        default:
                            errorMessages.Add(
                                LocalizedStringErrorHelper.GetErrorMessageFromError(firstError,
                                    System.Globalization.CultureInfo.GetCultureInfo(AppSettings.SelectedLanguage
                                        .CultureCode)));
                            break;
                    }
                }
            }

            // Messages are joined one per line. The label wraps and the height is recalculated.
            ErrorText = string.Join(Environment.NewLine, errorMessages);
        }
        else
        {
            HasError = false;
            
            if (dataValidations.OfType<ValueMaskValidation>().Any())
            {
                var maskValidation = Entity.GetValidationsForEntity().OfType<ValueMaskValidation>().FirstOrDefault();
                if (maskValidation != null)
                {
                    // On this path all validations passed, so the mask hint is shown with the
                    // pattern text.
                    HasMaskWithoutErrors = maskValidation.IsValid(out _);
                    MaskText = "DataValidation_MaskPattern".Localize() + " " + ((CymeNia.UDF.DataValidation.ValueMaskValidationProperties)maskValidation.UDFDataValidation).InputMask;
                }
            }
        }
    }

    private void RecalculateSizeNeededAndSendMessage()
    {
        var newHeight = Measure(Width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
        
        // The resize message is sent only when the measured height changes, which avoids repeated
        // resize loops between this view and its host.
        if (newHeight != _currentHeight)
        {
            _currentHeight = newHeight;
            
            WeakReferenceMessenger.Default.Send(new ResizeTextInputPreviewMessage());
        }
    }

    private void TextEntry_Completed(object sender, EventArgs e)
    {
        EntryCompletedEvent?.Invoke(this, EventArgs.Empty);
    }

    private void TextEntry_OnBackspaceTappedEvent(object sender, EventArgs e)
    {
        BackspaceTappedOnEmptyEvent?.Invoke(this, EventArgs.Empty);
    }

    private void Nur_OnAccBarcodeResult(object sender, AccBarcodeResult e)
    {
        // Any scan result, successful or not, ends the reading state. The next trigger release
        // then starts a new scan.
        isNurReading = false;

        if (e.status == NurApi.BarcodeReadStatus.Ok)
        {
            try
            {
                NordicBarcodeHelper.Nur.AccBeep(50);
                // Scanner callbacks arrive off the UI thread, so the text is set on the main
                // thread.
                DeviceHelper.RunOnMainThreadAsync(() =>
                {
                    if (IsPromptAtPrintMode)
                    {
                        // In prompt-at-print mode, the value is set first without and then with a
                        // trailing "\n". In line mode the newline advances to the next line.
                        // Elsewhere, carriage returns are removed and only the entry text is set.
                        TextValue = e.Barcode.Replace("\r", "");
                        Task.Delay(1000);
                        TextValue = e.Barcode.Replace("\r", "\n");
                    }
                    else
                    {
                        TextEntry.Text = e.Barcode.Replace("\r", "");
                    }
                    // A successful scan is treated as completing the entry.
                    EntryCompletedEvent?.Invoke(this, new TextChangedEventArgs("", TextValue));
                });
            }
            catch (Exception ex)
            {
            }
        }
    }

    private void Nur_IOChangeEvent(object sender, NurApi.IOChangeEventArgs e)
    {
        NurApi.AccessorySensorSource sensorSource = (NurApi.AccessorySensorSource)e.data.source;

        try
        {
            if (sensorSource == NurApi.AccessorySensorSource.ACC_SENSOR_TRIGGER)
            {
                // A dir of 0 is handled as trigger release. Release starts a scan with a 4000
                // timeout, unless the press before it cancelled a scan.
                if (e.data.dir == 0)
                {
                    isNurTriggerDown = false;

                    if (nurJustRelease)
                    {
                        nurJustRelease = false;
                        return;
                    }

                    NordicBarcodeHelper.Nur.AccBarcodeStart(4000);
                    isNurReading = true;
                }
                else
                {
                    isNurTriggerDown = true;

                    // Pressing the trigger during a scan cancels it. nurJustRelease makes the
                    // following release skip starting a new scan, so press-release acts as a
                    // cancel.
                    if (isNurReading)
                    {
                        NordicBarcodeHelper.Nur.AccBarcodeCancel();
                        isNurReading = false;

                        nurJustRelease = true;
                        return;
                    }
                    else if (isNurReading == false)
                    {
                        // When idle, the imager aim is switched on only if the trigger is still
                        // held after 500 and no scan has started.
                        CheckIfNeedToAim(500);
                    }
                }
            }
        }
        catch (Exception ex)
        {
        }
    }

    private async void CheckIfNeedToAim(int timeoutInSeconds)
    {
        await Task.Run(() =>
        {
            try
            {
                Thread.Sleep(timeoutInSeconds);

                if (isNurTriggerDown == true && isNurReading == false)
                {
                    NordicBarcodeHelper.Nur.AccImagerAim(true);
                }
            }
            catch (Exception ex)
            {
            }
        });
    }
}
