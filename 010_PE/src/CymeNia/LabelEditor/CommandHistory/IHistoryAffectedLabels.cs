/*
 * Contract for history items that report the label numbers they affect.
 */
using System.Collections.Generic;

namespace CymeNia.LabelEditor.CommandHistory
{
    public interface IHistoryAffectedLabels 
    {
        IEnumerable<int> GetAffectedLabels();
    }
}
