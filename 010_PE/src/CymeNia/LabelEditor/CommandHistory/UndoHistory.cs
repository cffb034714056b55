using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Linq;

//Resources/CommandHistory/UndoHistory.cs

namespace CymeNia.LabelEditor.CommandHistory
{
    /// <summary>
    /// Unlimited Undo/redo container using Stack.
    /// </summary>
    public class UndoHistory
    {
        /// <summary>
        /// Most recent action is on top; an item moves to the redo stack when undone and back when
        /// redone, so each item is in at most one stack after a single Undo or Redo.
        /// </summary>
        private readonly Stack<IHistoryItem> undoStack;
        private readonly Stack<IHistoryItem> redoStack;
        private PE.LabelEditor.Mobile.EditorSurface editorSurface;
        private enum ActionType
        {
            Undo,
            Redo
        }

        /// <summary>
        /// The surface is used to sync labels and clear selection during undo and redo; a null
        /// surface makes selection handling return early.
        /// </summary>
        public UndoHistory(PE.LabelEditor.Mobile.EditorSurface editorSurface)
        {
            undoStack = new Stack<IHistoryItem>();
            redoStack = new Stack<IHistoryItem>();
            this.editorSurface = editorSurface;
        }

        public Stack<IHistoryItem> UndoStack { get { return undoStack; } }
        public Stack<IHistoryItem> RedoStack { get { return redoStack; } }

        // notify UI components of the undo/redo state change
        public event EventHandler<HistoryChangeArgs> OnChanged;

        // true if Undo/Redo have codes to process
        public bool CanUndo()
        {
            return CanUndo(1);
        }

        public bool CanRedo()
        {
            return CanRedo(1);
        }

        /// <summary>
        /// A step count of zero or less is always true because a stack count is never negative.
        /// </summary>
        public bool CanUndo(int steps)
        {
            return undoStack.Count >= steps;
        }

        public bool CanRedo(int steps)
        {
            return redoStack.Count >= steps;
        }

        // clear Redo stack since a new code is added
        public void Push(IHistoryItem historyItem)
        {
            // Pushing after any undo discards the redo stack, so the undone branch can no longer
            // be redone.
            undoStack.Push(historyItem);

            // once a new command is given, a memory of "Redo" should be deleted.
            redoStack.Clear();

            NotifyChanged(HistoryChangeAction.Push);
        }

        public bool Undo()
        {
            return Undo(1);
        }

        /// <summary>
        /// Passing false skips the label sync and selection step, for undoing history items pushed
        /// from individual labels.
        /// </summary>
        public bool Undo(bool isUndoSelection)
        {
            return Undo(1, default(ICollection<IHistoryItem>), isUndoSelection);
        }

        // execute "Undo" code; 
        public bool Undo(int count, ICollection<IHistoryItem> result = default(ICollection<IHistoryItem>), bool isUndoSelection = true)
        {
            // Undo can't go down anymore
            if (count > undoStack.Count)
                return false;
            // Nothing is popped until the count check passes, so a request larger than the stack
            // changes neither stack and raises no event.
            for (int i = 0; i < count; ++i)
            {// Get the last code in the Undo and run it.
                IHistoryItem _historyItem = undoStack.Pop();
                _historyItem.Undo();

                // save the code in the "Redo" stack for future "Redo"
                redoStack.Push(_historyItem);

                // Items are added in pop order, newest first; for example undoing three steps
                // fills result with the third, second, then first pushed item.
                if (result != default(ICollection<IHistoryItem>))
                {
                    result.Add(_historyItem);
                }

                // Go to the preceding label in the set
                if (undoStack.Count != 0 && isUndoSelection)
                {
                    if (editorSurface != null) editorSurface.UpdateLabelsToUdf();
                    _historyItem = undoStack.Peek();
                    GoToLastLabelInSet(_historyItem);
                }
            }

            // One change event is raised for the whole batch, even when several steps were undone.
            NotifyChanged(HistoryChangeAction.Undo);

            return true;
        }

        public bool Redo()
        {
            return Redo(1);
        }

