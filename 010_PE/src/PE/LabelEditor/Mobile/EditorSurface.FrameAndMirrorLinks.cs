/*
 * Manages the frame drawn around the label and pairs of mirror-linked entities on the editor
 * surface, and also declares several bindable properties. UpdateFrame finds or creates the first
 * template region and removes any existing frame while keeping its print and cut flags. It then
 * builds a rectangle or rounded-rectangle frame sized by CreateNewFrameRect, copies template items
 * onto the label contents, and pushes the frame to the back and onto the displayed label.
 * AddMirroredLinkedShape writes cross-referencing IDs, a side flag and a shared rotation into both
 * entities' dynamic properties. UpdateMirrorLinkedEntities later copies the selection's property
 * groups onto each linked entity and repositions it. Changes to mirror links can then resize
 * continuous labels through ResizeContinuousFitToContentLabelContents.
 */
using CommunityToolkit.Mvvm.Messaging;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Handles;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelProperties;
using PE.LabelProperties.PropertyHolders;
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using System.Drawing;
using System.Runtime.InteropServices;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Color = System.Drawing.Color;
using Region = CymeNia.UDF.Region;
using static PE.LabelEditor.Mobile.Shapes.ShapeBase;
using static PE.LabelEditor.Mobile.EditorControl;
using static CymeNia.UDF.MakeCoreEntities;
using static CymeNia.UDF.EntityFactory;
using System.Linq;
using static CymeNia.UDF.EntityBaseExtensions;

namespace PE.LabelEditor.Mobile
{
    public partial class EditorSurface : ContentView, IEditorSurface
    {
        /// <summary>
        /// Bindable draw mode, defaulting to Design.
        /// </summary>
        public static readonly BindableProperty DrawModeProperty =
            BindableProperty.Create(nameof(DrawMode), typeof(DrawMode), typeof(EditorSurface), DrawMode.Design);

        /// <summary>
        /// Changing the vertical spacing between label surfaces invalidates measure so layout is
        /// recomputed; the default is 5.0.
        /// </summary>
        public static readonly BindableProperty LabelSurfaceVerticalSpacingProperty =
            BindableProperty.Create(nameof(LabelSurfaceVerticalSpacing), typeof(double), typeof(EditorSurface), 5.0,
                propertyChanged: (bindable, oldvalue, newvalue) => ((EditorSurface)bindable).InvalidateMeasure());

        public static readonly BindableProperty DefaultTextProperty = BindableProperty.Create(
            nameof(DefaultTextProperty), typeof(string), typeof(EditorSurface), "Sample Text");

        public static readonly BindableProperty HandleColorProperty =
            BindableProperty.Create(nameof(HandleColor), typeof(Microsoft.Maui.Graphics.Color), typeof(EditorControl),
                Microsoft.Maui.Graphics.Color.FromArgb("#42A5F5"));

        public static readonly BindableProperty SecondaryHandleColorProperty =
            BindableProperty.Create(nameof(SecondaryHandleColor), typeof(Microsoft.Maui.Graphics.Color), typeof(EditorControl),
                Microsoft.Maui.Graphics.Colors.White);

        /// <summary>
        /// Hash lines over unprintable zones are off by default.
        /// </summary>
        public static readonly BindableProperty DrawHashLinesOnUnprintableZonesProperty =
            BindableProperty.Create(nameof(DrawHashLinesOnUnprintableZones), typeof(bool), typeof(EditorSurface), false);


