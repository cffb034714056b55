/*
 * Connects the property panel's buttons and gestures to the editor surface: lazily created
 * commands align, rotate, reorder, nudge and fill the selected object or change an image's
 * brightness. The constructor stores the surface and display flags, works out which controls apply
 * to the first selected shape, builds the UI, and finally binds the view to itself. Swapping an
 * SVG replaces Content with a picker and restores the saved view once a choice arrives. A
 * brightness drag records the start value on drag start and pushes one undo item on completion if
 * the value changed.
 */
using System.Windows.Input;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Pages;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelProperties.PropertyHolders;
using CymeNia;
using CymeNia.BuildUDF;
using static CymeNia.Common.DI;
using CymeNia.UDF;
using CymeNia.UDF.Entities;
using CymeNia.LabelEditor.CommandHistory;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ImageProcessing;

using Colors = Microsoft.Maui.Graphics.Colors;

namespace BelneNor.PartialViews;

public partial class ObjectPropertyView
{
    #region ICommands

    /// <summary>
    /// Each command is built on first read and cached in its backing field, so bindings always get
    /// the same instance.
    /// </summary>
    public ICommand? AlignCenterVertical => _alignCenterVerticalCommand ??= new Command(() =>
    {
        EditorSurfaceInstance.CenterObject(CenterObject.Vertical);

        // The analytics call is wrapped so a null Common.Analytics or a logging failure never
        // stops the command.
        AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "Object Alignment", "Object Aligned: Vertical"));
    });

    public ICommand RotateRight => _rotateRightCommand ??= new Command(() =>
    {
        // TryEnter does not wait: if another property update holds the shared lock, this tap is
        // dropped rather than queued.
        if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            try
            {
                // A null rotation stays null and is stored unchanged; otherwise a single
                // subtraction wraps the angle, e.g. 350 plus an increment of 20 gives 370, stored
                // as 10.
                double? newRotation = EditorSurfaceInstance.SelectionPropertiesInstance.LabelEntityProperties.Rotation + _rotationIncrement;
                if (newRotation.HasValue && newRotation.Value >= 360)
                {
                    newRotation -= 360;
                }

                EditorSurfaceInstance.SelectionPropertiesInstance.LabelEntityProperties.Rotation = newRotation;
                // The new rotation is only written into the selection properties until
                // ApplyChanges pushes it to the selected objects.
                EditorSurfaceInstance.SelectionPropertiesInstance.ApplyChanges(false);

                AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "Object Alignment", "Object Aligned: Rotated"));
            }
            finally
            {
                // Exit sits in finally so the lock is released even if ApplyChanges throws.
                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);

            }
        }
    });

    public ICommand PushToFront => _pushToFrontCommand ??= new Command(() =>
    {
        // True raises the selection to the top of the z-order; the false call in PushToBack lowers
        // it.
        EditorSurfaceInstance.SelectionChangeZOrder(true);

        AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "Object Alignment", "Object Aligned: Bring to Front"));
    });

    public ICommand PushToBack => _pushToBackCommand ??= new Command(() =>
    {
        EditorSurfaceInstance.SelectionChangeZOrder(false);

        AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "Object Alignment", "Object Aligned: Send to Back"));
    });

    public ICommand PushToUp => _pushToUpCommand ??= new Command(() =>
    {
        // Marks that the D-pad has moved the object; the four move commands differ only in
        // direction.
        HasObjectMovedOnePixel = true;

        EditorSurfaceInstance.MoveObject(MoveObject.Up);
        // Each press is also fed to the easter-egg handler, which returns true once its sequence
        // is complete.
        if (_easterEggHandler.RegisterKeyPress(MoveObject.Up))
        {
            TriggerEasterEgg();
        }

        AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "ObjectMovedWithDPad", "Up"));
    });

    public ICommand PushToLeft => _pushToLeftCommand ??= new Command(() =>
    {
        HasObjectMovedOnePixel = true;

        EditorSurfaceInstance.MoveObject(MoveObject.Left);
        if (_easterEggHandler.RegisterKeyPress(MoveObject.Left))
        {
            TriggerEasterEgg();
        }

        AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "ObjectMovedWithDPad", "Left"));
    });

    public ICommand PushToRight => _pushToRightCommand ??= new Command(() =>
    {
        HasObjectMovedOnePixel = true;

        EditorSurfaceInstance.MoveObject(MoveObject.Right);
        if (_easterEggHandler.RegisterKeyPress(MoveObject.Right))
        {
            TriggerEasterEgg();
        }

        AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "ObjectMovedWithDPad", "Right"));
    });

    public ICommand PushToDown => _pushToDownCommand ??= new Command(() =>
    {
        HasObjectMovedOnePixel = true;

        EditorSurfaceInstance.MoveObject(MoveObject.Down);
        if (_easterEggHandler.RegisterKeyPress(MoveObject.Down))
        {
            TriggerEasterEgg();
        }

        AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "ObjectMovedWithDPad", "Down"));
    });

    public ICommand IsFilledCommand => _isFilledCommand ??= new Command(() => IsFilled = !IsFilled);

    public ICommand DarkenBrightenImageTappedCommand => _darkenBrightenImageTappedCommand ??= new Command<double>(increment =>
    {
        // The command parameter is added directly, so a negative value darkens and a positive one
        // brightens.
        ImageBrightness += increment;
    });

    public ICommand DarkenBrightenDragStartedCommand => _darkenBrightenDragStartedCommand ??= new Command(OnDragStart);

    public ICommand DarkenBrightenDragCompletedCommand => _darkenBrightenDragCompletedCommand ??= new Command(OnDragComplete);

    #endregion

    public ObjectPropertyView(EditorSurface editorSurface,
        bool showLineWidth,
        bool isShowOnEveryLabelVisible,
        bool hideFormatButtons = false,
        bool hideDPad = false)
    {
        // These fields and the surface are assigned before InitializeComponent so the values exist
        // when the XAML is built.
        _isShowOnEveryLabelVisible = isShowOnEveryLabelVisible;
        _hideDPad = hideDPad;
        _hideFormatButtons = hideFormatButtons;
        EditorSurfaceInstance = editorSurface;

        HasObjectMovedOnePixel = false;

        // The line-width control is hidden while a template is running, whatever the caller asks.
        ShowLineWidth = showLineWidth && !EditorSurfaceInstance.IsRunningTemplate;

        var shape = EditorSurfaceInstance.CurrentSelectedLabel.SelectionGroup?.Shapes?.FirstOrDefault();

        // Image mono editing is allowed only when every setting equals these exact values:
        // thresholding, contrast 1.5 and threshold 0.5; any other combination turns it off.
        if (shape is ImageShape imageShape
            && imageShape.LabelEntity is ImageEntity imageEntity
            && imageEntity.GetImageMonoAlgorithm() == MonochromizationMode.Thresholding
            && imageEntity.GetImageMonoContrast() == 1.5
            && imageEntity.GetImageMonoBinaryThreshold() == 0.5)
        {
            AllowImageMonoEditing = true;
        }
        else
        {
            AllowImageMonoEditing = false;
        }

        var firstSelectedShape = EditorSurfaceInstance.CurrentSelectedLabel.SelectionGroup?.Shapes?.FirstOrDefault();

        // IsChangeSymbolVisible is only ever set true here; otherwise it keeps its prior value.
        if (firstSelectedShape is ImageShape symbolShape
                   && symbolShape.LabelEntity is GroupEntity
                   && Common.IsELMLite)
        {
            IsChangeSymbolVisible = true;
        }

        InitializeComponent();

        // Runs after InitializeComponent, using the IsFilled value at that point.
        UpdateFillColor();

        _easterEggHandler = new();

        // Set last so bindings see a fully initialised view.
        BindingContext = this;
    }

    private void TriggerEasterEgg()
    {
        _easterEggHandler.ShowEasterEgg(EditorSurfaceInstance!);
        _easterEggHandler.UnRegisterKeyPress();
    }


    private void OnAddSvgAsync()
    {
        // The current content is kept so TemplateSVG_Selected can put it back after the picker
        // closes.
        _originalView = Content;
        // The default metadata resource name is the entry assembly's name followed by
        // ".Data.graphicMetadata.xml".
        var defaultFile = CymeNia.Common.DI.Container.GetInstance<IAssemblyInterface>().GetAssemblyName().GetName().Name + ".Data.graphicMetadata.xml";

        var newSvgView = new NewSvgView(null, false, defaultFile);
        newSvgView.SvgSelectedEvent += TemplateSVG_Selected;

        Content = newSvgView;
    }


    private void TemplateSVG_Selected(object sender, Tuple<Stream, Stream, string, bool> selectedSvg)
    {
        var editor = EditorSurfaceInstance;
        var imageShape = editor.GetCurrentlySelectedShape() as ImageShape;
        // The group entity is captured before UpdateImage so the history item can hold both the
        // old entity and the one the shape holds afterwards.
        var currentGrpEntity = imageShape.LabelEntity as GroupEntity;

        imageShape.UpdateImage(editor.ActiveRegion, imageShape.BoundsInInches, selectedSvg.Item1, true);

        // The change block groups the undo entry and the copy updates.
        using (editor.DeclareChangeBlock())
        {
            editor.PushUndoItem(new ReplaceEntityHistoryItem(currentGrpEntity, imageShape.LabelEntity, editor.CurrentSelectedLabelNumber));
            // If an object copied to all was updated, an associated object copied to -X or +X will be updated
            if (imageShape.LabelEntity.IsEntityObjectCopiedToAllOrX())
            {
                // Existing copies of the entity are deleted first and then copied again from the
                // updated entity, so every label shows the new image.
                ObjectCopiesHelper.DeleteRelatedCopiedEntities(editor.LabelDesign, [imageShape.LabelEntity]);
                imageShape.LabelEntity.TurnOnObjectCopyToAllLabels(editor);
                var labelNumbers = ObjectCopiesHelper.GetAffectedLabelNumbersForEveryX(imageShape.LabelEntity.ParentRegion.LabelContents.FindLabelEntity(imageShape.LabelEntity).StartLabelNbr, 1, imageShape.LabelEntity.ParentRegion.LabelContents.Count);
            }
        }

        Content = _originalView;
    }

    private void LineWidthUp()
    {
        // The guard keeps Where from yielding an empty set, on which Min would throw; at the
        // largest value nothing changes.
        if (LineWidth < LineWidthPickerList.Max())
        {
            // Steps to the next larger listed width, e.g. with widths 1, 2 and 4 a width of 2 or 3
            // becomes 4.
            LineWidth = LineWidthPickerList.Where(x => x > LineWidth).Min();
        }
    }

    private void LineWidthDown()
    {
        if (LineWidth > LineWidthPickerList.Min())
        {
            // Mirror of LineWidthUp: with widths 1, 2 and 4 a width of 4 becomes 2.
            LineWidth = LineWidthPickerList.Where(x => x < LineWidth).Max();
        }
    }

    private void UpdateFillColor()
    {
        if (IsFilled)
        {
            // A filled shape shows the design's first entity colour, or black when there is none.
            FillColor = EditorSurfaceInstance.LabelDesign.GetFirstEntityForeColor()?.ToMauiColor() ?? Colors.Black;
        }
        else
        {
            // An unfilled shape gets a contrasting swatch: black if that colour is white,
            // otherwise white, including when no colour exists.
            FillColor = EditorSurfaceInstance.LabelDesign.GetFirstEntityForeColor()?.ToMauiColor() == Colors.White
                ? Colors.Black
                : Colors.White;
        }
    }

    private void OnDragStart()
    {
        var shape = EditorSurfaceInstance.CurrentSelectedLabel.SelectionGroup?.Shapes?.FirstOrDefault();

        // Drags on anything but an image leave the recorded start value untouched.
        if (shape is not ImageShape imageShape)
        {
            return;
        }

        _brightnessImageEntity = (ImageEntity)imageShape.LabelEntity;
        // The value from before the drag is kept so the whole drag becomes one undo step instead
        // of one per change.
        _startBrightnessVaue = _brightnessImageEntity.GetImageMonoBrightness();
    }

    private void OnDragComplete()
    {
        // No undo item is pushed when no drag start was recorded or the brightness ended where it
        // began.
        if (_startBrightnessVaue != null && _startBrightnessVaue.Value != _endBrightnessValue)
        {
            var changeBrightnessLevel = new ImageBrightnessChangedHistoryItem(_brightnessImageEntity, _startBrightnessVaue.Value, _endBrightnessValue);

            EditorSurfaceInstance.PushUndoItem(changeBrightnessLevel);

            // Clearing the start value stops a later completion without a new start from pushing
            // the same change twice.
            _startBrightnessVaue = null;
        }
    }

    private void OnTextCutCommand()
    {
    }
}