        // The same as "Undo" except it does not clear the "Redo" stack
        public bool Redo(int count, ICollection<IHistoryItem> result = default(ICollection<IHistoryItem>))
        {
            // Reo can't go down anymore
            if (count > redoStack.Count)
                return false;

            // Redo always syncs labels and updates selection from the item it just redid, unlike
            // Undo which uses the next item down.
            for (int i = 0; i < count; ++i)
            { // Get the last "Redo" code and then els is same as "Undo" code's else
                IHistoryItem _historyItem = redoStack.Pop();
                _historyItem.Redo();
                undoStack.Push(_historyItem);

                if (result != default(ICollection<IHistoryItem>))
                {
                    result.Add(_historyItem);
                }

                if (editorSurface != null) editorSurface.UpdateLabelsToUdf();
                GoToLastLabelInSet(_historyItem);
            }

            NotifyChanged(HistoryChangeAction.Redo);

            return true;
        }

        // Add items to the top of the stack like they were never undone
        public void PushUndoStackItems(IEnumerable<IHistoryItem> undoItems)
        {
            // Items are pushed in enumeration order, so the last enumerated item ends up on top.
            foreach (IHistoryItem item in undoItems)
                undoStack.Push(item);
        }

        // Add items to the top of the stack like they were never undone
        public void PushRedoStackItems(IEnumerable<IHistoryItem> undoItems)
        {
            foreach (IHistoryItem item in undoItems)
                redoStack.Push(item);
        }

        // clear the memory of "Redo" stack
        internal void ClearRedoStack()
        {
            redoStack.Clear();
            NotifyChanged(HistoryChangeAction.ClearRedo);
        }

        // clear the code in "Undo"
        internal void ClearUndoStack()
        {
            undoStack.Clear();
            NotifyChanged(HistoryChangeAction.ClearUndo);
        }

        private void NotifyChanged(HistoryChangeAction action)
        {
            if (OnChanged != null)
            {
                var args = new HistoryChangeArgs(action);

                OnChanged(this, args);
            }
        }

        /// <summary>
        /// Composite items are flattened recursively and duplicates across sub-items are dropped;
        /// items that expose no entities yield an empty list.
        /// </summary>
        private IEnumerable<EntityBase> GetEntitiesFromHistoryItem(IHistoryItem historyItem)
        {
            var entities = new List<EntityBase>();

            if (historyItem is CompositeHistoryItem)
            {
                foreach (IHistoryItem subHistoryItem in (historyItem as CompositeHistoryItem).HistoryItems)
                {
                    IEnumerable<EntityBase> subItemEntities = GetEntitiesFromHistoryItem(subHistoryItem);

                    foreach (EntityBase entity in subItemEntities)
                    {
                        if (!entities.Contains(entity))
                            entities.Add(entity);
                    }
                }
            }
            else
            {
                var item = historyItem as IHistoryItemEntities;

                if (item != null && item.Entities != null)
                {
                    foreach (EntityBase updatedEntity in item.Entities)
                    {
                        EntityBase entity = null;

                        // Prefers the live entity from the region by ID, so content changed after
                        // the history item was recorded is seen; falls back to the recorded entity
                        // when it is missing or has no contents.
                        if (updatedEntity.ParentRegion != null)
                            entity = updatedEntity.ParentRegion.LabelEntities.FindLabelEntity(updatedEntity.ID);

                        if (entity == null || entity.Contents.Count() == 0)
                            entity = updatedEntity;

                        entities.Add(entity);
                    }
                }
            }

            return entities;
        }

        private void GoToLastLabelInSet(IHistoryItem historyItem)
        {
            EntityBase[] selectedEntities = GetEntitiesFromHistoryItem(historyItem).ToArray();

            // -1 marks that no entity was found; it stays -1 only when there are no entities.
            int lastEntityLabelNumber = -1;

            foreach (EntityBase selectedEntity in selectedEntities)
            {
                if (lastEntityLabelNumber == -1)
                    lastEntityLabelNumber = selectedEntity.Contents.MaxLabelNumber();
                else if (selectedEntity.Contents.MaxLabelNumber() > lastEntityLabelNumber)
                    lastEntityLabelNumber = selectedEntity.Contents.MaxLabelNumber();
            }

            if (lastEntityLabelNumber != -1)
            {
                //label selection is not required when the undo is triggered for history items pushed from individual labels
                if (editorSurface == null) return;
                // The computed label number is not used beyond the -1 check; any affected entity
                // just clears all label selections.
                editorSurface.DeselectAllLabelSurfaces();
            }
        }
    }
}
