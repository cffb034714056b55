/*
 * Snapshots and restores wiremark mode for every zone container on one label, so an undo step can
 * put zones back into or out of wiremark mode. WiremarkState's constructor finds the label on the
 * editor surface's active region and records one LabelWiremarkState per ZoneContainerEntity, keyed
 * by label number and zone id. Restore later looks each record up again on the active region and
 * toggles a zone only when its current mode differs from the recorded one.
 */
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using PE.LabelEditor.Mobile;

//Resources/CommandHistory/LabelWireMarkState.cs

namespace CymeNia.LabelEditor.CommandHistory
{
    /// <summary>
    /// Immutable record of one zone's wiremark flag, tied to its label number and zone id.
    /// </summary>
    class LabelWiremarkState
    {
        public int LabelNumber { get; } //per label
        public bool IsWiremarkMode { get; }
        public Guid ZoneId { get; }

        public LabelWiremarkState(int labelNumber, bool isWiremarkMode, Guid zoneId)
        {
            LabelNumber = labelNumber;
            IsWiremarkMode = isWiremarkMode;
            ZoneId = zoneId;
        }
    }

    public class WiremarkState
    {
        private readonly EditorSurface _editorSurface; //used to get label/udf
        private readonly List<LabelWiremarkState> _labelWiremarkStates; //label/initialization of undo/redo

        public WiremarkState(EditorSurface editorSurface, int labelNumber)
        {
            _editorSurface = editorSurface;
            _labelWiremarkStates = new List<LabelWiremarkState>();

            var label = editorSurface.ActiveRegion.LabelContents.Find(labelNumber);
            foreach (var zoneEntity in label.LabelEntities.OfType<ZoneContainerEntity>())
            {
                _labelWiremarkStates.Add(new LabelWiremarkState(
                    labelNumber,
                    zoneEntity.IsWiremarked,
                    zoneEntity.ZoneId
                ));
            }
        }

        /// <summary>
        /// Compares recorded and current modes, so zones that already match get no start or stop
        /// call.
        /// </summary>
        public void Restore()
        {
            if (_labelWiremarkStates == null || _editorSurface == null)
                return; // Nothing to restore or editor surface not available

            foreach (LabelWiremarkState labelWiremarkState in _labelWiremarkStates)
            {
                var label = _editorSurface.ActiveRegion.LabelContents.Find(labelWiremarkState.LabelNumber);

                // need a specific zone entity
                var zoneEntity = label?.LabelEntities.OfType<ZoneContainerEntity>()
                    .FirstOrDefault(e => e.ZoneId == labelWiremarkState.ZoneId);

                // Labels or zones gone since the snapshot are skipped, and the other zones are
                // still restored.
                if (zoneEntity == null)
                    continue;

                // Restored based on undo operation, don't raise event
                if (labelWiremarkState.IsWiremarkMode && !zoneEntity.IsWiremarked)
                    zoneEntity.StartWireMark();
                else if (!labelWiremarkState.IsWiremarkMode && zoneEntity.IsWiremarked)
                    zoneEntity.StopWireMark(false);

            }
        }
    }

}
