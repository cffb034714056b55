/*
 * Snapshot passed to the patch panel change history item: the design and label number it targets,
 * the lengths before and after, the entities the change created and deleted, and both models.
 */
using System.Collections.Generic;
using BelneNor.Models.PatchPanel;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;

namespace BelneNor.Models.PatchPanel_Undo_Commands
{
    /// <summary>
    /// Data used in Undo/Redo command history for changing a patch panel's configuration.
    /// </summary>
    public class PatchPanelModelChangedHistoryItemData
    {
        public Design LabelDesign { get; set; }
        public LabelPartInfo PartInfo { get; set; }
        public int LabelNumber { get; set; }
        /// <summary>
        /// Nullable so that an unset override can be restored; the new length always holds a value.
        /// </summary>
        public int? PreviousLabelLength { get; set; }
        public int NewLabelLength { get; set; }
        public IEnumerable<CreatedEntity> CreatedEntities { get; set; }
        public IEnumerable<DeletedEntity> DeletedEntities { get; set; }
        public PatchPanelModel PreviousModel { get; set; }
        public PatchPanelModel NewModel { get; set; }
    }
}
