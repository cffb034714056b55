/*
 * Maintains a label layout split into dual-entity cells, each holding up to two entities such as
 * text, a symbol or a group, with separator lines drawn between the cells. Derived classes supply
 * one IDualEntityModel per label and rebuild its cells from the design. OnTapped hit-tests the
 * cells and sets SelectedDualEntity, which AddSymbol, AddTextEntity, CanAddEntity and
 * RemoveEntityFromDualEntity then act on. When new content joins a cell that already holds an
 * entity, AdjustTwinEntity shrinks the existing entity to fit and pushes undo items. Loading is
 * order-dependent: FindEntitiesOnSavedLabelDesign sets IsLegacyModelFile, which
 * SetDualEntitiesOfLabel reads to choose how it matches saved entities to cells.
 */
using System.Drawing;
using BelneNor.ExtensionMethods;
using BelneNor.Pages;
using Newtonsoft.Json;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Mobile.Tools;
using PE.LabelProperties;
using PE.UDF.Enumerations;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Region = CymeNia.UDF.Region;
using Label = PE.LabelEditor.Mobile.Label;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;
using TextAlignment = PE.UDF.Enumerations.TextAlignment;
using StringExtensions = BelneNor.ExtensionMethods.StringExtensions;

namespace BelneNor.Models.AppDefaults;

public abstract class DualEntitySettingsBaseModel : DefaultSettingsBaseModel
{
    /// <summary>
    /// Stroke width that ConfigureSeparatorEntity gives every separator that supports polylines.
    /// </summary>
    private const double SeparatorLineThickness = 0.01;

    /// <summary>
    /// Holds the same key string as SeparatorEntityProperty, so both constants read and write one
    /// property.
    /// </summary>
    public const string EntityProperty = "SepartorEntity";
    /// <summary>
    /// Key of the double property that stores an entity's cell index; SetDualEntitiesOfLabel
    /// matches it against the cell number, and GetEntitiesForSequenceOrSpreadsheet reads it as the
    /// first row index.
    /// </summary>
    public const string TextEntityProperty = "TextEntity";
    public const string SeparatorEntityProperty = "SepartorEntity";
    /// <summary>
    /// One model per label: continuous parts index it by label number, while other parts use only
    /// element 0.
    /// </summary>
    public abstract List<IDualEntityModel> GetDualEntityModelList();

    /// <summary>
    /// Fills newModel's cells from the design for the given label; OnTapped calls it only for
    /// models with no cells, ResetDualEntitiesForUpdatedDesign right after clearing, and both
    /// ignore the returned deletions.
    /// </summary>
    protected abstract IEnumerable<DeletedEntity> UpdateModelDualEntities(IDualEntityModel newModel, Design labelDesign, int labelNumber,
        Label label, LabelPosition labelPosition, LabelPartInfo part);

    /// <summary>
    /// Cell hit by the last tap, or null; the add methods return null and CanAddEntity returns
    /// false while it is null.
    /// </summary>
    [JsonIgnore]
    public DualEntity SelectedDualEntity { get; set; }

    /// <summary>
    /// Not marked JsonIgnore, so it is serialized with the settings; set by
    /// FindEntitiesOnSavedLabelDesign when a rich text entity has no cell-index property.
    /// </summary>
    public bool IsLegacyModelFile { get; set; }

    [JsonIgnore]
    public override string AnalyticsString
    {
        // Appends the dual-entity flags, for example the base string followed by ",DE=T2".
        get { return base.AnalyticsString + BuildDualEntityAnalyticString(); }
    }

    public override string IncompatibleSupplyMessage => "IncompatibleSupplyMessageTextForCustom".Localize();

    /// <summary>
    /// Both constructors start in graphic mode without fit-to-content and with no cell selected.
    /// </summary>
    public DualEntitySettingsBaseModel(AppType appType, string yNumber = null)
        : base(appType, yNumber)
    {
        this.IsGraphicMode = true;
        this.FitToContent = false;
        this.SelectedDualEntity = null;
    }

    public DualEntitySettingsBaseModel(AppType appType, LabelDesignFile labelDesignFile)
        : base(appType, labelDesignFile)

    {
        this.IsGraphicMode = true;
        this.FitToContent = false;
        this.SelectedDualEntity = null;
    }

