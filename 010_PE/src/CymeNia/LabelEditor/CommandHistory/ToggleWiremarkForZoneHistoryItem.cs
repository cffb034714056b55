/*
 * Undoes and redoes turning wiremarking on or off for the zone containers of selected labels on
 * one side of the design. Redo repeats the recorded action and Undo performs the opposite. Each
 * finds the containers afresh from the design's region at the stored side index and then sets the
 * stacked-text WireMark property to match.
 */
using PE.LabelEditor.Mobile;
using PE.LabelProperties.PropertyHolders;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class ToggleWiremarkForZoneHistoryItem : IHistoryItemEx
    {
        /// <summary>
        /// True when the recorded action turned wiremarking on; this decides which direction Undo
        /// and Redo take.
        /// </summary>
        private readonly bool _wireMarkWasTurnedOn;
        private readonly IEnumerable<int> _labelNumbers;
        private readonly int _sideIndex;
        public IEditorSurface EditorSurface { get; set; }

        public ToggleWiremarkForZoneHistoryItem(IEnumerable<int> labelNumbers, int sideIndex, bool toggledOn)
        {
            _labelNumbers = labelNumbers;
            _sideIndex = sideIndex;
            _wireMarkWasTurnedOn = toggledOn;
        }

        public void Undo()
        {
            var design = EditorSurface.LabelDesign;
            // With no design, nothing is changed, not even the WireMark property.
            if (design == null) return;
            if (_wireMarkWasTurnedOn)
            {
                TurnOffWiremarking(GetAllZoneContainersForLabelNumbersAndSideIndex(design));
            }
            else
            {
                TurnOnWiremarking(GetAllZoneContainersForLabelNumbersAndSideIndex(design));
            }
        }

        public void Redo()
        {
            var design = EditorSurface.LabelDesign;
            if (design == null) return;
            if (_wireMarkWasTurnedOn)
            {
                TurnOnWiremarking(GetAllZoneContainersForLabelNumbersAndSideIndex(design));
            }
            else
            {
                TurnOffWiremarking(GetAllZoneContainersForLabelNumbersAndSideIndex(design));
            }
        }

        private IEnumerable<ZoneContainerEntity> GetAllZoneContainersForLabelNumbersAndSideIndex(Design design)
        {
            // A side index outside the design's regions yields no containers; the toggle methods
            // then still set the WireMark property.
            if (_sideIndex < 0 || design.Regions.Count <= _sideIndex) return new List<ZoneContainerEntity>();
            var region = design.Regions[_sideIndex];
            // Keeps containers that appear in the label contents of any listed label number; for
            // example, numbers {1, 3} skip containers that belong only to label 2. The query runs
            // when the toggle method iterates it.
            var affectedLabelContents = region.LabelContents.Where(lc => _labelNumbers.Contains(lc.LabelNumber));
            return region.LabelEntities.OfType<ZoneContainerEntity>()
                .Where(zce => affectedLabelContents.Any(lc => lc.LabelEntities.Contains(zce)));
        }

        private void TurnOnWiremarking(IEnumerable<ZoneContainerEntity> zoneContainers)
        {
            foreach (var container in zoneContainers)
            {
                container.StartWireMark();
            }

            ((StackedTextProperties)this.EditorSurface.SelectionPropertiesInstance.StackedTextProperties).WireMark = true;
        }

        private void TurnOffWiremarking(IEnumerable<ZoneContainerEntity> zoneContainers)
        {
            foreach (var container in zoneContainers)
            {
                container.StopWireMark();
            }

            ((StackedTextProperties)this.EditorSurface.SelectionPropertiesInstance.StackedTextProperties).WireMark = false;
        }
    }
}
