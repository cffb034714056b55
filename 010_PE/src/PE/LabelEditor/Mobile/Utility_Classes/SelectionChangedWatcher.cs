/*
 * Scopes a watch on a SelectionManager: construction registers this watcher and starts watching,
 * and Dispose ends it. SetChangedFlag latches SelectionChanged to true, so the watcher suits a
 * using block.
 */
using System;

namespace PE.LabelEditor.Mobile.Utility_Classes
{
    internal class SelectionChangedWatcher : IDisposable
    {
        internal bool SelectionChanged { get; private set; }
        private SelectionManager Manager { get; set; }

        internal SelectionChangedWatcher(SelectionManager manager)
        {
            Manager = manager;
            Manager.BeginWatchingChanges(this);
        }

        public void Dispose()
        {
            Manager.EndWatchingChanges();
        }

        internal void SetChangedFlag()
        {
            SelectionChanged = true;
        }
    }
}