    /// <summary>
    /// Returns true when the tap lands on a cell. If the cell already holds Entity1, that entity's
    /// shape is selected and framed; if the cell is empty, the cell itself is framed and the page's
    /// add-object flow is awaited, so the new object can go into the selected cell.
    /// </summary>
    public async Task<bool> OnTapped(TouchGestureArg args, EditorPage editorPage, EditorSurface editorSurface)
    {
        this.SelectedDualEntity = null;

        var modelList = this.GetDualEntityModelList();

        // Width and X offset of the printable zone, handed to derived classes for building cells.
        var pos = this.GetLabelPosition(LabelDesignFile.Instance.PartInfo);
        // create dual entities for opened file if there aren't.
        foreach (var item in modelList)
        {
            // Cells are built lazily here, which also rebuilds a model emptied by
            // GetEntitiesForSequenceOrSpreadsheet.
            if (item.DualEntities.Count == 0)
            {
                this.UpdateModelDualEntities(item, LabelDesignFile.Instance.UdfDesign, editorSurface.CurrentSelectedLabelNumber,
                    editorSurface.CurrentSelectedLabel, pos, LabelDesignFile.Instance.PartInfo);
            }
        }

        // Continuous parts keep a model per label; other parts share the first model.
        var index = this.IsContinuous ? editorSurface.CurrentSelectedLabelNumber : 0;
        foreach (var dualEntity in modelList[index].DualEntities)
        {
            // Cell bounds are converted to rotated screen dots so they can be compared with the
            // tap coordinates.
            var bounds = dualEntity.Bounds.GetRotatedBoundsInScreenDots();
            // On non-continuous parts a cell tagged with a label number only matches taps on that
            // label, so cells of other labels sharing screen positions are skipped.
            if (!this.IsContinuous && dualEntity.Label is { } && dualEntity.Label != editorSurface.CurrentSelectedLabel.LabelNumber)
            {
                continue;
            }

            if (bounds.Contains(args.X, args.Y))
            {
                this.SelectedDualEntity = dualEntity;
                if (dualEntity.Entity1 is { })
                {
                    var shape = editorSurface.CurrentSelectedLabel?.GetShapeFromEntity(dualEntity.Entity1);

                    editorSurface.CurrentSelectedLabel.SelectShape(shape);
                    this.CreateSelectionVisuals(shape.Bounds, editorSurface);
                }
                else
                {
                    this.CreateSelectionVisuals(bounds.ToMauiRectangle(), editorSurface);
                    await editorPage.OnAddNewObject();
                }

                // The first matching cell wins; any overlapping cells after it are ignored.
                break;
            }
        }

        return this.SelectedDualEntity is { };
    }

    /// <summary>
    /// Clones the prototype once per row, numbering the clones from the prototype's cell index. The
    /// row count is capped at the number of cells in the model: with 3 cells, 5 requested rows and
    /// a prototype at index 1, the clones get indices 1, 2 and 3. The model's cells are cleared,
    /// and the clones are added straight to the first region.
    /// </summary>
    public EntityWithDynamicProperties[] GetEntitiesForSequenceOrSpreadsheet(int totalNumberOfRows, int labelNumber, EntityBase prototypeEntity)
    {
        var entities = new List<EntityWithDynamicProperties>();

        var models = this.GetDualEntityModelList();
        var index = LabelDesignFile.Instance.PartInfo.IsContinuous ? labelNumber : 0;

        var numberOfDualEntities = models[index].DualEntities.Count();
        if (numberOfDualEntities < totalNumberOfRows)
        {
            totalNumberOfRows = numberOfDualEntities;
        }

        // The index is read as a double, so the loop counter below is a double as well and is
        // stored back as the cell index.
        var start = (prototypeEntity as EntityWithDynamicProperties).GetDoubleProperty(DualEntitySettingsBaseModel.TextEntityProperty);

        if (this.SelectedDualEntity != null)
        {
            // Detaches the prototype from its cell before the cells are cleared, so only the
            // clones remain on the design.
            this.SelectedDualEntity.RemoveEntity(prototypeEntity as EntityWithDynamicProperties);
        }

        // Clear existing entities
        models[index].DualEntities.Clear();
        for (var i = start; i < totalNumberOfRows + start; i++)
        {
            var entity = prototypeEntity.Clone() as EntityWithDynamicProperties;
            // Each clone is marked as first position and as a sequence or CSV member; that member
            // flag makes CanAddEntity refuse further content in its cell.
            entity.SetProperty("DualEntityVerticalPositionProperty", 1);
            entity.SetProperty(DualEntitySettingsBaseModel.TextEntityProperty, i);
            entity.SetProperty("DualEntitySequenceOrCSVMember", true);

            entities.Add(entity);
            // Continuous parts put every clone on the current label; otherwise clone i is placed
            // on label number i, one row per label.
            if (LabelDesignFile.Instance.PartInfo.IsContinuous)
            {
                LabelDesignFile.Instance.UdfDesign.Regions.First().AddLabelEntity(entity, labelNumber);
            }
            else
            {
                LabelDesignFile.Instance.UdfDesign.Regions.First().AddLabelEntity(entity, Convert.ToInt32(i));
            }
        }

        return entities.ToArray();
    }

