using PE.LabelEditor.Mobile.Enums;
using System.Linq;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Mobile.Tools;
using PE.LabelEditor.Mobile.Utility_Classes;
using CymeNia.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Microsoft.Maui.Controls.Shapes;
using CommunityToolkit.Mvvm.Messaging;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Messages;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelEditor;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
#if ANDROID
using PE.LabelEditor.Mobile.Platforms.Android;
using Microsoft.Maui.Platform;
using View = Microsoft.Maui.Controls.VisualElement;
#elif IOS
using GARVARO.LabelEditor.Mobile.Platforms.iOS;
#endif
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using PointF = System.Drawing.PointF;

namespace PE.LabelEditor.Mobile
{
    public partial class EditorSurface
    {
        public void ShowInViewMode(ViewType mode)
        {
            if (CurrentDisplayType == DisplayType.Single)
            {
                // Update rotate
                if (mode == ViewType.Landscape)
                {
                    ((LabelSurfaceView)CurrentSelectedLabelSurface.Parent)?.RotateAroundCenter(270);
                }
                else
                {
                    ((LabelSurfaceView)CurrentSelectedLabelSurface.Parent)?.RotateAroundCenter(0);
                }
            }
        }

        public double GetLabelSurfacePosition(int labelNumber)
        {
            if (EditorSurfaceChildren.Count <= labelNumber)
            {
                return 0;
            }

            var height = Content.Height;

            // Get correct position
            return (height + LabelSurfaceVerticalSpacing) * labelNumber;
        }

        public ShapeBase CreateNewShapeAndAddToSelectedLabel(string labelEntityTypeId, RectangleF shapeBoundsInInches, string defaultText = null, bool centerObjectVertically = false, bool keepSpecifiedBoundsForText = false,
            bool createMirroredShape = false, bool rotateMirroredShape = false, bool removeAutoFit = false)
        {
            var label = CurrentSelectedLabel;
            if (label == null)
            {
                return null;
            }

            IShape mirroredShape = null;

            var tool = ToolFactory.GetTool(labelEntityTypeId);
            var normalShape = tool.CreateShapeFromRect(label, shapeBoundsInInches, defaultText);

            if (removeAutoFit &&
                normalShape.LabelEntity is RichTextEntity richTextEntity)
            {
                // Set AutoFit to false so that rendering the text doesn't reset the font size
                richTextEntity.AutoFit = false;
            }

            var shapeBoundsInInches2 = shapeBoundsInInches;

            if (Frame.HasValue)
            {
                shapeBoundsInInches2.Inflate((float) -FrameAdjustedCorner, (float) -FrameAdjustedCorner);
            }

            if (tool is FreeFormRichTextTool && keepSpecifiedBoundsForText)
            {
                normalShape.SetShapeBounds(shapeBoundsInInches2.InchesToScreenDots(true).ToMauiRectangle());
            }

            // Align the shape vertically with the first output zone
            foreach (var zone in label?.Zones.Where(z => z.Type == ZoneType.Printable) ?? Enumerable.Empty<ZoneItem>())
            {
                var newLocation = new PointF
                {
                    X = (float) zone.BoundsRectInInches.X,
                    Y = (float) zone.BoundsRectInInches.Y
                };

                if (centerObjectVertically)
                {
                    var normalShapeBounds = normalShape.LabelEntity.GetBounds();
                    var neededY = zone.BoundsRectInInches.Y + (zone.BoundsRectInInches.Height - normalShapeBounds.Height) / 2;

                    newLocation.Y = (float) neededY;
                }
                else
                {
                    // Ignore zone height
                    newLocation.Y = (float) shapeBoundsInInches2.Top;
                }

                normalShape.LabelEntity.Position = new PointF(normalShape.LabelEntity.Position.X, newLocation.Y);
                break;
            }

            label.AddShapeToLabel(normalShape);

            if (createMirroredShape)
            {
                var rotation = rotateMirroredShape ? 180 : 0;

                mirroredShape = tool.CreateShapeFromRect(label, shapeBoundsInInches, defaultText);

                // Signifies a linked shape
                AddMirroredLinkedShape((ShapeBase) normalShape, (ShapeBase) mirroredShape, label, rotation);

                // It may be the same surface or a different one
                label.AddShapeToLabel(mirroredShape);
            }

            using (DeclareChangeBlock())
            {
                PushUndoItem(
                    new CreateShapeHistoryItem(IsLineMode, normalShape.Region, normalShape.LabelEntity,
                        normalShape.OwnerLabelNumber, normalShape.Region.LabelContents.FindZoneIdByLabelEntity(normalShape.LabelEntity)));

                // Push mirrored item
                if (mirroredShape != null)
                {
                    PushUndoItem(new CreateShapeHistoryItem(IsLineMode, mirroredShape.Region, mirroredShape.LabelEntity,
                        mirroredShape.OwnerLabelNumber, mirroredShape.Region.LabelContents.FindZoneIdByLabelEntity(mirroredShape.LabelEntity)));
                }
            }

            ResizeContinuousFitToContentLabelContents();

            return (ShapeBase) normalShape;
        }

