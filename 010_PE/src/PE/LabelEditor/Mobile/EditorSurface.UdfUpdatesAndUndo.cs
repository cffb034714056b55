/*
 * Keeps the editor's on-screen labels in step with the label design data, and drives undo and redo
 * for the surface. Design changes flow through UpdateLabelsToUdf. It rebuilds the chosen labels
 * from the design, redraws every label and calls ResizeContinuousFitToContentLabelContents. It
 * then sends an EditorDesignChangedMessage that carries one label number, or -1 for the whole
 * design. Undo and Redo step the shared UndoHistory and then run that same refresh path, while
 * PushUndoItem keeps the undo stack within MaximumUndoCapacity. The continuous-label sizing
 * helpers measure content in inches and clamp it between printer minimum and maximum lengths. They
 * store the result on each LabelContent as ten-thousandths of an inch in OverrideLabelLength.
 */
using System.ComponentModel;
using System.Drawing;
using System.Text;
using CommunityToolkit.Mvvm.Messaging;
using PE.Fonts;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Mobile.Shapes.Interfaces;
using PE.LabelEditor.Mobile.Utility_Classes;
using PE.PrinterServices;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelEditor;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Databinding.CombinedFields;
using PE.UDF.Enumerations;
using CymeNia.UDF.Extensions;
using SharedCommonUtilities;
using Label = PE.LabelEditor.Mobile.Label;
using UdfRegion = CymeNia.UDF.Region;
using UdfPolyPolyLineEntity = CymeNia.UDF.PolyPolyLineEntity;
using LabelOutputOrientation = CymeNia.LabelPartsDB.LabelOutputOrientation;
using CymeNia.LabelPartsDB;
using PE.Renderers;
using PE.LabelProperties;
// ReSharper disable ExcessiveIndentation
// ReSharper disable LoopCanBeConvertedToQuery
#pragma warning disable 618
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Mobile;

public partial class EditorSurface : ContentView, IEditorSurface
{
    /// <summary>
    /// Searches the selected label's top-level shapes and, for containers, their direct children
    /// only, and returns the first shape whose entity ID matches, or null. Shapes nested deeper
    /// than one container level are not found.
    /// </summary>
    public IShape GetShapeOnCurrentLabelByEntityId(Guid entityId)
    {
        foreach(var shape in CurrentSelectedLabel.GetShapes())
        {
            if(shape.LabelEntity.ID == entityId)
            {
                return shape;
            }

            if(shape is IShapeContainer shapeContainer)
            {
                foreach(var child in shapeContainer.Shapes)
                    if(child.LabelEntity.ID == entityId) return child;
            }
        }

        return null;
    }

    #region EditorSurface Methods
    
    /// <summary>
    /// Passes reDrawAllShapes to every label on every LabelSurfaceView; RefreshView is the same
    /// walk with the flag forced to true.
    /// </summary>
    public void Draw(bool reDrawAllShapes = false)
    {
        foreach (var surfaceView in EditorSurfaceChildren.OfType<LabelSurfaceView>())
        {
            foreach (var label in surfaceView.MainSurface.Labels)
            {
                label.Draw(reDrawAllShapes);
            }
        }
    }

    public void FinishEditingLinesForSelectedVerticallyCenteredZoneContainer()
    {
        // Only the first side's label content for the current label number is examined; if none is
        // found the method ends without doing anything.
        LabelContent? labelContent = LabelDesign.FirstSide.LabelContents.Find(CurrentSelectedLabelNumber);
        if(labelContent == null) return;
        foreach(ZoneContainerEntity zoneContainerEntity in labelContent.LabelEntities.OfType<ZoneContainerEntity>())
        {
            // Only vertically centered zone containers are finalized; all others keep their lines
            // as they are.
            if(zoneContainerEntity.VerticalAlignment != PE.UDF.Enumerations.VerticalAlignment.Center) continue;

            // AddRemoveLinesToStackedText reports whether the container changed size. Only then
            // are its text items re-laid out and the selected label's shapes rebuilt, so unchanged
            // containers cause no rebuild.
            bool wasResized = zoneContainerEntity.AddRemoveLinesToStackedText(true, false, false);
            if(wasResized)
            {
                zoneContainerEntity.ArrangeTextItems();
                CurrentSelectedLabel?.RefreshLabelShapes();
            }
        }
    }

