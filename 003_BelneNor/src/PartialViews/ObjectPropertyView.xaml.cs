/*
 * Exposes bindable properties and commands for editing the objects selected on an editor surface:
 * wire marking in line mode, copying an object to every label, fill, line width, image brightness,
 * cut settings, rotation and centering. Getters read the current selection from
 * EditorSurfaceInstance, mostly through its SelectionPropertiesInstance or the first selected
 * shape. Setters write back, call ApplyChanges or redraw the shape, push undo items, raise
 * OnPropertyChanged for dependent properties and send messenger messages. Several setters and
 * commands share EditorPage.SingleUiPropertyLockObject through Monitor.TryEnter, so a change made
 * while another holds it is skipped rather than waited for. Brightness changes share
 * _startBrightnessVaue and _endBrightnessValue to tell a slider drag from a single change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Messages;
using BelneNor.Models;
using BelneNor.Pages;
using BelneNor.Templates;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelProperties.PropertyHolders;
using CymeNia.BuildUDF;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using CymeNia.UDF.Enumerations;
using DoubleExtensions = CymeNia.Common.ExtensionMethods.DoubleExtensions;

namespace BelneNor.PartialViews;

public partial class ObjectPropertyView : ContentView
{
    public const string ShowOnEveryLabelToggledMessage = "Show on every label toggled";

    /// <summary>
    /// Degrees subtracted on each RotateLeft press; from 0 one press gives 359.5.
    /// </summary>
    private double _rotationIncrement = 0.5;
    private readonly EasterEggHandler _easterEggHandler;
    private View _originalView;
    private Color _fillColor;
    private bool _hideFormatButtons;
    private bool _isShowOnEveryLabelVisible;
    /// <summary>
    /// Non-null only while a brightness slider drag is under way; the ImageBrightness setter reads
    /// it to decide whether to push an undo item at once.
    /// </summary>
    private double? _startBrightnessVaue = null;
    /// <summary>
    /// Latest rounded brightness set during a drag, so the drag's final value is kept.
    /// </summary>
    private double _endBrightnessValue = 0;
    private ImageEntity _brightnessImageEntity;
    /// <summary>
    /// Readonly; when true the D-pad stays hidden even outside line mode.
    /// </summary>
    private readonly bool _hideDPad;

    /// <summary>
    /// This is called when the toggle switch state is changed.
    /// The instantiator of this control must subscribe to this event.
    /// </summary>
    public EventHandler<bool> WiremarkerToggledEventHandler;

    private ICommand _rotateLeftCommand;
    private ICommand _rotateRightCommand;
    private ICommand _alignCenterHorizontalCommand;
    private ICommand _alignCenterVerticalCommand;
    private ICommand _pushToFrontCommand;
    private ICommand _pushToBackCommand;
    private ICommand _pushToUpCommand;
    private ICommand _pushToDownCommand;
    private ICommand _pushToLeftCommand;
    private ICommand _pushToRightCommand;
    private ICommand _isFilledCommand;
    private ICommand _darkenBrightenImageTappedCommand;
    private ICommand _darkenBrightenDragCompletedCommand;
    private ICommand _darkenBrightenDragStartedCommand;
    private ICommand _lineWidthDownCommand;
    private ICommand _lineWidthUpCommand;
    private ICommand _addSvgCommand;

    /// <summary>
    /// Display values in 1/96-inch units offered by LineWidthPickerList; static, so every instance
    /// shares one list.
    /// </summary>
    private static readonly List<double> _lineWidthValues = new List<double>() { 0.25, 0.5, 1, 1.5, 2, 4, 8 };
    
    public EditorSurface EditorSurfaceInstance { get; }
    public bool LineMode => EditorSurfaceInstance.IsLineMode;
    /// <summary>
    /// Example: line mode off and _hideDPad false shows the D-pad; either one flipping hides it.
    /// </summary>
    public bool ShowDPad => !LineMode && !_hideDPad;
    
    public bool AllowWiremarking => LineMode && !EditorSurfaceInstance.IsRunningTemplate;
   
    public bool IsChangeSymbolVisible { get; }

    public bool HideFormatButtons => LineMode || _hideFormatButtons;

    /// <summary>
    /// Since HideFormatButtons is already true whenever LineMode is, this equals LineMode;
    /// _hideFormatButtons alone hides the buttons but leaves the bar.
    /// </summary>
    public bool HideFormatBar => HideFormatButtons && LineMode;

    public bool ShowLineWidth { get; }

    /// <summary>
    /// Gets whether or not to display the "show on every label" toggle
    /// </summary>
    public bool IsShowOnEveryLabelVisible 
    {
        // When Common.IsELMLite is true the toggle is hidden whatever the field holds.
        get => _isShowOnEveryLabelVisible && !Common.IsELMLite;
    }

    /// <summary>
    /// In line mode, disables the toggle when any line on the active region is wire marked
    /// </summary>
    public bool AllowShowOnEveryLabel
    {
        get
        {
            if (EditorSurfaceInstance.IsLineMode)
            {
                // Checks every zone container in the active region, not only the selected ones.
                var lineEntity = EditorSurfaceInstance.ActiveRegion
                    .LabelEntities
                    .OfType<ZoneContainerEntity>()
                    .Any(z => z.IsWiremarked);
                return !lineEntity;
            }
            return true;
        }
    }

    /// <summary>
    /// Wire marking and copying to every label exclude each other: this blocks wire marking while
    /// the selected object is copied, and AllowShowOnEveryLabel blocks copying while a line is wire
    /// marked.
    /// </summary>
    public bool AllowWiremark => !ShowOnEveryLabel;

    public bool WireMark
    {
        get
        {
            var selectedItem = EditorSurfaceInstance
                .SelectionPropertiesInstance.SelectedEntityDictionary.Values
                .Select(v => v.Entity)
                .OfType<ZoneContainerEntity>()
                .ToList();
            // An empty selection reads false here, because All on an empty list would return true.
            if (selectedItem.Count == 0)
            {
                return false;
            }
            return selectedItem.All(z => z.IsWiremarked);
        }
        set
        {
            // Assignments outside line mode are ignored.
            if (!LineMode)
            {
                return;
            }
            
            // Toggles only when the whole selection is in the opposite state: turning on needs
            // every selected zone container unmarked, turning off needs every one marked. A mixed
            // selection is left as it is. With no zone containers selected, both All checks pass.
            if ((value && EditorSurfaceInstance.SelectionPropertiesInstance.SelectedEntityDictionary.Values.Select(v => v.Entity).OfType<ZoneContainerEntity>().All(z => z.IsWiremarked == false))
                || (!value && EditorSurfaceInstance.SelectionPropertiesInstance.SelectedEntityDictionary.Values.Select(v => v.Entity).OfType<ZoneContainerEntity>().All(z => z.IsWiremarked)))
            {
                
                // ToggleWireMarkMode takes no target value, so the check above is what ensures it
                // flips toward value.
                EditorSurfaceInstance.ToggleWireMarkMode();
                // These three properties are computed from entity state, so bindings must be told
                // to re-read them after the toggle.
                OnPropertyChanged(nameof(WireMark));
                OnPropertyChanged(nameof(AllowWiremark));
                OnPropertyChanged(nameof(AllowShowOnEveryLabel));

                // Only switching on is logged.
                if (value)
                {
                    AnalyticsHelper.TryLogAnalytics(() => {
                        Common.Analytics?.LogEvent("Editing", "Wire marker", "Wire marker ON");
                    });
                }

                // Invoked last, after the notifications, with the requested state.
                WiremarkerToggledEventHandler?.Invoke(this, value);
            }
        }
    }

    /// <summary>
    /// Gets or sets whether or not the object is copied to all labels
    /// </summary>
    public bool ShowOnEveryLabel
    {
        get
        {
            var selectedShape = EditorSurfaceInstance.GetCurrentlySelectedShape();
            // No selected shape reads as not copied.
            return selectedShape != null && selectedShape.LabelEntity.IsEntityObjectCopied();
        }
        set
        {
            var shape = EditorSurfaceInstance.GetCurrentlySelectedShape();
            if (shape == null) return;
            
            var entity = shape.LabelEntity;
            var currentState = entity.IsEntityObjectCopied();
            
            // Setting the current state again does nothing, so no duplicate undo items or messages
            // are produced.
            if (currentState == value) return;
            
            if (value)
            {
                // The copy and both undo pushes run in one declared change block, which is
                // disposed before the design-changed message is sent.
                using (EditorSurfaceInstance.DeclareChangeBlock())
                {
                    // The returned entities created and deleted, plus the wire-mark flag, go into
                    // the second history item so undo can reverse the label changes as well as the
                    // association.
                    var createDeleteDto = entity.TurnOnObjectCopyToAllLabels(EditorSurfaceInstance);
                    var copyHistoryItem = new AddObjectCopyAssociationHistoryItem(entity);
                    EditorSurfaceInstance.PushUndoItem(copyHistoryItem);
                    EditorSurfaceInstance.PushUndoItem(new CreateAndDeleteEntitiesHistoryItem(
                        createDeleteDto.DeletedEntities,
                        createDeleteDto.CreatedEntities,
                        createDeleteDto.WasWireMarked
                    ));
                }
                
                // Sends -1 where the brightness setter sends CurrentSelectedLabelNumber; this
                // change reaches copies on other labels.
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1)); 
                
                AnalyticsHelper.TryLogAnalytics(() => {
                    var entityTypeName = entity.GetType().Name;
                    Common.Analytics?.LogEvent("Editing", "Show On Every Label", $"Show on every label {entityTypeName}");
                });
            }
            else
            {
                using (EditorSurfaceInstance.DeclareChangeBlock())
                {
                    var createDeleteDto =
                        ObjectCopiesHelper.DeleteRelatedCopiedEntities(EditorSurfaceInstance.LabelDesign, [entity]);
                    var copyHistoryItem = new RemoveObjectCopyAssociationHistoryItem(entity);
                    EditorSurfaceInstance.PushUndoItem(copyHistoryItem);
                    EditorSurfaceInstance.PushUndoItem(new CreateAndDeleteEntitiesHistoryItem(
                        createDeleteDto.DeletedEntities,
                        createDeleteDto.CreatedEntities,
                        createDeleteDto.WasWireMarked
                    ));
                }
                
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
            }

            // Fully qualified because inside this class the bare name resolves to the string
            // constant declared above.
            WeakReferenceMessenger.Default.Send(new BelneNor.Messages.ShowOnEveryLabelToggledMessage(value));

            // Both Allow flags depend on the copy state just changed.
            OnPropertyChanged(nameof(AllowWiremark));
            OnPropertyChanged(nameof(AllowShowOnEveryLabel));
        }
    }

    public bool IsFillPatternVisible
    {
        get
        {
            // While a template runs, fill is never offered.
            if (EditorSurfaceInstance.IsRunningTemplate)
            {
                return false;
            }

            var isClosed = false;
            // Only the first selected shape is examined; for a group, only its first child, and
            // only when that child is a polyline entity.
            var shape = EditorSurfaceInstance.CurrentSelectedLabel.SelectionGroup?.Shapes?.FirstOrDefault() as ShapeBase;
            PolyPolyLineEntity ppLineEntity = null;
            if (shape?.LabelEntity is PolyPolyLineEntity entity)
            {
                ppLineEntity = entity;
            }
            else if (shape?.LabelEntity is GroupEntity groupEntity && groupEntity.EntityList.Any())
            {
                ppLineEntity = groupEntity.EntityList[0] as PolyPolyLineEntity;
            }
            
            if (ppLineEntity != null)
            {
                // Closed if any polyline in the entity is closed; a rectangle is always closed;
                // every other entity reads false.
                foreach (var polyLine in ppLineEntity.PolyLines)
                {
                    if (polyLine.Closed)
                    {
                        isClosed = true;
                    }
                }
            } else if (shape?.LabelEntity is RectangleEntity)
            {
                isClosed = true;    
            }

            return isClosed;
        }
    }

    public bool AllowImageMonoEditing { get; }

    public double ImageBrightness
    {
        get
        {
            // Reads 0 when editing is off or the first selected shape is not an image, and 1 when
            // the image has no brightness set.
            if (!AllowImageMonoEditing)
            {
                return 0;
            }

            var shape = EditorSurfaceInstance.CurrentSelectedLabel.SelectionGroup?.Shapes?.FirstOrDefault() as ImageShape;
            if (shape == null)
            {
                return 0;
            }

            return ((ImageEntity)shape.LabelEntity).GetImageMonoBrightness() ?? 1;
        }
        set
        {
            if (!AllowImageMonoEditing)
            {
                return;
            }

            var shape = EditorSurfaceInstance.CurrentSelectedLabel.SelectionGroup?.Shapes?.FirstOrDefault() as ImageShape;
            if (shape == null)
            {
                return;
            }

            var imageEntity = (ImageEntity)shape.LabelEntity;
            
            var currentMonoValue = imageEntity.GetImageMonoBrightness();
            // Rounded to two places before comparing: with 0.73 stored, a slider value of 0.734
            // rounds to 0.73 and returns without redraw or undo.
            var roundedValue = DoubleExtensions.Round(value, 2);
            if (currentMonoValue == roundedValue)
            {
                return;
            }

            // The original is set first, then every related copy, so all labels show the same
            // brightness.
            imageEntity.SetImageMonoBrightness(roundedValue);
            
            // Update all label copies too
            var allCopies = ObjectCopiesHelper.GetRelatedEntities(imageEntity).OfType<ImageEntity>();
            foreach (var entity in allCopies)
            {
                entity.SetImageMonoBrightness(roundedValue);
            }
            
            OnPropertyChanged(nameof(ImageBrightness));
            shape.Draw(true);

            // While a slider drag is under way (_startBrightnessVaue set), each step only records
            // the latest value, so the drag is pushed as one undo item when it ends. A change
            // outside a drag, such as a tap, is pushed at once. With no brightness set, the
            // previous value is taken as 1, as the getter shows it.
            if (!_startBrightnessVaue.HasValue)
            {
                // The undo item pairs the old value, or 1 when none was set, with the new rounded
                // value.
                var historyItem = new ImageBrightnessChangedHistoryItem(imageEntity, currentMonoValue ?? 1,
                    roundedValue);
                EditorSurfaceInstance.PushUndoItem(historyItem);
            }
            else
            {
                _endBrightnessValue = roundedValue;
            }    

            // Reports only the current label's number.
            WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(EditorSurfaceInstance.CurrentSelectedLabelNumber));
        }
    }

    public bool HasObjectMovedOnePixel { get; set; } = false;

    public List<double> LineWidthPickerList => _lineWidthValues;

    public bool IsELMLite => Common.IsELMLite;

    public double LineWidth
    {
        // Line width is kept in inches and shown in 1/96-inch units, rounded to two decimal
        // places: a thickness of 0.015625 shows as 0.015625 * 96 = 1.5. With no polyline
        // selection the display falls back to 1.
        get => Math.Round(EditorSurfaceInstance.SelectionPropertiesInstance.PolyLineProperties?.LineThickness * 96.0 ?? 1.0, 2);
        set{

            // Compared against the rounded display value, so a value equal to the shown width does
            // nothing.
            if (this.LineWidth != value)
            {
                // TryEnter does not wait: if the lock is held, the new width is dropped and no
                // change notification is raised.
                if (System.Threading.Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                {
                    try
                    {
                        // Converted back to inches: picking 4 stores 4 / 96 ≈ 0.0417.
                        EditorSurfaceInstance.SelectionPropertiesInstance.PolyLineProperties.LineThickness = value / 96.0;
                        EditorSurfaceInstance.SelectionPropertiesInstance.ApplyChanges(false);
                        OnPropertyChanged(nameof(LineWidth));
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                    }
                }
            }
        }
    }

    public bool IsFilled
    {
        // A null IsFilled, with no single value for the selection, reads as false.
        get => EditorSurfaceInstance.SelectionPropertiesInstance.PolyLineProperties.IsFilled ?? false;
        private set
        {
            if (IsFilled == value)
                return;

            if (System.Threading.Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
            {
                try
                {
                    // Before the fill state is applied in either direction, a thickness below one
                    // display unit is raised to it; 0.005 becomes 0.0104.
                    if (EditorSurfaceInstance.SelectionPropertiesInstance.PolyLineProperties.LineThickness < 0.010416666666666666)
                    {
                        EditorSurfaceInstance.SelectionPropertiesInstance.PolyLineProperties.LineThickness =
                            0.010416666666666666; // 1.0 / 96.0
                    }

                    EditorSurfaceInstance.SelectionPropertiesInstance.PolyLineProperties.IsFilled = value;
                    EditorSurfaceInstance.SelectionPropertiesInstance.ApplyChanges(false);
                    OnPropertyChanged(nameof(IsFilled));
                    // UpdateFillColor runs after the new fill state is applied and notified.
                    UpdateFillColor();
                }
                finally
                {
                    System.Threading.Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                }
            }
        }
    }

    public Color FillColor
    {
        get => _fillColor;
        set
        {
            // Notifies only on a real change.
            if (_fillColor != value)
            {
                _fillColor = value;
                OnPropertyChanged(nameof(FillColor));
            }
        }
    }
    public int TextCutOption
    {
        get {
            if (EditorSurfaceInstance.SelectionPropertiesInstance.RichTextProperties.Weeding.HasValue)
            {
                // Offset by one so 0 can mean no weeding set; a stored weeding value of 0 reads as
                // 1.
                return (int)EditorSurfaceInstance.SelectionPropertiesInstance.RichTextProperties.Weeding.Value + 1;
            }

            return 0;
        }
        set => EditorSurfaceInstance.SelectionPropertiesInstance.RichTextProperties.Weeding = null;
    }

    public bool HasXYCutter
    {
        get
        {
            // With no selected printer there is no driver to look up, so cutting support reads
            // false.
            if (AppSettings.SelectedPrinterInformation is null)
            {
                return false;
            }

            // Needs both an XY cutter for the selected printer's driver and a part that allows XY
            // cutting.
            return (Common.GetPrinterSpecificDb().HasXYCutter(AppSettings.SelectedPrinterInformation.DriverName) &&
                    LabelDesignFile.Instance.PartInfo.IsXYCuttable);
        }
    }

    public bool HasXYCutterShapeOrImage
    {
        get
        {
            // Line mode never offers these cut options.
            if (LineMode)
            {
                return false;
            }

            var shape = EditorSurfaceInstance.CurrentSelectedLabel.SelectionGroup?.Shapes?.FirstOrDefault();
            // An image shape counts only when its entity is an ImageEntity; other shape types read
            // false whatever the printer supports.
            if (shape is PolyPolyLineShape ||
                shape is ImageShape { LabelEntity: ImageEntity } ||
                shape is RichTextShape ||
                shape is RectangleShape)
            {
                return HasXYCutter;
            }

            return false;
        }
    }

    public bool HasXYCutterText
    {
        get
        {
            return false;
        }
    }

    public bool CanCut
    {
        get
        {
            // Running templates read as not cuttable.
            if (EditorSurfaceInstance.IsRunningTemplate)
            {
                return false;
            }

            var shape = EditorSurfaceInstance.CurrentSelectedLabel.SelectionGroup?.Shapes?.FirstOrDefault();
            // Reads the first selected shape's entity; anything that is not a ShapeBase reads
            // false.
            return shape is ShapeBase s && s.LabelEntity.CanCut;
        }
        set
        {
            var shape = EditorSurfaceInstance.CurrentSelectedLabel.SelectionGroup?.Shapes?.FirstOrDefault();
            // Only the first selected shape changes, and only when its value differs.
            if (shape is ShapeBase s && s.LabelEntity.CanCut != value)
            {
                s.LabelEntity.CanCut = value;
                // Text and image shapes stay printable; other shapes print only when not cut, so a
                // rectangle set to cut stops printing and prints again when cutting is turned off.
                s.LabelEntity.CanPrint = s is RichTextShape || s is ImageShape || !value;

                OnPropertyChanged(nameof(CanCut));
                s.Draw(true);
            }
        }
    }

    /// <summary>
    /// Built once on first access through ??= and reused after that.
    /// </summary>
    public ICommand RotateLeft =>
        _rotateLeftCommand ??= new Command(() =>
        {
            if (System.Threading.Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
            {
                try
                {
                    // Wraps below zero: 0.2 − 0.5 = −0.3 becomes 359.7. A null Rotation gives a
                    // null difference, the comparison is false, and null is written back.
                    double? degrees = EditorSurfaceInstance.SelectionPropertiesInstance.LabelEntityProperties.Rotation - _rotationIncrement;
                    if (degrees < 0)
                    {
                        degrees += 360;
                    }

                    EditorSurfaceInstance.SelectionPropertiesInstance.LabelEntityProperties.Rotation = degrees;
                    EditorSurfaceInstance.SelectionPropertiesInstance.ApplyChanges(false);
                    
                    AnalyticsHelper.TryLogAnalytics(() => {
                        Common.Analytics?.LogEvent("Editing", "Object Alignment", "Object Aligned: Rotated");
                    });
                }
                finally
                {
                    // Released in finally so an exception cannot leave the shared lock held.
                    System.Threading.Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                }
            }
        });

    public ICommand AlignCenterHorizontal =>
        _alignCenterHorizontalCommand ??= new Command(() =>
        {
            // Unlike RotateLeft, this command takes no lock.
            EditorSurfaceInstance.CenterObject(CenterObject.Horizontal);
            
            AnalyticsHelper.TryLogAnalytics(() => {
                Common.Analytics?.LogEvent("Editing", "Object Alignment", "Object Aligned: Horizontal");
            });
        });
    
    /// <summary>
    /// The line-width step and SVG commands are also created once, on first access.
    /// </summary>
    public ICommand LineWidthDownCommand => _lineWidthDownCommand ??= new Command(LineWidthDown);

    public ICommand LineWidthUpCommand => _lineWidthUpCommand ??= new Command(LineWidthUp);
    public ICommand AddSvgCommand => _addSvgCommand ??= new Command(OnAddSvgAsync);
}