        public ShapeBase CreateNewLineAndAddToSelectedLabel(LineType lineType, RectangleF shapeBoundsInInches, bool createMirroredShape = false, bool rotateMirroredShape = false)
        {
            var label = CurrentSelectedLabel;
            if (label == null)
            {
                return null;
            }

            var tool = (LineTool) ToolFactory.GetTool("494F4483-C461-42DB-8E0E-29FAEB8DF3E9");
            tool.TypeOfLine = lineType;
            var normalShape = tool.CreateShapeFromRect(label, shapeBoundsInInches, null);

            label.AddShapeToLabel(normalShape);

            IShape mirroredShape = null;
            if (createMirroredShape)
            {
                var rotation = rotateMirroredShape ? 180 : 0;

                mirroredShape = tool.CreateShapeFromRect(label, shapeBoundsInInches, null);

                // Signifies a linked shape
                AddMirroredLinkedShape((ShapeBase) normalShape, (ShapeBase) mirroredShape, label, rotation);

                // It may be the same surface or a different one
                label.AddShapeToLabel(mirroredShape);
            }

            using (DeclareChangeBlock())
            {
                PushUndoItem(new CreateShapeHistoryItem(IsLineMode, normalShape.Region, normalShape.LabelEntity,
                    normalShape.OwnerLabelNumber, normalShape.Region.LabelContents.FindZoneIdByLabelEntity(normalShape.LabelEntity)));

                // Push mirrored item
                if (mirroredShape != null)
                {
                    PushUndoItem(new CreateShapeHistoryItem(IsLineMode, mirroredShape.Region, mirroredShape.LabelEntity,
                        mirroredShape.OwnerLabelNumber, mirroredShape.Region.LabelContents.FindZoneIdByLabelEntity(mirroredShape.LabelEntity)));
                }
            }

            ResizeContinuousFitToContentLabelContents();

            return (ShapeBase) normalShape;
        }

        public ShapeBase CreateNewSvgShapeAndAddToSelectedLabel(RectangleF shapeBoundsInInches, string filePath, bool monochrome, Stream fileStream = null, Stream mirroredStream = null,
            bool createMirroredShape = false, bool rotateMirroredShape = false, bool lockShapeToBounds = false)
        {
            var label = CurrentSelectedLabel;
            if (label == null)
            {
                return null;
            }

            // Using the SVGPolyPolyLineTool to create the shape 
            var tool = new SVGPolyPolyLineTool();

            var normalShapeToDrawableShape = tool.CreateSvgShapeFromRect(label, shapeBoundsInInches, filePath, monochrome, fileStream);
            normalShapeToDrawableShape.LabelEntity.Position = shapeBoundsInInches.Location;

            label.AddShapeToLabel(normalShapeToDrawableShape);

            IShape mirroredShape = null;

            if (createMirroredShape)
            {
                var rotation = rotateMirroredShape ? 180 : 0;

                mirroredShape = tool.CreateSvgShapeFromRect(label, shapeBoundsInInches, filePath, monochrome, mirroredStream);

                // Signifies a linked shape
                AddMirroredLinkedShape((ShapeBase) normalShapeToDrawableShape, (ShapeBase) mirroredShape, label, rotation);

                // It may be the same surface or a different one
                label.AddShapeToLabel(mirroredShape);
            }


            if (lockShapeToBounds && normalShapeToDrawableShape.LabelEntity is EntityWithDynamicProperties entityWithDynamicProperties)
            {
                var rect = shapeBoundsInInches.InchesToScreenDots(true).ToMauiRectangle();
                entityWithDynamicProperties.SetProperty("IsBoundsLocked", true);
                entityWithDynamicProperties.SetProperty("TopBounds", rect.Top);
                entityWithDynamicProperties.SetProperty("LeftBounds", rect.Left);
                entityWithDynamicProperties.SetProperty("RightBounds", rect.Right);
                entityWithDynamicProperties.SetProperty("BottomBounds", rect.Bottom);
            }


            using (DeclareChangeBlock())
            {
                PushUndoItem(new CreateShapeHistoryItem(IsLineMode, normalShapeToDrawableShape.Region, normalShapeToDrawableShape.LabelEntity,
                    normalShapeToDrawableShape.OwnerLabelNumber, normalShapeToDrawableShape.Region.LabelContents.FindZoneIdByLabelEntity(normalShapeToDrawableShape.LabelEntity)));

                // Push mirrored item
                if (mirroredShape != null)
                {
                    PushUndoItem(new CreateShapeHistoryItem(IsLineMode, mirroredShape.Region, mirroredShape.LabelEntity,
                        mirroredShape.OwnerLabelNumber, mirroredShape.Region.LabelContents.FindZoneIdByLabelEntity(mirroredShape.LabelEntity)));
                }
            }

            ResizeContinuousFitToContentLabelContents();

            return (ShapeBase) normalShapeToDrawableShape;
        }

