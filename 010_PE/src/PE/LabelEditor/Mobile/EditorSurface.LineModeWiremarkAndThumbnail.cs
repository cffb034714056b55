/*
 * Handles line-mode editing of stacked text zones, switching wiremark on and off, and a few
 * whole-design helpers on the editor surface. Selection state comes from SelectionManager and
 * CurrentSelectedLabel for the ActiveRegion. Methods that change zone lines call
 * RefreshLabelShapes and then find shapes again by entity ID through
 * GetShapeOnCurrentLabelByEntityId, instead of reusing shape references held from before.
 * MakeThumbnail draws label 0 into a fresh bitmap at 96 dpi and returns it as PNG bytes. The
 * static helpers work on a Design directly to swap the preprinted background image or recolour
 * objects.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Renderers;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Mobile.Utility_Classes;
using PE.LabelProperties;
using PE.Renderers;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using TextAlignment = Microsoft.Maui.TextAlignment;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using Region = CymeNia.UDF.Region;

namespace PE.LabelEditor.Mobile;

public partial class EditorSurface : ContentView, IEditorSurface
{
    /// <summary>
    /// Determines whether the selected entities consists of one or more entities that are linked by shared IDs
    /// </summary>
    public bool IsSelectedObjectLinked()
    {
        // Stays false unless the first selected entity has more than one related data-bound entity
        // and the surface is not in line mode.
        bool returnValue = false;

        // Only the first selected entity is used to find related entities; an empty selection
        // counts as not linked.
        var selectedEntites = SelectionManager.GetSelectedEntities(ActiveRegion).ToList();
        if (selectedEntites.Count == 0)
            return false;

        // Related entities are searched across the active region's entities, grouped by label
        // number.
        var relatedEntities = Region.GetAllRelatedDataBoundEntites(ActiveRegion.GetEntitiesByLabelNumber(), selectedEntites.First());

        if (relatedEntities.Length > 1)
        {
            if (IsLineMode)
            {
                // In line mode, if no rich text entity is selected, any relation of more than one
                // entity counts as linked.
                var richTextEntity = selectedEntites.OfType<RichTextEntity>().FirstOrDefault();
                if (richTextEntity == null)
                    return true;

                var otherRelatedEntities = relatedEntities.Except([richTextEntity]);
                // Takes the selected line out of the related set and compares the rest, in order,
                // with its zone's wiremark-linked entities. If they match exactly, the only links
                // are wiremark copies, so the result is false. Example: related [A, A1, A2], where
                // A1 and A2 are A's wiremark lines: the remainder [A1, A2] equals the wiremark
                // list, so the method returns false.
                return !otherRelatedEntities.SequenceEqual(richTextEntity.ParentZoneContainer.GetWiremarkedLinkedEntities(richTextEntity));
            }
            else
            {
                returnValue = true;
            }
        }

        return returnValue;
    }


    public bool AreSelectedObjectsMirrorLinkedToOtherObjects()
    {
        // True if any selected entity carries a mirror-link key; an empty selection gives false.
        return SelectionManager.GetSelectedEntities(ActiveRegion).Any(e => e.HasMirrorLinkedEntitiesKey());
    }

    public void ToggleWireMarkMode(IEnumerable<ZoneContainerEntity> allZoneContainerEntities)
    {
        using (DeclareChangeBlock())
        {
            // Distinct drops repeated instances. The parameterless overload can add the same zone
            // once per bound line, and without Distinct a repeated zone would be switched on and
            // then off again.
            foreach (ZoneContainerEntity zoneContainer in allZoneContainerEntities.Distinct())
            {
                // The undo item records the zone's label numbers and the state being switched to
                // (the negation of the current one). It is pushed before the toggle, while
                // IsWiremarked still holds the old value.
                PushUndoItem(new ToggleWiremarkForZoneHistoryItem(zoneContainer.Contents.Select(lc => lc.LabelNumber), 0, !zoneContainer.IsWiremarked));

                if (zoneContainer.IsWiremarked)
                    zoneContainer.StopWireMark();
                else
                    zoneContainer.StartWireMark();
            }
        }
    }

    public void ToggleWireMarkMode()
    {
        // Takes a snapshot of the selected shapes from every label before the refresh and deselect
        // below, so the same entities can be selected again afterwards.
        List<IShape> selectedShapes = CurrentSelectedLabelSurface.Labels.SelectMany(l => l.SelectionGroup.Shapes).ToList();


        // Get the parent zones
        var allZoneContainerEntities = new List<ZoneContainerEntity>();
        foreach (IShape shape in selectedShapes)
        {
            if (shape is StackedTextShape)
            {
                // A stacked text shape's entity is the zone container itself.
                var parentZone = shape.LabelEntity as ZoneContainerEntity;
                if (parentZone != null)
                    allZoneContainerEntities.Add(parentZone);
            }

            if (shape is RichTextShape richTextShape)
            {
                RichTextEntity richTextEntity = (RichTextEntity)richTextShape.LabelEntity;
                // A line bound to a data scheme pulls in the parent zones of every rich text line
                // bound to the same scheme, skipping wiremark-generated lines, so all zones that
                // share that data toggle together. An unbound line (empty Guid) adds no zone.
                if (richTextEntity.DataSchemeId != Guid.Empty)
                {
                    var entitiesBoundToData = ActiveRegion.GetDataAllBoundEntites(richTextEntity.DataSchemeId).Where(x => x is RichTextEntity boundRichText && !boundRichText.IsWiremarkGenerated()).OfType<RichTextEntity>();
                    foreach (var richTextEntityBoundToData in entitiesBoundToData)
                    {
                        if (richTextEntityBoundToData.ParentZoneContainer != null)
                            allZoneContainerEntities.Add(richTextEntityBoundToData.ParentZoneContainer);
                    }
                }
            }
        }

        ToggleWireMarkMode(allZoneContainerEntities);

        // Refresh, deselect, then select again by ID, because the toggle can add or remove line
        // shapes.
        CurrentSelectedLabel.RefreshLabelShapes();

        DeselectAllLabelSurfaces();

        foreach (var currentSelectedShape in selectedShapes)
        {
            var shapeToSelect = GetShapeOnCurrentLabelByEntityId(currentSelectedShape.LabelEntity.ID);
            // Entities with no shape after the refresh give null and are skipped; shapes that are
            // already selected are not selected a second time.
            if (shapeToSelect != null && !shapeToSelect.IsSelected)
            {
                SelectionManager.SelectLabelEntity(shapeToSelect.LabelEntity, shapeToSelect.OwnerLabelNumber, ActiveRegion);
                CurrentSelectedLabel.SelectShape((ShapeBase)shapeToSelect);
            }
        }

        WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
    }

    /// <summary>
    /// A labelNumber of -1 means every label; any other value handles only the first label content
    /// with that number and then stops. IsWiremarked is set directly, with no undo item and no
    /// StartWireMark call, and the last-original-line marker goes back to 0.
    /// </summary>
    public void SetInitialLabelWiremarkModeOn(int labelNumber = -1)
    {
        var entitiesList = new Dictionary<int, List<ZoneContainerEntity>>();

        foreach (LabelContent regionLabelContent in ActiveRegion.LabelContents)
        {
            if (regionLabelContent.LabelNumber == labelNumber || labelNumber == -1)
            {
                entitiesList.Add(regionLabelContent.LabelNumber, regionLabelContent.LabelEntities.OfType<ZoneContainerEntity>().ToList());
                if (labelNumber != -1)
                    break;
            }
        }

        foreach (var labelList in entitiesList)
        {
            foreach (var entity in labelList.Value)
            {
                entity.IsWiremarked = true;
                entity.LineNumberOfLastOriginalText = 0;
            }
        }

        CurrentSelectedLabel.RefreshLabelShapes();
    }

    /// <summary>
    /// Syncs all richtext alignment values when this control is used in lineMode. 
    /// </summary>
    public void SyncAllEntitiesAlignmentInLineMode(RichTextEntity richTextEntity)
    {
        if (richTextEntity != null)
        {
            if (IsLineMode)
            {
                // For every zone that holds an entity with the given line's ID, each line in that
                // zone takes the given line's vertical alignment; other zones stay unchanged.
                // Nothing happens outside line mode or for null.
                foreach (ZoneContainerEntity regionEntity in ActiveRegion.LabelEntities)
                {
                    var matchingText = regionEntity.LabelEntities.FirstOrDefault(e => e.ID == richTextEntity.ID) as RichTextEntity;
                    if (matchingText != null)
                    {
                        foreach (RichTextEntity currentEntity in regionEntity.LabelEntities)
                        {
                            currentEntity.VerticalTextAlignment = richTextEntity.VerticalTextAlignment;
                        }
                    }
                }
            }
        }
    }

    public IShape GetCurrentlySelectedShape()
    {
        IShape shape = null;
        // Returns the first shape of the selection group, or null when there is no label, no group
        // or no selected shape.
        if (CurrentSelectedLabel?.SelectionGroup != null)
        {
            if (CurrentSelectedLabel.SelectionGroup.Shapes.Count > 0)
            {
                shape = CurrentSelectedLabel.SelectionGroup.Shapes[0];
            }
        }

        return shape;
    }

    public void NotifyShapesOfPropertyChange(IEnumerable<EntityBase> labelEntities)
    {
        List<IShape> shapesToRefresh = new List<IShape>();
        foreach (EntityBase labelEntity in labelEntities)
        {
            var shape = GetShapeOnCurrentLabelByEntityId(labelEntity.ID);
            // An entity with no shape on the current label gives null; that null is stored once
            // and then filtered out by OfType, so only real shapes are notified, each once.
            if (!shapesToRefresh.Contains(shape))
                shapesToRefresh.Add(shape);
        }

        foreach (ShapeBase shape in shapesToRefresh.OfType<ShapeBase>())
        {
            shape.OnLabelEntityPropertyChanged(null);
        }
    }

    public byte[] MakeThumbnail(double thumbnailWidth, double thumbnailHeight, bool swapHeightWidth = false,
        bool updateDesignThumbnail = true)
    {
        // A separate surface view is built for the design so that drawing does not touch the live
        // editor's shapes; the label for the active region is taken from it.
        LabelSurfaceView lView = new LabelSurfaceView(LabelDesign, 0, this, IsPrintPreview);

        Label label = lView.MainSurface?.Labels?.FirstOrDefault(l => l.Region == ActiveRegion);


        IDrawingContextFactory factory = DI.Container.GetInstance<IDrawingContextFactory>();

        using (var target = factory.CreateRenderTargetBitmap(thumbnailWidth, thumbnailHeight, 96, 96))
        using (var dc = factory.CreateDrawingContext(target))
        {
            // The label extent is measured crosswise: iWidth comes from the part height and
            // iHeight from the part width. When label 0 has an override length, it replaces
            // iWidth.
            double iWidth = PartInfo.Height.PartDimensionInInches().InchesToScreenDots(true);
            double iHeight = PartInfo.Width.PartDimensionInInches().InchesToScreenDots(true);

            LabelContent lc = ActiveRegion.LabelContents.Find(0);
            // Without label content 0 there is nothing to draw, and null is returned before any
            // thumbnail is stored.
            if (lc == null)
                return null;

            if(lc.OverrideLabelLength != null) 
                iWidth = lc.OverrideLabelLength.Value.PartDimensionInInches().InchesToScreenDots(true);

            if (swapHeightWidth)
            {
                var tmp = iWidth;
                iWidth = iHeight;
                iHeight = tmp;
            }

            // The requested size is in 96-per-inch units. It is turned into inches and then into
            // screen dots, so it uses the same units as iWidth and iHeight.
            double thumbnailWidthInPixels = (thumbnailWidth / 96.0).InchesToScreenDots(true);
            double thumbnailHeightInPixels = (thumbnailHeight / 96.0).InchesToScreenDots(true);

            // Fits the label inside the thumbnail with one uniform scale. Example: thumbnail 200
            // by 100 dots, iHeight 400, iWidth 300: the scale is first 200/400 = 0.5, then 300 ×
            // 0.5 = 150 exceeds 100, so the scale becomes 100/300 ≈ 0.333.
            double rescaleFactor = thumbnailWidthInPixels / iHeight;
            if (iWidth * rescaleFactor > thumbnailHeightInPixels)
                rescaleFactor = thumbnailHeightInPixels / iWidth;


            // The scale covers both the label frame and every entity drawn below; the Pop after
            // the loop removes it.
            dc.PushTransform(new ScaleTransform(rescaleFactor, rescaleFactor, 0, 0));


            var renderer = new LabelRenderer();
            renderer.Render(dc, label, DrawMode.Preview, iWidth, iHeight);

            // Descending order on a bool puts preprinted graphics first, so they are drawn beneath
            // everything else; the remaining entities follow in ascending ZOrder.
            foreach (EntityBase entityBase in lc.LabelEntities.OrderByDescending(e => e.IsPreprintedGraphic()).ThenBy(e => e.ZOrder))
            {
                var labelEntityRenderer = RendererFactory.GetRenderer(entityBase.TypeId);
                IRenderOverrides renderOverride = new RenderOverride();

                // Rich text and zone entities are drawn without hint text and on a transparent
                // background. Zones also keep their own fore colour, and their text is forced to
                // opaque black.
                switch (entityBase)
                {
                    case RichTextEntity:
                        renderOverride.DrawHintText = false;
                        renderOverride.DrawTransparentBackground = true;
                        break;

                    case ZoneContainerEntity x:
                        renderOverride.DrawHintText = false;
                        renderOverride.DrawTransparentBackground = true;
                        renderOverride.OverrideForeColor = x.ForeColor;
                        renderOverride.OverrideRichTextColor = System.Drawing.Color.FromArgb(255, 0, 0, 0);
                        break;
                }

                renderOverride.OverrideShowLinemodeLines = true;
                // Every entity is drawn with line-mode lines shown; entity types with no renderer
                // are skipped through the null-conditional call.
                labelEntityRenderer?.Render(dc, entityBase, DrawMode.Print, renderOverride);
            }

            dc.Pop();
            dc.PrintingRenderingCompleted();
            using var bitmapImage = DI.Container.GetInstance<IBitmapImage>();
            bitmapImage.InitializeFromImage(((RasterizedRenderTargetBitmap)target).NativeBitmap);
            
            // When requested, the design's stored thumbnail stream is disposed and replaced with
            // the new PNG.
            if (updateDesignThumbnail)
            {
                LabelDesign.ThumbnailView?.Dispose();
                LabelDesign.ThumbnailView = new MemoryStream(bitmapImage.ImageAsPng);
            }
            
            return bitmapImage.ImageAsPng;
        }
    }

    public RichTextEntity SelectNextLineInLineMode()
    {
        RichTextEntity line = null;

        if (GetCurrentlySelectedShape() is RichTextShape richTextShape)
        {
            RichTextEntity selectedEntity = (RichTextEntity)richTextShape.LabelEntity;
            ZoneContainerEntity zone = richTextShape.GetParentStackedTextShape().GetZoneContainer();
            
            // If any line in the zone is a placeholder or has a pick list, only placeholder lines
            // can be chosen and no new line is ever added.
            var entityHasPlaceholders = zone.LabelEntities
                .Any(e => e.IsPlaceholderOrHasPickList());
            
            bool foundTextShape = false;

            // The search starts after the selected line and indexes LabelEntities by position, so
            // it relies on a line's LineNumber matching its index in the zone.
            for (int i = selectedEntity.LineNumber + 1; i < zone.LabelEntities.Count; i++)
            {
                var shape = (ShapeBase)GetShapeOnCurrentLabelByEntityId(zone.LabelEntities[i].ID);

                if ((!entityHasPlaceholders || shape.LabelEntity.IsPlaceholder()) &&
                    (!zone.IsWiremarked || ((RichTextEntity)shape.LabelEntity).LineNumber <= zone.LineNumberOfLastOriginalText))
                {
                    CurrentSelectedLabel.SelectShape(shape);
                    var entity = (RichTextEntity)zone.LabelEntities[i];
                    line = entity;
                    foundTextShape = true; 
                    break;
                }
            }

            if (!foundTextShape)
            {
                if (!entityHasPlaceholders)
                {
                    if (zone.IsWiremarked)
                    {
                        // The append may return null, and then nothing new is selected and the
                        // method returns null.
                        var newLine = zone.AppendLineForWireMarkMode();
                        if (newLine != null)
                        {
                            CurrentSelectedLabel.RefreshLabelShapes();
                            CurrentSelectedLabel.SelectShape((ShapeBase)GetShapeOnCurrentLabelByEntityId(newLine.ID));
                            line = newLine;
                        }
                    }
                    else
                    {
                        // A new line is added only if it fits. After ArrangeTextItems, the new
                        // line is the zone's last entity.
                        if (zone.AddLineIfFits())
                        {
                            zone.ArrangeTextItems();

                            RichTextEntity entity = (RichTextEntity)zone.LabelEntities.Last();
                            CurrentSelectedLabel.RefreshLabelShapes();
                            CurrentSelectedLabel.SelectShape((ShapeBase)GetShapeOnCurrentLabelByEntityId(entity.ID));
                            line = entity;
                        }
                    }
                }
            }

            // Pans to whatever shape is now selected, which is the original shape if no other line
            // could be chosen.
            PanEntityUnderPreviewArea?.Invoke(this, GetCurrentlySelectedShape().LabelEntity);
        }

        return line;
    }

    public static bool UpdatePreprintedImage(Design labelDesign, string backgroundImage)
    {
        var templateRegion = labelDesign.TemplateRegions.FirstOrDefault();
        if (templateRegion == null)
            return false;

        // Only the first template region is searched for an existing background. The returned flag
        // tells whether it had one; the image is then also removed everywhere else in the design.
        var existingBackgroundEntity = templateRegion.LabelEntities.FirstOrDefault(l => l.IsPreprintedGraphic());
        bool previouslyHadBackgroundImage = existingBackgroundEntity != null;
        if (existingBackgroundEntity != null)
            templateRegion.RemoveLabelEntity(existingBackgroundEntity);

        RemoveSpecificEntities(labelDesign, e => e.IsPreprintedGraphic(), false);

        // A null or empty path just clears the background. With no template region, the method
        // changes nothing and returns false.
        if (!string.IsNullOrEmpty(backgroundImage))
            UdfObjectOperations.AddBackgroundImageToTemplate(templateRegion, backgroundImage);

        return previouslyHadBackgroundImage;
    }

    public void UpdateFrame(bool notifyIfDesignChanged = true)
    {
        // Frame width is held in points and converted to dots and then inches before the frame is
        // redrawn.
        UpdateFrame(Frame, FrameWidth.PointsToDots().DotsToInches());
    }

    public void ToggleBorderForEditableTemplateObjects(bool doTurnBordersOn, System.Drawing.Color? borderColor = null)
    {
        foreach (Region templateRegion in LabelDesign.TemplateRegions)
        {
            ToggleBorderForEditableTemplateObjects(templateRegion, doTurnBordersOn, borderColor);
        }

        foreach (Region region in LabelDesign.Regions)
        {
            ToggleBorderForEditableTemplateObjects(region, doTurnBordersOn, borderColor);
        }
    }

    public void ToggleBorderForEditableTemplateObjects(Region region, bool doTurnBordersOn, System.Drawing.Color? borderColor = null)
    {
        // Applies only to non-container entities that are not static and are placeholders or have
        // pick lists. Group children get the same border flag and colour. Turning borders off
        // leaves BorderColor unchanged.
        foreach (EntityBase entity in region.LabelEntities.GetNonContainerEntities().Where(e => !e.IsStatic() && e.IsPlaceholderOrHasPickList()))
        {
            entity.DrawBorder = doTurnBordersOn;

            if (entity is GroupEntity group)
            {
                foreach (var child in group.EntityList)
                {
                    child.DrawBorder = doTurnBordersOn;
                }
            }

            if (doTurnBordersOn)
            {
                // Uses the given colour, or the handle colour when none is given.
                entity.BorderColor = borderColor ?? HandleColor.ToCymeNiaColor();

                if (entity is GroupEntity childGroup)
                {
                    foreach (var childEntity in childGroup.EntityList)
                    {
                        childEntity.BorderColor = borderColor ?? HandleColor.ToCymeNiaColor();
                    }
                }
            }
        }
    }

    public bool IsLastLineInLineMode()
    {
        bool isLastLine = false;

        // Needs a selection whose first entity is a rich text line. The result is true only when
        // that line's zone holds exactly one line.
        var selectedEntity = SelectionManager.GetSelectedEntities(ActiveRegion).First();

        var richTextEntity = selectedEntity as RichTextEntity;
        var parentRegion = richTextEntity.ParentZoneContainer;

        if (parentRegion != null)
        {
            if (parentRegion.LabelEntities.Count == 1)
                isLastLine = true;
        }

        return isLastLine;
    }

    public string RemoveCurrentLineInLineMode()
    {
        var entityValue = string.Empty;

        var selectedEntity = SelectionManager.GetSelectedEntities(ActiveRegion).First();

        var entityToRemove = selectedEntity as RichTextEntity;

        if (GetCurrentlySelectedShape() is RichTextShape richTextShape)
        {
            StackedTextShape stackedTextShape = richTextShape.GetParentStackedTextShape();
            
            var zone = stackedTextShape.GetZoneContainer();
            
            if (zone != null)
            {
                zone.RemoveLine(entityToRemove.LineNumber);

                CurrentSelectedLabel.RefreshLabelShapes();

                if (entityToRemove.LineNumber != 0)
                {
                    CurrentSelectedLabel.SelectShape((ShapeBase)GetShapeOnCurrentLabelByEntityId(zone.LabelEntities[entityToRemove.LineNumber - 1].ID));
                    entityValue = ((RichTextEntity)zone.LabelEntities[entityToRemove.LineNumber - 1]).Value.Text;
                }
                else
                {
                    CurrentSelectedLabel.SelectShape((ShapeBase)GetShapeOnCurrentLabelByEntityId(zone.LabelEntities[0].ID));
                    entityValue = ((RichTextEntity)zone.LabelEntities[0]).Value.Text;
                }

                PanEntityUnderPreviewArea?.Invoke(this, GetCurrentlySelectedShape().LabelEntity);
            }
        }

        // Returns an empty string when the selected shape is not a rich text line or it has no
        // zone.
        return entityValue;
    }

    /// <summary>
    /// Loads the label heights from the label region.  The parent edtor must call this 
    /// prior to calling GetLabelHeight since there is no single way to load label heights.
    /// </summary>
    public void LoadLabelHeights()
    {
        // Heights are built only when label 0 has an override length; otherwise LabelHeights is
        // left as it was.
        if (ActiveRegion.LabelContents.Find(0)?.OverrideLabelLength != null)
        {
            // Create label heights
            LabelHeights = new List<double>();
            foreach (LabelContent labelContent in ActiveRegion.LabelContents)
            {
                double height = PartInfo.LabelPageLength.InchesToScreenDots(true);
                if (labelContent != null && labelContent.OverrideLabelLength.HasValue)
                {
                    // Override lengths are divided by 10000 to give inches. The unprintable top,
                    // multiplied by the leader/trailer area count, is added in the same units, and
                    // the total in screen dots gets 10 more dots.
                    height = (labelContent.OverrideLabelLength.Value / 10000d + (PartInfo.UnPrintableTop * GetLeaderTrailerAreas()) / 10000d).InchesToScreenDots(true) + 10;
                }

                LabelHeights.Add(height);
            }
        }
    }

    /// <summary>
    /// Get the height of the label requested.  Label Heights must be loaded prior to calling this 
    /// by calling LoadLabelHeights on the parent editor.
    /// </summary>
    public double GetLabelHeight(int labelNumber)
    {
        double value = 0;
        // Falls back to the surface height when there are no override lengths or no loaded
        // heights; a label number out of range gives 0.
        if (ActiveRegion.LabelContents.Find(0)?.OverrideLabelLength == null || LabelHeights == null)
        {
            value = LabelSurfaceSize.Height;
        }
        else if (labelNumber >= 0 && labelNumber < LabelHeights.Count)
        {
            value = LabelHeights[labelNumber];
        }

        return value;
    }
    
    public static void ChangeAllObjectsToColor(Design labelDesign, System.Drawing.Color colorToChangeTo, IEnumerable<System.Drawing.Color> colorsToNotChange = null, bool pushUndoItem = true)
    {
        // A null design is ignored.
        if (labelDesign == null)
            return;

        bool frameChanged = false;
        bool stopChangingFrameBorderColor = false;
        
        // change all colors in the label
        foreach (Region region in labelDesign.Regions)
        {
            foreach (var entity in region.LabelEntities)
            {
                // Frames are recognised by name. The first frame found with a transparent or
                // protected border colour stops recolouring of every later frame, and a recoloured
                // frame gets both border and fore colour.
                if (entity.Name == FrameTypes.RectangleFrame.ToString() || entity.Name == FrameTypes.RoundedRectangleFrame.ToString())
                {
                    if (stopChangingFrameBorderColor)
                        continue;

                    if (entity.BorderColor == System.Drawing.Color.Transparent || (colorsToNotChange != null && colorsToNotChange.Contains(entity.BorderColor)))
                    {
                        stopChangingFrameBorderColor = true;
                    }
                    else
                    {
                        entity.BorderColor = colorToChangeTo;
                        entity.ForeColor = colorToChangeTo;
                        frameChanged = true;
                    }
                }
                else if (entity is ZoneContainerEntity z)
                {
                    // A zone's lines are recoloured one by one rather than the zone entity itself.
                    foreach (var containerEntity in z.LabelEntities)
                    {
                        ChangeEntityColor(containerEntity, colorToChangeTo, colorsToNotChange);
                    }
                }
                else
                {
                    ChangeEntityColor(entity, colorToChangeTo, colorsToNotChange);
                }
            }
        }

        // if the frame changed, then also the template frame.
        if (frameChanged)
        {
            // When any frame changed, template frames get the new fore colour but keep their
            // border colour.
            foreach (Region region in labelDesign.TemplateRegions)
            {
                foreach (var entity in region.LabelEntities)
                {
                    if (entity.Name == FrameTypes.RectangleFrame.ToString() || entity.Name == FrameTypes.RoundedRectangleFrame.ToString())
                    {
                        entity.ForeColor = colorToChangeTo;
                    }
                }
            }
        }
    }
}
