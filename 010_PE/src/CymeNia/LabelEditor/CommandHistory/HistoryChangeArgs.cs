/*
 * Event argument that carries the history change action, fixed when it is constructed.
 */
using System;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class HistoryChangeArgs : EventArgs
    {
        public HistoryChangeAction Action { get; private set; }

        public HistoryChangeArgs(HistoryChangeAction action)
        {
            Action = action;
        }
    }
}