    /// <summary>
    /// Rebuilds the current model's cells at once, rather than waiting for the next tap.
    /// </summary>
    public void ResetDualEntitiesForUpdatedDesign(EditorSurface editorSurface)
    {
        var modelList = this.GetDualEntityModelList();
        var labelPosition = this.GetLabelPosition(LabelDesignFile.Instance.PartInfo);
        var index = LabelDesignFile.Instance.PartInfo.IsContinuous ? editorSurface.CurrentSelectedLabelNumber : 0;
        modelList[index].DualEntities.Clear();
        this.UpdateModelDualEntities(modelList[index], LabelDesignFile.Instance.UdfDesign, editorSurface.CurrentSelectedLabelNumber,
            editorSurface.CurrentSelectedLabel,
            labelPosition, LabelDesignFile.Instance.PartInfo);
    }

    /// <summary>
    /// True only when a cell is selected, its first entity is not a sequence or CSV clone, and the
    /// cell itself reports room.
    /// </summary>
    public bool CanAddEntity()
    {
        if (this.SelectedDualEntity == null)
        {
            return false;
        }

        // Clones from GetEntitiesForSequenceOrSpreadsheet lock their cell against added content.
        if (this.SelectedDualEntity.Entity1 is { } && this.SelectedDualEntity.Entity1.ContainsBooleanPropertyKey("DualEntitySequenceOrCSVMember"))
        {
            return false;
        }

        return this.SelectedDualEntity.CanAddEntity;
    }

    /// <summary>
    /// Scans every cell of every model: T means a rich text entity, S a group entity, and 2 a cell
    /// holding both entities. With no cells the result is ",DE=" alone; a cell with text beside a
    /// group gives ",DE=TS2".
    /// </summary>
    public string BuildDualEntityAnalyticString()
    {
        var analyticsString = ",DE=";
        var hasTextEntity = false;
        var hasGroupEntity = false;
        var hasDualEntityBothSelected = false;
        foreach (var dualEntityModel in this.GetDualEntityModelList())
        {
            foreach (var dualEntity in dualEntityModel.DualEntities)
            {
                if (dualEntity.Entity1 is RichTextEntity || dualEntity.Entity2 is RichTextEntity)
                {
                    hasTextEntity = true;
                }

                if (dualEntity.Entity1 is GroupEntity || dualEntity.Entity2 is GroupEntity)
                {
                    hasGroupEntity = true;
                }

                if (dualEntity.Entity1 is { } && dualEntity.Entity2 is { })
                {
                    hasDualEntityBothSelected = true;
                }
            }
        }

        if (hasTextEntity)
        {
            analyticsString += "T";
        }

        if (hasGroupEntity)
        {
            analyticsString += "S";
        }

        if (hasDualEntityBothSelected)
        {
            analyticsString += "2";
        }

        return analyticsString;
    }

    /// <summary>
    /// Builds an SVG shape from the stream into the cell's next free bounds, locks it there and
    /// centers it. It records creation and cell membership for undo, then fits the cell's existing
    /// entity into the remaining space. Returns null when no cell is selected or there is no
    /// current label.
    /// </summary>
    public ShapeBase AddSymbol(EditorSurface editorSurface, Stream fileStream, bool monochrome)
    {
        var label = editorSurface.CurrentSelectedLabel;
        if (this.SelectedDualEntity == null || label is null) return null;

        // Every orientation other than portrait counts as horizontal when choosing the next
        // bounds.
        var isHorizontalOrientation = LabelDesignFile.Instance.PartInfo.OutputOrientation != LabelOutputOrientation.Portrait;

        // Captured before the symbol joins the cell, so it refers to the entity already there,
        // which must shrink to make room.
        var widestIfDual = this.SelectedDualEntity?.Entity1;

        var nextBounds = this.SelectedDualEntity.GetNextBounds(isHorizontalOrientation);

        var shape = new SVGPolyPolyLineTool()
            .CreateSvgShapeFromRect(label, nextBounds, null, monochrome, fileStream);

        label.AddShapeToLabel(shape, false);

        // Bounds are stored in screen dots, the same units as the properties written below.
        var mauiRect = nextBounds
            .InchesToScreenDots(true)
            .ToMauiRectangle();

        var symbolEntity = shape.LabelEntity as EntityWithDynamicProperties;
        // These lock flags and bound properties keep the symbol fixed inside its cell slot.
        symbolEntity.SetProperty("IsBoundsLocked", true);
        symbolEntity.SetProperty("TopBounds", mauiRect.Top);
        symbolEntity.SetProperty("LeftBounds", mauiRect.Left);
        symbolEntity.SetProperty("RightBounds", mauiRect.Right);
        symbolEntity.SetProperty("BottomBounds", mauiRect.Bottom);

        symbolEntity.CanMove = false;
        symbolEntity.CanResize = false;

        if (shape is ShapeBase shapeBase)
        {
            // Centering on both axes places the symbol in the middle of its slot.
            label.CenterShape(shapeBase, CenterObject.Horizontal);
            label.CenterShape(shapeBase, CenterObject.Vertical);
        }

        // Undo order is creation first, then cell membership.
        editorSurface.PushUndoItem(new CreateShapeHistoryItem(false, shape.Region, shape.LabelEntity, shape.OwnerLabelNumber,
            shape.Region.LabelContents.FindZoneIdByLabelEntity(shape.LabelEntity)));
        this.SelectedDualEntity.AddEntity(symbolEntity);
        editorSurface.PushUndoItem(new AddToDualEntityHistoryItem(this.SelectedDualEntity, symbolEntity));

        if (widestIfDual != null)
        {
            // The earlier entity is resized into the cell's TopBounds.
            this.AdjustTwinEntity(widestIfDual, this.SelectedDualEntity.TopBounds, editorSurface);
        }

        editorSurface.ResizeContinuousFitToContentLabelContents();

        return (ShapeBase)shape;
    }

