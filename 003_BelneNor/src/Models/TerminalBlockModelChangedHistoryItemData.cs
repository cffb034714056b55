using System.Collections.Generic;
using BelneNor.Models.TerminalBlock;
using CymeNia.LabelPartsDB;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;

namespace BelneNor.Models
{
    /// <summary>
    /// State captured before and after a terminal block edit for undo and redo.
    /// </summary>
    public class TerminalBlockModelChangedHistoryItemData
    {
        // The design that's attached to the history item
        public Design LabelDesign { get; set; }

        // The part that's assigned to the design
        public LabelPartInfo PartInfo { get; set; }
        public int LabelNumber { get; set; }
        /// <summary>
        /// Null means the label had no override length before the edit.
        /// </summary>
        public int? PreviousLabelLength { get; set; }
        public int NewLabelLength { get; set; }

        public IEnumerable<CreatedEntity> CreatedEntities { get; set; }
        public IEnumerable<DeletedEntity> DeletedEntities { get; set; }

        // Model before the change
        public TerminalBlockModel PreviousModel { get; set; }

        // Model after the change
        public TerminalBlockModel NewModel { get; set; }
    }
}