        public ImageShape CreateNewImageShapeAndAddToSelectedLabel(RectangleF shapeBoundsInInches, string imageFilePath, bool createMirroredShape = false, bool rotateMirroredShape = false)
        {
            var label = CurrentSelectedLabel;
            if (label == null)
            {
                return null;
            }

            var tool = ToolFactory.GetTool("006A4243-C44E-47D3-86E4-690ADD99A87E");
            var normalShape = tool.CreateShapeFromRect(label, shapeBoundsInInches, imageFilePath);

            GetDefaultProperties().Apply(normalShape.LabelEntity);

            label.AddShapeToLabel(normalShape);

            IShape mirroredShape = null;
            if (createMirroredShape)
            {
                var rotation = rotateMirroredShape ? 180 : 0;
                mirroredShape = CreateMirroredLinkedShape((ShapeBase) normalShape, label, rotation, true);
            }

            using (DeclareChangeBlock())
            {
                PushUndoItem(new CreateShapeHistoryItem(IsLineMode, normalShape.Region, normalShape.LabelEntity,
                    normalShape.OwnerLabelNumber, normalShape.Region.LabelContents.FindZoneIdByLabelEntity(normalShape.LabelEntity)));

                // Push mirrored item
                if (mirroredShape != null)
                {
                    PushUndoItem(new CreateShapeHistoryItem(IsLineMode, mirroredShape.Region, mirroredShape.LabelEntity,
                        mirroredShape.OwnerLabelNumber, mirroredShape.Region.LabelContents.FindZoneIdByLabelEntity(mirroredShape.LabelEntity)));
                }
            }

            ResizeContinuousFitToContentLabelContents();

            WeakReferenceMessenger.Default.Send(new ShapeTappedMessage(label, normalShape as ShapeBase));
            WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(CurrentSelectedLabelNumber));

            return (ImageShape) normalShape;
        }

        public ShapeBase CreateNewDateTimeShapeAndAddToSelectedLabel(DateTime dateTime, string dateTimeFormatString, bool refreshDateTimeOnOpen, bool refreshDateTimeOnPrint, RectangleF defaultBoundsInInches,
            bool centerObjectVertically = false, bool createMirroredShape = false, bool rotateMirroredShape = false)
        {
            var labelSurfaceView = FindLabelSurfaceInChildren(CurrentSelectedLabelNumber);
            var label = labelSurfaceView?.MainSurface.Labels.FirstOrDefault(l => l.Region == ActiveRegion);
            if (label == null)
            {
                return null;
            }

            var tool = new DateTimeObjectTool();
            IShape normalShape;
            IShape mirroredShape = null;
            using (DeclareChangeBlock())
            {
                normalShape = tool.CreateDateTimeShape(label, defaultBoundsInInches, dateTime, dateTimeFormatString, PartInfo.ColumnsPerSheet, refreshDateTimeOnOpen, refreshDateTimeOnPrint, GetDefaultProperties());

                foreach (var zone in label.Zones.Where(z => z.Type == ZoneType.Printable))
                {
                    var newLocation = new PointF
                    {
                        X = (float) zone.BoundsRectInInches.X,
                        Y = (float) zone.BoundsRectInInches.Y
                    };

                    if (centerObjectVertically)
                    {
                        var normalShapeBounds = normalShape.LabelEntity.GetBounds();
                        var neededY = zone.BoundsRectInInches.Y + (zone.BoundsRectInInches.Height - normalShapeBounds.Height) / 2;
                        newLocation.Y = (float) neededY;
                    }

                    normalShape.LabelEntity.Position = new PointF(normalShape.LabelEntity.Position.X, newLocation.Y);
                    break;
                }

                label.AddShapeToLabel(normalShape);

                if (createMirroredShape)
                {
                    var rotation = rotateMirroredShape ? 180 : 0;

                    mirroredShape = tool.CreateDateTimeShape(label, defaultBoundsInInches, dateTime, dateTimeFormatString, PartInfo.ColumnsPerSheet, refreshDateTimeOnOpen, refreshDateTimeOnPrint, GetDefaultProperties());

                    // Signifies a linked shape
                    AddMirroredLinkedShape((ShapeBase) normalShape, (ShapeBase) mirroredShape, label, rotation);

                    // It may be the same surface or a different one
                    label.AddShapeToLabel(mirroredShape);
                }

                PushUndoItem(new CreateShapeHistoryItem(IsLineMode, normalShape.Region, normalShape.LabelEntity,
                    normalShape.OwnerLabelNumber, normalShape.Region.LabelContents.FindZoneIdByLabelEntity(normalShape.LabelEntity)));

                // Push mirrored item
                if (mirroredShape != null)
                {
                    PushUndoItem(new CreateShapeHistoryItem(IsLineMode, mirroredShape.Region, mirroredShape.LabelEntity,
                        mirroredShape.OwnerLabelNumber, mirroredShape.Region.LabelContents.FindZoneIdByLabelEntity(mirroredShape.LabelEntity)));
                }
            }


            ResizeContinuousFitToContentLabelContents();

            return (ShapeBase) normalShape;
        }


