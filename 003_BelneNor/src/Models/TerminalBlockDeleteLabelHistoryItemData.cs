/*
 * Snapshot of a deleted terminal block label: its design, part, label index, nullable override
 * length and removed model.
 */
using BelneNor.Models.TerminalBlock;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;

namespace BelneNor.Models
{
    public class TerminalBlockDeleteLabelHistoryItemData
    {
        public Design Design { get; set; }

        public LabelPartInfo Part { get; set; }

        public int LabelNumber { get; set; }

        public int? LabelLength { get; set; }

        public TerminalBlockModel TerminalBlockModel { get; set; }
    }
}
