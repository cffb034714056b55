//Resources/IEditorSurface.cs

namespace PE.LabelEditor.Mobile
{
    using Enums;
    using Microsoft.Maui.Graphics;
    using PE.LabelEditor.Mobile.Shapes;
    using PE.LabelEditor.Mobile.Utility_Classes;
    using PE.LabelEditor.Renderers;
    using PE.LabelProperties;
    using PE.PrinterServices;
    using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
    using PE.Renderers;
    using CymeNia.LabelEditor.CommandHistory;
    using CymeNia.LabelPartsDB;
    using CymeNia.UDF;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Editor surface contract used by history items and tools. It exposes the label design, its
    /// regions and the active one, selection, frame and drawing settings, and undo pushing.
    /// </summary>
    public interface IEditorSurface
    {
         /// <summary>
         /// Raised with a HistoryChangeArgs that describes an undo-history change such as a push,
         /// undo or redo.
         /// </summary>
         event EventHandler<HistoryChangeArgs> UndoHistoryChangedEvent;
        
        bool ShowSelectionVisuals { get; set; }

        Design LabelDesign { get; }

        /// <summary>
        /// Region currently being edited; WiremarkState looks labels up through this region's
        /// LabelContents.
        /// </summary>
        Region ActiveRegion { get; set; }

        IEnumerable<Region> Regions { get; }

        LabelPartInfo PartInfo { get; }

        bool IsLineMode { get; set; }

        DisplayType CurrentDisplayType { get; }

        SelectionManager SelectionManager { get; }

        SelectionProperties SelectionPropertiesInstance { get; }

        bool AllowResizeLabelOnAutoSize { get; set; }

        /// <summary>
        /// Nullable, so it can hold no FrameTypes value at all.
        /// </summary>
        FrameTypes? Frame { get; set; }

        double FrameWidth { get; set; }

        bool IsRunningTemplate { get; set; }

        IEnumerable<Type> SupportedEditableShapeTypes { get; set; }

        bool IsLayoutAcrossZones { get; set; }

        bool IsMatchZoneHeightForContinuousParts { get; set; }

        DrawMode DrawMode { get; }

        bool DrawHashLinesOnUnprintableZones { get; set; }

        Color HandleColor { get; set; }

        Color SecondaryHandleColor { get; set; }

        bool CanFitToContentForContinuous { get; }

        /// <summary>
        /// The zone id is optional and defaults to null when the caller names no zone.
        /// </summary>
        DefaultProperties GetDefaultProperties(Guid? zoneId = null);

        void OnSelectionChanged();

        void NotifyShapesOfPropertyChange(IEnumerable<EntityBase> labelEntities);

        void UpdateFrame(bool notifyIfDesignChanged = true);

        void ToggleBorderForEditableTemplateObjects(bool doTurnBordersOn, System.Drawing.Color? borderColor = null);

        /// <summary>
        /// This overload is limited to one region; the other overload takes no region argument.
        /// </summary>
        void ToggleBorderForEditableTemplateObjects(Region region, bool doTurnBordersOn, System.Drawing.Color? borderColor = null);

        void UpdateCombinedFieldsForTemplates();

        /// <summary>
        /// Takes an IHistoryItem, whose Undo and Redo methods can be called later.
        /// </summary>
        void PushUndoItem(IHistoryItem historyItem);

        /// <summary>
        /// Returns an IDisposable, so callers can scope a change block with a using statement.
        /// </summary>
        IDisposable DeclareChangeBlock();

        IShape GetShapeOnCurrentLabelByEntityId(Guid entityId);

        void UpdateMirrorLinkedEntities(EntityBase entity, bool saveText = true);

        void UpdateRichtextEntityBasedOnAutofitProperties(RichTextEntity richtextEntity);
    }
}