    /// <summary>
    /// Creates a localized placeholder text in the cell's next bounds, locked there with centered
    /// wrapped text and no autofit or collapse. The entity joins the cell only after the undo
    /// items, the twin adjustment and the content resize, so TopBounds is read while the cell still
    /// holds only its earlier entity. Returns null when no cell is selected or there is no label.
    /// </summary>
    public ShapeBase AddTextEntity(EditorSurface editorSurface)
    {
        var label = editorSurface.CurrentSelectedLabel;
        if (this.SelectedDualEntity == null || label is null) return null;

        var widestIfDual = this.SelectedDualEntity?.Entity1;
        // The default properties are cloned, so later edits to this entity do not change the
        // editor's defaults.
        var defaultPropertiesClone = editorSurface.GetDefaultProperties().Clone();
        var isHorizontalOrientation = LabelDesignFile.Instance.PartInfo.OutputOrientation != LabelOutputOrientation.Portrait;

        RectangleF nextBounds = this.SelectedDualEntity.GetNextBounds(isHorizontalOrientation);

        var entity = UdfObjectCreationHelper.CreateTextEntity(editorSurface.ActiveRegion,
            defaultPropertiesClone, nextBounds, StringExtensions.Localize("NewObject_Text"));

        var shape = ShapeFactory.GetShape(entity.ShapeTypeId, entity, editorSurface.CurrentSelectedLabel.LabelNumber);

        // Bounds are set again after the shape is built.
        entity.SetBounds(nextBounds);

        label.AddShapeToLabel(shape, false);

        // Bounds are converted from inches to screen dots for the stored lock properties.
        var mauiRect = nextBounds.InchesToScreenDots(true)
            .ToMauiRectangle();

        entity.SetProperty("IsBoundsLocked", true);
        entity.SetProperty("TopBounds", mauiRect.Top);
        entity.SetProperty("LeftBounds", mauiRect.Left);
        entity.SetProperty("RightBounds", mauiRect.Right);
        entity.SetProperty("BottomBounds", mauiRect.Bottom);

        entity.CanMove = false;
        entity.CanResize = false;

        entity.SetProperty("FormatLinkedToEntitiesKey", true);
        entity.IsWrapText = true;
        entity.VerticalTextAlignment = VerticalAlignment.Center;
        // Both the whole value and its first paragraph are centered.
        entity.Value.TextAlignment = entity.Value.Paragraphs[0].TextAlignment = TextAlignment.Center;
        entity.Collapse = false;
        entity.AutoFit = false;

        editorSurface.PushUndoItem(new CreateShapeHistoryItem(false, shape.Region, shape.LabelEntity, shape.OwnerLabelNumber,
            shape.Region.LabelContents.FindZoneIdByLabelEntity(shape.LabelEntity)));
        editorSurface.PushUndoItem(new AddToDualEntityHistoryItem(this.SelectedDualEntity, entity));

        if (widestIfDual != null)
        {
            this.AdjustTwinEntity(widestIfDual, this.SelectedDualEntity.TopBounds, editorSurface);
        }

        editorSurface.ResizeContinuousFitToContentLabelContents();
        this.SelectedDualEntity.AddEntity(entity);

        return (ShapeBase)shape;
    }

