/*
 * Shows one label of a label design as a MAUI view: an AbsoluteLayout whose children are shapes
 * built from the region's label entities, plus a selection frame and resize handles around the
 * selected shape. Taps reach Touched, which hit-tests shape bounds and hands the chosen shape to
 * OnShapeTapped; that method only publishes a ShapeTappedMessage, while SelectShape, called
 * separately, wires pan and tap recognizers and builds the selection visuals. Dragging a shape
 * moves a preview copy, and on release the entity position is written back, carried over to
 * data-bound, copied and mirror-linked entities, and recorded as one undo item. Dragging a handle
 * resizes the shape live; on release the resize is recorded, related entities are resized on a
 * background task, and design-changed messages go out. Zones mirror the part's printable and
 * nonprintable areas: CreateZones builds them and UpdateZones refreshes them, and for continuous
 * parts their length comes from the label content's override length.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Messaging;
using PE.Fonts;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Handles;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Mobile.Shapes.Interfaces;
using PE.LabelEditor.Mobile.Utility_Classes;
using PE.LabelProperties.PropertyHolders;
using PE.Renderers;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelEditor;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using Point = Microsoft.Maui.Graphics.Point;
using Rect = Microsoft.Maui.Graphics.Rect;
using Size = Microsoft.Maui.Graphics.Size;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;
using RectangleF = System.Drawing.RectangleF;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using Region = CymeNia.UDF.Region;
using ShapeGroup = PE.LabelEditor.Mobile.Shapes.ShapeGroup;
using Microsoft.Maui.Layouts;

namespace PE.LabelEditor.Mobile
{
    /// <summary>
    /// Each instance is bound to one region index and one label number. Part, design and selection
    /// state come from the shared IEditorSurface. Every visual child lives in _mainLayout, which is
    /// the view's only content.
    /// </summary>
    public class Label : ContentView
    {
        #region Fields & Properties

        /// <summary>
        /// Type id passed to ShapeFactory to build the SelectionShape that groups this label's
        /// selected shapes. SelectionGroup is the only place that reads it.
        /// </summary>
        private static readonly Guid _selectionShapeTypeId = new Guid("F0973C26-279E-4BC4-9CC6-254507DC102B");

        /// <summary>
        /// One-way bindable color with an opaque white default. The constructor overwrites that
        /// default with the region's BackColor.
        /// </summary>
        public static readonly BindableProperty LabelColorProperty = BindableProperty.Create(nameof(LabelColor),
            typeof(System.Drawing.Color), typeof(Label), System.Drawing.Color.FromArgb(255, 255, 255, 255), BindingMode.OneWay);

        /// <summary>
        /// Bindable color for unprintable areas. It defaults to mid grey, and the three-argument
        /// FromArgb gives it full alpha.
        /// </summary>
        public static readonly BindableProperty UnprintableColorProperty = BindableProperty.Create(nameof(UnprintableColor),
            typeof(System.Drawing.Color), typeof(Label), System.Drawing.Color.FromArgb(129, 129, 129), BindingMode.OneWay);

        /// <summary>
        /// Holds every shape, resize handle and SelectedObjectVisual frame. Methods pick out each
        /// kind with OfType, so any new kind of child must be filtered out wherever only one kind
        /// is expected.
        /// </summary>
        private readonly AbsoluteLayout _mainLayout = new AbsoluteLayout();

        /// <summary>
        /// Percentage of a dragged shape's own width or height that ConstrainRectToLabel lets hang
        /// past a label edge. With 20, a 100-dot-wide shape may sit up to 20 dots past the left or
        /// right edge.
        /// </summary>
        private const int _percentageAllowedOffLabel = 20;
        /// <summary>
        /// Fallback for Region when RegionNumber is out of range, so callers get a region object
        /// rather than null. It is static, so every label with a bad index shares this one instance
        /// and its freshly built Design.
        /// </summary>
        private static readonly Region _dummyRegion = new Region { OwnerDesign = new Design() };
        /// <summary>
        /// Copy of the shape being dragged. It exists only from the pan's Started status until
        /// Completed or Canceled, when it is removed from the layout and set back to null.
        /// </summary>
        private ShapeBase _previewShape;
        /// <summary>
        /// Backing field for SelectionGroup, created on first access.
        /// </summary>
        private ShapeGroup.SelectionShape _selectedShapes;
        /// <summary>
        /// Entity position, size and barcode density captured when a handle drag starts. The
        /// Completed branch uses them as the "before" values of ResizedEntity undo records and to
        /// compute scale factors for mirror-linked entities. Density is 0 when the entity is not a
        /// barcode.
        /// </summary>
        private PointF _originalShapePositionBeforeResize;
        private SizeF _originalShapeSizeFBeforeResize;
        private double _originalShapeDensityBeforeResize;
        /// <summary>
        /// Last size seen by OnSizeAllocated, used to detect real size changes and, in particular,
        /// a label that grew wider.
        /// </summary>
        private double _width;
        private double _height;
        /// <summary>
        /// Zoom passed to CreateShapeHandles so that handle size follows the zoom. SetZoom rebuilds
        /// the visuals only when this value actually changes.
        /// </summary>
        private double _zoom = 1.0;

        /// <summary>
        /// Raised on the main thread by every Draw call, whether or not the shapes are redrawn.
        /// </summary>
        public event EventHandler ForceDrawEvent;
        /// <summary>
        /// One ZoneItem for each printable or nonprintable zone of the part, or a single
        /// whole-label item when the part defines no zones. The list is rebuilt by CreateZones and
        /// refreshed in place by UpdateZones.
        /// </summary>
        public List<ZoneItem> Zones { get; private set; } = new List<ZoneItem>();

        public DrawMode DrawMode => this.EditorSurfaceProperties.DrawMode;

        /// <summary>
        /// ElementAtOrDefault yields null for an index past the end or below zero, and the null
        /// falls back to _dummyRegion. For example, with two regions and RegionNumber 5, the dummy
        /// region is returned.
        /// </summary>
        public Region Region => this.EditorSurfaceProperties.Regions.ElementAtOrDefault(this.RegionNumber) ?? Label._dummyRegion;

        /// <summary>
        /// Fixed at construction. Unlike LabelNumber, it has no reset method.
        /// </summary>
        public int RegionNumber { get; }

        public System.Drawing.Color LabelColor
        {
            get { return (System.Drawing.Color)this.GetValue(Label.LabelColorProperty); }
            set { this.SetValue(Label.LabelColorProperty, value); }
        }

        public System.Drawing.Color UnprintableColor
        {
            get { return (System.Drawing.Color)this.GetValue(Label.UnprintableColorProperty); }
            set { this.SetValue(Label.UnprintableColorProperty, value); }
        }

        /// <summary>
        /// Used to find this label's LabelContent and passed to the factories and the selection
        /// manager. ResetLabelNumber changes it, but shapes already built keep the number they were
        /// created with.
        /// </summary>
        public int LabelNumber { get; private set; }

        public IEditorSurface EditorSurfaceProperties { get; }

        /// <summary>
        /// Set to true by SelectShape and back to false only by DeselectLabel. DeselectAllShapes
        /// leaves it unchanged.
        /// </summary>
        public bool IsSelected { get; protected set; }

        /// <summary>
        /// The ??= creates the group once per label. The label number it captures is the one
        /// current at first access, even if ResetLabelNumber runs later.
        /// </summary>
        public ShapeGroup.SelectionShape SelectionGroup => this._selectedShapes ??= (ShapeGroup.SelectionShape)ShapeFactory.GetShape(
            Label._selectionShapeTypeId, null, labelNumber: this.LabelNumber);

        /// <summary>
        /// Static, so it is shared by every Label. While it is true, Touched ignores taps on all
        /// labels.
        /// </summary>
        public static bool IsProcessingShapeTapped { get; set; }

        /// <summary>
        /// Set when a shape drag moves the preview more than 4 dots. OnShapeTapped consumes it, so
        /// the tap that ends a drag is not also treated as a selection tap, and Touched clears it
        /// before hit-testing.
        /// </summary>
        private bool IsPanning { get; set; }

        internal SelectionManager SelectionManager => this.EditorSurfaceProperties.SelectionManager;

        /// <summary>
        /// True from a handle's pan Started until Completed. It is also cleared early when the
        /// shape reaches the 10-dot minimum. While it is true, taps and shape drags are ignored.
        /// </summary>
        private bool IsHandlePanning { get; set; }

        public bool DrawHashLinesOnUnprintableZones => this.EditorSurfaceProperties.DrawHashLinesOnUnprintableZones;

        private Color HandleColor => this.EditorSurfaceProperties.HandleColor;

        private Color SecondaryHandleColor => this.EditorSurfaceProperties.SecondaryHandleColor;

        /// <summary>
        /// Settable command; nothing in this class executes it.
        /// </summary>
        public Command<PinchGestureUpdatedEventArgs> LabelPinchGestureCommand { get; set; }

        /// <summary>
        /// Executed with this label as its parameter by RaiseSelectionChangedEvent, but only when
        /// CanExecute returns true for that parameter.
        /// </summary>
        public Command SelectionChangedCommand { get; set; }

        #endregion

        /// <summary>
        /// Order matters here. EditorSurfaceProperties and RegionNumber must be set before
        /// LabelColor reads Region, and LabelNumber must be set before CreateZones looks up this
        /// label's content. No shapes are created here; RefreshLabelShapes builds them from the
        /// entities.
        /// </summary>
        public Label(int regionNumber, int labelNumber, IEditorSurface editorSurfaceProperties)
        {
            this.RegionNumber = regionNumber;
            this.EditorSurfaceProperties = editorSurfaceProperties;
            // Region may be the shared dummy region at this point, in which case its BackColor is
            // used.
            this.LabelColor = this.Region.BackColor;
            // The view itself stays transparent; the label color is a separate bindable value.
            this.BackgroundColor = Colors.Transparent;
            this.LabelNumber = labelNumber;
            // Adds the design's template items to this label, passing the label number in both
            // positions and the surface's line-mode flag.
            UdfObjectHelper.AddTemplateItemsToNewLabels(editorSurfaceProperties.LabelDesign, labelNumber, labelNumber,
                editorSurfaceProperties.IsLineMode);
            // Zones must exist before shapes are created, because stacked text shapes look up
            // their ParentZone in this list.
            this.CreateZones();
            this.InputTransparent = false;
            // The layout becomes the only content, so every visual the class adds appears through
            // it.
            this.Content = this._mainLayout;
        }

        #region Public Methods

        /// <summary>
        /// Only the number changes. Shapes, zones and SelectionGroup keep what they were built with
        /// until they are recreated.
        /// </summary>
        public void ResetLabelNumber(int labelNumber)
        {
            this.LabelNumber = labelNumber;
        }

        /// <summary>
        /// Width comes from the part's multi-column dimension width. Height comes from the
        /// printable length, or from this label's override length when one is set. Both are
        /// converted to screen dots, and the axes are swapped for landscape output.
        /// </summary>
        public Size GetBoundsInDots()
        {
            double width, height;
            // Find returns null when this label number has no content, and the null-conditional
            // below then keeps the part's length.
            LabelContent content = this.Region.LabelContents.Find(this.LabelNumber);
            LabelPartInfo partInfo = this.EditorSurfaceProperties.PartInfo;

            width = partInfo.MulitColumnDimensionWidth.PartDimensionInInches().InchesToScreenDots();
            height = partInfo.LabelPagePrintableLength.InchesToScreenDots();

            if (content?.OverrideLabelLength != null)
            {
                // The stored override length is divided by 10000 before the inch-to-dot
                // conversion. For example, 60000 becomes 6.0 inches.
                height = (content.OverrideLabelLength.Value / 10000.0).InchesToScreenDots();
            }

            if (this.EditorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                //For landscape labels, reverse height and width.
                double temp = width;
                width = height;
                height = temp;
            }

            return new Size(width, height);
        }

        /// <summary>
        /// Re-lays each existing shape to its entity's current bounds without recreating it.
        /// Stacked text shapes use unrotated bounds and all other shapes use rotated bounds.
        /// Handles around a selected unrotated shape are moved and resized in place, while a
        /// selected rotated shape only has its visuals rebuilt at the end. Each shape is handled
        /// inside its own try block, so one failure is logged and the remaining shapes are still
        /// updated.
        /// </summary>
        public void UpdateLabelAndShapesToMatchUDF()
        {
            ShapeBase selectionShape = null;
            foreach (ShapeBase shape in this._mainLayout.Children.OfType<ShapeBase>())
            {
                try
                {
                    // A stacked text shape is laid out by its unrotated bounds; the others use
                    // their rotated bounding box.
                    RectangleF rect = shape is StackedTextShape ? shape.BoundsInScreenDots : shape.RotatedBoundsInScreenDots;

                    // Measure with unlimited space, then Arrange to the computed rectangle, so the
                    // shape takes exactly the entity's bounds.
                    shape.Measure(double.PositiveInfinity, double.PositiveInfinity);
                    shape.Arrange(rect.ToMauiRectangle());

                    if (shape.IsSelected)
                    {
                        // Only a positive rotation takes this path; zero or negative rotation goes
                        // to the in-place handle update.
                        if (shape.ShapeRotation > 0)
                        {
                            selectionShape = shape; //Do not move handles for Selection shape of rotated element.
                        }
                        else
                        {
                            this.UpdateHandlePositions(shape);
                            // The handle list is read after UpdateHandlePositions so that
                            // UpdateHandleSizing sees the moved handles.
                            List<HandleBase> handles = this._mainLayout.Children.OfType<HandleBase>().ToList();
                            shape.UpdateHandleSizing(handles);
                        }
                    }

                    shape.Draw();
                }
                catch (Exception e)
                {
                    CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), e, "Error when updating label shapes to match UDF.");
                }
            }

            // True only in line mode with fit-to-content continuous parts. There the label length
            // may have changed, so every shape is rebuilt instead of just refreshing the selection
            // visuals.
            if (this.ResizeContinuousLineModeLabelToFitStackedTextShape())
            {
                this.RefreshLabelShapes();
            }
            else if (selectionShape != null)
            {
                // If several rotated shapes were selected, only the last one seen gets its visuals
                // rebuilt.
                this.DeleteSelectionVisuals();
                this.CreateSelectionVisuals(selectionShape);
            }
        }

        /// <summary>
        /// Throws away every shape and builds new ones from the label entities. Because the shapes
        /// are new objects, the previous selection is restored by matching entity IDs rather than
        /// shape references.
        /// </summary>
        public void RefreshLabelShapes()
        {
            // Entities are captured before teardown, because the old shape objects stop being in
            // the layout.
            List<EntityBase> entitiesSelected = new List<EntityBase>();
            foreach (ShapeBase selectedShape in this.SelectionGroup.Shapes)
            {
                entitiesSelected.Add(selectedShape.LabelEntity);
            }

            //Keep selection frames in sync
            this.DeleteSelectionVisuals();

            //Recreate all the shapes.
            this.ResizeContinuousLineModeLabelToFitStackedTextShape();

            // ToList takes a snapshot, because removing children while enumerating the live
            // collection would change it mid-loop.
            foreach (ShapeBase shapeToRemove in this._mainLayout.Children.OfType<ShapeBase>().ToList())
            {
                //LOT-1913 - Clear gesture recognizers to prevent leaking shapes still rendering.
                shapeToRemove.GestureRecognizers.Clear();
                try
                {
                    this._mainLayout.Children.Remove(shapeToRemove);
                }
                catch (Exception e)
                {
                    CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), e, "Error when refreshing label shapes.");
                }
            }

            this.CreateShapesUsingLabelEntities();

            // This call returns true in the same cases as the earlier one, and in those cases it
            // has already called UpdateZones itself. Only otherwise are the zones refreshed here.
            if (!this.ResizeContinuousLineModeLabelToFitStackedTextShape())
            {
                this.UpdateZones();
            }

            foreach (EntityBase entity in entitiesSelected)
            {
                // Looks only at top-level shapes in the layout, so an entity whose shape now sits
                // inside a container is not reselected.
                ShapeBase shape = this._mainLayout.Children.OfType<ShapeBase>().FirstOrDefault(s =>
                    s.LabelEntity.ID == entity.ID);
                if (shape != null) this.SelectShape(shape);
            }
        }

        /// <summary>
        /// Removes from the layout at most one frame shape per call. A frame is recognized by
        /// entity type plus a Name equal to the matching FrameTypes member name. The entity itself
        /// stays in the region.
        /// </summary>
        internal void RemoveFrameShapes()
        {
            ShapeBase frameShape = this._mainLayout.Children.OfType<ShapeBase>()
                .FirstOrDefault(s => s.LabelEntity is RectangleEntity { Name: nameof(Enums.FrameTypes.RectangleFrame) } or PolyPolyLineEntity { Name: nameof(Enums.FrameTypes.RoundedRectangleFrame) });

            if (frameShape != null)
            {
                this._mainLayout.Children.Remove(frameShape);
            }
        }

        /// <summary>
        /// Looks for an existing shape by entity reference. If there is none, a new shape is built
        /// and added, which also registers the entity with the region. Otherwise the existing shape
        /// is only re-laid out to the entity's current bounds.
        /// </summary>
        public void AddOrRefreshShapeForEntity(EntityBase entityToAdd, bool selectShape)
        {
            List<ShapeBase> shapesOfLabel = this._mainLayout.Children.OfType<ShapeBase>().ToList();

            ShapeBase caughtShape = shapesOfLabel.FirstOrDefault(s => s.LabelEntity == entityToAdd);
            if (caughtShape == null)
            {
                IShape selection = ShapeFactory.GetShape(entityToAdd.ShapeTypeId, entityToAdd, this.LabelNumber);
                this.AddShapeToLabel(selection, selectShape);
            }
            else
            {
                RectangleF boundsInDots = caughtShape is StackedTextShape
                    ? caughtShape.BoundsInScreenDots
                    : caughtShape.RotatedBoundsInScreenDots;

                caughtShape.Measure(double.PositiveInfinity, double.PositiveInfinity);
                caughtShape.Arrange(boundsInDots.ToMauiRectangle());
                // Setting the layout bounds as well as calling Arrange keeps the new position when
                // the AbsoluteLayout runs its next layout pass.
                AbsoluteLayout.SetLayoutBounds(caughtShape, boundsInDots.ToMauiRectangle());
            }
        }

        /// <summary>
        /// The only method that clears IsSelected. It raises SelectionChanged once here in addition
        /// to any raise from DeselectAllShapes.
        /// </summary>
        public void DeselectLabel()
        {
            this.IsSelected = false;
            this.DeselectAllShapes();
            this.RaiseSelectionChangedEvent();
        }

        /// <summary>
        /// Keeps a single selection. It first deselects everything, then adds the shape to the
        /// group, then gives it pan and tap recognizers and finally builds the frame and handles. A
        /// null shape or a StackedTextShape passed directly is ignored without any change.
        /// </summary>
        public void SelectShape(ShapeBase shape)
        {
            if (shape == null) return;

            //Can't select StackedTextShape. Will only select the PrimaryZone's Text shape.
            if (shape is StackedTextShape) return;

            this.DeselectAllShapes();

            // After the deselect the group is empty, so this returns false only when the shape
            // passed in is the selection group itself.
            bool isSelected = this.SelectTheShapeInternal(shape);
            if (!isSelected) return;

            //If the shape is a stackedText shape, select the primary shape and all StackedText shapes.
            if (shape is RichTextShape richTextShape && richTextShape.IsPartOfStackedTextShape())
            {
                // The parent stacked shape joins the group so both appear selected. The gesture
                // recognizers below are attached to the text shape alone.
                this.SelectTheShapeInternal(richTextShape.GetParentStackedTextShape());
            }

            // Add in drag behavior
            if (!this.EditorSurfaceProperties.IsRunningTemplate && shape.CanMove)
            {
                // A fresh pan recognizer is added on each selection. DeselectAllShapes removes it
                // again, so recognizers do not pile up across repeated selections.
                PanGestureRecognizer panGesture = new PanGestureRecognizer();
                panGesture.PanUpdated += this.OnShapePanned;
                shape.GestureRecognizers.Add(panGesture);
            }

            // Add tapped behavior
            var tapGesture = new TapGestureRecognizer();
            // Selected shapes get their own tap recognizer wired to OnShapeTapped; Touched checks
            // for it on iOS.
            tapGesture.Tapped += this.OnShapeTapped;
            shape.GestureRecognizers.Add(tapGesture);
            // Lets the selected shape receive gestures. DeselectAllShapes sets it back to true.
            shape.InputTransparent = false;

            // Running templates get no frame or handles, so a shape selected there cannot be
            // resized.
            if (!this.EditorSurfaceProperties.IsRunningTemplate) this.CreateSelectionVisuals(shape);
            this.IsSelected = true;
            this.RaiseSelectionChangedEvent();
        }

        /// <summary>
        /// Returns early when nothing is selected. In that case no SelectionChanged is raised and
        /// no visuals are deleted. Otherwise each selected shape loses its selected state, group
        /// link, input and pan and tap recognizers. After that, the selection manager, the group
        /// and the visuals are cleared in turn.
        /// </summary>
        public void DeselectAllShapes()
        {
            if (this.SelectionGroup.Shapes.Count <= 0) return;

            //Disable pan gesture on shapes
            foreach (ShapeBase selectedShape in this.SelectionGroup.Shapes.OfType<ShapeBase>())
            {
                selectedShape.Deselect();
                selectedShape.SelectionGroup = null;
                selectedShape.InputTransparent = true;
                // ToList snapshots let recognizers be removed from the same collection that is
                // being enumerated.
                foreach (PanGestureRecognizer panGesture in selectedShape.GestureRecognizers.OfType<PanGestureRecognizer>()
                             .ToList())
                {
                    selectedShape.GestureRecognizers.Remove(panGesture);
                }

                foreach (TapGestureRecognizer tapGesture in selectedShape.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    selectedShape.GestureRecognizers.Remove(tapGesture);
                }

                if (selectedShape is RichTextShape richTextShape && richTextShape.IsPartOfStackedTextShape())
                {
                    // The parent stacked shape was added to the group alongside this text shape,
                    // so it must be deselected too.
                    richTextShape.GetParentStackedTextShape().Deselect();

                    //Now Go and Redraw all the shapes in the Stacked Text Zone
                    StackedTextShape stackedTextShape = richTextShape.GetParentStackedTextShape();
                    // Every text line of the parent is redrawn with Draw(false) so that none keeps
                    // a selected look.
                    foreach (RichTextShape textShape in stackedTextShape.Shapes.OfType<RichTextShape>())
                    {
                        textShape.Draw(false);
                    }
                }
            }

            // Clears entity selection in the shared SelectionManager for this label and region
            // before the local group is emptied.
            this.SelectionManager.DeselectAllEntitiesOnLabel(this.LabelNumber, this.Region);
            this.SelectionGroup.Shapes.Clear();
            this.SelectionGroup.Deselect();
            this.RaiseSelectionChangedEvent();
            this.DeleteSelectionVisuals();
        }

        /// <summary>
        /// Adds a shape to the layout and, unless the shape is a child of a stacked text shape,
        /// adds its entity to the region. In Print draw mode the bounds are shifted by the preview
        /// print offset and widened for multi-column parts. Stacked text shapes then add each of
        /// their text children recursively, and the shape is selected only when asked.
        /// </summary>
        public void AddShapeToLabel(IShape newShape, bool selectTheShape = false)
        {
            // Both null checks throw ArgumentException before any state changes. The later inner
            // null check on LabelEntity therefore always passes.
            if (newShape == null) throw new ArgumentException("newShape property must not be null.");
            if (newShape.LabelEntity == null) throw new ArgumentException("LabelEntity property must not be null.");

            //Assign the automation ID
            this.AssignAutomationId(newShape);

            //Add the shape to a label
            RectangleF shapeBoundsInDots = newShape is StackedTextShape ? newShape.BoundsInScreenDots : newShape.RotatedBoundsInScreenDots;
            // Text children of a stacked shape are not registered with the region; only the
            // stacked shape's own entity is.
            if (!((ShapeBase)newShape).IsPartOfStackedTextShape())
            {
                if (newShape.LabelEntity != null)
                {
                    this.Region.AddLabelEntity(newShape.LabelEntity, this.LabelNumber, this.LabelNumber);
                }
            }

            if (this.EditorSurfaceProperties.DrawMode == DrawMode.Print)
            {
                //Adjust the shape position based on the label's print offset
                if (this.EditorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
                {
                    // The offsets are in inches and are converted to screen dots before shifting
                    // the rectangle.
                    shapeBoundsInDots.Offset(
                        (float)RenderOverride.PreviewPrintOffsetX.InchesToScreenDots(),
                        (float)RenderOverride.PreviewPrintOffsetY.InchesToScreenDots());
                }
                else
                {
                    //Landscape mode - flip X and Y
                    shapeBoundsInDots.Offset(
                        (float)RenderOverride.PreviewPrintOffsetY.InchesToScreenDots(),
                        (float)RenderOverride.PreviewPrintOffsetX.InchesToScreenDots());
                }

                // For multi-column parts the width becomes (width plus horizontal gap) times
                // (columns plus one). For example, a width of 100, a gap of 10 dots from
                // InchesToDots and 3 columns give 110 × 4 = 440.
                if (this.EditorSurfaceProperties.PartInfo.ColumnsPerSheet > 1)
                {
                    LabelPartInfo label = this.EditorSurfaceProperties.PartInfo;
                    shapeBoundsInDots = new RectangleF(shapeBoundsInDots.X, shapeBoundsInDots.Y,
                        (shapeBoundsInDots.Width + (float)label.GapHorizontal.PartDimensionInInches().InchesToDots()) *
                        (label.ColumnsPerSheet + 1), shapeBoundsInDots.Height);
                }
            }

            // The shape is added before it is measured and arranged, so it already has a parent
            // when it is laid out.
            this._mainLayout.Children.Add((ShapeBase)newShape);
            ((ShapeBase)newShape).Measure(double.PositiveInfinity, double.PositiveInfinity);
            ((ShapeBase)newShape).Arrange(shapeBoundsInDots.ToMauiRectangle());
            // Flags None makes the layout bounds absolute dots rather than proportional values.
            AbsoluteLayout.SetLayoutFlags((ShapeBase)newShape, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds((ShapeBase)newShape, shapeBoundsInDots.ToMauiRectangle());
            // Called after the shape is in the layout and sized.
            newShape.ShapeAddedToLabel();

            // Children are added after their parent, so they come later in the layout's child
            // order. They are added without selection.
            if (newShape is StackedTextShape stackedTextShape && stackedTextShape.Shapes.Any())
            {
                foreach (RichTextShape shape in stackedTextShape.Shapes.OfType<RichTextShape>())
                {
                    this.AddShapeToLabel(shape);
                }
            }

            // Selection happens last, once the shape and any children are in place.
            if (selectTheShape) this.SelectShape((ShapeBase)newShape);
        }

        /// <summary>
        /// Matches by entity reference across all shapes except the selection group. With no break,
        /// the last match wins, and null is returned when nothing matches.
        /// </summary>
        public ShapeBase GetShapeFromEntity(EntityBase entity)
        {
            ShapeBase shape = null;
            foreach (IShape elem in this.GetShapes())
            {
                if (elem.LabelEntity == entity)
                {
                    shape = (ShapeBase)elem;
                }
            }

            return shape;
        }

        /// <summary>
        /// Hit-tests a tap against the shapes' rotated bounding boxes. The tests are strict
        /// inequalities, so a tap exactly on an edge misses. It skips preprinted graphics, frames
        /// and transparent shapes, and in a running template it also skips uneditable or static
        /// entities. With no hit it deselects and broadcasts a LabelTappedMessage. Any exception is
        /// logged rather than rethrown.
        /// </summary>
        public void Touched(TouchGestureArg arg)
        {
            try
            {
                // Taps are ignored while a handle is being dragged, so a resize does not also
                // change the selection.
                if (this.IsHandlePanning) return;

                if (Label.IsProcessingShapeTapped)
                {
                    return;
                }

                // The tap that ends a shape drag clears the flag here, so the next tap is handled
                // normally.
                if (this.IsPanning) this.IsPanning = false;

                var hitShapes = new List<ShapeBase>();
                foreach (ShapeBase labelShape in this._mainLayout.Children.OfType<ShapeBase>().Where(
                             s => !s.LabelEntity.IsPreprintedGraphic() && (!this.EditorSurfaceProperties.IsRunningTemplate ||
                                                                           (this.EditorSurfaceProperties.SupportedEditableShapeTypes.Contains(s.GetType()) && !s.LabelEntity.IsStatic())))
                             .Where(s => !s.LabelEntity.IsFrame() && !s.LabelEntity.IsShapeTransparent()))
                {
                    if (arg.X < labelShape.RotatedBoundsInScreenDots.X + labelShape.RotatedBoundsInScreenDots.Width &&
                        arg.X > labelShape.RotatedBoundsInScreenDots.X &&
                        arg.Y < labelShape.RotatedBoundsInScreenDots.Y + labelShape.RotatedBoundsInScreenDots.Height &&
                        arg.Y > labelShape.RotatedBoundsInScreenDots.Y)
                    {
                        hitShapes.Add(labelShape);
                    }
                }

                if (hitShapes.Count > 0)
                {
                    ShapeBase shapeToSelect;
                    // In line mode Only select the PrimaryZone shapes. Select parent richText shape if a stackText shape selected.
                    if (this.EditorSurfaceProperties.IsLineMode)
                    {
                        // In line mode the first RichTextShape in layout order wins, regardless of
                        // ZOrder.
                        shapeToSelect = hitShapes.OfType<RichTextShape>().FirstOrDefault();
                        // A wiremark-generated entity is replaced by the shape of the entity it
                        // was generated from, which is looked up by ID, including one level inside
                        // containers.
                        if (shapeToSelect is RichTextShape rts && rts.LabelEntity is RichTextEntity rte && rte.IsWiremarkGenerated())
                        {
                            RichTextEntity originalWiremarkEntity = rte.ParentZoneContainer.GetParentWiremarkedEntity(rte);
                            shapeToSelect = this.GetShapeByEntityID(originalWiremarkEntity.ID);
                        }
                    }
                    //in non-LineMode the wiremarked shapes don't show up so can just default to the top ZOrder shape
                    else
                    {
                        // In other modes the hit with the highest ZOrder is chosen.
                        shapeToSelect = hitShapes.OrderByDescending(s => s.LabelEntity.ZOrder).First();
                    }

                    // A selected shape already carries a TapGestureRecognizer wired to
                    // OnShapeTapped. On iOS such a shape is therefore not handled here, and only
                    // shapes without one are.
                    if (Device.RuntimePlatform is not Device.iOS || shapeToSelect.GestureRecognizers.OfType<TapGestureRecognizer>().Any() is false)
                    {
                        this.OnShapeTapped(shapeToSelect, arg);
                    }
                }
                else
                {
                    this.DeselectAllShapes();
                    // The message carries the original tap argument so its receivers can act on an
                    // empty-area tap.
                    WeakReferenceMessenger.Default.Send(new LabelTappedMessage(arg));
                }
            }
            catch (Exception e)
            {
                CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), e, "Error when tapping on the label.");
            }
        }

        public void Pinched(PinchGestureArg e)
        {
            // Forwards the pinch status and scale as a message with a fixed origin of (0, 0). The
            // label does not zoom itself.
            WeakReferenceMessenger.Default.Send(new PinchActionMessage(this, new(e.PinchStatus, e.PinchScale, new Point(0, 0))));
        }

        /// <summary>
        /// Removes only the frames; the resize handles stay. DeleteSelectionVisuals removes both.
        /// </summary>
        public void RemoveSelectionFrame()
        {
            foreach (SelectedObjectVisual element in this._mainLayout.Children.OfType<SelectedObjectVisual>().ToList())
                this._mainLayout.Children.Remove(element);
        }

        /// <summary>
        /// UpdateZones runs at once on the calling thread. ForceLayout and then Draw are posted to
        /// the main thread in that order, so they run later.
        /// </summary>
        public void UpdateLabelSize(double width, double height)
        {
            this.WidthRequest = width;
            this.HeightRequest = height;
            MainThread.BeginInvokeOnMainThread(this.ForceLayout);
            this.UpdateZones();
            this.Draw(true);
        }

        /// <summary>
        /// Everything runs inside a main-thread post, so it is safe to call from a background
        /// thread but happens later. ForceDrawEvent fires on every call, while the shapes are
        /// redrawn only when reDrawAllShapes is true.
        /// </summary>
        public virtual void Draw(bool reDrawAllShapes = false)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ForceDrawEvent?.Invoke(this, EventArgs.Empty);

                if (!reDrawAllShapes) return;
                foreach (ShapeBase shape in this._mainLayout.Children.OfType<ShapeBase>())
                {
                    shape.Draw();
                }
            });
        }

        /// <summary>
        /// An entity whose mirror-link rotation is 180 uses the inverse mapping; every other
        /// rotation uses the plain mirror mapping.
        /// </summary>
        public PointF GetLinkedPoint(EntityBase entity)
        {
            return this.GetMirroredPointOnLabel(entity, entity.GetMirrorLinkedRotation() == 180);
        }

        /// <summary>
        /// Acts only on the first shape in the group. A null group, or one whose first item is not
        /// a ShapeBase, is ignored.
        /// </summary>
        public void CenterObject(ShapeGroup.SelectionShape shape, CenterObject centerObject)
        {
            if (shape?.Shapes.FirstOrDefault() is not ShapeBase shapeToMove) return;
            this.CenterShape(shapeToMove, centerObject);
        }

        /// <summary>
        /// Same first-shape rule as CenterObject.
        /// </summary>
        public void MoveObject(ShapeGroup.SelectionShape shape, MoveObject moveObject)
        {
            if (shape?.Shapes.FirstOrDefault() is not ShapeBase shapeToMove) return;
            this.MoveShape(shapeToMove, moveObject);
        }

        /// <summary>
        /// Centers the shape inside its locked bounds when the entity is bounds-locked, and
        /// otherwise inside its closest printable zone. The change goes through
        /// SelectionPropertiesInstance, so it follows the same apply-and-reload path as a property
        /// edit. The undo item is pushed before the change is applied.
        /// </summary>
        public void CenterShape(ShapeBase shapeToMove, CenterObject centerObject)
        {
            if (shapeToMove?.LabelEntity == null) return;
            PointF newPosition;

            if (shapeToMove.LabelEntity.IsBoundsLockedEntity())
            {
                // These bounds are treated as screen dots, because GetCenterPositionForShape
                // converts them to inches.
                Microsoft.Maui.Graphics.Rect restrictedBounds = Microsoft.Maui.Graphics.Rect.FromLTRB(shapeToMove.LabelEntity.GetLeftBound(), shapeToMove.LabelEntity.GetTopBound(),
                    shapeToMove.LabelEntity.GetRightBound(), shapeToMove.LabelEntity.GetBottomBound());
                newPosition = this.GetCenterPositionForShape(shapeToMove, centerObject, restrictedBounds);
            }
            else { newPosition = this.GetCenterPositionForShape(shapeToMove, centerObject); }

            // A rounded comparison avoids an undo entry and redraw when the shape is already
            // centered up to rounding.
            if (!newPosition.AreRoundedPositionsEqual(shapeToMove.LabelEntity.Position))
            {
                this.EditorSurfaceProperties.PushUndoItem(new MoveSelectionHistoryItem(
                    new MovedEntity(shapeToMove.LabelEntity, shapeToMove.LabelEntity.Position, newPosition)));

                this.EditorSurfaceProperties.SelectionPropertiesInstance.LabelEntityProperties.Position = newPosition;
                this.EditorSurfaceProperties.SelectionPropertiesInstance.ApplyChanges(false);
                this.EditorSurfaceProperties.SelectionPropertiesInstance.Reload();

                // Sends -1 rather than this label's number, unlike moves that affect only this
                // label.
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
            }
        }

        /// <summary>
        /// Nudges the entity by one screen dot, converted to inches, in the requested direction.
        /// The change goes through SelectionPropertiesInstance with an undo item, as in
        /// CenterShape. A MoveObject value with no matching case leaves the position unchanged, and
        /// then nothing is pushed or sent.
        /// </summary>
        public void MoveShape(ShapeBase shapeToMove, MoveObject moveObject)
        {
            var newPosition = new PointF(shapeToMove.LabelEntity.Position.X,
                shapeToMove.LabelEntity.Position.Y);

            if (shapeToMove.LabelEntity != null)
            {
                float unit = 1f;
                switch (moveObject)
                {
                    case Enums.MoveObject.Up:
                        newPosition = new PointF(shapeToMove.LabelEntity.Position.X,
                            shapeToMove.LabelEntity.Position.Y - unit.ScreenDotsToInches());
                        break;
                    case Enums.MoveObject.Down:
                        newPosition = new PointF(shapeToMove.LabelEntity.Position.X,
                            shapeToMove.LabelEntity.Position.Y + unit.ScreenDotsToInches());
                        break;
                    case Enums.MoveObject.Left:
                        newPosition = new PointF(shapeToMove.LabelEntity.Position.X - unit.ScreenDotsToInches(),
                            shapeToMove.LabelEntity.Position.Y);
                        break;
                    case Enums.MoveObject.Right:
                        newPosition = new PointF(shapeToMove.LabelEntity.Position.X + unit.ScreenDotsToInches(),
                            shapeToMove.LabelEntity.Position.Y);
                        break;
                }
            }

            // An exact comparison is used here, unlike the rounded one in CenterShape, because a
            // one-dot nudge always changes the position.
            if (shapeToMove.LabelEntity.Position != newPosition)
            {
                this.EditorSurfaceProperties.PushUndoItem(new MoveSelectionHistoryItem(new MovedEntity(shapeToMove.LabelEntity,
                        shapeToMove.LabelEntity.Position, newPosition)));

                this.EditorSurfaceProperties.SelectionPropertiesInstance.LabelEntityProperties.Position = newPosition;
                this.EditorSurfaceProperties.SelectionPropertiesInstance.ApplyChanges(false);
                this.EditorSurfaceProperties.SelectionPropertiesInstance.Reload();

                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
            }
        }

        /// <summary>
        /// Compares against the zone or label center only and never against locked bounds. A null
        /// shape counts as not centered.
        /// </summary>
        public bool IsShapeCentered(IShape shape, CenterObject centerType)
        {
            if (shape == null) return false;
            else
            {
                PointF position = this.GetCenterPositionForShape(shape, centerType);
                return position.AreRoundedPositionsEqual(shape.LabelEntity.Position);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns false without any change unless the surface is in line mode and allows
        /// fit-to-content for continuous parts. Otherwise it resizes this label's content,
        /// refreshes the zones and sets the requested size, and it returns true whether or not
        /// anything changed. The cast requires the surface to be the concrete EditorSurface.
        /// </summary>
        private bool ResizeContinuousLineModeLabelToFitStackedTextShape()
        {
            //For Continuous Line Mode parts, resize the label to meet the Stacked Text size (if required) 
            if (!this.EditorSurfaceProperties.IsLineMode || !this.EditorSurfaceProperties.CanFitToContentForContinuous  ) return false;

            //Make sure the label length is updated before the labels shapes are recreated.
            ((EditorSurface)this.EditorSurfaceProperties).ResizeContinuousFitToContentLabelContents(this.LabelNumber);
            this.UpdateZones();

            LabelContent content = this.Region.LabelContents.Find(this.LabelNumber);
            if (content?.OverrideLabelLength != null)
            {
                // The override length sets the width here. Continuous line-mode labels run their
                // length along the X axis, whereas GetBoundsInDots puts it on the height.
                this.WidthRequest = (content.OverrideLabelLength.Value / 10000.0).InchesToScreenDots();
            }


            if (this.EditorSurfaceProperties.PartInfo != null)
            {
                // The height follows the part's printable width.
                this.HeightRequest = this.EditorSurfaceProperties.PartInfo.LabelPagePrintableWidth.InchesToScreenDots();
            }

            return true;
        }

        /// <summary>
        /// Returns the entity position that centers the shape on one axis while keeping the other
        /// coordinate. The center is the midpoint of the restricted bounds when given, otherwise of
        /// the closest printable zone, and otherwise half the label's size. Null operands carry
        /// through the nullable arithmetic, so each ?? falls to the next source.
        /// </summary>
        private PointF GetCenterPositionForShape(IShape shape, CenterObject centerType, Microsoft.Maui.Graphics.Rect? restrictedBounds = null)
        {
            ZoneItem printZone = this.FindClosestPrintZone(shape.BoundsInScreenDots);
            double coordinate;

            if (centerType == PE.LabelEditor.Mobile.Enums.CenterObject.Horizontal)
            {
                var restrictedLeft = restrictedBounds?.ScreenDotsToInches().Left;
                var restrictedRight = restrictedBounds?.ScreenDotsToInches().Right;
                var restrictedSum = restrictedLeft + restrictedRight;
                var div = 2;
                var restrictedCenter = restrictedSum / div;
                var left = printZone?.BoundsRectInInches.Left;
                var right = printZone?.BoundsRectInInches.Right;
                var zoneSum = left + right;
                var zoneCenter = zoneSum / div;
                // For example, a zone from 0.5 to 3.5 inches gives a center of 2.0. Subtracting
                // half of a 1.0-inch entity width below gives an X of 1.5.
                coordinate = restrictedCenter ?? zoneCenter ?? this.Bounds.Width.ScreenDotsToInches() / 2.0;

                coordinate = Math.Abs(coordinate - shape.LabelEntity.Width / 2.0);
                return new PointF((float)coordinate, shape.LabelEntity.Position.Y);
            }
            else
            {
                var restrictedbottom = restrictedBounds?.ScreenDotsToInches().Bottom;
                var restrictedTop = restrictedBounds?.ScreenDotsToInches().Top;
                var restrictedSum = restrictedbottom + restrictedTop;
                var div = 2;
                var restrictedCenter = restrictedSum / div;
                var bottom = printZone?.BoundsRectInInches.Bottom;
                var top = printZone?.BoundsRectInInches.Top;
                var zoneSum = bottom + top;
                var zoneCenter = zoneSum / div;
                // The vertical case uses the same chain, taking the top and bottom edges and half
                // the label's height as the last fallback.
                coordinate = restrictedCenter ?? zoneCenter ?? this.Bounds.Height.ScreenDotsToInches() / 2.0;

                coordinate = Math.Abs(coordinate - shape.LabelEntity.Height / 2.0);
                return new PointF(shape.LabelEntity.Position.X, (float)coordinate);
            }
        }

        /// <summary>
        /// Checks each top-level shape, then one level into containers. Deeper nesting is not
        /// searched, and null is returned when no ID matches.
        /// </summary>
        private ShapeBase GetShapeByEntityID(Guid Id)
        {
            ShapeBase shapeOut = null;
            foreach (IShape elem in this.GetShapes())
            {
                if (elem.LabelEntity.ID == Id)
                {
                    shapeOut = (ShapeBase)elem;
                    break;
                }

                if (elem is IShapeContainer shapeContainer)
                {
                    foreach (IShape deepElem in shapeContainer.Shapes)
                    {
                        if (deepElem.LabelEntity.ID == Id)
                        {
                            shapeOut = (ShapeBase)deepElem;
                            break;
                        }
                    }
                }
            }

            return shapeOut;
        }

        /// <summary>
        /// Adds a shape to the group, marks it and the group selected, and selects its entity in
        /// the SelectionManager. It returns true only when the shape was newly added, and false for
        /// a shape already in the group or for the group itself.
        /// </summary>
        internal bool SelectTheShapeInternal(IShape theShape)
        {
            if (theShape == this.SelectionGroup) return false;
            var isSelected = false;
            if (!this.SelectionGroup.Shapes.Contains(theShape))
            {
                //Show the shape as selected and send message
                this.SelectionGroup.AddShape(theShape);
                theShape.Select();
                this.SelectionGroup.Select();
                if (theShape.LabelEntity != null)
                {
                    this.SelectionManager.SelectLabelEntity(theShape.LabelEntity, this.LabelNumber, this.Region);
                }

                isSelected = true;
            }

            return isSelected;
        }

        /// <summary>
        /// Handle size depends on zoom, so a change rebuilds the visuals around the first selected
        /// shape that is not a stacked text shape. The same zoom value changes nothing.
        /// </summary>
        public void SetZoom(double zoom)
        {
            if (this._zoom != zoom)
            {
                this._zoom = zoom;
                ShapeBase shape = this._mainLayout.Children.OfType<ShapeBase>().Where(s => s is not StackedTextShape).FirstOrDefault(s => s.IsSelected);
                if (shape != null)
                {
                    this.DeleteSelectionVisuals();
                    this.CreateSelectionVisuals(shape);
                }
            }
        }

        /// <summary>
        /// Always removes existing frames first, even when it then returns early. It builds a frame
        /// over the shape's bounds, or over the entity's locked bounds when the entity is
        /// bounds-locked. Resizable shapes outside a running template also get handles, each with
        /// its own pan recognizer.
        /// </summary>
        private void CreateSelectionVisuals(ShapeBase shape)
        {
            this.RemoveSelectionFrame();
            if (shape == null || shape is StackedTextShape || !this.EditorSurfaceProperties.ShowSelectionVisuals) return;

            var richTextShape = shape as RichTextShape;
            Microsoft.Maui.Graphics.Rect boundsRect = shape.Bounds;
            var selectObj = new SelectedObjectVisual();

            // Text lines of a stacked shape and bounds-locked entities get a solid frame.
            if (richTextShape.IsPartOfStackedTextShape())
            {
                selectObj.IsDashed = false;
            }

            //Adjust the selection shape bounds for Object with bounds locked to boundary.
            if (shape.LabelEntity != null && shape.LabelEntity.IsBoundsLockedEntity())
            {
                boundsRect = Microsoft.Maui.Graphics.Rect.FromLTRB(shape.LabelEntity.GetLeftBound(), shape.LabelEntity.GetTopBound(),
                    shape.LabelEntity.GetRightBound(), shape.LabelEntity.GetBottomBound());
                selectObj.IsDashed = false;
            }

            AbsoluteLayout.SetLayoutBounds(selectObj, boundsRect);
            this._mainLayout.Children.Add(selectObj);
            selectObj.Arrange(boundsRect);

            //Add the resizing handles if the entity can be resized and it is not a running template.
            if (!this.EditorSurfaceProperties.IsRunningTemplate && shape.LabelEntity.CanResize)
            {
                IList<HandleBase> handles = shape.CreateShapeHandles(this.HandleColor, this.SecondaryHandleColor, this._zoom);
                foreach (HandleBase handle in handles)
                {
                    var panGesture = new PanGestureRecognizer();
                    panGesture.PanUpdated += this.OnHandlePanned;

                    handle.GestureRecognizers.Add(panGesture);

                    // Layout bounds and Arrange both use the handle's top-left corner computed
                    // from its center, so the handle stays centered on its point after later
                    // layout passes.
                    AbsoluteLayout.SetLayoutBounds(
                        handle, new Microsoft.Maui.Graphics.Rect(this.GetHandleLocationPoint(handle),
                            new Size(handle.WidthRequest, handle.HeightRequest)));

                    this._mainLayout.Children.Add(handle);
                    handle.Measure(double.PositiveInfinity, double.PositiveInfinity);
                    handle.Arrange(new Microsoft.Maui.Graphics.Rect(this.GetHandleLocationPoint(handle),
                        new Size(handle.WidthRequest, handle.HeightRequest)));

                    // Offsetting by minus the label's location moves its rectangle to (0, 0), the
                    // coordinate space the handles use. Only handles whose visible area overlaps
                    // the label may resize.
                    handle.AllowResize = this.Bounds.Offset(-this.Bounds.Location.X, -this.Bounds.Location.Y)
                        .IntersectsWith(handle.VisibleBounds);
                }
            }
        }

        /// <summary>
        /// Top-left corner of a handle centered on its Location. Half the width is subtracted on
        /// both axes; for example, Location (50, 30) with width 20 gives (40, 20).
        /// </summary>
        private Microsoft.Maui.Graphics.Point GetHandleLocationPoint(HandleBase handle)
        {
            var handleWidth = handle.WidthRequest;
            var locX = handle.Location.X;
            var locY = handle.Location.Y;
            return new Point(locX - handleWidth / 2.0, locY - handleWidth / 2.0);
        }

        /// <summary>
        /// Builds one shape per entity, skipping those the factory returns null for, and adds the
        /// shapes rebuilt from zone containers. They are ordered with preprinted graphics first,
        /// then by ascending ZOrder, so later shapes come later in the layout. In line mode only
        /// stacked text shapes and images flagged as preprinted are added; in other modes every
        /// shape is added.
        /// </summary>
        private void CreateShapesUsingLabelEntities()
        {
            // A label number of -1 builds no shapes.
            if (this.Region == null || this.LabelNumber == -1) return;

            LabelContent labelContent = this.Region.LabelContents.Find(this.LabelNumber);

            if (labelContent != null)
            {
                var shapeList = new List<IShape>();

                foreach (EntityBase entity in labelContent.LabelEntities)
                {
                    IShape shape = ShapeFactory.GetShape(entity.ShapeTypeId, entity, this.LabelNumber);
                    if (shape != null)
                    {
                        shapeList.Add(shape);
                    }
                }

                var zoneContainers = labelContent.LabelEntities.OfType<ZoneContainerEntity>();
                shapeList.AddRange(ZoneContainerFactory.RecreateZoneShapes(this.Region, zoneContainers, this.LabelNumber));

                // OrderByDescending on a bool puts true first, so preprinted graphics lead the
                // list.
                IOrderedEnumerable<IShape> shapes = shapeList.OrderByDescending(s => s.LabelEntity.IsPreprintedGraphic()).ThenBy(s => s.LabelEntity.ZOrder);

                foreach (IShape shape in shapes)
                {
                    bool add = false;
                    var stackedTextShape = shape as StackedTextShape;

                    if (this.EditorSurfaceProperties.IsLineMode)
                    {
                        if (stackedTextShape != null)
                        {
                            add = true;
                            //Only Primary Zone's shapes are added to the DesignArea
                            stackedTextShape.Region = this.Region;
                            // Each stacked shape gets the region and the default properties of its
                            // zone before it is added, so it is fully set up when AddShapeToLabel
                            // lays it out.
                            stackedTextShape.DefaultProperties = this.EditorSurfaceProperties.GetDefaultProperties(stackedTextShape.ZoneId);
                            // When no zone matches the container's ZoneId, the first printable
                            // zone is used. First throws if Zones has no printable zone at all.
                            stackedTextShape.ParentZone = this.Zones.FirstOrDefault(z => z.Id == stackedTextShape.GetZoneContainer().ZoneId)
                                                          ?? this.Zones.First(z => z.Type == ZoneType.Printable);
                        }

                        //The ImageShape is only added to the designArea if IsPrePrintedImage is True
                        var imageShape = shape as ImageShape;
                        if (imageShape != null)
                        {
                            // An image with no IsPrePrintedImage key, or with the key set to
                            // false, is not added in line mode.
                            if (imageShape.ImageEntity.ContainsBooleanPropertyKey(nameof(ImageProperties.IsPrePrintedImage)))
                            {
                                if (imageShape.ImageEntity.GetBoolProperty(nameof(ImageProperties.IsPrePrintedImage)))
                                {
                                    add = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        //in non-LineMode - WiremarkedEntities are in the ZoneContainer Entity and need to be loaded.
                        if (stackedTextShape == null || !this.EditorSurfaceProperties.IsLineMode) add = true;
                    }


                    if (add)
                    {
                        this.AddShapeToLabel(shape);
                        shape.ShapeAddedToLabel();
                    }
                }
            }
        }

        /// <summary>
        /// Ignores senders that are not selectable shapes, and taps during a handle drag. The first
        /// tap after a shape drag only clears IsPanning. Selection itself is left to whoever
        /// receives the ShapeTappedMessage.
        /// </summary>
        private void OnShapeTapped(object sender, EventArgs e)
        {
            if (sender is not ShapeBase shape || shape.CanSelect is false) return;

            //Prevent tapping on shape while dragging on handle.
            if (this.IsHandlePanning) return;


            //Only send tapped if there was no panning
            if (this.IsPanning)
            {
                this.IsPanning = false;
                return;
            }

            WeakReferenceMessenger.Default.Send(new ShapeTappedMessage(this, (ShapeBase)sender));
            
            //LOT-2461 wiremarks do not show up when clicked in groups of 3 or more, so this redraws them all when one is clicked 
            if (this.EditorSurfaceProperties.IsLineMode && this._mainLayout.Children.OfType<StackedTextShape>().Any(sts => sts.IsWiremarkMode))
            {
                foreach (RichTextShape richTextShape in this._mainLayout.Children.OfType<RichTextShape>())
                {
                    richTextShape.Draw();
                }
            }
        }

        /// <summary>
        /// Hides or shows the handles and frames without removing them. Drags use it so the visuals
        /// can reappear at their updated positions.
        /// </summary>
        private void SetSelectionVisualsIsVisible(bool isVisible)
        {
            foreach (HandleBase handle in this._mainLayout.Children.OfType<HandleBase>())
            {
                handle.IsVisible = isVisible;
            }

            //Show the selection Frame
            foreach (SelectedObjectVisual selectionFrame in this._mainLayout.Children.OfType<SelectedObjectVisual>())
            {
                selectionFrame.IsVisible = isVisible;
            }
        }

        /// <summary>
        /// Unsubscribes OnHandlePanned before removing each handle, so a handle taken out of the
        /// layout no longer calls back into this label. CreateSelectionVisuals gives each handle
        /// exactly one pan recognizer, which is the one removed here.
        /// </summary>
        private void DeleteSelectionVisuals()
        {
            foreach (HandleBase handle in this._mainLayout.Children.OfType<HandleBase>().ToList())
            {
                var oldGesture = handle.GestureRecognizers.OfType<PanGestureRecognizer>().FirstOrDefault();
                if (oldGesture != null)
                {
                    oldGesture.PanUpdated -= this.OnHandlePanned;
                    handle.GestureRecognizers.Remove(oldGesture);
                }

                this._mainLayout.Children.Remove(handle);
            }

            //Remove the Selection Frame
            this.RemoveSelectionFrame();
        }

        /// <summary>
        /// Drags a preview copy while the original shape stays hidden in place, then commits the
        /// move on Completed or Canceled. Stacked text shapes and their text lines cannot be
        /// dragged, and neither can any shape while a handle drag is in progress. Canceled is
        /// handled like Completed, so the preview's last position is committed either way.
        /// </summary>
        private void OnShapePanned(object sender, PanUpdatedEventArgs e)
        {
            var shape = sender as ShapeBase;
            if (this.IsHandlePanning || shape == null || e == null || shape is StackedTextShape || shape.GetParentStackedTextShape() != null) return;

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    this.SetSelectionVisualsIsVisible(false);
                    if (shape.IsVisible) shape.IsVisible = false;
                    // The preview is built from the same entity and added through AddShapeToLabel,
                    // so it gets its own automation id and layout bounds.
                    this._previewShape =
                        (ShapeBase)ShapeFactory.GetShape(shape.LabelEntity.ShapeTypeId, shape.LabelEntity, this.LabelNumber);
                    this.AddShapeToLabel(this._previewShape);
                    break;

                case GestureStatus.Running:

                    if (this._previewShape == null)
                    {
                        return;
                    }

                    // TotalX and TotalY are measured from where the drag began. Because the
                    // original shape does not move, adding them to its X and Y gives the preview's
                    // position.
                    var newPositionAndSize = new Microsoft.Maui.Graphics.Rect(shape.X + e.TotalX, shape.Y + e.TotalY,
                        this._previewShape.Width, this._previewShape.Height);
                    newPositionAndSize = this.ConstrainRectToLabel(newPositionAndSize);


                    // Moves under about 4 dots on both axes are ignored and IsPanning stays false,
                    // so a slightly shaky tap still counts as a tap. For example, a drag of (3, 2)
                    // changes nothing.
                    if (Math.Abs(newPositionAndSize.X - shape.X) > 4 || Math.Abs(newPositionAndSize.Y - shape.Y) > 4)
                    {
                        this._previewShape.Measure(double.PositiveInfinity, double.PositiveInfinity);
                        this._previewShape.Arrange(newPositionAndSize);
                        AbsoluteLayout.SetLayoutBounds(this._previewShape, newPositionAndSize);

                        this.IsPanning = true;
                        WeakReferenceMessenger.Default.Send(new ShapeLocationUpdatedMessage(this, this._previewShape));
                    }

                    break;

                case GestureStatus.Completed:
                case GestureStatus.Canceled:

                    if (this._previewShape == null)
                    {
                        return;
                    }

                    List<MovedEntity> movedEntities = new List<MovedEntity>();

                    // Starts from the preview's current position, not from the gesture totals.
                    var finalPositionAndSize = new Microsoft.Maui.Graphics.Rect(this._previewShape.X, this._previewShape.Y,
                        this._previewShape.Width, this._previewShape.Height);
                    finalPositionAndSize = this.ConstrainRectToLabel(finalPositionAndSize);

                    // Captured before LayoutShapeAndEntityToBounds overwrites the entity position,
                    // so the undo record has both ends of the move.
                    PointF oldLocation = shape.LabelEntity.Position;

                    this.LayoutShapeAndEntityToBounds(shape, finalPositionAndSize);

                    PointF newLocation = shape.LabelEntity.Position;
                    movedEntities.Add(new MovedEntity(shape.LabelEntity, oldLocation, newLocation));

                    //Also update any objects related to the shape being moved.
                    //	If this shape is StaticText, then any linked hintText shapes sharing the same text should move with the StaticText.
                    //	If this shape is hintText, then any copies of the hintText shape on other labels should move with the shape.
                    //	For non-related shapes: entities with BoundsLocked should be updated with new position. The LabelEntity 'Position' from the shape being moved also needs to be updated.
                    List<EntityBase> relatedEntities = CymeNia.UDF.Region.GetAllRelatedDataBoundEntites(this.Region.GetEntitiesByLabelNumber(),
                        new[] { shape.LabelEntity }).Where(ent => ent != shape.LabelEntity).ToList();
                    // Union merges the object copies with the data-bound entities without
                    // duplicates.
                    relatedEntities = relatedEntities.Union(ObjectCopiesHelper.GetRelatedEntities(shape.LabelEntity)).ToList();
                    List<EntityBase> linked = shape.LabelEntity.ParentRegion
                        ?.GetAllMirrorLinkedEntities(shape.LabelEntity).OfType<EntityBase>().ToList();

                    //Move the linked shape
                    if (linked != null && linked.Any())
                    {
                        var side = linked.FirstOrDefault()?.GetMirroredSide();
                        List<EntityBase> linkedOnTheSameSide = shape.LabelEntity.ParentRegion
                            ?.GetAllMirrorLinkedEntitiesOnTheSameSide(side ?? -1).OfType<EntityBase>().ToList();
                        foreach (EntityBase entityBase in linked)
                        {
                            PointF o = entityBase.Position;
                            // Each mirror-linked entity is placed at the point mirrored from the
                            // moved entity into the other printable zone.
                            entityBase.Position = this.GetLinkedPoint(shape.LabelEntity);

                            movedEntities.Add(new MovedEntity(entityBase, o, entityBase.Position));
                        }

                        // Linked entities on the same side are dropped from the related list, so
                        // the later loop does not also snap them to the moved entity's position.
                        if (relatedEntities.Any())
                        {
                            if (linkedOnTheSameSide != null)
                            {
                                foreach (EntityBase linkedEntity in linkedOnTheSameSide)
                                {
                                    relatedEntities.Remove(linkedEntity);
                                }
                            }
                        }

                        //This message can update the Mirror linked zone shapes.
                        WeakReferenceMessenger.Default.Send(new MirrorLinkedPropertiesUpdatedMessage());
                    }

                    // The preview is removed and the original shown only after the entity position
                    // has been written, so the original reappears at its new place.
                    this._mainLayout.Children.Remove(this._previewShape);
                    this._previewShape = null;
                    shape.IsVisible = true;

                    //Update ObjectCopies
                    //Shape and Shape.Label.Entity should be updated first.
                    ((EditorSurface)this.EditorSurfaceProperties).ResizeContinuousFitToContentLabelContents();
                    // Handles are moved while still hidden and shown again on the next line.
                    this.UpdateHandlePositions(shape);
                    this.SetSelectionVisualsIsVisible(true);

                    //Force the move on all bound entities.
                    if (relatedEntities.Any())
                    {
                        foreach (EntityBase relatedEntity in relatedEntities)
                        {
                            // Every related entity is put at exactly the moved entity's position,
                            // and its mirror links are updated after it.
                            movedEntities.Add(new MovedEntity(relatedEntity, relatedEntity.Position, shape.LabelEntity.Position));
                            relatedEntity.Position = shape.LabelEntity.Position;
                            //set mirrorlinked entities of the over-positioned entity
                            this.EditorSurfaceProperties.UpdateMirrorLinkedEntities(relatedEntity);
                        }

                        // The message sends -1 when other entities or object copies changed, and
                        // this label's number when only this label is affected.
                        WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
                    }
                    else if (shape.LabelEntity.IsEntityObjectCopiedToAllOrX())
                    {
                        //trigger redraw label 
                        WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
                    }
                    else
                    {
                        WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(this.LabelNumber));
                    }

                    // A null shape in this message marks the end of the drag.
                    WeakReferenceMessenger.Default.Send(new ShapeLocationUpdatedMessage(this, null));

                    this.EditorSurfaceProperties.SelectionPropertiesInstance.Reload();
                    // All moves from this drag, including the shape, its linked entities and the
                    // related entities, go into a single undo item pushed last.
                    this.EditorSurfaceProperties.PushUndoItem(new MoveSelectionHistoryItem(movedEntities));
                    break;
            }
        }

        /// <summary>
        /// Every IShape child except the selection group.
        /// </summary>
        internal IEnumerable<IShape> GetShapes()
        {
            return this._mainLayout.Children.OfType<IShape>().Where(s => s != this.SelectionGroup);
        }

        /// <summary>
        /// Resizes the shape live while a handle is dragged, then commits on Completed or Canceled.
        /// It is async void because the commit awaits the background resize of related entities.
        /// Later steps therefore run on whatever context that await resumes on, and any exception
        /// after the await is not seen by the gesture caller.
        /// </summary>
        private async void OnHandlePanned(object sender, PanUpdatedEventArgs e)
        {
            if (sender is not HandleBase handle) return;
            GestureStatus status = e.StatusType;

            switch (status)
            {
                case GestureStatus.Started:
                    // Visuals are hidden for the whole drag and shown again on completion.
                    this.SetSelectionVisualsIsVisible(false);

                    // The before values are captured here, because Running overwrites the entity's
                    // size and position.
                    this._originalShapePositionBeforeResize = handle.Shape.LabelEntity.Position;
                    this._originalShapeSizeFBeforeResize = new SizeF((float)handle.Shape.LabelEntity.Width, (float)handle.Shape.LabelEntity.Height);

                    this._originalShapeDensityBeforeResize = handle.Shape.LabelEntity is BarcodeEntity startBarcodeEntity ? startBarcodeEntity.Density : 0;

                    handle.Shape.OnResizeStarted();
                    this.IsHandlePanning = true;
                    break;

                case GestureStatus.Running:
                    if (this.IsHandlePanning == false)
                    {
                        return;
                    }

                    // The new handle center is the visible center plus the drag totals. It is
                    // clamped first to the label and then to the handle's own rule.
                    Microsoft.Maui.Graphics.Point oldHandleCenterPoint = handle.GetCenterOfVisibleHandle();
                    Microsoft.Maui.Graphics.Point newHandleCenterPoint =
                        new Microsoft.Maui.Graphics.Point(oldHandleCenterPoint.X + e.TotalX, oldHandleCenterPoint.Y + e.TotalY);

                    newHandleCenterPoint = this.ConstrainPointToLabel(newHandleCenterPoint);
                    newHandleCenterPoint = handle.Constrain(newHandleCenterPoint);
                    Microsoft.Maui.Graphics.Rect boundsInDots;

                    try
                    {
                        // If the bounds cannot be computed, the error is logged and this update is
                        // skipped, leaving the shape as it was.
                        boundsInDots = handle.CalculateShapeBoundsBasedOnNewHandleLocation(newHandleCenterPoint, new Microsoft.Maui.Graphics.Size(this.Width, this.Height));
                    }
                    catch (Exception exception)
                    {
                        CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), exception, "Error trying to pan handle.");
                        return;
                    }


                    // Width and height are kept at 10 dots or more. Reaching the minimum also ends
                    // panning, so later Running events return early until a new drag starts, while
                    // Completed still commits.
                    if (boundsInDots.Width < 10)
                    {
                        boundsInDots = new Microsoft.Maui.Graphics.Rect(boundsInDots.Location,
                            new Size(10, boundsInDots.Height));
                        this.IsHandlePanning = false; //You can't pan again.
                    }

                    if (boundsInDots.Height < 10)
                    {
                        boundsInDots = new Microsoft.Maui.Graphics.Rect(boundsInDots.Location,
                            new Size(boundsInDots.Width, 10));
                        this.IsHandlePanning = false; //You can't pan again.
                    }

                    handle.Shape.SetShapeBounds(boundsInDots);

                    if (Device.RuntimePlatform == Device.iOS && handle.Shape is RichTextShape)
                    {
                        handle.Shape.Draw(true);
                    }

                    break;
                case GestureStatus.Completed:
                case GestureStatus.Canceled:
                    // Stays 0 unless the shape is a barcode, in which case it takes the barcode's
                    // resulting density.
                    double density = 0;
                    if (handle.Shape is BarcodeShape barcodeShape)
                    {
                        var barcodeEntity = (BarcodeEntity)handle.Shape.LabelEntity;

                        // The entity size is recomputed from the barcode shape, and the shape is
                        // then snapped to the barcode's own bounds, which can differ from the
                        // dragged bounds.
                        barcodeShape.UpdateLabelEntitySize();
                        handle.Shape.SetShapeBounds(barcodeShape.BoundsInScreenDots.ToMauiRectangle());

                        this.EditorSurfaceProperties.SelectionPropertiesInstance.BarcodeProperties.Density = density = barcodeEntity.Density;
                        barcodeEntity = null;
                    }

                    this.UpdateHandlePositions(handle.Shape);

                    EntityBase resizedEntity = handle.Shape.LabelEntity;
                    PointF newPos = resizedEntity.Position;

                    List<ResizedEntity> resizedEntities = new List<ResizedEntity>();
                    // The first record is the resized entity itself, with before and after size,
                    // position and density. The four default points are left empty.
                    resizedEntities.Add(new ResizedEntity(resizedEntity, this._originalShapeSizeFBeforeResize,
                        new SizeF((float)resizedEntity.Width, (float)resizedEntity.Height),
                        this._originalShapePositionBeforeResize, newPos, default(PointF), default(PointF), default(PointF), default(PointF), this._originalShapeDensityBeforeResize, density));

                    //Handle resizing all objects that are related to that shape.
                    //	If this shape is StaticText, then any linked hintText shapes sharing the same text should resize
                    //	If the entity is part of boundsLocked entities, then all boundsLocked entites should be resized
                    //	If this entity is part copies of entities through ObjectCopies then all the copies should be sized.
                    List<EntityBase> allEntities = CymeNia.UDF.Region.GetAllRelatedDataBoundEntites(this.Region.GetEntitiesByLabelNumber(),
                        new[] { handle.Shape.LabelEntity }).ToList();
                    allEntities = allEntities.Union(ObjectCopiesHelper.GetRelatedEntities(handle.Shape.LabelEntity)).ToList();
                    List<EntityBase> linked = resizedEntity.ParentRegion
                        ?.GetAllMirrorLinkedEntities(resizedEntity).OfType<EntityBase>().ToList();

                    //Apply the changes for linked objects
                    if (linked != null && linked.Any())
                    {
                        var side = linked.FirstOrDefault()?.GetMirroredSide();
                        List<EntityBase> linkedOnTheSameSide = resizedEntity.ParentRegion?.GetAllMirrorLinkedEntitiesOnTheSameSide(side ?? -1).OfType<EntityBase>().ToList();
                        foreach (EntityBase entityBase in linked)
                        {
                            PointF o = entityBase.Position;
                            entityBase.Position = this.GetLinkedPoint(handle.Shape.LabelEntity);

                            // Scale factors are new size over original size, and they are skipped
                            // when either original dimension is 0 to avoid division by zero. For
                            // example, going from 2.0 × 1.0 to 3.0 × 0.5 resizes linked entities
                            // by 1.5 and 0.5.
                            if (this._originalShapeSizeFBeforeResize.Width != 0 && this._originalShapeSizeFBeforeResize.Height != 0)
                            {
                                var widthPercentDifference = resizedEntity.Width / this._originalShapeSizeFBeforeResize.Width;
                                var heightPercentDifference = resizedEntity.Height / this._originalShapeSizeFBeforeResize.Height;
                                entityBase.Resize(widthPercentDifference, heightPercentDifference);

                                // Auto-fit rich text is refitted after the scale so its text
                                // matches the new size.
                                if (entityBase is RichTextEntity { AutoFit: true } richTextEntity)
                                    this.EditorSurfaceProperties.UpdateRichtextEntityBasedOnAutofitProperties(richTextEntity);
                            }

                            resizedEntities.Add(new ResizedEntity(entityBase, this._originalShapeSizeFBeforeResize,
                                new SizeF((float)entityBase.Width, (float)entityBase.Height), previousPosition: o,
                                newPosition: entityBase.Position, default(PointF), default(PointF), default(PointF),
                                default(PointF), this._originalShapeDensityBeforeResize, density));

                            o = default(PointF);
                        }

                        //Remove all the linked entities that linked shape passed as a param can effect
                        if (allEntities.Any())
                        {
                            if (linkedOnTheSameSide != null)
                            {
                                foreach (EntityBase linkedEntity in linkedOnTheSameSide)
                                {
                                    allEntities.Remove(linkedEntity);
                                }
                            }

                        }

                        //This message can update the Mirror linked zone shapes.
                        WeakReferenceMessenger.Default.Send(new MirrorLinkedPropertiesUpdatedMessage());
                    }

                    // The undo item is pushed here, before the related entities below are resized
                    // and repositioned.
                    this.EditorSurfaceProperties.PushUndoItem(new ResizeSelectionHistoryItem(resizedEntities));

                    //Turn the button visibility on
                    this.SetSelectionVisualsIsVisible(true);

                    //Keep the new shape dimensions synchronized. 
                    this.InvalidateLayout();

                    if (allEntities.Any())
                    {
                        // ShapeResizingMessage(true) and (false) bracket the background resize so
                        // listeners know when it is in progress.
                        WeakReferenceMessenger.Default.Send(new ShapeResizingMessage(true));
                        await this.ResizeAllLinkedObjects(handle, allEntities.ToArray());
                        WeakReferenceMessenger.Default.Send(new ShapeResizingMessage(false));
                    }

                    this.IsHandlePanning = false;
                    this.EditorSurfaceProperties.SelectionPropertiesInstance.Reload();

                    //Workaround for LOT-2360 - iOS refresh (Label.Draw() AND Shape.Draw()) isn't propagating to the subviews GraphicViews. (Had to recreate the shape for the redraw to actually occur)
                    if (Device.RuntimePlatform == Device.iOS && (handle.Shape is RichTextShape or BarcodeShape))
                    {
                        // On iOS a resized rich text or barcode shape is replaced by a newly built
                        // one. Handles are pointed at the new shape before the old one is removed,
                        // and the selected and double-tapped state carries over.
                        var oldShape = handle.Shape;
                        IShape newShape = ShapeFactory.GetShape(handle.Shape.LabelEntity.ShapeTypeId, handle.Shape.LabelEntity,
                            this.LabelNumber);
                        foreach (HandleBase selectionGroupHandle in this._mainLayout.Children.OfType<HandleBase>())
                        {
                            selectionGroupHandle.Shape = (ShapeBase)newShape;
                        }

                        this._mainLayout.Children.Remove(oldShape);
                        this.AddShapeToLabel(newShape, oldShape.IsSelected);
                        ((ShapeBase)newShape).IsDoubleTapped = oldShape.IsDoubleTapped;
                        ((ShapeBase)newShape).ShapeAddedToLabel();
                    }

                    if (allEntities.Any())
                    {
                        foreach (EntityBase relatedEntity in allEntities)
                        {
                            PointF oldPos = relatedEntity.Position;
                            // Related entities take the resized entity's position, and each is
                            // recorded and has its mirror links updated.
                            relatedEntity.Position = handle.Shape.LabelEntity.Position;

                            resizedEntities.Add(new ResizedEntity(relatedEntity, this._originalShapeSizeFBeforeResize,
                                new SizeF((float)relatedEntity.Width, (float)relatedEntity.Height), previousPosition: oldPos,
                                newPosition: relatedEntity.Position, default(PointF), default(PointF), default(PointF),
                                default(PointF), this._originalShapeDensityBeforeResize, density));
                            this.EditorSurfaceProperties.UpdateMirrorLinkedEntities(relatedEntity);
                            oldPos = default(PointF);
                        }

                        // The message sends -1 when related entities changed and this label's
                        // number otherwise, as in the drag commit.
                        WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
                    }
                    else
                    {
                        WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(this.LabelNumber));
                    }

                    break;
            }
        }

        /// <summary>
        /// Maps an entity position from the printable zone holding its center to the other zone,
        /// using the first two printable zones in part order. It returns (0, 0) when the part has
        /// fewer than two printable zones.
        /// </summary>
        private PointF GetMirroredPointOnLabel(EntityBase entity, bool invert = false)
        {
            PointF returnValue = new PointF(0.0f, 0.0f);
            LabelPartInfo labelPartInfo = this.EditorSurfaceProperties.PartInfo;

            List<LabelZoneInfo> printableZoneInfosForIndex = labelPartInfo.Zones.Where(z => z.ZoneType == ZoneType.Printable).ToList();
            LabelOutputOrientation outputOrientation = labelPartInfo.OutputOrientation;

            //If there are not at least two printable zones, we cannot find a mirrored point there is nothing to mirror.
            if (printableZoneInfosForIndex == null || printableZoneInfosForIndex.Count < 2) return returnValue;

            //Create the two Rectangles that represent the printable zones on the label.
            //I tried to do locationFromRelative * labelSize but that doesn't account for the order of the printable zones (left and right or up and down)
            RectangleF printZoneA = printableZoneInfosForIndex[0].CreateFromLabelInfoZone();
            RectangleF printZoneB = printableZoneInfosForIndex[1].CreateFromLabelInfoZone();

            //If the objects print orientation is landscape, adjust the Zone rects to coordinants in that that orientation 
            if (outputOrientation == LabelOutputOrientation.Landscape)
            {
                // For landscape output both zones are rotated 90 degrees about the origin and
                // shifted right by the part height in inches, so they sit in the same coordinates
                // as the entity.
                var rotateTransform = new RotateTransform(90, 0, 0);

                printZoneA = rotateTransform.TransformBounds(printZoneA);
                printZoneA.X += (float)labelPartInfo.Height.PartDimensionInInches(); //Shift the X of A and B because of the rotation transform
                printZoneB = rotateTransform.TransformBounds(printZoneB);
                printZoneB.X += (float)labelPartInfo.Height.PartDimensionInInches(); //Shift the X of A and B because of the rotation transform
            }

            PointF centerOfEntityBounds = entity.GetBounds().GetCenter();
            RectangleF sourceRect = printZoneA;
            RectangleF destRect = printZoneB;

            if (printZoneA.Contains(centerOfEntityBounds))
            {
                sourceRect = printZoneA;
                destRect = printZoneB;
            }
            else if (printZoneB.Contains(centerOfEntityBounds))
            {
                sourceRect = printZoneB;
                destRect = printZoneA;
            }
            else
            {
                // When the center lies in neither zone, the closest zone is the source and the
                // other becomes the destination.
                sourceRect = centerOfEntityBounds.GetClosestRectangle(printZoneA, printZoneB);
                if (printZoneA == sourceRect)
                {
                    destRect = printZoneB;
                }
                else
                {
                    sourceRect = printZoneB;
                    destRect = printZoneA;
                }
            }

            // The entity's top-left position, not its center, is what gets mapped. The center only
            // chooses which zone is the source.
            PointF relativeLocation = sourceRect.GetRelativeLocationInRectangle(entity.Position);
            if (invert)
            {
                returnValue = destRect.GetInverseLocationFromRelativeLocation(relativeLocation, entity);
            }
            else
            {
                returnValue = destRect.GetMirrorLocationFromRelativeLocation(relativeLocation);
            }
            return returnValue;
        }

        /// <summary>
        /// Runs on a thread-pool thread through Task.Run. Each related entity takes the resized
        /// entity's bounds in inches, and rich text entities also copy its AutoFit and wrap
        /// settings.
        /// </summary>
        private async Task ResizeAllLinkedObjects(HandleBase handle, EntityBase[] allEntities)
        {
            await Task.Run(() =>
            {
                foreach (EntityBase entity in allEntities)
                {
                    var boundsInInches = handle.Shape.LabelEntity.GetBounds();

                    if (entity is RichTextEntity re)
                    {
                        re.AutoFit = ((RichTextEntity)handle.Shape.LabelEntity).AutoFit;
                        re.IsWrapText = ((RichTextEntity)handle.Shape.LabelEntity).IsWrapText;
                    }

                    this.UpdateEntityBoundsAndPosition(entity, boundsInInches);
                    GC.Collect(0);
                }
            });
        }

        /// <summary>
        /// Updates the <see cref="HandleBase"/> objects on the label to match where they are supposed to be.
        /// </summary>
        /// <param name="shape">The shape that is currently the selection so that the handle positions can be updated around it.</param>
        private void UpdateHandlePositions(ShapeBase shape)
        {
            shape.CalculateCornerHandlePositions(out RectangleF rotatedShapeRectInDots, out RotateTransform transform,
                out PointF topLeft, out PointF bottomRight, out PointF topRight, out PointF bottomLeft);

            shape.CalculateMiddleHandlePositions(rotatedShapeRectInDots, transform, out PointF topCenter, out PointF bottomCenter,
                out PointF middleLeft, out PointF middleRight);

            foreach (View view in this._mainLayout.Children)
            {
                var handle = view as HandleBase;
                var selectObj = view as SelectedObjectVisual;

                if (handle != null)
                {
                    switch (handle.HandleType)
                    {
                        case HandleType.BottomCenter:
                            this.UpdateHandle(handle, bottomCenter, topCenter);
                            break;

                        case HandleType.TopCenter:
                            this.UpdateHandle(handle, topCenter, bottomCenter);
                            break;

                        case HandleType.CenterLeft:
                            this.UpdateHandle(handle, middleLeft, middleRight);
                            break;

                        case HandleType.CenterRight:
                            this.UpdateHandle(handle, middleRight, middleLeft);
                            break;

                        case HandleType.TopLeft:
                            this.UpdateHandle(handle, topLeft, bottomRight);
                            break;

                        case HandleType.TopRight:
                            this.UpdateHandle(handle, topRight, bottomLeft);
                            break;

                        case HandleType.BottomLeft:
                            this.UpdateHandle(handle, bottomLeft, topRight);
                            break;

                        case HandleType.BottomRight:
                            this.UpdateHandle(handle, bottomRight, topLeft);
                            break;
                    }

                    handle.Measure(double.PositiveInfinity, double.PositiveInfinity);
                    handle.Arrange(new Microsoft.Maui.Graphics.Rect(this.GetHandleLocationPoint(handle), new Size(handle.WidthRequest, handle.HeightRequest)));
                    AbsoluteLayout.SetLayoutBounds(
                        handle, new Microsoft.Maui.Graphics.Rect(this.GetHandleLocationPoint(handle),
                            new Size(handle.WidthRequest, handle.HeightRequest)));

                    // The resize permission is recomputed after each move, since a handle can
                    // leave or re-enter the label area.
                    handle.AllowResize = this.Bounds.Offset(-this.Bounds.Location.X, -this.Bounds.Location.Y)
                        .IntersectsWith(handle.VisibleBounds);
                }

                if (selectObj != null)
                {
                    selectObj.Measure(double.PositiveInfinity, double.PositiveInfinity);
                    selectObj.Arrange(shape.RotatedBoundsInScreenDots.ToMauiRectangle());
                    AbsoluteLayout.SetLayoutBounds(selectObj, shape.RotatedBoundsInScreenDots.ToMauiRectangle());
                }
            }
        }

        /// <summary>
        /// Sets where the handle sits and the opposite point that the shape's resize is measured
        /// from.
        /// </summary>
        private void UpdateHandle(HandleBase handle, PointF handlePoint, PointF anchorPoint)
        {
            handle.Location = handlePoint.ToMauiPoint();
            handle.AnchorPoint = anchorPoint.ToMauiPoint();
        }

        /// <summary>
        /// Lay the shape and entity out to the provided rectangle bounds
        /// </summary>
        private void LayoutShapeAndEntityToBounds(ShapeBase shape, Rect boundsInDots)
        {
            shape.Measure(double.PositiveInfinity, double.PositiveInfinity);
            shape.Arrange(boundsInDots);
            AbsoluteLayout.SetLayoutBounds(shape, boundsInDots);

            //update the position of the entity's bounds (Change units from screen dots to inches).
            double entityWidthInDots = shape.LabelEntity.Width.InchesToScreenDots();
            double entityHeightInDots = shape.LabelEntity.Height.InchesToScreenDots();
            shape.LabelEntity.Position = new PointF((float)(boundsInDots.Center.X - entityWidthInDots / 2),
                    (float)(boundsInDots.Center.Y - entityHeightInDots / 2))
                .ScreenDotsToInches();
        }

        /// <summary>
        /// Moves the entity to the bounds' top-left and scales it by the target size over its
        /// current size. For example, 2 × 1 inches scaled to 3 × 2 uses factors 1.5 and 2.0.
        /// </summary>
        private void UpdateEntityBoundsAndPosition(EntityBase entity, RectangleF boundsInInches)
        {
            entity.Position = boundsInInches.Location;
            double widthPercentDifference = boundsInInches.Width / entity.Width;
            double heightPercentDifference = boundsInInches.Height / entity.Height;
            entity.Resize(widthPercentDifference, heightPercentDifference);
            
            // Auto-fit rich text is refitted to its new bounds, which are scaled by 96 before
            // being passed to the single-line auto-fit engine.
            if (entity is RichTextEntity richTextEntity && richTextEntity.AutoFit)
            {
                RectangleF bounds = richTextEntity.GetBounds();
                PE.Renderers.AutoFit.AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(richTextEntity, richTextEntity.Value,
                    new SizeF(bounds.Width * 96, bounds.Height * 96), false);
            }
        }
        /// <summary>
        /// Limits how far a dragged rectangle may extend past the label. The allowance is 20
        /// percent of the rectangle's size, or, when the rectangle is larger than the label, its
        /// size plus 15 minus the label's size. For example, on a 300-wide label a 100-wide
        /// rectangle gets a 20-dot allowance, so an X of -50 becomes -20 and a right edge of 350
        /// moves X to 220.
        /// </summary>
        private Rect ConstrainRectToLabel(Rect rectangle)
        {
            Rect labelBounds = this.Bounds;
            double allowXThresholdOffLabel = (rectangle.Width * Label._percentageAllowedOffLabel) / 100;
            double allowYThresholdOffLabel = (rectangle.Height * Label._percentageAllowedOffLabel) / 100;

            //If the bounds of the shape are larger than the label, allow that much more off label in that direction.
            if (labelBounds.Width < rectangle.Width) allowXThresholdOffLabel = rectangle.Width + 15 - labelBounds.Width;
            if (labelBounds.Height < rectangle.Height) allowYThresholdOffLabel = rectangle.Height + 15 - labelBounds.Height;

            if (!labelBounds.Contains(rectangle))
            {
                if (rectangle.Left < -allowXThresholdOffLabel)
                {
                    rectangle.X = -allowXThresholdOffLabel;
                }

                if (rectangle.Top < -allowYThresholdOffLabel)
                {
                    rectangle.Y = -allowYThresholdOffLabel;
                }

                if (rectangle.Right > labelBounds.Width + allowXThresholdOffLabel)
                {
                    // A rectangle wider than the label plus its allowance is put at X 0. For
                    // example, with a 300-wide label and a 400-wide rectangle the allowance is
                    // 115; since 400 < 415, a right edge past 415 moves X to 15 instead.
                    if (rectangle.Width >= labelBounds.Width + allowXThresholdOffLabel)
                    {
                        rectangle.X = 0;
                    }
                    else
                    {
                        rectangle.X = (labelBounds.Width + allowXThresholdOffLabel) - rectangle.Width;
                    }
                }

                if (rectangle.Bottom > labelBounds.Height + allowYThresholdOffLabel)
                {
                    if (rectangle.Height >= labelBounds.Height + allowYThresholdOffLabel)
                    {
                        rectangle.Y = 0;
                    }
                    else
                    {
                        rectangle.Y = (labelBounds.Height + allowYThresholdOffLabel) - rectangle.Height;
                    }
                }
            }

            return rectangle;
        }
        /// <summary>
        /// Clamps each coordinate into 0 to Width and 0 to Height. For example, (-5, 500) on a 300
        /// × 200 label becomes (0, 200).
        /// </summary>
        public Point ConstrainPointToLabel(Point thePoint)
        {
            var labelBounds = new Rect(0, 0, this.Width, this.Height);
            if (!labelBounds.Contains(thePoint))
            {
                var newX = Math.Min(thePoint.X, labelBounds.Width);
                var newY = Math.Min(thePoint.Y, labelBounds.Height);
                newX = Math.Max(0, newX);
                newY = Math.Max(0, newY);
                thePoint = new Point(newX, newY);
            }

            return thePoint;
        }

        /// <summary>
        /// Does nothing when no command is set or CanExecute refuses this label.
        /// </summary>
        private void RaiseSelectionChangedEvent()
        {
            if (this.SelectionChangedCommand != null && this.SelectionChangedCommand.CanExecute(this))
                this.SelectionChangedCommand.Execute(this);
        }

        /// <summary>
        /// Rebuilds Zones from the part. It returns without clearing the list when the surface has
        /// no part info. Continuous parts that match zone height to content work on a clone, so the
        /// shared part info is never changed. Only printable and nonprintable zones become items,
        /// and a part with no zones gets one item for the whole label.
        /// </summary>
        private void CreateZones()
        {
            if (this.EditorSurfaceProperties.PartInfo == null)
            {
                return;
            }

            this.Zones.Clear();
            LabelPartInfo partInfo = this.EditorSurfaceProperties.PartInfo;
            LabelContent labelContent = this.Region.LabelContents.Find(this.LabelNumber);

            if (partInfo.IsContinuous)
            {
                //for continuous is in line mode and autofit to content, the zones should reflect the length of the label maintaing x/y ratio of 160x1200(.5x6 inch label)
                if (this.EditorSurfaceProperties.IsMatchZoneHeightForContinuousParts)
                {
                    // An override length sets both the part height and every zone height, so the
                    // zones stretch with a fit-to-content label.
                    if (labelContent?.OverrideLabelLength != null)
                    {
                        partInfo = this.EditorSurfaceProperties.PartInfo.Clone();
                        partInfo.Height = labelContent.OverrideLabelLength.Value;
                        foreach (LabelZoneInfo zone in partInfo.Zones)
                        {
                            zone.Height = labelContent.OverrideLabelLength.Value;
                        }

                    }
                    else if (partInfo.Zones.Count > 0)
                    {
                        partInfo = this.EditorSurfaceProperties.PartInfo.Clone();
                        foreach (LabelZoneInfo zone in partInfo.Zones)
                        {
                            // Without an override, zone heights come from the printable length
                            // times 10000. For example, 6.0 becomes 60000.
                            zone.Height = (int)(partInfo.LabelPagePrintableLength * 10000);
                        }
                    }
                }
            }

            foreach (LabelZoneInfo zoneInfo in partInfo.Zones)
            {
                if (zoneInfo.ZoneType == ZoneType.Printable || zoneInfo.ZoneType == ZoneType.Nonprintable)
                {
                    var zoneItem = new ZoneItem(zoneInfo, partInfo, this.EditorSurfaceProperties.IsLayoutAcrossZones);
                    this.Zones.Add(zoneItem);
                }
            }

            if (partInfo.Zones.Count == 0)
            {
                var newItem = new ZoneItem(partInfo);
                if (labelContent != null && labelContent.OverrideLabelLength != null)
                {
                    // With no zones, the single item uses the override length when one is set, and
                    // the part's PrintableWidth otherwise.
                    newItem.UpdateFromPartInfo(partInfo, (int)labelContent.OverrideLabelLength);
                }
                else
                {
                    newItem.UpdateFromPartInfo(partInfo, partInfo.PrintableWidth);
                }

                this.Zones.Add(newItem);
            }
        }

        /// <summary>
        /// Refreshes the existing zone items in place, using the same cloning rules as CreateZones.
        /// It does not add or remove items, so a zone that is new to the part appears only after
        /// CreateZones runs again. Items are matched by zone Id and updated from a cloned zone
        /// info.
        /// </summary>
        public void UpdateZones()
        {
            LabelPartInfo partInfo = this.EditorSurfaceProperties.PartInfo;
            LabelContent labelContent = this.Region.LabelContents.Find(this.LabelNumber);

            if (partInfo.IsContinuous)
            {
                //for continuous is in line mode and autofit to content, the zones should reflect the length of the label maintaing x/y ratio of 160x1200(.5x6 inch label)
                if (this.EditorSurfaceProperties.IsMatchZoneHeightForContinuousParts)
                {
                    if (labelContent?.OverrideLabelLength != null)
                    {
                        partInfo = this.EditorSurfaceProperties.PartInfo.Clone();

                        partInfo.Height = labelContent.OverrideLabelLength.Value;
                        foreach (LabelZoneInfo zone in partInfo.Zones)
                        {
                            zone.Height = labelContent.OverrideLabelLength.Value;
                        }

                    }
                    else if (partInfo.Zones.Count > 0)
                    {
                        partInfo = this.EditorSurfaceProperties.PartInfo.Clone();
                        foreach (LabelZoneInfo zone in partInfo.Zones)
                        {
                            zone.Height = (int)(partInfo.LabelPagePrintableLength * 10000);
                        }
                    }
                }
            }

            foreach (LabelZoneInfo zoneInfo in partInfo.Zones)
            {
                ZoneItem zoneItem = this.Zones.FirstOrDefault(x => x.LabelZoneInfo != null && x.LabelZoneInfo.Id == zoneInfo.Id);
                if (zoneInfo.ZoneType == ZoneType.Printable || zoneInfo.ZoneType == ZoneType.Nonprintable)
                {
                    if (zoneItem != null)
                    {
                        var zoneInfoClone = (LabelZoneInfo)zoneInfo.Clone();
                        zoneItem.UpdateFromLabelZoneInfo(zoneInfoClone, partInfo, this.EditorSurfaceProperties.IsLayoutAcrossZones);
                    }
                }
            }

            if (partInfo.Zones.Count == 0)
            {
                ZoneItem zoneItem = this.Zones.FirstOrDefault();
                if (zoneItem != null)
                {
                    // The single no-zone item uses the printable length times 10000, or the
                    // override length when one is set.
                    var partWidth = (int)(partInfo.LabelPagePrintableLength * 10000);
                    if (labelContent != null && labelContent.OverrideLabelLength != null)
                    {
                        partWidth = labelContent.OverrideLabelLength.Value;
                    }

                    zoneItem.UpdateFromPartInfo(partInfo, partWidth);
                }
            }
        }

        /// <summary>
        /// Get the "index-th" printable zone that the Label has.
        /// </summary>
        /// <param name="index">The label-relative printable zone index</param>
        /// <returns>The index-th printable zone on this label.</returns>
        internal ZoneItem GetPrintableZoneByRelativeIndex(int index)
        {
            ZoneItem printZone = null;

            var currentIndex = 0;

            foreach (ZoneItem zoneInfo in this.Zones)
            {
                if (zoneInfo.Type == ZoneType.Printable)
                {
                    if (currentIndex == index)
                    {
                        printZone = zoneInfo;
                        break;
                    }

                    currentIndex++;
                }
            }

            return printZone;
        }

        /// <summary>
        /// Returns null when there is no printable zone. Intersect returns an empty rectangle when
        /// there is no overlap, giving an area of 0, which still beats the starting minimum. With
        /// no overlaps at all the first printable zone is therefore chosen, and on equal areas the
        /// earlier zone is kept.
        /// </summary>
        private ZoneItem FindClosestPrintZone(RectangleF boundRect)
        {
            ZoneItem closePrintZoneByArea = null;
            var minArea = double.MinValue;
            foreach (ZoneItem zone in this.Zones.Where(z => z.Type == ZoneType.Printable))
            {
                double zoneArea;
                // A zone that fully holds the shape is picked at once; otherwise the loop keeps
                // the zone with the largest overlap area.
                if (zone.BoundsRectInInches.InchesToScreenDots().ContainsWithRound(boundRect))
                {
                    closePrintZoneByArea = zone;
                    break;
                }

                //Zone is null calculate which zone the polygon is closest to.    
                RectangleF intersectRect = RectangleF.Intersect(zone.BoundsRectInInches.InchesToScreenDots(), boundRect);
                zoneArea = intersectRect.Width * intersectRect.Height;

                if (zoneArea > minArea)
                {
                    minArea = zoneArea;
                    closePrintZoneByArea = zone;
                }
            }

            return closePrintZoneByArea;
        }

        /// <summary>
        /// Builds the automation id from the shape kind and its content, adding an error suffix
        /// when the entity has an error. TemplateTextShape is checked before RichTextShape, so its
        /// own format applies if it is also a rich text shape.
        /// </summary>
        private void AssignAutomationId(IShape newShape)
        {
            string errorSuffix = newShape.LabelEntity.HasError ? "_error" : string.Empty;

            if (newShape is TemplateTextShape templateShape)
            {
                templateShape.AutomationId = templateShape.UdfRichText.HintText is not null
                    ? templateShape.UdfRichText.HintText.Text + "_Text" + errorSuffix //e.g. selecting a Billing.Card.PreviousBalance shape
                    : "Static_Text" + errorSuffix; //e.g. selecting a static text field without a hintname 
            }
            else if (newShape is RichTextShape richTextShape)
            {
                richTextShape.AutomationId = richTextShape.ParentGroup is StackedTextShape //e.g. selecting a line mode "Line2_Shipping.Recipient" field
                    ? $"Line{richTextShape.UdfRichText.LineNumber}_{richTextShape.UdfRichText.Value.Text}{errorSuffix}"
                    : richTextShape.UdfRichText.Value.Text + errorSuffix; //e.g. selecting a non line mode "Shipping.Recipient" field
            }
            else if (newShape is BarcodeShape barcodeShape)
            {
                barcodeShape.AutomationId =
                    $"{((BarcodeEntity)newShape.LabelEntity).BarcodeType}_{((BarcodeEntity)newShape.LabelEntity).Value}{errorSuffix}"; //e.g. Code128C_1234567890
            }
            else if (newShape is RectangleShape rectangleShape)
            {
                rectangleShape.AutomationId = $"{rectangleShape.GetType().Name}{errorSuffix}"; //e.g. RectangleShape
            }
            else
            {
                ((ShapeBase)newShape).AutomationId = $"{newShape.GetType().Name}{errorSuffix}";
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// raised when the control's size has changed.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (this._width != width || this._height != height)
            {
                if (this._width < width && this._mainLayout.Children.Any(h => h is HandleBase ho && !ho.AllowResize) && this.SelectionGroup.Shapes.Count > 0)
                {
                    this._width = width;
                    this._height = height;
                    this.DeleteSelectionVisuals();
                    this.CreateSelectionVisuals((ShapeBase)this.SelectionGroup.Shapes[0]);
                }
                this._width = width;
                this._height = height;
            }
        }

        /// <summary>
        /// In Print mode with a multi-column part, the measured width is scaled by
        /// MulitColumnDimensionWidth over Width. For example, 200 measured with Width 2 and
        /// MulitColumnDimensionWidth 6 gives 600. The result is also stored in DesiredSize.
        /// </summary>
        public override SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
        {
            var retVal = (Size)base.Measure(widthConstraint, heightConstraint, flags);

            if (this.EditorSurfaceProperties.DrawMode == DrawMode.Print && this.EditorSurfaceProperties.PartInfo.IsMultiColumn)
            {
                double ratio = retVal.Width / this.EditorSurfaceProperties.PartInfo.Width;
                retVal.Width = this.EditorSurfaceProperties.PartInfo.MulitColumnDimensionWidth * ratio;
            }
            this.DesiredSize = retVal;
            return retVal;

        }
        #endregion
    }
}
