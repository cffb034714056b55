/*
 * Groups several history items so they undo and redo as one step, and lets CompositeUndoHistory
 * gather pushed items into such a group while change blocks are open. BeginChangeBlock creates the
 * shared CompositeHistoryItem if none exists and counts one nesting level for the caller id. While
 * that group exists, Push adds items to it instead of to the base history. EndChangeBlock lowers
 * that caller's count, and once no caller has an open level it pushes the group to the base
 * history if the group holds anything. Begin and End must be paired with the same caller id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using PE.LabelEditor.Mobile;
using CymeNia.Logging;

namespace CymeNia.LabelEditor.CommandHistory
{
    [DebuggerDisplay("History Items Count = {Count}")]
    internal class CompositeHistoryItem : IHistoryItemEx, IHistoryAffectedLabels
    {
        /// <summary>
        /// Items stay in the order they were added; Redo replays them in that order and Undo in the
        /// opposite order.
        /// </summary>
        private readonly IList<IHistoryItem> _historyItems;

        public CompositeHistoryItem()
        {
            _historyItems = new List<IHistoryItem>();
        }

        public CompositeHistoryItem(IEnumerable<IHistoryItem> items)
        {
            // The sequence is copied into a new list, so later changes to the caller's collection
            // do not reach this composite.
            _historyItems = new List<IHistoryItem>(items);
        }

        /// <summary>
        /// Gets a readonly list of history items.
        /// </summary>
        public ReadOnlyCollection<IHistoryItem> HistoryItems
        {
            get
            {
                // The wrapper is a view over the live list, so it shows later Add or Clear calls
                // but cannot be used to modify the list.
                return new ReadOnlyCollection<IHistoryItem>(_historyItems);
            }
        }

        /// <summary>
        /// Gets the number of history items.
        /// </summary>
        public int Count
        {
            get
            {
                return _historyItems.Count;
            }
        }

        /// <summary>
        /// Adds an history item to the composite.
        /// </summary>
        /// <param name="historyItem"></param>
        public void Add(IHistoryItem historyItem)
        {
            _historyItems.Add(historyItem);
        }

        /// <summary>
        /// Clearsthe composite history.
        /// </summary>
        public void Clear()
        {
            _historyItems.Clear();
        }

        public IEditorSurface EditorSurface
        {
            get
            {
                // Only children implementing IHistoryItemEx count, and Distinct collapses repeats,
                // so three children sharing one surface yield that surface; with no such child the
                // result is null and a debug message is logged.
                var editorSurface = _historyItems.OfType<IHistoryItemEx>().Select(x => x.EditorSurface).Distinct().SingleOrDefault();

                if (null == editorSurface)
                    ProxyLogger.Instance.Debug(this.GetType(), $"CompositeHistoryItem has {_historyItems.Count} items which lack a single valid editor surface.");

                return editorSurface;
            }
            set
            {
                // Children that do not implement IHistoryItemEx are skipped and keep whatever
                // surface they had.
                foreach (var item in _historyItems.OfType<IHistoryItemEx>())
                    item.EditorSurface = value;
            }
        }

        #region IHistoryItem Members

        /// <summary>
        /// Undoes all history items.
        /// </summary>
        public void Undo()
        {
            // Because the field is typed IList, this is the LINQ Reverse, which yields a reversed
            // sequence and leaves the list unchanged; items A, B, C are undone as C, B, A.
            foreach (var item in _historyItems.Reverse())
                item.Undo();
        }

        /// <summary>
        /// Redoes all history items.
        /// </summary>
        public void Redo()
        {
            foreach (var item in _historyItems)
                item.Redo();
        }

        #endregion

        /// <summary>
        /// Label numbers from every child that reports them are concatenated, and duplicates are
        /// kept.
        /// </summary>
        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            return _historyItems.OfType<IHistoryAffectedLabels>()
                                .SelectMany(x => x.GetAffectedLabels());
        }
    }

    /// <summary>
    /// Adds nestable change blocks on top of UndoHistory, so that everything pushed inside a block
    /// becomes one undo step.
    /// </summary>
    public class CompositeUndoHistory : UndoHistory
    {
        private CompositeHistoryItem _currentHistoryItem;

        internal CompositeHistoryItem CurrentHistoryItem
        {
            get { return _currentHistoryItem; }
            private set { _currentHistoryItem = value; }
        }

        /// <summary>
        /// Maps each caller id to its count of open Begin calls; a key exists only while its count
        /// is above zero.
        /// </summary>
        private readonly Dictionary<object, int> _nestingDepthsBuffer = new Dictionary<object, int>();
        /// <summary>
        /// A shared key used by the parameterless Begin and End overloads, so those calls nest with
        /// each other.
        /// </summary>
        private static readonly object DefaultNestingLevelId = new object();

        public CompositeUndoHistory(EditorSurface editorSurface) : base(editorSurface)
        {
        }

        /// <summary>
        /// True only when no caller has an open level, which is the moment the gathered group is
        /// closed.
        /// </summary>
        private bool IsTopOfNesting => _nestingDepthsBuffer.Count == 0;

        /// <summary>
        /// The change blocks open at present, in the order they were opened.
        /// </summary>
        internal IEnumerable<ChangeBlock> ChangeBlocks => _nestingDepthsBuffer.Keys.OfType<ChangeBlock>();

        private void AddNestingLevel(object levelOwnerId)
        {
            // TryGetValue leaves depth at 0 for an unknown id, so a first Begin stores 1 and a
            // second stores 2.
            _nestingDepthsBuffer.TryGetValue(levelOwnerId, out var depth);
            _nestingDepthsBuffer[levelOwnerId] = depth + 1;
        }

        private void LeaveNestingLevel(object levelOwnerId)
        {
            // Leaving a level for an id with no open level does nothing.
            if (!_nestingDepthsBuffer.TryGetValue(levelOwnerId, out var depth))
                return;

            --depth;

            // The key is removed at zero so that HasOpenChangeBlock and IsTopOfNesting reflect
            // only callers with open blocks.
            if (depth == 0)
                _nestingDepthsBuffer.Remove(levelOwnerId);
            else
                _nestingDepthsBuffer[levelOwnerId] = depth;
        }

        public void BeginChangeBlock()
        {
            BeginChangeBlock(DefaultNestingLevelId);
        }

        public void BeginChangeBlock(object callerId)
        {
            // Only the outermost Begin creates the group; nested Begins from any caller reuse it,
            // so all their pushes land in one item.
            if (CurrentHistoryItem is null)
                CurrentHistoryItem = new CompositeHistoryItem();

            AddNestingLevel(callerId);
        }

        public void EndChangeBlock()
        {
            EndChangeBlock(DefaultNestingLevelId);
        }

        public void EndChangeBlock(object callerId)
        {
            // An End for a caller with no open block is ignored and does not close the group.
            if (HasOpenChangeBlock(callerId))
            {
                LeaveNestingLevel(callerId);

                if (IsTopOfNesting)
                {
                    var item = CurrentHistoryItem;

                    // The field is cleared before Push, so the Push below goes to the base history
                    // instead of adding the group to itself.
                    CurrentHistoryItem = null;

                    // A block that gathered no items leaves no entry in the history.
                    if (item?.Count > 0)
                        Push(item);
                }
            }
        }

        public void ClearChangeBlock()
        {
            // Drops the gathered items but keeps all nesting levels open, so the closing End then
            // pushes nothing.
            CurrentHistoryItem.Clear();
        }

        public bool HasOpenChangeBlock(object callerId)
        {
            return _nestingDepthsBuffer.ContainsKey(callerId);
        }

        /// <summary>
        /// This method hides the base Push rather than overriding it, so a call made through a
        /// reference typed as UndoHistory goes straight to the base history and bypasses any open
        /// block.
        /// </summary>
        public new void Push(IHistoryItem historyItem)
        {
            if (CurrentHistoryItem is null)
            {
                base.Push(historyItem);
            }
            else
            {
                CurrentHistoryItem.Add(historyItem);
            }
        }
    }
}
