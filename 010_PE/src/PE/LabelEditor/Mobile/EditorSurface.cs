/*
 * Hosts a label design for on-screen editing or print preview. Display takes a Design and
 * LabelPartInfo, resets the per-zone default properties and the selection, picks the first region
 * as active, and measures one LabelSurfaceView to fix LabelSurfaceSize. ShowLabelInSingleView or
 * ShowLabelsInPrintPreview then decides which label surfaces become visible. Edits such as
 * z-order, centering and moving run inside a DeclareChangeBlock scope and carry the change over to
 * data-bound or mirror-linked entities. The frame properties read the frame entity and send every
 * write through UpdateFrame. Shape taps come in through the weak reference messenger once
 * HandleMessageSubscriptions(true) has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Mobile.Utility_Classes;
using PE.LabelProperties;
using PE.PrinterServices;
using PE.Renderers;
using CymeNia.Common;
using static CymeNia.Common.DI;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using Region = CymeNia.UDF.Region;

namespace PE.LabelEditor.Mobile
{
    public partial class EditorSurface : ContentView, IEditorSurface
    {
        /// <summary>
        /// Raised only by the CurrentSelectedLabelNumber setter, with the new number, and only when
        /// the number actually changes.
        /// </summary>
        public event EventHandler<int> CurrentLabelNumberChangedEvent;
        public event EventHandler<EntityBase> PanEntityUnderPreviewArea;
        public event EventHandler<HistoryChangeArgs> UndoHistoryChangedEvent;
        public event EventHandler InsertDeleteLabelUndoOccurredEvent;
        public event EventHandler UpdateRelatedEntitiesEvent;
        public event EventHandler DoneUpdatingRelatedEntitiesEvent;
        
        private PrintPreviewLayout _printPreviewLayout;
        private bool _updateRelatedEntitiesRunning;
        private Region _region;
        /// <summary>
        /// Backing field of CurrentSelectedLabelNumber; Display resets it to 0 before loading a new
        /// design.
        /// </summary>
        private int _currentSelectedLabelIndex;
        private LabelPartInfo _partInfo;
        /// <summary>
        /// Static, so one lazily resolved instance is shared by every EditorSurface; it is filled
        /// on the first read of LabelLengthsDb.
        /// </summary>
        private static LabelLengthsDatabase _labelLengthsDatabase;
        private static PartsDatabase _partsDatabase;
        private bool _selectLabelSurfaceOnRealize;
        private int _labelNumberToSelectOnRealize;
        /// <summary>
        /// Starts at 10 and is read and written only through MaximumUndoCapacity, which applies no
        /// range check.
        /// </summary>
        private int _maximumUndoCapacity = 10;
        /// <summary>
        /// Keyed by zone Id. The constructor seeds one entry under Guid.Empty, so
        /// GetDefaultProperties has a fallback before Display runs; Display clears and rebuilds it
        /// for the part's zones.
        /// </summary>
        private readonly Dictionary<Guid, DefaultProperties> _defaultPropertiesCollection;
        private const double _topMargin = 20;
        private readonly List<AppChangedPropertiesEventArgs> _updateRelatedEventArgsList = new();

        public const string InitializationUndoHistoryBlockKey = "RichTextShapeCreation";

        /// <summary>
        /// Falls back to the view's own children when no print preview layout exists; if reading
        /// the layout's children throws, an empty list is returned instead of propagating.
        /// </summary>
        /// <summary>
        /// The views the surface shows: the label surface view of the single view, or those of the
        /// print preview layout.
        /// </summary>
        public new IReadOnlyList<Element> Children => EditorSurfaceChildren;

        private IReadOnlyList<Element> EditorSurfaceChildren
        {
            get
            {
                if (_printPreviewLayout is null)
                    return Content is null ? Array.Empty<Element>() : new Element[] { Content };

                try
                {
                    // ToList copies the children at this moment, so callers are not enumerating
                    // the live collection that ShowLabelsInPrintPreview clears on the main thread.
                    return _printPreviewLayout.Children.OfType<Element>().ToList();
                }
                catch
                {
                    return Array.Empty<Element>();
                }
            }
        }

#region Properties

#region Bindable Properties

        /// <summary>
        /// In Print mode, Display multiplies the measured label width by the part's columns per
        /// sheet.
        /// </summary>
        public DrawMode DrawMode
        {
            get => (DrawMode) GetValue(DrawModeProperty);
            set => SetValue(DrawModeProperty, value);
        }

        public double LabelSurfaceVerticalSpacing
        {
            get => (double) GetValue(LabelSurfaceVerticalSpacingProperty);
            set => SetValue(LabelSurfaceVerticalSpacingProperty, value);
        }

        public string DefaultText
        {
            get => (string) GetValue(DefaultTextProperty);
            set => SetValue(DefaultTextProperty, value);
        }

        public Color HandleColor
        {
            get => (Color) GetValue(HandleColorProperty);
            set => SetValue(HandleColorProperty, value);
        }

        public Color SecondaryHandleColor
        {
            get => (Color) GetValue(SecondaryHandleColorProperty);
            set => SetValue(SecondaryHandleColorProperty, value);
        }

#endregion

        /// <summary>
        /// Change notification fires only for a different instance; assigning the same region again
        /// is silent.
        /// </summary>
        public Region ActiveRegion
        {
            get => _region;
            set
            {
                if (!ReferenceEquals(_region, value))
                {
                    _region = value;
                    OnPropertyChanged(nameof(ActiveRegion));
                }
            }
        }

        /// <summary>
        /// Yields the active layer first and then the folder tab regions. When the active layer is
        /// a backer or front label, only tabs at the same TabPosition follow it.
        /// SelectionChangeZOrder pairs these yields by position with its two-slot dictionary
        /// arrays.
        /// </summary>
        public IEnumerable<Region> Regions
        {
            get
            {
                // Last change block in LIFO order is the active region
                var changeBlock   = UndoHistory.ChangeBlocks.LastOrDefault();
                // With no change block recorded, LastOrDefault gives null and ActiveRegion is used
                // instead.
                var activeLayer   = changeBlock?.CurrentRegion ?? ActiveRegion;
                var remainingTabs = LabelDesign.Regions.OfType<FolderTabRegion>();

                // If LIFO change block contains a backer or front change block
                if (activeLayer.RegionType is RegionType.Backer or RegionType.FrontLabel)
                {
                    // A backer or front label region must be a FolderTabRegion here, or the cast
                    // throws. The filter is lazy, so it runs only when the tabs are enumerated
                    // below.
                    remainingTabs = remainingTabs.Where(x => x.TabPosition == ((FolderTabRegion) activeLayer).TabPosition);
                }

                yield return activeLayer;

                foreach (var tab in remainingTabs)
                    yield return tab;
            }
        }

        /// <summary>
        /// The private setter notifies only on a new reference. Display raises PartInfo changed
        /// once more on its own, so listeners also hear about it when the same instance is passed
        /// again.
        /// </summary>
        public LabelPartInfo PartInfo
        {
            get => _partInfo;
            private set
            {
                if (!ReferenceEquals(_partInfo, value))
                {
                    _partInfo = value;
                    OnPropertyChanged(nameof(PartInfo));
                }
            }
        }

        /// <summary>
        /// Resolved from the DI container on first access and cached in the static field from then
        /// on.
        /// </summary>
        public static LabelLengthsDatabase LabelLengthsDb =>
            _labelLengthsDatabase ??= CymeNia.Common.DI.Container.GetInstance<LabelLengthsDatabase>();

        public bool IsLineMode { get; set; }

        public Design LabelDesign { get; set; }

        private Size LabelSurfaceSize { get; set; }

        public DisplayType CurrentDisplayType { get; private set; }

        /// <summary>
        /// Raises the PropertyChanged notification and then CurrentLabelNumberChangedEvent, both
        /// only when the value differs.
        /// </summary>
        public int CurrentSelectedLabelNumber
        {
            get => _currentSelectedLabelIndex;
            private set
            {
                if (_currentSelectedLabelIndex != value)
                {
                    _currentSelectedLabelIndex = value;
                    OnPropertyChanged(nameof(CurrentSelectedLabelNumber));
                    CurrentLabelNumberChangedEvent?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Null when no surface is selected or none of its labels belongs to ActiveRegion.
        /// SelectionChangeZOrder, CenterObject and MoveObject dereference it directly, so they need
        /// such a label.
        /// </summary>
        public Label CurrentSelectedLabel =>
            CurrentSelectedLabelSurface?.Labels?.FirstOrDefault(l => l.Region == ActiveRegion);

        /// <summary>
        /// Unregisters first so that calling with true again does not register twice;
        /// WeakReferenceMessenger throws on a duplicate registration for the same message type.
        /// Passing false only unregisters. The weak registration does not keep this view alive.
        /// </summary>
        internal void HandleMessageSubscriptions(bool subscribe)
        {
            WeakReferenceMessenger.Default.Unregister<ShapeTappedMessage>(this);

            if (subscribe)
            {
                WeakReferenceMessenger.Default.Register<ShapeTappedMessage>(this, (recipient, message) =>
                {
                    OnShapeTapped(message.Shape, message.Label);
                });
            }
        }

        public LabelSurface CurrentSelectedLabelSurface { get; private set; }

        public SelectionManager SelectionManager { get; }

        public SelectionProperties SelectionPropertiesInstance { get; }

        public bool AllowResizeLabelOnAutoSize { get; set; }

        /// <summary>
        /// Parses the frame entity's Name into FrameTypes. Gives null when there is no frame entity
        /// or the name is not a FrameTypes member.
        /// </summary>
        public FrameTypes? Frame
        {
            get
            {
                var frameEntity = GetFrameEntity();

                if (frameEntity != null)
                {
                    if (Enum.TryParse(frameEntity.Name, out FrameTypes mode))
                    {
                        return mode;
                    }
                }

                return null;
            }
            // Ignored when there is no design or the value equals the current frame. Otherwise the
            // frame is rebuilt with the current width, converted from points through dots to
            // inches.
            set
            {
                if (LabelDesign is null)
                {
                    return;
                }
                
                if(value == Frame)
                {
                    return;
                }

                UpdateFrame(value, FrameWidth.PointsToDots().DotsToInches());
            }
        }

        /// <summary>
        /// Expressed in points. The stored line thickness is in inches and is converted through
        /// dots. Reads 1 when there is no frame entity or it is not a polyline.
        /// </summary>
        public double FrameWidth
        {
            get
            {
                if (GetFrameEntity() is not ISupportPolyline polyline) return 1;

                return polyline.LineThickness.InchesToDots().DotsToPoints();
            }
            // Setting the same width, or setting it with no design loaded, does nothing. Otherwise
            // the frame is rebuilt with the current frame type and the new width in inches.
            set
            {
                if (LabelDesign is null)
                {
                    return;
                }
                
                if (value == FrameWidth)
                {
                    return;
                }

                UpdateFrame(Frame, value.PointsToDots().DotsToInches());
            }
        }

        /// <summary>
        /// Reads false when there is no frame. The setter changes the entity's flag first and then
        /// rebuilds the frame with the unchanged type and width, so the flag is carried into the
        /// rebuilt frame.
        /// </summary>
        public bool IsFrameCut
        {
            get
            {
                EntityBase frameEntity = GetFrameEntity();

                if(frameEntity is null)
                {
                    return false;
                }

                return frameEntity.CanCut;
            }
            set
            {
                EntityBase frameEntity = GetFrameEntity();

                if(frameEntity is null)
                {
                    return;
                }

                frameEntity.CanCut = value;

                UpdateFrame(Frame, FrameWidth.PointsToDots().DotsToInches());
            }
        }

        /// <summary>
        /// Unlike IsFrameCut, this reads true when no frame entity exists. The setter is a no-op in
        /// that case.
        /// </summary>
        public bool IsFramePrint
        {
            get
            {
                EntityBase frameEntity = GetFrameEntity();

                if (frameEntity is null)
                {
                    return true;
                }

                return frameEntity.CanPrint;
            }
            set
            {
                EntityBase frameEntity = GetFrameEntity();

                if (frameEntity is null)
                {
                    return;
                }

                frameEntity.CanPrint = value;

                UpdateFrame(Frame, FrameWidth.PointsToDots().DotsToInches());
            }
        }

        public bool IsRunningTemplate { get; set; }

        public IEnumerable<Type> SupportedEditableShapeTypes { get; set; }

        public bool IsMatchZoneHeightForContinuousParts { get; set; }

        public bool IsLayoutAcrossZones { get; set; }

        public bool IsPrintPreview { get; set; }

        private List<double> LabelHeights { get; set; }
        
        public bool DrawHashLinesOnUnprintableZones
        {
            get => (bool) GetValue(DrawHashLinesOnUnprintableZonesProperty);
            set => SetValue(DrawHashLinesOnUnprintableZonesProperty, value);
        }

        /// <summary>
        /// Created in the constructor with this surface as owner. Its OnChanged event is routed to
        /// UndoHistory_OnChanged.
        /// </summary>
        private CompositeUndoHistory UndoHistory { get; }

        internal CompositeHistoryItem ChangeBlockHistoryItem => UndoHistory.CurrentHistoryItem;

        public int MaximumUndoCapacity
        {
            get => _maximumUndoCapacity;
            set => _maximumUndoCapacity = value;
        }

#endregion

        public bool ShowSelectionVisuals { get; set; } = true;

        public bool CanZoomToFit { get; set; }

        /// <summary>
        /// Whether the labels are shown as the last zoom to fit left them: set once a zoom to fit has
        /// scaled and placed the surface, cleared when the user starts to pan or pinch.
        /// </summary>
        public bool IsZoomedToFit { get; set; }

        /// <summary>
        /// While set (a first-time coaching step is showing), taps on shapes neither select them nor
        /// mark them double-tapped.
        /// </summary>
        public bool FirstTimeTapShapeDisabled { get; set; }

        /// <summary>
        /// Reads PartInfo without a null check, so it is only meaningful after Display. All three
        /// conditions must hold: resizing allowed, auto-updating repeat length, and landscape
        /// output.
        /// </summary>
        public bool CanFitToContentForContinuous =>
            AllowResizeLabelOnAutoSize &&
            PartInfo.CanAutoUpdateRepeatLength() &&
            PartInfo.OutputOrientation == 
            LabelOutputOrientation.Landscape;

        /// <summary>
        /// Half the frame line width in inches added to a 0.05 inch base. With the default 1-point
        /// width, half of 1/72 inch is about 0.0069, giving roughly 0.0569 inch.
        /// </summary>
        private double FrameAdjustedCorner => 0.05 +
                                              FrameWidth.PointsToDots().DotsToInches() / 2;

        public Command<PinchGestureUpdatedEventArgs> LabelPinchGestureCommand { get; set; }

        public EditorSurface()
        {
            BackgroundColor = Color.FromRgba("#DBDBDBFF");

            // A tap on the surface background, outside any shape, deselects every label surface.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(DeselectAllLabelSurfaces)
            });

            _defaultPropertiesCollection = new Dictionary<Guid, DefaultProperties>
            {
                {
                    Guid.Empty, new DefaultProperties()
                }
            };
            SelectionManager = new SelectionManager(this);
            SelectionPropertiesInstance = new SelectionProperties();

            // The selection properties report validation requests and app-driven property changes
            // back to this surface.
            SelectionPropertiesInstance.ValidateChangingPropertiesEvent +=
                SelectionPropertiesInstance_ValidateChangingPropertiesEvent;
            SelectionPropertiesInstance.AppChangedPropertiesEvent += OnLabelEntityPropertyChanged;

            _selectLabelSurfaceOnRealize = false;
            _labelNumberToSelectOnRealize = 0;
            AllowResizeLabelOnAutoSize = true;

            // The undo history is built last; it receives this surface, so the other members are
            // already set up by then.
            UndoHistory = new CompositeUndoHistory(this);
            UndoHistory.OnChanged += UndoHistory_OnChanged;
        }

        /// <summary>
        /// For each column of the sheet, fills the first region's label content at that column with
        /// a zone container holding initial text. The content uses the fallback default properties
        /// and the printable zone bounds in inches. Needs a design whose first region has a label
        /// content at each column index.
        /// </summary>
        public void SetupLinemodeLabel(Design design, LabelPartInfo partInfo)
        {
            var defaultProperties = GetDefaultProperties();

            for (var i = 0; i < partInfo.ColumnsPerSheet; i++)
            {
                LineModeHelper.CreateAndFillInitialTextForZoneContainer(i, design.Regions[0],
                                                                        defaultProperties.Apply,
                                                                        partInfo.GetPrintableZoneBoundsInInchesForLabelContent().ToList());
                
                foreach (var zoneContainerEntity in design.Regions[0].LabelContents[i].LabelEntities.OfType<ZoneContainerEntity>())
                {
                    // Containers are fixed size exactly when auto-size resizing is disallowed;
                    // they are then arranged to match.
                    zoneContainerEntity.IsFixedSize = !AllowResizeLabelOnAutoSize;
                    zoneContainerEntity.ArrangeTextItems();
                }
            }
        }

        /// <summary>
        /// A null or unknown zone id falls back to the first enumerated entry. For example,
        /// GetDefaultProperties(null) and GetDefaultProperties(someUnlistedId) both return that
        /// shared first instance.
        /// </summary>
        public DefaultProperties GetDefaultProperties(Guid? zoneId = null)
        {
            return zoneId != null && _defaultPropertiesCollection.ContainsKey(zoneId.Value)
                       ? _defaultPropertiesCollection[zoneId.Value]
                       : _defaultPropertiesCollection.First().Value;
        }

        /// <summary>
        /// Works only on a single selected entity. A data-bound entity is restacked in every label
        /// content of its region that holds an entity with the same DataSchemeId, so all labels
        /// filled from one data scheme keep the same stacking. Other entities change only in their
        /// first label.
        /// </summary>
        public void SelectionChangeZOrder(bool bringToFront)
        {
            if (SelectionPropertiesInstance.SelectedEntitiesCount > 1)
                return;

            var selectedLabeledEntity = SelectionPropertiesInstance.SelectedEntityDictionary.FirstOrDefault().Value;
           
            if (selectedLabeledEntity is null)
                return;

            // Two slots, indexed by the region's position in LabelDesign.Regions. The selected
            // entity's region must therefore be one of the first two, or the indexer throws.
            var prevZOBackerDictionary = new[]
            {
                new Dictionary<EntityBase, double>(), new Dictionary<EntityBase, double>()
            };
            var curZOFrontDictionary = new[]
            {
                new Dictionary<EntityBase, double>(), new Dictionary<EntityBase, double>()
            };

            using (DeclareChangeBlock())
            {
                var currentDb = selectedLabeledEntity.Entity;

                if (currentDb is IDataBoundEntity {IsDataBound: true} dbEntity)
                {
                    // Pairs each label content with its first non-container data-bound entity of
                    // the same scheme. Contents without one are dropped.
                    var dataBoundEntities = selectedLabeledEntity.Entity.ParentRegion.LabelContents
                                                                 .Select(labelContent => new
                    {
                        labelContent,
                        currentDbEntity = labelContent.LabelEntities
                                                      .GetNonContainerEntities<IDataBoundEntity>()
                                                      .FirstOrDefault(e => e.DataSchemeId == dbEntity.DataSchemeId)
                    })
                                                         .Where(c => c.currentDbEntity != null)
                                                         .Select(c => new
                                                         {
                                                             c.labelContent,
                                                             entity = (EntityBase) c.currentDbEntity
                                                         }).ToArray();

                    var index = LabelDesign.Regions.IndexOf(selectedLabeledEntity.Entity.ParentRegion);

                    foreach (var dataBoundEntity in dataBoundEntities)
                    {
                        // The z-order before and after the move is recorded per entity, so the
                        // undo item can restore each one.
                        prevZOBackerDictionary[index].Add(dataBoundEntity.entity, dataBoundEntity.entity.ZOrder);

                        if (bringToFront)
                        {
                            dataBoundEntity.labelContent.PullEntityToFront(dataBoundEntity.entity);
                        }
                        else
                        {
                            dataBoundEntity.labelContent.DropEntityToBack(dataBoundEntity.entity);
                        }

                        curZOFrontDictionary[index].Add(dataBoundEntity.entity, dataBoundEntity.entity.ZOrder);
                    }
                }
                else
                {
                    var entity = selectedLabeledEntity.Entity;
                    // Only the first label showing the entity is changed. If no matching label
                    // content is found, both dictionaries stay empty and nothing moves.
                    var label  = selectedLabeledEntity.Labels.First();
                    var index  = LabelDesign.Regions.IndexOf(entity.ParentRegion);
                    var labelContent = entity.ParentRegion.LabelContents.Find(label);

                    if (labelContent != null)
                    {
                        prevZOBackerDictionary[index].Add(entity, entity.ZOrder);

                        if (bringToFront)
                            labelContent.PullEntityToFront(selectedLabeledEntity.Entity);
                        else
                            labelContent.DropEntityToBack(selectedLabeledEntity.Entity);

                        curZOFrontDictionary[index].Add(selectedLabeledEntity.Entity, selectedLabeledEntity.Entity.ZOrder);
                    }
                }

                var regionIndex = 0;
                
                // Enumerated inside the open change block, so Regions sees the block's current
                // region. Each yielded region gets the dictionary pair at the same position, which
                // assumes that order matches the region indexes used above.
                foreach (var region in Regions)
                {
                    PushUndoItem(new ChangeZOrderHistoryItem(region, prevZOBackerDictionary[regionIndex],
                                                             curZOFrontDictionary[regionIndex]));

                    regionIndex++;
                }
            }
            
            // Redraws the current label so the new stacking becomes visible.
            CurrentSelectedLabel.RefreshLabelShapes();

            // Sends -1 when any region changed more than one entity, which happens for data-bound
            // entities spread over several labels; otherwise it sends the current label number.
            // For example, one entity restacked in three labels gives a count of 3, so -1 is sent.
            var selectedLabelNumberToSend = 
                curZOFrontDictionary.Any(x => x.Count > 1)
                    ? -1
                    : CurrentSelectedLabel.LabelNumber;

            WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(selectedLabelNumberToSend));
        }

        public void CenterObject(CenterObject centerObject)
        {
            // Does nothing when the selection group is empty. Otherwise the group and the
            // mirror-linked entities are centered inside one change block.
            if (CurrentSelectedLabel.SelectionGroup.Shapes.Count > 0)
            {
                using (DeclareChangeBlock())
                {
                    CurrentSelectedLabel.CenterObject(CurrentSelectedLabel.SelectionGroup, centerObject);
                    var currentEntity = SelectionPropertiesInstance.GetSelectedEntities().FirstOrDefault();
                    // Mirror links are looked up from the first selected entity only. Each linked
                    // shape is then centered the same way on the current label.
                    var mirrorLinkedEntities = ActiveRegion.GetAllMirrorLinkedEntities(currentEntity).OfType<EntityBase>().ToList();

                    foreach (var entity in mirrorLinkedEntities)
                    {
                        var shapeBase = CurrentSelectedLabel.GetShapeFromEntity(entity);
                        CurrentSelectedLabel.CenterShape(shapeBase, centerObject);
                    }
                }
            }
        }

        public void MoveObject(MoveObject moveObject)
        {
            // Same pattern as CenterObject: the selection group moves first, then each
            // mirror-linked shape of the first selected entity moves by the same step.
            if (CurrentSelectedLabel.SelectionGroup.Shapes.Count > 0)
            {
                using (DeclareChangeBlock())
                {
                    CurrentSelectedLabel.MoveObject(CurrentSelectedLabel.SelectionGroup, moveObject);
                    
                    var currentEntity = SelectionPropertiesInstance.GetSelectedEntities().FirstOrDefault();
                    var mirrorLinkedEntities = ActiveRegion.GetAllMirrorLinkedEntities(currentEntity).OfType<EntityBase>().ToList();

                    foreach (var entity in mirrorLinkedEntities)
                    {
                        var shapeBase = CurrentSelectedLabel.GetShapeFromEntity(entity);
                        CurrentSelectedLabel.MoveShape(shapeBase, moveObject);
                    }
                }
            }
        }

        public void Display(Design design, LabelPartInfo partInfo)
        {
            // The argument checks sit inside the try, so a null design or part is logged and
            // reported through FailedToDisplayLabelMessage before it is rethrown.
            try
            {
                if (design is null)
                    throw new ArgumentNullException(nameof(design));
                if (partInfo is null)
                    throw new ArgumentNullException(nameof(partInfo));

                CurrentSelectedLabelNumber = 0;

                var tmpDefaultPropertiesArray    = _defaultPropertiesCollection.First().Value;
                
                // The previous first DefaultProperties instance is kept for the first zone, or
                // under Guid.Empty when the part has no zones. Every other zone gets its own
                // clone. With three zones, zone one shares the old instance and zones two and
                // three get independent copies.
                _defaultPropertiesCollection.Clear();

                var tmpKey = partInfo.Zones.Any() ? partInfo.Zones[0].Id : Guid.Empty;

                _defaultPropertiesCollection.Add(tmpKey, tmpDefaultPropertiesArray);

                for (var i = 1; i < partInfo.Zones.Count; i++)
                {
                    _defaultPropertiesCollection.Add(partInfo.Zones[i].Id, tmpDefaultPropertiesArray.Clone());
                }
                
                // Both the selection manager and the selection properties are emptied, so nothing
                // stays selected from the previous design.
                SelectionManager.ClearSelection();
                SelectionPropertiesInstance.SetSelection(new List<SelectedLabel>());

                PartInfo     = partInfo;
                LabelDesign  = design;

                OnPropertyChanged(nameof(PartInfo));

                // With an empty Regions list, ActiveRegion keeps whatever it held before.
                if (LabelDesign.Regions.Count > 0)
                {
                    ActiveRegion = LabelDesign.Regions.First();
                }

                ActiveRegion.GenerateEmptyLabelContents = false;

                // No content counts as shown until a view marks it; ShowLabelInSingleView sets
                // HasVisual again for the label it displays.
                foreach (var lc in ActiveRegion.LabelContents)
                {
                    lc.HasVisual = false;
                }

                // This view is created only to measure label 0 at unbounded size and is not
                // assigned to Content; its requested size becomes LabelSurfaceSize.
                var surface = new LabelSurfaceView(LabelDesign, 0, this, IsPrintPreview);
                var request = surface.Measure(double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.None);
                var width   = request.Request.Width;

                // Print mode lays all columns side by side. For example, a measured width of 200
                // on a three-column sheet gives 600.
                if (DrawMode == DrawMode.Print)
                {
                    width *= PartInfo.ColumnsPerSheet;
                }

                LabelSurfaceSize = new Size(width, request.Request.Height);
                
                // Requests a new layout pass so the new LabelSurfaceSize takes effect.
                InvalidateMeasure();
            }
            catch (Exception ex)
            {
                // Any failure is logged, announced with FailedToDisplayLabelMessage and then
                // rethrown, so callers still see the exception.
                ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting to display a label from EditorSurface.");

                WeakReferenceMessenger.Default.Send(new FailedToDisplayLabelMessage());
                throw;
            }
        }

        public void UpdateOnScrollChanged(double x, double y, double width, double height)
        {
            // Only the vertical offset and the viewport height are passed on; x and width are not
            // used.
            RealizeLabelSurfaces(y, height);
        }

        /// <summary>
        /// Selection is cleared and the display type set to Single before the range check, so both
        /// happen even when false is returned. Numbers up to the count of label contents pass the
        /// check; a larger one leaves Content unchanged and returns false.
        /// </summary>
        public bool ShowLabelInSingleView(int labelNumber)
        {
            SelectionManager.ClearSelection();

            CurrentDisplayType            = DisplayType.Single;
            var labelNumberWithinRange = true;

            if (labelNumber <= ActiveRegion.LabelContents.Count)
            {
                CurrentSelectedLabelNumber = labelNumber;

                var surface = new LabelSurfaceView(LabelDesign, CurrentSelectedLabelNumber, this, IsPrintPreview);
                
                // The view's MainSurface becomes the selected surface, which CurrentSelectedLabel
                // then reads.
                CurrentSelectedLabelSurface = surface.MainSurface;
                Content                     = surface;

                // A number that passes the check but matches no content's LabelNumber still shows
                // the view; only the HasVisual flag is skipped.
                var labelContent = ActiveRegion.LabelContents.FirstOrDefault(x => x.LabelNumber == labelNumber);

                if(labelContent != null)
                {
                    labelContent.HasVisual = true;
                }
            }
            else
            {
                labelNumberWithinRange = false;
            }

            InvalidateMeasure();

            return labelNumberWithinRange;
        }

        public void ShowLabelsInPrintPreview()
        {
            // All work is posted to the main thread because it changes children, gesture
            // recognizers and layout. The method returns before any of it runs.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _printPreviewLayout?.Children.Clear();
                
                foreach (var lc in ActiveRegion.LabelContents)
                {
                    lc.HasVisual = false;
                }
                
                // Only the first pan and the first pinch recognizer are removed, so in print
                // preview the view can no longer be panned or pinched by them.
                var panGestureRecognizer = GestureRecognizers.OfType<PanGestureRecognizer>().FirstOrDefault();

                if (panGestureRecognizer != null)
                    GestureRecognizers.Remove(panGestureRecognizer);

                var pinchGestureRecognizer = GestureRecognizers.OfType<PinchGestureRecognizer>().FirstOrDefault();

                if (pinchGestureRecognizer != null)
                    GestureRecognizers.Remove(pinchGestureRecognizer);

                CurrentDisplayType = DisplayType.PrintPreview;
                
                // Screen height in layout units: the display height divided by its scale. For
                // example, 2400 divided by a scale of 3 gives 800, and surfaces from the top down
                // to 800 are realized.
                var height = DisplayProperties.Display.Height / DisplayProperties.Display.Scale;
                
                InvalidateMeasure();
                
                RealizeLabelSurfaces(0, height);
            });
        }
    }
}