        public void ResetPartToAutoSizeLength(int length)
        {
            PartInfo.Height = length;
            OnPropertyChanged(nameof(PartInfo));
        }

        public void UpdateLineModeLabelForPartChange(Design design, LabelPartInfo newPart)
        {
            var printableZoneBoundsInInches = newPart.GetPrintableZoneBoundsInInchesForLabelContent(true).ToList();
            // Update zone width and heights, reposition entities to fit new zone size

            // Only need to update one set of label entities since they're shared
            var entities = design.Regions[0].LabelEntities.OfType<ZoneContainerEntity>();
            foreach (var zoneContainer in entities)
            {
                zoneContainer.IsFixedSize = !AllowResizeLabelOnAutoSize;

                var newZone = printableZoneBoundsInInches.FirstOrDefault(e => e.ZoneID == zoneContainer.ZoneId);
                if (newZone != null)
                {
                    var newZoneBounds = newZone.Bounds;

                    // Adjust entities Left
                    var gapDistance = new PointF(
                        (float) (newZoneBounds.X - zoneContainer.Position.X),
                        (float) (newZoneBounds.Y - zoneContainer.Position.Y));


                    // Update zone
                    zoneContainer.ZoneBounds = CymeNia.Common.ExtensionMethods.RectangleExtensions.CreateFromPoints(newZoneBounds.Location,
                        newZoneBounds.BottomRight());

                    // Update rich texts
                    var richTextEntities = zoneContainer.LabelEntities.OfType<RichTextEntity>().ToList();
                    foreach (var richText in richTextEntities)
                    {
                        richText.Position = new PointF(richText.Position.X + gapDistance.X, richText.Position.Y + gapDistance.Y);
                    }
                }

                zoneContainer.AdjustEntitiesWidth();
                zoneContainer.AddRemoveLinesToStackedText();
                zoneContainer.ArrangeTextItems();
            }

            ResizeContinuousZoneContainersAndLabelContents();
        }

        public void RemoveObjectOnEveryLabel(EntityBase entityToRemove, int labelToLeave)
        {
            if (IsLineMode)
            {
                foreach (var label in ActiveRegion.LabelContents)
                {
                    foreach (var zoneContainer in label.LabelEntities.OfType<ZoneContainerEntity>())
                    {
                        if (label.LabelNumber != labelToLeave && zoneContainer.LabelEntities.Contains(entityToRemove))
                        {
                            // In line mode, remove text
                            RichTextEntity cloneOfBackupEntity = (RichTextEntity) entityToRemove.Clone();
                            cloneOfBackupEntity.Value.Text = string.Empty;

                            zoneContainer.LabelEntities.Remove(entityToRemove);

                            // Add new one to the empty position
                            zoneContainer.LabelEntities.Insert(cloneOfBackupEntity.LineNumber, cloneOfBackupEntity);

                            if (zoneContainer.VerticalAlignment == PE.UDF.Enumerations.VerticalAlignment.Stretch)
                            {
                                zoneContainer.AddRemoveLinesToStackedText();
                            }

                            zoneContainer.ArrangeTextItems();
                        }
                    }
                }

                ResizeContinuousFitToContentLabelContents();
            }
            else
            {
                foreach (var label in ActiveRegion.LabelContents)
                {
                    if (label.LabelEntities.Contains(entityToRemove))
                    {
                        if (label.LabelNumber != labelToLeave)
                        {
                            label.LabelEntities.Remove(entityToRemove);
                        }
                    }
                }
            }

            var labelNumbersToRemove = System.Linq.Enumerable.Range(CurrentSelectedLabelNumber + 1, ActiveRegion.LabelContents.Count);

            // Delete the labels that would be empty
            ActiveRegion.RemoveEmptyLabelContents(labelNumbersToRemove, ActiveRegion.GenerateEmptyLabelContents);
        }