    /// <summary>
    /// Runs inside one change block. When the selected cell was full, the removal is recorded for
    /// undo and the remaining Entity1 is refit to the whole cell bounds; otherwise the entity is
    /// detached with no undo item. The selected objects are deleted whether or not a cell is
    /// selected.
    /// </summary>
    public void RemoveEntityFromDualEntity(EntityBase entity, EditorSurface editorSurface)
    {
        using (editorSurface.DeclareChangeBlock())
        {
            if (this.SelectedDualEntity != null)
            {
                if (!this.SelectedDualEntity.CanAddEntity && entity is EntityWithDynamicProperties entityWithDynamicProperties)
                {
                    this.SelectedDualEntity.RemoveEntity(entityWithDynamicProperties);
                    editorSurface.PushUndoItem(new DeleteFromDualEntityHistoryItem(this.SelectedDualEntity, entityWithDynamicProperties));
                    this.AdjustTwinEntity(this.SelectedDualEntity.Entity1, this.SelectedDualEntity.Bounds, editorSurface);
                }
                else
                {
                    this.SelectedDualEntity.RemoveEntity((EntityWithDynamicProperties)entity);
                }
            }

            editorSurface.DeleteSelectedObjects();
        }
    }

    /// <summary>
    /// Replaces the current selection frame with a solid frame at the given screen bounds; any
    /// failure is logged and does not reach the caller.
    /// </summary>
    private void CreateSelectionVisuals(Rect bounds, EditorSurface editorSurface)
    {
        try
        {
            editorSurface.CurrentSelectedLabel.RemoveSelectionFrame();

            var selectionVisual = new SelectedObjectVisual();
            selectionVisual.IsDashed = false;
            AbsoluteLayout.SetLayoutBounds(selectionVisual, bounds);
            ((AbsoluteLayout)editorSurface.CurrentSelectedLabel.Content).Children.Add(selectionVisual);
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(this.GetType(), ex, "Error when creating selection visuals.");
        }
    }

    /// <summary>
    /// Rich text takes the new bounds directly; other entities are scaled uniformly by the smaller
    /// ratio. Example: old 0.5 wide by 1.0 high into new 1.0 by 0.5 gives width ratio 2.0 and
    /// height ratio 0.5, so the entity scales by 0.5 to 0.25 by 0.5. Resize and bounds updates are
    /// both pushed for undo, and groups are then centered.
    /// </summary>
    private void AdjustTwinEntity(EntityWithDynamicProperties twinEntity, RectangleF twinEntityNewBounds, EditorSurface editorSurface)
    {
        var twinEntityOldBounds = twinEntity.GetBounds();
        var currentLabel = editorSurface.CurrentSelectedLabel;

        // Assume that entities are the same proportions with "Square" sizing. For example a box of 0.5w 1.0h will fit inside a
        // calculatedBounds of 1.0w 1.0h
        var heightRatio = twinEntityNewBounds.Height / twinEntityOldBounds.Height;
        var widthRatio = twinEntityNewBounds.Width / twinEntityOldBounds.Width;

        // For the true ratio choose the smaller of the two ratios. This maintains aspect ratio
        var adjustedRatio = Math.Min(heightRatio, widthRatio);

        //Used for Undo Operation
        SizeF oldDimensions = new((float)twinEntity.Width, (float)twinEntity.Height);
        // Size and position are captured before resizing so the undo item can restore them.
        PointF oldPosition = twinEntity.Position;

        // Position and size the entity to the available area
        if (twinEntity is RichTextEntity)
        {
            twinEntity.SetBounds(twinEntityNewBounds);
        }
        else
        {
            twinEntity.Resize(adjustedRatio, adjustedRatio);
        }

        //For Undo to Resize Operation
        var newWidth = (float)twinEntity.Width;
        var newHeight = (float)twinEntity.Height;
        SizeF newDimensions = new SizeF(newWidth, newHeight);
        // A single history item records the old and new size and position together.
        editorSurface.PushUndoItem(new ResizeSelectionHistoryItem(new[]
        { new ResizedEntity(twinEntity, oldDimensions, newDimensions, oldPosition, twinEntity.Position) }));

        // The stored bound properties use screen dots taken from the new bounds, not the resized
        // entity's actual size.
        Rect shapeBounds = twinEntityNewBounds.InchesToScreenDots(true).ToMauiRectangle();
        editorSurface.PushUndoItem(new UpdateBoundsHistoryItem(twinEntity, shapeBounds));
        twinEntity.SetProperty("TopBounds", shapeBounds.Top);
        twinEntity.SetProperty("LeftBounds", shapeBounds.Left);
        twinEntity.SetProperty("RightBounds", shapeBounds.Right);
        twinEntity.SetProperty("BottomBounds", shapeBounds.Bottom);

        // Only groups are recentered after scaling; rich text already fills its bounds.
        if (twinEntity is GroupEntity)
        {
            var shapeBase = currentLabel.GetShapeFromEntity(twinEntity);
            currentLabel.CenterShape(shapeBase, CenterObject.Horizontal);
            currentLabel.CenterShape(shapeBase, CenterObject.Vertical);
        }
    }