        /// <summary>
        /// Resizes continuous labels to fit their content, or does nothing. It returns early unless
        /// both the surface allows auto-size resizing and the part can auto-update its repeat
        /// length, and it also skips portrait output. In line mode it resizes zone containers and
        /// label contents, limited to the given label number when one is passed; otherwise it
        /// resizes graphic-mode contents.
        /// </summary>
        public void ResizeContinuousFitToContentLabelContents(int? labelNumberToOperateOn = null)
        {
            if(!(AllowResizeLabelOnAutoSize && PartInfo.CanAutoUpdateRepeatLength())) return;
            if (PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
                return;

            if (IsLineMode)
                ResizeContinuousZoneContainersAndLabelContents(labelNumberToOperateOn);
            else
                ResizeContinuousGraphicModeLabelContents();
        }

        private void SelectionPropertiesInstance_ValidateChangingPropertiesEvent(object sender,
            AppValidateChangingPropertiesEventArgs e)
        {
        }

        /// <summary>
        /// An empty entities sequence also skips the push; updateValue is not read here.
        /// </summary>
        private void PushUndoItemsOnPropertyChanged(PropertiesChangedHistoryItem historyItem,
            IEnumerable<EntityBase> entities, bool updateValue = true)
        {
            // The history item covers all changed entities, so it is pushed once; a null item is skipped.
            if (historyItem is not null && entities.Any())
                PushUndoItem(historyItem);
        }

        /// <summary>
        /// Returns true when, in line mode, any rich-text entity's parent zone container needs more
        /// height than its rotated bounds in inches provide. Outside line mode it returns false
        /// without checking.
        /// </summary>
        private bool CheckForLinesNotOnLabelAfterPropertyChanged(List<EntityBase> entities)
        {
            if (!IsLineMode) return false;

            var hasHeightError = false;
            foreach (var entity in entities.OfType<RichTextEntity>())
            {
                var rootEntity = entity.ParentZoneContainer;

                // When the parent zone container is null, both values are null and the lifted
                // comparison is false, so that entity never raises the error.
                var maxHeightOfZone = rootEntity?.GetMaxHeight();
                var rotatedSizeOfZone = rootEntity?.RotatedBoundsInInches().Height;
                var zoneHeight = (double?)rotatedSizeOfZone;

                if (maxHeightOfZone > zoneHeight) hasHeightError = true;
            }

            return hasHeightError;
        }


        private void UpdateMirrorLinkedEntitiesFromSelectedShape()
        {
            // The selected entity is captured before Reload, and the reload still happens when
            // nothing is selected.
            var selectedEntity = SelectionPropertiesInstance.GetSelectedEntities().FirstOrDefault();
            SelectionPropertiesInstance.Reload();
            if (selectedEntity is null)
                return;

            // saveText is false, so linked rich-text entities keep whatever text the applied
            // property groups leave instead of their previous text.
            UpdateMirrorLinkedEntities(selectedEntity, false);
        }

        /// <summary>
        /// Pushes every property group of the current selection onto each entity mirror-linked to
        /// the given one, then moves the link to its mirrored point and mirrors its rotation.
        /// </summary>
        public void UpdateMirrorLinkedEntities(EntityBase entity, bool saveText = true)
        {
            List<IEntityProperties> entityProperties = new()
            {
                SelectionPropertiesInstance.LabelEntityProperties,
                SelectionPropertiesInstance.FontProperties,
                SelectionPropertiesInstance.BarcodeProperties,
                SelectionPropertiesInstance.RichTextProperties,
                SelectionPropertiesInstance.RectangleProperties,
                SelectionPropertiesInstance.LineProperties,
                SelectionPropertiesInstance.PEGraphicProperties,
                SelectionPropertiesInstance.StackedTextProperties,
                SelectionPropertiesInstance.PolyLineProperties
            };
            // The links come from the active region only; a non-EntityBase result is dropped by
            // OfType.
            List<EntityBase> links = ActiveRegion.GetAllMirrorLinkedEntities(entity).OfType<EntityBase>().ToList();
            foreach (var link in links)
            {
                // The link's own text is read before ApplyTo so it can be put back when saveText
                // is true; links that are not rich text give null here.
                var properties = (link as RichTextEntity)?.Value.Text;
                foreach (var entityProperty in entityProperties)
                {
                    entityProperty.ApplyTo(link);
                }

                // Position is taken from the selected label's linked-point mapping of the source
                // entity, not from the link's old position.
                link.Position = CurrentSelectedLabel.GetLinkedPoint(entity);
                link.SetMirroredRotation();

                if (link is RichTextEntity ent)
                {
                    if (saveText)
                    {
                        ent.Value.Text = properties;
                    }

                    // updates dynamic entities properties
                    UpdateRichtextEntityBasedOnAutofitProperties(ent);
                }
            }

            // Resizing and the design-changed message, sent with -1, happen only when at least one
            // link was updated.
            if (links.Any())
            {
                ResizeContinuousFitToContentLabelContents();
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
            }
        }

        /// <summary>
        /// Replaces the design's frame with a new one of the given type and thickness, or only
        /// removes it when frameType is null or not a frame type handled here.
        /// </summary>
        private void UpdateFrame(FrameTypes? frameType, double frameWidthInInches)
        {
            // nothing to do here if there is no part loaded
            if (PartInfo is null)
                return;

            // The frame lives in the first template region; when none exists, a new region is
            // created with empty label contents turned off.
            var region = LabelDesign.TemplateRegions.FirstOrDefault();

            if (region is null)
            {
                region = CreateNewRegion();
                region.OwnerDesign = LabelDesign;
                region.GenerateEmptyLabelContents = false; // dont generate the contents. We'll take care of that after we finish the template
                LabelDesign.TemplateRegions.Add(region);
            }

            // save off any current frame information that we may create new frame with
            var canPrint = true;
            // A new frame prints and does not cut by default; an existing frame's flags are
            // carried over before it is removed.
            var canCut = false;
            var existingFrameEntity = GetFrameEntity();
            if (existingFrameEntity is not null)
            {
                canPrint = existingFrameEntity.CanPrint;
                canCut = existingFrameEntity.CanCut;

                // remove it
                region.RemoveLabelEntity(existingFrameEntity);
            }

            // remove any references to the frame from any label
            RemoveSpecificEntities(LabelDesign,
                l => l.Name == FrameTypes.RectangleFrame.ToString() ||
                     l.Name == FrameTypes.RoundedRectangleFrame.ToString(), true);
            // Frame shapes already on the displayed label are removed too, so the old frame is not
            // left on screen.
            CurrentSelectedLabel?.RemoveFrameShapes();

            //create the frame
            EntityBase frameEntity = null;
            // Any value other than the two frame types leaves frameEntity null, so the method ends
            // with no frame but still ensures label contents exist.
            switch (frameType)
            {
                case FrameTypes.RectangleFrame:
                    frameEntity = CreateNewRectangleAndAddToRegion(region, frameWidthInInches);
                    break;
                case FrameTypes.RoundedRectangleFrame:
                    frameEntity = CreateNewRoundedRectangleAndAddToRegion(region, frameWidthInInches);
                    break;
            }

            //restore any special attributes for the new frame
            if (frameEntity is not null)
            {
                frameEntity.CanPrint = canPrint;
                frameEntity.CanCut = canCut;
            }

            // we have at least ONE label we need to show. Create one if one is not there (could happen on blank/new designs)
            for (var i = 0; i <= CurrentSelectedLabelNumber; i++)
            {
                // Ensures contents exist for labels 0 through CurrentSelectedLabelNumber; for
                // example, with label 2 selected and only label 0 present, labels 1 and 2 are
                // created.
                if (ActiveRegion.LabelContents.Any(lc => lc.LabelNumber == i) == false)
                    ActiveRegion.LabelContents.CreateLabelContent(i);
            }

            if (ActiveRegion.LabelContents.Count > 0)
            {
                // Copies template items, including the new frame, onto labels 0 through Count - 1
                // so every label carries the frame entity.
                LabelDesign.AddTemplateItemsToNewLabels(0, ActiveRegion.LabelContents.Count - 1, false);
                foreach (var label in ActiveRegion.LabelContents.ToList())
                {
                    var frameEntityOnLabel = label.LabelEntities.FirstOrDefault(f => f.IsFrame());
                    if (frameEntityOnLabel is not null)
                    {
                        // For a continuous label with an override length (in ten-thousandths), the
                        // frame width is recomputed. For example, 30000 gives 3.0 inches; a frame
                        // width of 0.02 inches gives padding 0.05 + 0.01 = 0.06, so the width
                        // becomes 3.0 - 0.12 = 2.88.
                        if (label.OverrideLabelLength != null && CanFitToContentForContinuous)
                        {
                            if (frameEntityOnLabel is RectangleEntity || frameEntityOnLabel is PolyPolyLineEntity)
                                frameEntityOnLabel.Width = label.OverrideLabelLength.Value / 10000.0 -
                                                           (0.05 + FrameWidth.PointsToDots().DotsToInches() / 2) * 2;
                        }

                        // Dropping the frame to the back keeps it under every other entity on that
                        // label.
                        label.DropEntityToBack(frameEntityOnLabel);
                    }
                }

                //current selected label might have a different frame than others do
                // need to add it separate from the for each loop above since nums not added yet
                var displayedLabelContent = ActiveRegion.LabelContents.FirstOrDefault(lc => lc.LabelNumber == CurrentSelectedLabelNumber);
                // The displayed label needs an on-screen shape for its frame entity, so one is
                // built, added without selecting and drawn.
                if (displayedLabelContent is not null)
                {
                    var frameEntityOnLabel = displayedLabelContent.LabelEntities.GetNonContainerEntities()
                        .FirstOrDefault(e => e.IsFrame());
                    if (frameEntityOnLabel is not null)
                    {
                        var shape = ShapeFactory.GetShape(frameEntityOnLabel.ShapeTypeId, frameEntityOnLabel, CurrentSelectedLabelNumber);
                        if (shape is not null)
                        {
                            CurrentSelectedLabel.AddShapeToLabel(shape, false);
                            shape.ShapeAddedToLabel();
                            shape.Draw(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every entity matching the predicate from every region, passing
        /// removeEmptyContents through. It then removes at most one remaining entity per region
        /// whose first content has a negative label number: the last such entity in the scan.
        /// </summary>
        private static void RemoveSpecificEntities(Design udfDesign, Func<EntityBase, bool> filterPredicate,
            bool removeEmptyContents)
        {
            foreach (var r in udfDesign.Regions)
            {
                var entities = r.LabelEntities.Where(filterPredicate).ToList();
                r.RemoveLabelEntites(entities, removeEmptyContents);
                EntityBase templateEntityToRemove = null;
                foreach (var entity in r.LabelEntities)
                {
                    var labelContent = entity.Contents.FirstOrDefault();
                    if (labelContent is not null && labelContent.LabelNumber < 0)
                    {
                        templateEntityToRemove = entity;
                    }
                }

                if (templateEntityToRemove is not null) r.RemoveLabelEntity(templateEntityToRemove);
            }
        }

        private EntityBase GetFrameEntity()
        {
            // Returns null when the design, its template regions or the first region is missing,
            // or when that region holds no frame entity.
            return LabelDesign?.TemplateRegions?.FirstOrDefault()?.LabelEntities.FirstOrDefault(l => l.IsFrame());
        }

        /// <summary>
        /// Builds a rectangle frame from the padded printable area; when default properties give a
        /// fore color, both fore and back color are set to it.
        /// </summary>
        private RectangleEntity CreateNewRectangleAndAddToRegion(Region r, double frameWidthInInches)
        {
            var newRect = CreateNewFrameRect(frameWidthInInches);

            var entity = CymeNia.UDF.MakeCoreEntities.CreateRectangle(r, newRect);
            var properties = GetDefaultProperties();
            if (properties?.LabelEntityProperties.ForeColor != null)
                entity.ForeColor = entity.BackColor = properties.LabelEntityProperties.ForeColor.Value;

            // Here the entity joins the region before thickness and frame flags are set, while the
            // rounded variant sets them first.
            entity.AddEntityToRegion(r);
            entity.LineThickness = frameWidthInInches;
            SetFrameEntityProperties(FrameTypes.RectangleFrame, entity);
            return entity;
        }

        /// <summary>
        /// Builds a rounded-rectangle frame as a poly-polyline fetched by a fixed type identifier
        /// and cast; its corner radius is 0.1 inch, both in the generated outline and in the stored
        /// property.
        /// </summary>
        private PolyPolyLineEntity CreateNewRoundedRectangleAndAddToRegion(Region r, double frameWidthInInches)
        {
            var newRect = CreateNewFrameRect(frameWidthInInches);

            var entity = (PolyPolyLineEntity)GetLabelObject(new Guid("3ED3AD31-8011-4D20-B127-51BC56A0BED3"));
            entity.Initialize();

            entity.ParentRegion = r;
            // default 0.1 since it's what was used in vwe5.
            entity.AddPolyLine(PolyLineHelper.MakeRoundedRectangle(newRect, 0.1));
            entity.SetProperty("RoundeRectangleCornderRadiusKey", 0.1);

            entity.LineThickness = frameWidthInInches;
            var properties = GetDefaultProperties();
            if (properties?.LabelEntityProperties.ForeColor != null)
                entity.ForeColor = entity.BackColor = properties.LabelEntityProperties.ForeColor.Value;
            SetFrameEntityProperties(FrameTypes.RoundedRectangleFrame, entity);
            entity.AddEntityToRegion(r);
            return entity;
        }

        /// <summary>
        /// Returns the frame rectangle in inches inside the printable area, inset on every side by
        /// padding: 0.05 inch plus half the stroke. For example, a 0.02 inch stroke gives 0.06.
        /// </summary>
        public RectangleF CreateNewFrameRect(double thicknessInInches)
        {
            var padding = 0.05 + thicknessInInches / 2;

            // get the printable zone on the label (based on whether padding is on) to determine the starting offset
            var lp = new LabelPosition
            {
                offsetX = 0,
                offsetY = 0,
                width = PartInfo.Width,
                height = PartInfo.LabelPagePrintableLength.PartDimensionInTenThousandths()
            };
            // AdjustLabelPosition changes lp in place, so the offsets and size below describe the
            // adjusted printable zone.
            PartInfo.AdjustLabelPosition(ref lp);

            double width;
            double height;

            if (PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
            {
                width = lp.width.PartDimensionInInches() - padding * 2;
                height = lp.height.PartDimensionInInches() - padding * 2;
                return new RectangleF((float)(padding + lp.offsetX.PartDimensionInInches()),
                    (float)(padding + lp.offsetY.PartDimensionInInches()), (float)width, (float)height);
            }
           
            // Landscape swaps axes: X comes from offsetY and the rectangle's width from the label
            // height. For example, a 2 by 4 inch zone with 0.06 padding yields a 3.88 wide by 1.88
            // tall rectangle.
            width = lp.width.PartDimensionInInches() - padding * 2;
            height = lp.height.PartDimensionInInches() - padding * 2;

            return new RectangleF((float)(padding + lp.offsetY.PartDimensionInInches()),
                (float)(padding + lp.offsetX.PartDimensionInInches()), (float)height, (float)width);
        }

        /// <summary>
        /// Frames are locked, unmovable, unselectable and at ZOrder 0. Their name is the frame
        /// type's enum name, which is what UpdateFrame's removal predicate matches.
        /// </summary>
        public void SetFrameEntityProperties(FrameTypes? frameType, EntityBase rectangleEntity)
        {
            rectangleEntity.CanMove = false;
            rectangleEntity.CanSelect = false;
            rectangleEntity.IsLocked = true;
            rectangleEntity.ZOrder = 0;
            rectangleEntity.Name = frameType.ToString();
        }

        /// <summary>
        /// Changes the specified entity's color to the one that is passed in. It returns the old color.
        /// </summary>
        private static Color ChangeEntityColor(EntityBase eb, Color colorToChangeTo,
            IEnumerable<Color> colorsToNotChange = null)
        {
            var oldColor = eb.ForeColor;
            // For rich text the first paragraph's font color decides whether to skip. When it is
            // protected, or the entity does not print, that font color is returned instead of
            // ForeColor.
            if (eb is RichTextEntity rte)
            {
                if (colorsToNotChange?.Contains(rte.Value.Paragraphs.First().Font.Color) == true || !rte.CanPrint)
                    return rte.Value.Paragraphs.First().Font.Color;

                rte.ForeColor = colorToChangeTo;
                rte.Value.Font.Color = colorToChangeTo;
            }
            else if (colorsToNotChange?.Contains(eb.ForeColor) == true || !eb.CanPrint)
            {
                return oldColor;
            }
            else
            {
                switch (eb)
                {
                    case BarcodeEntity be:
                        if (be.ForeColor != colorToChangeTo) be.ForeColor = colorToChangeTo;
                        be.Font.Color = colorToChangeTo;
                        break;
                    // Groups recurse into their children first, passing the same protected colors,
                    // then recolor themselves.
                    case GroupEntity ge:
                        // go through all of the entities in this group and change their colors (if needed) to new color
                        foreach (var entity in ge.EntityList) ChangeEntityColor(entity, colorToChangeTo, colorsToNotChange);

                        // change this groups color fore and back as well
                        if (ge.ForeColor != colorToChangeTo) ge.ForeColor = colorToChangeTo;
                        if (ge.BackColor != colorToChangeTo) ge.BackColor = colorToChangeTo;
                        break;
                    default:
                        if (eb.ForeColor != colorToChangeTo) eb.ForeColor = colorToChangeTo;
                        if (eb.BackColor != colorToChangeTo) eb.BackColor = colorToChangeTo;
                        break;
                }
            }

            // Returns ForeColor as it was before any change.
            return oldColor;
        }

        /// <summary>
        /// Links two shapes as mirrors when both entities carry dynamic properties; otherwise
        /// nothing happens. Each entity stores the other's ID, a side flag (1 for the mirror, 2 for
        /// the new one) and the shared rotation, but only the mirror's Rotation is set directly.
        /// </summary>
        private void AddMirroredLinkedShape(ShapeBase newShape, ShapeBase mirroredShape, Label currentLabel, double rotation = 0.0)
        {
            if (mirroredShape.LabelEntity is EntityWithDynamicProperties entWithPropertiesMirror &&
                newShape.LabelEntity is EntityWithDynamicProperties entWithPropertiesNew)
            {
                entWithPropertiesMirror.SetProperty("MirrorLinksToEntities", entWithPropertiesNew.ID.ToString());
                entWithPropertiesMirror.SetProperty("MirroredEntityFlagSide", 1);
                entWithPropertiesNew.SetProperty("MirrorLinksToEntities", entWithPropertiesMirror.ID.ToString());
                entWithPropertiesNew.SetProperty("MirroredEntityFlagSide", 2);
                entWithPropertiesMirror.SetProperty("RotationForLinkedEntity", rotation);
                entWithPropertiesNew.SetProperty("RotationForLinkedEntity", rotation);
                entWithPropertiesMirror.Rotation = rotation;

                var pointForNewEntity = currentLabel.GetLinkedPoint(entWithPropertiesNew);
                // The mirror shape is placed at the linked point for the new entity, converted to
                // screen dots, and given the new shape's current size.
                mirroredShape.SetShapeBounds(new Rect(pointForNewEntity.InchesToScreenDots(true).ToMauiPoint(), newShape.BoundsInScreenDots.Size.ToMauiSize()));
            }
        }

        private void UndoHistory_OnChanged(object sender, HistoryChangeArgs e)
        {
            // Re-raises undo history changes to subscribers, with the surface as sender.
            UndoHistoryChangedEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Immutable pairing of an entity with its label number, plus an optional zone ID and the
        /// line number of the last original text.
        /// </summary>
        private class EntityInfo
        {
            public EntityBase Entity { get; }
            public int LabelNumber { get; }
            public Guid? ZoneId { get; }
            public int? LineNumberOfLastOriginalText { get; }

            public EntityInfo(EntityBase entity, int labelNumber, Guid? zoneId = null, int? lineNumberOfLastOriginalText = null)
            {
                Entity = entity;
                LabelNumber = labelNumber;
                ZoneId = zoneId;
                LineNumberOfLastOriginalText = lineNumberOfLastOriginalText;
            }
        }
    }
}