    /// <summary>
    /// Updates the labels to match the UDF. Does NOT explicitly decrement/increment <see cref="UndoHistoryState" />
    /// </summary>
    public void UpdateLabelsToUdf()
    {
        // The range int.MinValue to int.MaxValue makes the test below true for every surface
        // number, so every label is refreshed.
        UpdateLabelsToUdf(int.MinValue, int.MaxValue);
    }

    public void UpdateLabelsToUdf(int startLabel, int endLabel)
    {
        // Both bounds are inclusive: startLabel 2 and endLabel 4 refresh surfaces 2, 3 and 4.
        UpdateLabelsToUdf(labelNumber => labelNumber >= startLabel && labelNumber <= endLabel);
    }

    public void UpdateLabelsToUdf(Func<int, bool> containsLabelNumber)
    {
        // All labels of each matching surface are collected first, so the refresh runs inside a
        // single selection-watch block. If no surface matches, the list stays empty and the
        // message at the end still goes out with -1.
        List<Label> labelsToBeRefreshed = new();

        foreach(var surfaceView in EditorSurfaceChildren.OfType<LabelSurfaceView>())
        {
            // The predicate is tested against the surface's LabelSurfaceNumber, while the message
            // below uses the collected label's own LabelNumber.
            if(containsLabelNumber(surfaceView.MainSurface.LabelSurfaceNumber))
            {
                foreach(var label in surfaceView.MainSurface.Labels) labelsToBeRefreshed.Add(label);
            }
        }

        // The loop runs while the object returned by SelectionManager.WatchChanges is held, and
        // that object is disposed before the whole view is redrawn.
        using(IDisposable block = SelectionManager.WatchChanges())
        {
            foreach(Label labelToRefresh in labelsToBeRefreshed)
            {
                labelToRefresh.UpdateLabelAndShapesToMatchUDF();
                // Only the selected label also rebuilds its shapes after matching the design data.
                if(labelToRefresh == CurrentSelectedLabel) labelToRefresh.RefreshLabelShapes();
            }
        }

        // The redraw covers every label, not only the refreshed ones, and the resize call comes
        // after it.
        RefreshView();
        ResizeContinuousFitToContentLabelContents();

        // If we're just updating a single label then provide that labels number, otherwise give a -1 as the whole design should be updated instead.
        WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(labelsToBeRefreshed.Count == 1 ? labelsToBeRefreshed[0].LabelNumber : -1));
    }

    /// <summary>
    /// Copies the current values of template entities into the combined fields of each
    /// "CombineFields" data scheme. It then rewrites each bound entity's value as the concatenation
    /// of those fields and refreshes just the affected labels. Nothing happens when there is no
    /// design or the design has no template regions.
    /// </summary>
    public void UpdateCombinedFieldsForTemplates()
    {
        if (LabelDesign == null || LabelDesign.TemplateRegions.Count == 0)
            return;

        // A label number is appended once per change, so one label can appear many times; the
        // numbers are made distinct before the refresh.
        List<int> updatedLabelNumbers = new();

        foreach(var region in LabelDesign.Regions)
        {
            foreach(var labelContent in region.LabelContents)
            {
                EntityCollection entityCollection = labelContent.LabelEntities;

                foreach(var entity in entityCollection)
                {
                    if(entity is not IDataBoundEntity dataBoundEntity)
                    {
                        continue;
                    }

                    // Entities whose scheme is missing, uses another editor, or has no
                    // MultiSchemeAdapter are skipped.
                    UdfDataScheme dataScheme = LabelDesign.GetDataScheme(dataBoundEntity.DataSchemeId);
                    if(dataScheme == null || dataScheme.EditorId != "CombineFields")
                    {
                        continue;
                    }

                    if(dataScheme.DataAdapter is not MultiSchemeAdapter multiSchemeAdapter)
                    {
                        continue;
                    }

                    // Every entity of the same label content, the bound entity itself included, is
                    // matched to a combined field through its TemplateObjectId. Line-break fields
                    // are never matched here.
                    foreach(var eachEntity in entityCollection)
                    {
                        Guid entityId = eachEntity.TemplateObjectId;
                        SerializedCombinedField? combinedField =
                            multiSchemeAdapter.CombineFields.FirstOrDefault(x => x.LabelEntityId == entityId && x.Type != CombinedFieldObjectType.LineBreak);

                        if(combinedField != null)
                        {
                            // An entity that is neither rich text nor barcode leaves newValue
                            // empty, so its field falls back to the Description just like a blank
                            // text or barcode does.
                            string newValue = string.Empty;
                            if(eachEntity is RichTextEntity richTextEntity)
                                newValue = richTextEntity.Value.Text;
                            else if(eachEntity is BarcodeEntity barcodeEntity) newValue = barcodeEntity.Value;

                            // A blank or whitespace-only value stores the field's Description
                            // instead, so the combined result never carries an empty slot for a
                            // matched field.
                            if(string.IsNullOrWhiteSpace(newValue))
                            {
                                combinedField.Value = combinedField.Description;
                                updatedLabelNumbers.Add(labelContent.LabelNumber);
                            }
                            else
                            {
                                combinedField.Value = newValue;
                                updatedLabelNumbers.Add(labelContent.LabelNumber);
                            }
                        }
                    }

                    // Rich text and barcode bound entities receive all field values joined. Any
                    // other bound entity type keeps its value, although its fields were still
                    // updated above.
                    if(entity is RichTextEntity templateRichEntity)
                    {
                        templateRichEntity.Value.Text = ParseCombinedFields(multiSchemeAdapter.CombineFields);
                        updatedLabelNumbers.Add(labelContent.LabelNumber);
                    }
                    else if(entity is BarcodeEntity templateBarcodeEntity)
                    {
                        templateBarcodeEntity.Value = ParseCombinedFields(multiSchemeAdapter.CombineFields);
                        updatedLabelNumbers.Add(labelContent.LabelNumber);
                    }
                }
            }
        }

        if(updatedLabelNumbers.Any())
        {
            List<int> distinctLabelNumbers = updatedLabelNumbers.Distinct().ToList();
            // Refreshes only the collected labels: recorded numbers 3, 3 and 5 become [3, 5] and
            // match surfaces 3 and 5. The message that follows names the single label, or -1 when
            // there are several.
            UpdateLabelsToUdf(labelNumber => distinctLabelNumbers.Contains(labelNumber));
            WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(distinctLabelNumbers.Count == 1 ? distinctLabelNumbers.First() : -1));
        }
    }
    
    /// <summary>
    /// Invalidates all labels
    /// </summary>
    public void RefreshView()
    {
        // Forces every label on every LabelSurfaceView to redraw all of its shapes.
        foreach(var surfaceView in EditorSurfaceChildren.OfType<LabelSurfaceView>())
        {
            foreach(var label in surfaceView.MainSurface.Labels)
            {
                label.Draw(true);
            }
        }
    }

    /// <summary>
    /// Deselects each <see cref="LabelSurfaceView" />
    /// </summary>
    public void DeselectAllLabelSurfaces()
    {
        // In print preview nothing is deselected.
        if(IsPrintPreview) return;

        foreach(var surfaceView in EditorSurfaceChildren.OfType<LabelSurfaceView>())
        {
            surfaceView.MainSurface.DeselectLabelSurface();
        }
    }

    /// <summary>
    /// Returns the LabelSurface with the matching <see cref="LabelSurface.LabelSurfaceNumber" />
    /// </summary>
    /// <param name="labelNumber"></param>
    /// <returns></returns>
    public LabelSurface? GetLabelSurfaceFromLabelNumber(int labelNumber)
    {
        // Looks for a LabelSurface among the direct Children, not through
        // LabelSurfaceView.MainSurface as the other methods here do. It returns null when no
        // surface has that number.
        return Children.OfType<LabelSurface>().FirstOrDefault(ls => ls.LabelSurfaceNumber == labelNumber);
    }

    /// <summary>
    /// Creates a linked clone of <paramref name="originalShape" /> to the specified <paramref name="currentLabel" />.
    /// </summary>
    /// <param name="originalShape"></param>
    /// <param name="currentLabel"></param>
    /// <param name="rotation"></param>
    /// <returns></returns>
    public IShape CreateMirroredLinkedShape(ShapeBase originalShape,
        Label currentLabel,
        double rotation = 0d,
        bool applyDefaults = true)
    {
        // The entity is cloned and a new shape is built from the clone's type ID. The shape keeps
        // the original's owner label number even when it is added to another label.
        EntityBase cloneOfEntity = originalShape.LabelEntity.Clone();

        ShapeBase shape = (ShapeBase) ShapeFactory.GetShape(cloneOfEntity.TypeId, cloneOfEntity, originalShape.OwnerLabelNumber);

        // Linking happens before defaults are applied and before the shape joins the label.
        AddMirroredLinkedShape(originalShape, shape, currentLabel, rotation);

        if(applyDefaults)
        {
            // When applyDefaults is true, the default properties overwrite the properties copied
            // from the original; pass false to keep the original's appearance.
            GetDefaultProperties(null).Apply(shape.LabelEntity);
        }

        // The new shape is added to the label and selected, and the selection properties are
        // applied, so it ends up as the current selection.
        currentLabel.AddShapeToLabel(shape, true);
        currentLabel.SelectShape(shape);
        SelectionPropertiesInstance.ApplyChanges(false);

        return shape;
    }

    
    #endregion

    /// <summary>
    /// Change blocks are keyed by callerId, so a block begun with one object is ended, and checked
    /// by HasOpenChangeBlock, with that same object.
    /// </summary>
    public void BeginChange(object callerId)
    {
        UndoHistory.BeginChangeBlock(callerId);
    }

    public void EndChange(object callerId)
    {
        UndoHistory.EndChangeBlock(callerId);
    }

    public void ClearChanges()
    {
        UndoHistory.ClearChangeBlock();
    }

    public bool HasOpenChangeBlock(object callerId)
    {
        return UndoHistory.HasOpenChangeBlock(callerId);
    }

    public IDisposable DeclareChangeBlock()
    {
        // Returns an IDisposable ChangeBlock bound to this surface, for use in a using statement.
        return new ChangeBlock(this);
    }

    /// <summary>
    /// Pushes an item onto the undo stack, dropping the oldest items once the capacity is reached.
    /// </summary>
    public void PushUndoItem(IHistoryItem historyItem)
    {
        try
        {
            // History items that take an editor surface are given this one before they are stored.
            if(historyItem is IHistoryItemEx historyItemEx) historyItemEx.EditorSurface = this;

            // When the stack is full, the oldest entries are dropped. The temporary Stack reverses
            // the order Take yields, and pushing back reverses it again, so the
            // MaximumUndoCapacity - 1 kept items keep their relative order. With capacity 3 and
            // four items, two are kept and the push makes three.
            if(UndoHistory.UndoStack.Count >= MaximumUndoCapacity)
            {
                Stack<IHistoryItem> keptItems = new(UndoHistory.UndoStack.Take(MaximumUndoCapacity - 1));
                UndoHistory.UndoStack.Clear();
                foreach(IHistoryItem keptItem in keptItems)
                {
                    UndoHistory.UndoStack.Push(keptItem);
                }
            }

            UndoHistory.Push(historyItem);
        }
        catch(Exception exception)
        {
            // Failures are logged rather than thrown, so the item may be missing from the history
            // afterwards.
            ProxyLogger.Instance.Error(exception);
        }
    }

    public void Redo()
    {
        Redo(false);
    }

    public void Redo(bool deselectShapes)
    {
        try
        {
            // Deselecting is optional, so callers can keep the current selection across the step.
            if(deselectShapes)
            {
                DeselectAllLabelSurfaces();
            }

            List<IHistoryItem> redoneItems = new();
            // The labels are rebuilt, the view redrawn and the whole design announced as changed
            // with -1 only when UndoHistory.Redo returns true.
            if(UndoHistory.Redo(1, redoneItems))
            {
                UpdateLabelsToUdf();
                RefreshView();
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
            }
        }
        catch(Exception exception)
        {
            // Exceptions from the history or the refresh are logged and do not reach the caller.
            ProxyLogger.Instance.Error(exception);
        }
    }

    public bool CanRedo()
    {
        return UndoHistory.CanRedo();
    }

    public void Undo()
    {
        Undo(false);
    }

    /// <summary>
    /// Delegates straight to UndoHistory.Undo, without rebuilding labels, redrawing or sending a
    /// message, unlike Undo(bool).
    /// </summary>
    public void RemoveLastHistoryItem(bool isUndoSelection)
    {
        UndoHistory.Undo(isUndoSelection);
    }

    public void Undo(bool deselectShapes)
    {
        try
        {
            if(deselectShapes)
            {
                DeselectAllLabelSurfaces();
            }

            List<IHistoryItem> undoneItems = new();
            // Mirrors Redo: the refresh and the -1 message happen only when UndoHistory.Undo
            // returns true.
            if(UndoHistory.Undo(1, undoneItems, true))
            {
                UpdateLabelsToUdf();
                RefreshView();
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
            }
        }
        catch(Exception exception)
        {
            ProxyLogger.Instance.Error(exception);
        }
    }

    public bool CanUndo()
    {
        // Undo is also offered while the initialization change block is open, even if the undo
        // stack is empty.
        return UndoHistory.CanUndo() || UndoHistory.HasOpenChangeBlock(InitializationUndoHistoryBlockKey);
    }
    
    /// <summary>
    /// Removes all undo, redo and change history
    /// </summary>
    public void ClearUndoHistory()
    {
        UndoHistory.ClearUndoStack();
        UndoHistory.ClearRedoStack();
    }

    /// <summary>
    /// Gets the undo count.
    /// </summary>
    /// <returns></returns>
    public int GetUndoCount() => UndoHistory.UndoStack.Count;

    /// <summary>
    /// Joins every field's Value in order without separators, line-break fields included: values
    /// "Part", "-" and "7" give "Part-7".
    /// </summary>
    private static string ParseCombinedFields(SerializedCombinedFields combineFields)
    {
        var stringBuilder = new StringBuilder();
        foreach(var f in combineFields)
        {
            stringBuilder.Append(f.Value);
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Works only in line mode with fit-to-content enabled. The first pass clamps each zone
    /// container's width to the printer length range; the second turns each container's rotated
    /// width into its label's OverrideLabelLength. labelNumberToOperateOn limits the second pass to
    /// one label, but containers whose label content is not found are still processed.
    /// </summary>
    private void ResizeContinuousZoneContainersAndLabelContents(int? labelNumberToOperateOn = null)
    {
        if(!IsLineMode || !CanFitToContentForContinuous) return;
        double maxWidth;

        // default -- just to set default at first
        double maxWidthOfAllZoneContainers = 100;

        // UnPrintableTop + DontPrintTrailer calculation
        double extensionLengthToBeAdded = 0;
        // The unprintable top is counted once or twice, per GetLeaderTrailerAreas, and later taken
        // off the minimum: 0.25 in with the trailer printed gives 0.5 in.
        if(PartInfo.UnPrintableTop > 0)
        {
            extensionLengthToBeAdded = PartInfo.UnPrintableTop.PartDimensionInInches() * GetLeaderTrailerAreas();
        }

        foreach(var zoneContainer in ActiveRegion.LabelEntities.OfType<ZoneContainerEntity>())
        {
            // Landscape output measures along the container's width; any other orientation
            // measures along its height.
            if(PartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
                maxWidth = zoneContainer.GetMaxWidth();
            else
                maxWidth = zoneContainer.GetMaxHeight();

            double minLabelLength = EditorSurface.GetMinLabelLength(PartInfo.DefaultYNumber) - extensionLengthToBeAdded;
            // The maximum is the largest of all printer lengths, not just the current printer's.
            double maxLabelLength = LabelLengthsDb.PrinterLengths.Max(p => p.MaxLength);

            // With a minimum of 1.0 and a maximum of 20.0, a measured 0.6 becomes 1.0 and a
            // measured 25.0 becomes 20.0.
            if(maxWidth < minLabelLength) maxWidth = minLabelLength;
            if(maxWidth > maxLabelLength) maxWidth = maxLabelLength;

            zoneContainer.Width = maxWidth;

            if(maxWidthOfAllZoneContainers > maxWidth) maxWidthOfAllZoneContainers = maxWidth;
        }

        foreach(ZoneContainerEntity zoneContainer in ActiveRegion.LabelEntities.OfType<ZoneContainerEntity>())
        {
            // The owning label content is the one whose entities contain this container.
            LabelContent? labelContentForZoneContainer = ActiveRegion.LabelContents.FirstOrDefault(lc => lc.LabelEntities.Contains(zoneContainer));
            if(labelNumberToOperateOn != null && labelContentForZoneContainer != null &&
               labelContentForZoneContainer.LabelNumber != labelNumberToOperateOn)
                continue;

            RectangleF boundsInInches = zoneContainer.RotatedBoundsInInches();

            // Each rich text child is widened to the container's rotated width, or to its rendered
            // line-mode width if that is larger.
            foreach(RichTextEntity child in zoneContainer.LabelEntities.OfType<RichTextEntity>())
            {
                if (child.RenderedWidthInLinemode < boundsInInches.Width)
                    child.Width = boundsInInches.Width;
                else
                    child.Width = child.RenderedWidthInLinemode;
            }
            if(labelContentForZoneContainer != null)
            {
                // Stored in ten-thousandths of an inch and truncated: 3.14159 in becomes 31415.
                labelContentForZoneContainer.OverrideLabelLength = (int)(boundsInInches.Width * 10000f);

                // Only the selected label's on-screen size changes. The stored length is converted
                // back to inches and then to screen dots, with the page's printable width as the
                // other dimension.
                if(labelContentForZoneContainer.LabelNumber == CurrentSelectedLabelNumber)
                {
                    CurrentSelectedLabel?.UpdateLabelSize((labelContentForZoneContainer.OverrideLabelLength.Value / 10000.0d).InchesToScreenDots(), PartInfo.LabelPagePrintableWidth.InchesToScreenDots());
                }
            }
        }
    }

    public int GetLeaderTrailerAreas()
    {
        // Returns 1 only when DontPrintTrailer is present and true; a null PartInfo, a null flag
        // or false all give 2.
        return PartInfo != null && PartInfo.DontPrintTrailer != null && PartInfo.DontPrintTrailer.Value ? 1 : 2;
    }

    public static double GetMinLabelLength(
        string? yNumber,
        PrinterInformation? printerInfo = null)
    {
        // A null, empty or whitespace yNumber throws ArgumentNullException before any lookup
        // happens.
        if(string.IsNullOrWhiteSpace(yNumber))
            throw new ArgumentNullException(nameof(yNumber));

        double minLabelLength = 0;

        // The parts database is fetched from the DI container on first use and kept in the static
        // _partsDatabase for later calls.
        _partsDatabase ??= CymeNia.Common.DI.Container.GetInstance<PartsDatabase>();
        LabelPartInfo? partInfo = _partsDatabase.GetLabelPartByYNumber(yNumber, true);

        //For the M21 we set the min length to the M211 size since we can scale down as needed.
        if(partInfo != null && partInfo.Name.StartsWith("M21"))
        {
            minLabelLength = LabelLengthsDb.PrinterLengths.FirstOrDefault(p => p.Name == "M211")
                .MinLength;
        }
        else
        {
            // Without printerInfo, the minimum stays 0 and falls back below to the smallest
            // minimum of all entries. With a printer entry of 1.0 and a continuous part whose
            // printer data gives 1.5, the result is 1.5.
            if(printerInfo != null)
            {
                PrinterLengthInfo printerLength =
                    LabelLengthsDb.PrinterLengths.Find(p => p.Name == printerInfo.PrinterLengthInfoName);
                if (printerLength != null)
                {
                    minLabelLength = printerLength.MinLength;
                }

                //For Continuous we use the min length from the printer data
                if(partInfo?.IsContinuous == true && printerInfo.PrinterData.MinContinuousLength > 0)
                {
                    minLabelLength = Math.Max(minLabelLength, printerInfo.PrinterData.MinContinuousLength);
                }
            }

            //Default to the overall minimum if we couldn't get length information from the printer.
            if(minLabelLength == 0)
            {
                minLabelLength = LabelLengthsDb.PrinterLengths.Min(p => p.MinLength);
            }
        }

        return minLabelLength;
    }

    /// <summary>
    /// Without a printer, returns the largest maximum of all entries; otherwise returns the largest
    /// maximum among entries named by the printer's PrinterLengthInfoName.
    /// </summary>
    public static double GetMaxLabelLength(PrinterInformation? printerInfo = null)
    {
        if(printerInfo == null)
        {
            return LabelLengthsDb.PrinterLengths.Max(p => p.MaxLength);
        }

        return LabelLengthsDb.PrinterLengths.Where(p => p.Name == printerInfo.PrinterLengthInfoName).Select(p => p.MaxLength).Max();
    }

    /// <summary>
    /// Resizes the label surfaces for continuous labels(that fit content) that are in graphic mode
    /// </summary>
    private void
        ResizeContinuousGraphicModeLabelContents() //Fit to content goal to shrink wrap the label to the graphics and frame
    {
        try
        {
            // Runs only in graphic mode with fit-to-content enabled; the whole calculation is
            // wrapped so that failures are logged instead of thrown.
            if(IsLineMode || !CanFitToContentForContinuous) return;

            int maxWidthOfAllLabelContents = 0;
            double currentLabelWidthInScreenDots = 0;

            // default
            foreach(LabelContent labelContent in ActiveRegion.LabelContents)
            {
                // For each label content, this tracks the rightmost edge in inches of every entity
                // except the rectangle and rounded-rectangle frames.
                double farthestRightOfShapes = 0;

                List<EntityBase>? entities = labelContent.LabelEntities.ToList();

                foreach(EntityBase entityBase in entities)
                {
                    // Ignore the frame when calculating the width
                    if(entityBase is RectangleEntity rectangleFrame && rectangleFrame.Name.Equals(FrameTypes.RectangleFrame.ToString()))
                        continue;

                    if(entityBase is UdfPolyPolyLineEntity roundedRectangleFrame &&
                       roundedRectangleFrame.Name.Equals(FrameTypes.RoundedRectangleFrame.ToString()))
                        continue;

                    RectangleF entityBounds = new();

                    // check if it is a barcode and if so take the data from the barcode renderer.
                    var entityBarcode = entityBase as BarcodeEntity;
                    // Barcode bounds come from the renderer returned for that fixed identifier, in
                    // dots converted to inches. All other entities use their own bounds.
                    if(entityBarcode != null)
                    {
                        IRenderer entityBarcodeRenderer = RendererFactory.GetRenderer("9CA4BBBE-7CF5-441B-984D-BF378F122262");
                        entityBounds = entityBarcodeRenderer.CalculateBounds(entityBarcode).DotsToInches();
                    }
                    else
                    {
                        entityBounds = entityBase.GetBounds();

                        // A template entity carrying a saved bounds-box width is widened to that
                        // width when it is larger, before its bounds are rotated about their
                        // center.
                        if (entityBase.IsTemplate && entityBase is EntityWithDynamicProperties templateConvertableShape &&
                            templateConvertableShape.ContainsDoublePropertyKey("SAVED_BOUNDS_BOX_WIDTH"))
                        {
                            float width = (float)templateConvertableShape.GetDoubleProperty("SAVED_BOUNDS_BOX_WIDTH");
                            if (width > entityBounds.Width)
                            {
                                entityBounds.Width = width;
                            }
                        }

                        entityBounds = entityBounds.Rotate(entityBounds.GetCenter(), entityBase.Rotation);
                    }

                    // Each new maximum gets 1/96 inch added, and later edges are compared with
                    // that padded value: right edges of 2.0 and then 2.005 both leave about
                    // 2.0104.
                    if (entityBounds.Right > farthestRightOfShapes)
                        farthestRightOfShapes = entityBounds.Right + 1d / 96d;
                }

                // labelwidth calculation which has framewidth and padding left and right of frame from VA
                EntityBase frame = GetFrameEntity();

                // When the content already has a length, half of its slack beyond the frame width,
                // plus twice the frame line width converted from points, is added. A length of 4.0
                // in, a frame of 3.0 and a line width of 0 add 0.5.
                if (frame != null && labelContent.OverrideLabelLength.HasValue)
                {
                    farthestRightOfShapes += (labelContent.OverrideLabelLength.Value.PartDimensionInInches() - frame.Width + (FrameWidth / RenderInstructions.PointsPerInch) * 2) / 2;
                }

                double minLabelLength = EditorSurface.GetMinLabelLength(PartInfo.DefaultYNumber);
                double maxLabelLength = LabelLengthsDb.PrinterLengths.Max(p => p.MaxLength);
                // With a frame, the adjusted corner counts twice: it shrinks the maximum and grows
                // the required length.
                if(Frame != null)
                {
                    maxLabelLength -= FrameAdjustedCorner * 2;
                    farthestRightOfShapes += FrameAdjustedCorner * 2;
                }

                //For Continuous: Take the printer minimum length into consideration
                double printerMinLength =
                    (PartInfo.UnPrintableTop > 0) ? PartInfo.UnPrintableTop.PartDimensionInInches() : 0;
                // This is the same once-or-twice unprintable-top reduction of the minimum used in
                // line mode.
                int leadTrailAreaMultiplier = GetLeaderTrailerAreas();
                printerMinLength *= leadTrailAreaMultiplier;
                minLabelLength -= printerMinLength;

                if(farthestRightOfShapes < minLabelLength) farthestRightOfShapes = minLabelLength;
                if(farthestRightOfShapes > maxLabelLength) farthestRightOfShapes = maxLabelLength;

                // The clamped length is stored as truncated ten-thousandths of an inch, as in line
                // mode.
                labelContent.OverrideLabelLength = (int)(farthestRightOfShapes * 10000d);

                if(labelContent.OverrideLabelLength > maxWidthOfAllLabelContents)
                    maxWidthOfAllLabelContents = labelContent.OverrideLabelLength.Value;

                // If labelContent is the currently selected label then update the underlying label size to the new size.
                if (labelContent.LabelNumber == CurrentSelectedLabelNumber)
                {
                    // The selected label's width is remembered so its size can be set again after
                    // PartInfo.Height and the frame have changed.
                    currentLabelWidthInScreenDots = (labelContent.OverrideLabelLength.Value / 10000d).InchesToScreenDots();

                    CurrentSelectedLabel?.UpdateLabelSize((labelContent.OverrideLabelLength.Value / 10000d).InchesToScreenDots(),
                        PartInfo.LabelPagePrintableWidth.InchesToScreenDots());
                }
            }

            // PartInfo.Height takes the largest stored length across all contents, in the same
            // ten-thousandths units; with no label contents it becomes 0.
            PartInfo.Height = maxWidthOfAllLabelContents;

            // set FrameWidth
            if(Frame != null) UpdateFrame(Frame, FrameWidth.PointsToDots().DotsToInches());

            // updating current label details for width and height of label surface
            if(currentLabelWidthInScreenDots > 0)
                CurrentSelectedLabel?.UpdateLabelSize(currentLabelWidthInScreenDots,
                    PartInfo.LabelPagePrintableWidth.InchesToScreenDots());
        }
        catch(Exception exception)
        {
            ProxyLogger.Instance.Error(GetType(), exception, "An exception occurred in graphic mode autocalculate length", "ResizeContinuousGraphicModeLabelContents");
        }
    }
}