    /// <summary>
    /// Same fitting as AdjustTwinEntity but with no undo items and no centering, for building
    /// cells. The target bounds are deflated first, and the deflated bounds feed both the ratio and
    /// the stored properties.
    /// </summary>
    protected void UpdateEntity(EntityWithDynamicProperties twinEntity, RectangleF twinEntityNewBounds, Label label)
    {
        var twinEntityOldBounds = twinEntity.GetBounds();

        twinEntityNewBounds = twinEntityNewBounds.DeflateEntityBounds();

        // Assume that entities are the same proportions with "Square" sizing. For example a box of 0.5w 1.0h will fit inside a
        // calculatedBounds of 1.0w 1.0h
        var heightRatio = twinEntityNewBounds.Height / twinEntityOldBounds.Height;
        var widthRatio = twinEntityNewBounds.Width / twinEntityOldBounds.Width;

        // For the true ratio choose the smaller of the two ratios. This maintains aspect ratio
        var adjustedRatio = Math.Min(heightRatio, widthRatio);

        Rect shapeBounds = twinEntityNewBounds.InchesToScreenDots(true).ToMauiRectangle();
        twinEntity.SetProperty("TopBounds", shapeBounds.Top);
        twinEntity.SetProperty("LeftBounds", shapeBounds.Left);
        twinEntity.SetProperty("RightBounds", shapeBounds.Right);
        twinEntity.SetProperty("BottomBounds", shapeBounds.Bottom);

        // Position and size the entity to the available area
        if (twinEntity is RichTextEntity)
        {
            twinEntity.SetBounds(twinEntityNewBounds);
        }
        else
        {
            twinEntity.Resize(adjustedRatio, adjustedRatio);
        }
    }

    /// <summary>
    /// Attaches the entities for cell number count to dualEntity. Legacy files take the count-th
    /// rich text entity in document order; others take every entity whose cell index equals count.
    /// A single entity is marked as first and locked to the deflated cell bounds; two entities are
    /// added with the one marked as first going in first. With zero or more than two matches the
    /// cell stays empty, and it is always appended to the model.
    /// </summary>
    protected void SetDualEntitiesOfLabel(IEnumerable<EntityWithDynamicProperties> entities, int count, DualEntity dualEntity,
        IDualEntityModel model)
    {
        var entitiesList = new List<EntityWithDynamicProperties>();
        if (this.IsLegacyModelFile)
        {
            var entity = entities.OfType<RichTextEntity>().Cast<EntityWithDynamicProperties>().ToList()[count];
            entitiesList.Add(entity);
        }
        else
        {
            // Compares the stored double with the integer cell number for exact equality.
            entitiesList = entities.Where(e => e.ContainsDoublePropertyKey(TextEntityProperty)
                    && e.GetDoubleProperty(TextEntityProperty) == count)
                .ToList();
        }

        if (entitiesList.Count() == 1)
        {
            var singleEntity = entitiesList.First();
            singleEntity.SetProperty("DualEntityVerticalPositionProperty", 1);
            var mauiRect = dualEntity.Bounds.DeflateEntityBounds().InchesToScreenDots(true).ToMauiRectangle();
            singleEntity.SetProperty("IsBoundsLocked", true);
            singleEntity.SetProperty("TopBounds", mauiRect.Top);
            singleEntity.SetProperty("LeftBounds", mauiRect.Left);
            singleEntity.SetProperty("RightBounds", mauiRect.Right);
            singleEntity.SetProperty("BottomBounds", mauiRect.Bottom);
            dualEntity.AddEntity(singleEntity);
        }
        else if (entitiesList.Count() == 2)
        {
            var first = entitiesList.First();
            // An entity marked 1 is treated as the first slot; if neither matches, the later one
            // goes first.
            if (first.ContainsIntPropertyKey("DualEntityVerticalPositionProperty")
                && first.GetIntProperty("DualEntityVerticalPositionProperty") == 1)
            {
                dualEntity.AddEntity(first);
                dualEntity.AddEntity(entitiesList.Last());
            }
            else
            {
                dualEntity.AddEntity(entitiesList.Last());
                dualEntity.AddEntity(first);
            }
        }

        model.DualEntities.Add(dualEntity);
    }