        /// <summary>
        /// Inserts a label to the right of the given label number.
        /// </summary>
        /// <param name="labelNumber">The zero-based label number from which to make the insertion.</param>
        public void InsertLabel(int labelNumber)
        {
            InsertLabelInternal(labelNumber);

            PushUndoItem(new InsertLabelHistoryItem(this, labelNumber + 1));
        }

        private void InsertLabelInternal(int labelNumber, IList<ZoneContainerEntity> zoneContainerEntities = null)
        {
            SelectionManager.ClearSelection();

            if (IsLineMode)
            {
                ActiveRegion.InsertLabelContent(labelNumber, labelNumber + 1);

                // Used for when you deleted a label and then you undo. The entities are cloned, and we need to get the old UDF entities, so that references of the objects point to the correct object.
                if (zoneContainerEntities != null && zoneContainerEntities.Any())
                {
                    // Get the label we just created
                    var label = ActiveRegion.LabelContents[labelNumber + 1];

                    // Remove the cloned entities first
                    var zonesToRemove = label.LabelEntities.OfType<ZoneContainerEntity>().ToList();
                    label.LabelEntities.RemoveEntities(e => zonesToRemove.Contains<EntityBase>(e));
                    ActiveRegion.LabelEntities.RemoveEntities(e => zonesToRemove.Contains<EntityBase>(e));


                    // Add the original entities
                    foreach (var zoneContainerEntity in zoneContainerEntities)
                    {
                        label.LabelEntities.Add(zoneContainerEntity);
                        ActiveRegion.LabelEntities.Add(zoneContainerEntity);
                    }
                }
            }
            else
            {
                ActiveRegion.InsertLabel(labelNumber + 1);
            }

            UdfLabelContentHelper.AddCopiedEntitiesToInsertedLabel(ActiveRegion, labelNumber + 1);

            ResizeContinuousFitToContentLabelContents();

            CurrentSelectedLabelNumber = labelNumber + 1;

            foreach (var label in ActiveRegion.LabelContents)
            {
                label.HasVisual = false;
            }
        }

        internal void InsertLabelForInsertLabelRedo(int labelNumber, IList<ZoneContainerEntity> zoneContainerEntities = null)
        {
            InsertLabelInternal(labelNumber - 1, zoneContainerEntities);

            ShowLabelInSingleView(CurrentSelectedLabelNumber);

            InsertDeleteLabelUndoOccurredEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Deletes a label after the given label number.
        /// </summary>
        /// <param name="labelNumber">The zero-based label number from which to make the deletion.</param>
        public RemovedContent DeleteLabel(int labelNumber)
        {
            // Always one label at minimum
            if (ActiveRegion.LabelContents.Count <= 1)
            {
                return null;
            }

            CurrentSelectedLabelNumber = Math.Max(0, labelNumber - 1);
            var removedContent = ActiveRegion.DeleteLabel(labelNumber);

            // Turn off visuals.
            foreach (var label in ActiveRegion.LabelContents)
            {
                label.HasVisual = false;
            }

            var toSelect = labelNumber;

            if (toSelect > ActiveRegion.LabelContents.Count - 1)
            {
                toSelect = ActiveRegion.LabelContents.Count - 1;
            }

            _labelNumberToSelectOnRealize = toSelect;
            _selectLabelSurfaceOnRealize = true;

            var displayHeight = DisplayProperties.Display.Height / DisplayProperties.Display.Scale;
            RealizeLabelSurfaces(0, displayHeight);

            return removedContent;
        }

        internal void DeleteLabelForInsertLabelUndo(int labelNumber)
        {
            DeleteLabel(labelNumber);

            ShowLabelInSingleView(CurrentSelectedLabelNumber);

            InsertDeleteLabelUndoOccurredEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
