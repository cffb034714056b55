using BelneNor.Models.PatchPanel;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;

namespace BelneNor.Models.PatchPanel_Undo_Commands
{
    /// <summary>
    /// Data used in undo/redo command history for deleting a patch panel label entity.
    /// </summary>
    public class PatchPanelDeleteLabelHistoryItemData
    {
        public Design Design { get; set; }
        public LabelPartInfo Part { get; set; }
        /// <summary>
        /// Used both as a label content key and as an index into the patch panel model list.
        /// </summary>
        public int LabelNumber { get; set; }
        /// <summary>
        /// Null restores no override length on the label.
        /// </summary>
        public int? LabelLength { get; set; }
        public PatchPanelModel PatchPanelModel { get; set; }
    }
}