    /// <summary>
    /// Returns one entity sequence per label for the first count labels of the first side, so list
    /// indexes match label numbers; labels with no entities get an empty list. Each sequence is a
    /// deferred OfType query over the label's entity collection. Enumerating here also configures
    /// separators and may set IsLegacyModelFile, so this must run before SetDualEntitiesOfLabel.
    /// </summary>
    protected List<IEnumerable<EntityWithDynamicProperties>> FindEntitiesOnSavedLabelDesign(double count, Design labelDesign)
    {
        var entitiesPerLabel = new List<IEnumerable<EntityWithDynamicProperties>>();
        for (int i = 0; i < count; i++)
        {
            var labelContent = labelDesign.FirstSide.LabelContents[i];
            if (labelContent is { } && labelContent.LabelEntities.Count > 0)
            {
                var entities = labelDesign.FirstSide.LabelContents[i]
                    .LabelEntities.OfType<EntityWithDynamicProperties>();

                //configure separator entities. Those entities are added here so that simple edit mode users can see entire label visuals.
                foreach (var entity in entities)
                {
                    // Polylines and rectangles on a saved design are treated as separators and
                    // locked.
                    if (entity is PolyPolyLineEntity or RectangleEntity)
                    {
                        ConfigureSeparatorEntity(entity);
                    }

                    // This is a legacy file (has no property for TextEntity).
                    if (entity is RichTextEntity richTextEntity &&
                        !richTextEntity.ContainsDoublePropertyKey(DualEntitySettingsBaseModel.TextEntityProperty))
                    {
                        this.IsLegacyModelFile = true;
                    }
                }

                entitiesPerLabel.Add(entities);
            }
            else
            {
                var entities = new List<EntityWithDynamicProperties>();
                entitiesPerLabel.Add(entities);
            }
        }

        return entitiesPerLabel;
    }

    /// <summary>
    /// Single-label form with no side effects; returns an empty sequence when the label has no
    /// content or no entities.
    /// </summary>
    protected IEnumerable<EntityWithDynamicProperties> FindEntitiesOnDesign(int labelNumber, Design labelDesign)
    {
        var entityWithDynamicProperties = Enumerable.Empty<EntityWithDynamicProperties>();
        var labelContent = labelDesign.FirstSide.LabelContents[labelNumber];
        if (labelContent is { } && labelContent.LabelEntities.Count > 0)
        {
            entityWithDynamicProperties = labelDesign.FirstSide.LabelContents[labelNumber]
                .LabelEntities.OfType<EntityWithDynamicProperties>();
        }

        return entityWithDynamicProperties;
    }

    /// <summary>
    /// Uses the width and X offset of the first printable zone, or the full part width with offset
    /// 0 when there are no zones; if zones exist, one must be printable or First throws. Y offset
    /// and height are always 0.
    /// </summary>
    protected LabelPosition GetLabelPosition(LabelPartInfo partInfo)
    {
        return new LabelPosition
        {
            width = partInfo.Zones.Any() ? partInfo.Zones.First(z => z.ZoneType == ZoneType.Printable).Width : partInfo.Width,
            offsetX = partInfo.Zones.Any() ? partInfo.Zones.First(z => z.ZoneType == ZoneType.Printable).OffsetX : 0,
            offsetY = 0,
            height = 0
        };
    }

    /// <summary>
    /// Returns one full-length line in a list, matching the shape of the dashed and tick helpers.
    /// </summary>
    protected static List<PolyPolyLineEntity> CreateSolidLine(double xOffset, double yOffset, double length, Region region, bool isVerticalOrientation)
    {
        var entities = new List<PolyPolyLineEntity>();
        var polyLineSepEntity = CreatePolyPolyLine(xOffset, yOffset, length, region, isVerticalOrientation);
        entities.Add(polyLineSepEntity);

        return entities;
    }

    /// <summary>
    /// Walks dashes of 0.066 with gaps of 0.033 from the offset up to length, which acts as an end
    /// coordinate. Example with offset 0 and length 0.25: dashes start at 0 and 0.099, then 0.198 +
    /// 0.066 overruns, so a final 0.052 dash fills from 0.198.
    /// </summary>
    protected static List<PolyPolyLineEntity> CreateDashedLines(double xOffset, double yOffset, double length, Region region, bool isVerticalOrientation)
    {
        var dashAmount = 0.066;
        var spaceAmount = 0.033;

        // When isVerticalOrientation is true the walk runs along X from xOffset, otherwise along Y
        // from yOffset.
        var position = isVerticalOrientation ? xOffset : yOffset;
        var entities = new List<PolyPolyLineEntity>();

        while (position + dashAmount < length)
        {
            PolyPolyLineEntity entity;
            if (isVerticalOrientation)
            {
                entity = CreatePolyPolyLine(position, yOffset, dashAmount, region, isVerticalBreakerOrientation: true);
            }
            else
            {
                entity = CreatePolyPolyLine(xOffset, position, dashAmount, region, isVerticalBreakerOrientation: false);
            }
            entities.Add(entity);
            position += dashAmount + spaceAmount;
        }

        // Adds a shorter final dash when a gap ends before length.
        if (position < length)
        {
            PolyPolyLineEntity entity;
            if (isVerticalOrientation)
            {
                entity = CreatePolyPolyLine(position, yOffset, length - position, region, isVerticalBreakerOrientation: true);
            }
            else
            {
                entity = CreatePolyPolyLine(xOffset, position, length - position, region, isVerticalBreakerOrientation: false);
            }
            entities.Add(entity);
        }

        return entities;
    }

