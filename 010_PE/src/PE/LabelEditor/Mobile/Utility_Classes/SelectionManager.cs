using System;
using System.Collections.Generic;
using System.Linq;
using CymeNia.UDF;
using Region = CymeNia.UDF.Region;

namespace PE.LabelEditor.Mobile.Utility_Classes
{
    /// <summary>
    /// Manages the current selection of Entities within the LabelEditor.
    /// </summary>
    public class SelectionManager
    {
        /// <summary>
        /// Maps a label number to the selections on that label across all regions. The dictionary
        /// is sorted so AdjustSelectionListForInsertedLabel can walk the keys in order.
        /// </summary>
        SortedDictionary<int, List<EntitySelection>> EntitySelectionLists { get; set; }
        Stack<SelectionChangedWatcher> Watchers { get; set; }

        EditorSurface EditorSurface { get; set; }
        #region Constructor

        /// <summary>
        /// Constructor for the SelectionManager
        /// </summary>
        /// <param name="editor">The editor to be managed by this SelectionManager.</param>
        public SelectionManager(EditorSurface editor)
        {
            EditorSurface = editor;
            EntitySelectionLists = new SortedDictionary<int, List<EntitySelection>>();
            Watchers = new Stack<SelectionChangedWatcher>();
        }

        #endregion Constructor

        #region Public Interface