    /// <summary>
    /// Draws two ticks, each a tenth of length: one at the offset and one ending at length. With
    /// length 2 the ticks are 0.2 long and the second starts at 1.8.
    /// </summary>
    protected static List<PolyPolyLineEntity> CreateTickLines(double xOffset, double yOffset, double length, Region region, bool isVerticalBreakerOrientation)
    {
        var tickLength = length * 0.1;

        var entities = new List<PolyPolyLineEntity>();
        var tick = CreatePolyPolyLine(xOffset, yOffset, tickLength, region, isVerticalBreakerOrientation);
        entities.Add(tick);

        if (isVerticalBreakerOrientation)
        {
            tick = CreatePolyPolyLine(length - tickLength, yOffset, tickLength, region, isVerticalBreakerOrientation: true);
        }
        else
        {
            tick = CreatePolyPolyLine(xOffset, length - tickLength, tickLength, region, isVerticalBreakerOrientation: false);
        }

        entities.Add(tick);

        return entities;
    }

    /// <summary>
    /// Builds a two-point polyline: when the flag is false it runs along Y from yOffset for length
    /// at x shifted by 0.005, and when true it runs along X at y shifted by 0.005. That shift is
    /// half of SeparatorLineThickness.
    /// </summary>
    protected static PolyPolyLineEntity CreatePolyPolyLine(double xOffset, double yOffset, double length, Region region, bool isVerticalBreakerOrientation)
    {
        List<PointF> pointList;
        if (!isVerticalBreakerOrientation)
        {
            pointList = new List<PointF>
            {
                new((float)(xOffset - .005), (float)yOffset),
                new((float)(xOffset - .005), (float)(yOffset + length))
            };
        }
        else
        {
            pointList = new List<PointF>
            {
                new((float)xOffset, (float)(yOffset - .005)),
                new((float)(xOffset + length), (float)(yOffset - .005)),
            };
        }

        var polyLine = MakeCoreEntities.CreatePolyLine(pointList);
        return MakeCoreEntities.CreatePolyPoly(region, new List<PolyLine> { polyLine });
    }

    /// <summary>
    /// Makes the separator a thin, fixed, unselectable and transparent entity tagged with the
    /// separator key; IsAppDefaultText is stored as the string "1".
    /// </summary>
    protected static void ConfigureSeparatorEntity(EntityWithDynamicProperties separatorEntity)
    {
        if (separatorEntity is ISupportPolyline supportPolyline)
        {
            supportPolyline.LineThickness = SeparatorLineThickness;
        }

        separatorEntity.CanResize = false;
        separatorEntity.CanMove = false;
        separatorEntity.CanSelect = false;
        separatorEntity.SetProperty(DualEntitySettingsBaseModel.SeparatorEntityProperty, true);
        separatorEntity.SetProperty("IsAppDefaultText", "1");
        separatorEntity.SetProperty("IsTransparentShapeProperty", true);
    }

    /// <summary>
    /// Vertical layouts get a strip at nextPosition spanning the printable width with widthPitch as
    /// its height; horizontal layouts get a column of widthPitch width. Both axes read
    /// labelPosition's width and X offset converted to inches, since GetLabelPosition leaves height
    /// and Y offset at 0.
    /// </summary>
    protected void SetDualEntityBounds(DualEntity dualEntity, bool isVertical,
        float widthPitch, double nextPosition, LabelPosition labelPosition)
    {
        var height = labelPosition.width.PartDimensionInInches();
        var offsetY = labelPosition.offsetX.PartDimensionInInches();
        var width = labelPosition.width.PartDimensionInInches();
        var offsetX = labelPosition.offsetX.PartDimensionInInches();
        if (isVertical)
        {
            dualEntity.SetBounds(new RectangleF((float)offsetX, (float)nextPosition, (float)width, widthPitch));
        }
        else
        {
            dualEntity.SetBounds(new RectangleF((float)nextPosition, (float)offsetY, widthPitch, (float)height));
        }
    }
}