        /// <summary>
        /// Determines whether the specified Entity has been selected on the specified label Region.
        /// </summary>
        /// <param name="entity">The Entity to examine.</param>
        /// <param name="labelNumber">The label number to examine.</param>
        /// <returns>true if the Entity has been selected on the specified label Region; otherwise, false.</returns>
        public bool IsEntitySelectedOnLabel(EntityBase entity, int labelNumber, Region region)
        {
            ValidateArguments(entity, labelNumber, region);

            List<EntitySelection> theList;
            if (!EntitySelectionLists.TryGetValue(labelNumber, out theList))
                return false;

            foreach (EntitySelection selection in theList)
            {
                if (selection.Region == region && selection.Entity == entity)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Deselects a specific Entity on a Region of the supplied label number so that the Entity is no longer selected.
        /// </summary>
        /// <param name="entity">The Entity to deselect.</param>
        /// <param name="labelNumber">The label number containing the Entity to deselect.</param>
        public void DeselectLabelEntityEx(EntityBase entity, int labelNumber, Region region)
        {
            // Public deselection must run inside WatchChanges so the editor learns about the
            // change when the watcher is disposed.
            if (Watchers.Count == 0)
                throw new InvalidOperationException("You must be using a SelectionWatcher to use the public interface");

            DeselectLabelEntity(entity, labelNumber, region);
        }

        /// <summary>
        /// Starts watching for changes to the select list.
        /// </summary>
        /// <returns>A disposable watcher object.</returns>
        public IDisposable WatchChanges()
        {
            // Callers should dispose this, usually with a using block. Until it is disposed the
            // change notification is held back, and the stack stays out of step.
            return new SelectionChangedWatcher(this);
        }

        #endregion Public Interface

        #region Internal Interface

        /// <summary> Selects an Entity on a Region and a specific label number so that the Entity is selected. </summary>
        /// <param name="entity">The Entity to select.</param>
        /// <param name="labelNumber">The label number containing the Entity to select.</param>
        internal void SelectLabelEntity(EntityBase entity, int labelNumber, Region region)
        {
            ValidateArguments(entity, labelNumber, region);

            List<EntitySelection> theList;
            if (!EntitySelectionLists.TryGetValue(labelNumber, out theList))
            {
                theList = new List<EntitySelection>();
                EntitySelectionLists.Add(labelNumber, theList);
            }

            // A pair of entity and region is stored at most once per label, so selecting it again
            // does nothing and raises no change.
            bool found = (from x in theList
                          where x.Entity == entity && x.Region == region
                          select x).FirstOrDefault() != null;

            if (!found)
            {
                theList.Add(new EntitySelection { Entity = entity, Region = region });
                NotifyWatcherSelectionChanged();
            }
        }

        /// <summary>
        /// Deselects a specific Entity on a Region of the supplied label number so that the Entity is no longer selected.
        /// </summary>
        /// <param name="entity">The Entity to deselect.</param>
        /// <param name="labelNumber">The label number containing the Entity to deselect.</param>
        internal void DeselectLabelEntity(EntityBase entity, int labelNumber, Region region)
        {
            ValidateArguments(entity, labelNumber, region);

            List<EntitySelection> theList;
            if (!EntitySelectionLists.TryGetValue(labelNumber, out theList))
                return;

            // The flag is raised even when nothing matched, so deselecting an entity that is not
            // selected can still notify the editor.
            if (theList.Count > 0)
            {
                theList.RemoveAll(x => x.Entity == entity && x.Region == region);
                NotifyWatcherSelectionChanged();
            }
        }

        /// <summary>
        /// Deselects all Entities on the specified label Region so that all Entities are not selected.
        /// </summary>
        /// <param name="labelNumber">The label number.</param>
        internal void DeselectAllEntitiesOnLabel(int labelNumber, Region region)
        {
            ValidateArguments(labelNumber);

            List<EntitySelection> theList;
            if (!EntitySelectionLists.TryGetValue(labelNumber, out theList))
                return;

            // if the region is not specified, remove the entire label from the selection list
            if (region == null)
            {
                theList.Clear();
                // The key is removed so empty labels do not stay behind as entries.
                EntitySelectionLists.Remove(labelNumber);
                NotifyWatcherSelectionChanged();
            }
            else  // otherwise only remove entities in the specified region
            {
                theList.RemoveAll(x => x.Region == region);
                NotifyWatcherSelectionChanged();
            }
        }

        /// <summary>
        /// Deselects the specified Entity on all label Regions.
        /// </summary>
        /// <param name="entity">The Entity to deselect.</param>
        internal void DeselectEntityOnAllLabels(EntityBase entity, Region region)
        {
            ValidateArguments(entity, region);

            // The lists are copied before the loop so entries can be removed while iterating.
            // Label lists that become empty are left in the dictionary.
            foreach (List<EntitySelection> theList in EntitySelectionLists.Values.ToList())
            {
                foreach (EntitySelection selection in theList.ToList())
                {
                    if (selection.Entity == entity && selection.Region == region)
                    {
                        theList.Remove(selection);
                        NotifyWatcherSelectionChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Deselects all entities on all labels one or more acrossmultiple regions (i.e. an editor screen).
        /// </summary>
        /// <param name="entities">The entities.</param>
        internal void DeselectEntitiesOnAllLabels(IEnumerable<EntityBase> entities)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");

            bool selectionListChanged = false;

            // A set gives a constant-time lookup for each selection. This overload ignores the
            // region and removes the entities from every region.
            HashSet<EntityBase> entitySet = new HashSet<EntityBase>(entities);

            foreach (List<EntitySelection> theList in EntitySelectionLists.Values.ToArray())
            {
                foreach (EntitySelection selection in theList.ToArray())
                {
                    if (entitySet.Contains(selection.Entity))
                    {
                        theList.Remove(selection);
                        selectionListChanged = true;
                    }
                }
            }

            // The editor is notified once for the whole batch, and only if something was actually
            // removed.
            if (selectionListChanged)
            {
                NotifyWatcherSelectionChanged();
            }
        }

        /// <summary>
        /// Clears the selection.
        /// </summary>
        internal void ClearSelection()
        {
            // This is checked before clearing, because afterwards it can no longer be known
            // whether anything was selected. Keys that hold only empty lists do not count as a
            // change.
            bool notify = EntitySelectionLists.Any(x => x.Value.Any());

            EntitySelectionLists.Clear();

            if (notify)
            {
                NotifyWatcherSelectionChanged();
            }
        }

        /// <summary>
        /// Determines whether the specified entity is selected on any label.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="region">The Region.</param>
        /// <returns>
        ///   <c>true</c> if [is entity selected on any labels] [the specified entity]; otherwise, <c>false</c>.
        /// </returns>
        internal bool IsEntitySelectedOnAnyLabels(EntityBase entity, Region region)
        {
            ValidateArguments(entity, region);

            foreach (List<EntitySelection> theList in EntitySelectionLists.Values.ToList())
            {
                foreach (EntitySelection selection in theList.ToList())
                {
                    if (selection.Entity == entity && selection.Region == region)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the selection count on a label.
        /// </summary>
        /// <param name="labelNumber">The label number.</param>
        /// <param name="region">The Region to count the selection in.</param>
        /// <returns>The count of selected entities on the label.</returns>
        internal int GetSelectionCountOnLabel(int labelNumber, Region region)
        {
            ValidateArguments(labelNumber, region);

            List<EntitySelection> theList;
            if (!EntitySelectionLists.TryGetValue(labelNumber, out theList))
                return 0;

            return (from x in theList
                    where x.Region == region
                    select x).Count();
        }

        /// <summary>
        /// Gets the selected entities on a label.
        /// </summary>
        /// <param name="labelNumber">The label number.</param>
        /// <param name="region">The Region to get the selection from.</param>
        /// <returns>The selected entities.</returns>
        internal IEnumerable<EntityBase> GetSelectedEntitiesOnLabel(int labelNumber, Region region)
        {
            ValidateArguments(labelNumber, region);

            List<EntitySelection> entities;

            if (!EntitySelectionLists.TryGetValue(labelNumber, out entities))
                return new List<EntityBase>();

            // The query is deferred and reads the live list, so results enumerated later reflect
            // selection changes made after the call.
            return from x in entities
                   where x.Region == region
                   select x.Entity;
        }

        /// <summary>
        /// Gets all selected entities.
        /// </summary>
        public IEnumerable<EntityBase> GetSelectedEntities(Region region)
        {
            if (region == null)
                throw new ArgumentNullException("region", "region cannot be null");

            // The same entity can be selected on several labels, so Distinct returns it only once.
            return (from x in EntitySelectionLists.SelectMany(x => x.Value)
                    where x.Region == region
                    select x.Entity).Distinct();
        }

        /// <summary>
        /// Sometimes a label will be added in the middle of two labels.  When this occurs, the selection
        /// list needs to be adjusted because the numbers will no longer refer to the correct labels.
        /// For example, there are 3 labels.  If you know the selection is on label #2, 
        /// if we called getSelectionCountOnLabel(2) it would not find the selection, because...
        /// if we insert a new label between label 1 and label 2, what was previously label 2 is now 3.
        /// 
        /// Also, selection lists that are higher than the label number being inserted need to be adjusted.
        /// Essentially, we have to move everything after the inserted label number up by one so that
        /// the selection lists stay lined up with the correct label numbers.
        /// </summary>
        /// <param name="labelNumberToInsert">The label number to insert.</param>
        internal void AdjustSelectionListForInsertedLabel(int labelNumberToInsert)
        {
            // We have to traverse the selection lists in reverse order because we're going to move the keys up by
            // one number.  For example, if we inserted LabelE between LabelC and LabelD, the selection list would have
            // to be moved up from LabelD to LabelE.  And the list for LabelD needs to be moved up to LabelE and so forth...
            // Thus the need to traverse them in reverse order.
            foreach (KeyValuePair<int, List<EntitySelection>> pair in EntitySelectionLists.Reverse().ToList())
            {
                // Keys below the inserted number keep their labels, and since the walk runs
                // downward every later key is smaller too, so the loop can stop here.
                if (pair.Key < labelNumberToInsert)
                {
                    break;
                }

                // The snapshot from ToList lets the dictionary be changed inside the loop without
                // breaking the enumeration.
                EntitySelectionLists.Remove(pair.Key);
                EntitySelectionLists.Add(pair.Key + 1, pair.Value);
            }
        }

        /// <summary>
        /// Removes ALL selections referencing entities that do NOT exist in the supplied list, including
        /// entities across ALL layers (color layers)
        /// </summary>
        /// <param name="theEntities">The entity list to remove selections from.</param>
        /// <param name="labelNumber">The label number.</param>
        /// <param name="region">The Region.</param>
        internal void CleanupSelectionList(List<EntityBase> theEntities, int labelNumber, Region region)
        {
            ValidateArguments(labelNumber, region);

            List<EntitySelection> theList;

            if (!EntitySelectionLists.TryGetValue(labelNumber, out theList))
                return;

            // The list is copied so items can be removed while it is being walked. A null
            // theEntities throws on the first selection in the region.
            foreach (EntitySelection selection in theList.ToArray())
            {
                if (region == selection.Region)
                {
                    // Contains uses the entity's equality, while the rest of this class compares
                    // entities with ==.
                    if (!theEntities.Contains(selection.Entity))
                    {
                        theList.Remove(selection);
                        NotifyWatcherSelectionChanged();
                    }
                }
            }
        }

        /// <summary>
        /// This function should only be called by the SelectionChangedWatcher.
        /// </summary>
        internal void BeginWatchingChanges(SelectionChangedWatcher watcher)
        {
            Watchers.Push(watcher);
        }

        /// <summary>
        /// This function should only be called by the SelectionChangedWatcher.
        /// </summary>
        internal void EndWatchingChanges()
        {
            // Watchers nest as a stack, so this pops the innermost one. The editor is told only
            // when the outermost watcher ends, which gives one notification per batch.
            SelectionChangedWatcher watcher = Watchers.Pop();

            if (Watchers.Count == 0)
            {
                // The changed flag is set on every watcher on the stack, so the outermost one also
                // records changes made while inner watchers were active.
                if (watcher.SelectionChanged)
                {
                    EditorSurface.OnSelectionChanged();
                }
            }
        }

        #endregion Internal Interface

        private void NotifyWatcherSelectionChanged()
        {
            // With no watcher on the stack a change sets no flag and the editor is never told
            // about it. The Ex methods demand a watcher for that reason.
            foreach (SelectionChangedWatcher watcher in Watchers)
            {
                watcher.SetChangedFlag();
            }
        }

        #region Private Functions

        private static void ValidateArguments(EntityBase entity, int labelNumber, Region region)
        {
            if (entity == null)
                throw new ArgumentNullException("entity", "entity cannot be null");

            if (region == null)
                throw new ArgumentNullException("region", "region cannot be null");

            if (labelNumber < 0)
                throw new ArgumentOutOfRangeException("labelNumber", "labelNumber cannot be less than zero");
        }

        private static void ValidateArguments(int labelNumber, Region region)
        {
            if (region == null)
                throw new ArgumentNullException("region", "region cannot be null");

            if (labelNumber < 0)
                throw new ArgumentOutOfRangeException("labelNumber", "labelNumber cannot be less than zero");
        }

        private static void ValidateArguments(int labelNumber)
        {
            if (labelNumber < 0)
                throw new ArgumentOutOfRangeException("labelNumber", "labelNumber cannot be less than zero");
        }

        /// <summary>
        /// Unlike the other overloads this one is not static, though it uses no instance state.
        /// </summary>
        private void ValidateArguments(EntityBase entity, Region region)
        {
            if (entity == null)
                throw new ArgumentNullException("entity", "entity cannot be null");

            if (region == null)
                throw new ArgumentNullException("region", "region cannot be null");
        }

        #endregion Private Functions

        /// <summary>
        /// The Region and Entity pair identifies one selection within a label's list.
        /// </summary>
        internal class EntitySelection
        {
            internal Region Region { get; set; }
            internal EntityBase Entity { get; set; }
        }
    }
}
