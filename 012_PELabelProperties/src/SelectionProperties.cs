/*
 * Holds the current selection of label entities and one property holder per kind of property
 * (entity, font, barcode, rich text, line, rectangle, image, polyline, stacked text), so an editor
 * can show and change their shared values. SetSelection turns the chosen labels into a dictionary
 * of selected entities keyed by entity ID and reloads every holder from them. ApplyChanges
 * captures before and after snapshots through GetState, raises a cancellable changing event,
 * writes each holder back to the entities, resets the holders' originals, then raises the changed
 * and validation events. The Loading flag is raised while holders are being filled from entities.
 */
using PE.LabelProperties.PropertyHolders;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PE.LabelProperties
{
    public class SelectionProperties : INotifyPropertyChanged
    {
        /// <summary>
        /// Keyed by entity ID; each value carries the entity and the label numbers it was selected
        /// on. SetSelection replaces the whole dictionary instead of editing it.
        /// </summary>
        private Dictionary<Guid, SelectedEntity> m_selectedEntities;
        /// <summary>
        /// Built once per constructor in a fixed order; all load, apply, reset and change checks
        /// walk this list.
        /// </summary>
        private readonly List<IPropertyHolder> m_propertyHolders;

        /// <summary>
        /// True while SetSelection, Reload or GetSelectionPropertiesForEntity are loading holders
        /// from entities.
        /// </summary>
        public bool Loading { get; internal set; } = false;

        public LabelPropertiesClass LabelProperties { get; set; }
        public bool ConstrainToLabel { get; set; } = false;
        public int PercentageAllowedOffLabel { get; set; } = 0;
        public int SelectedEntitiesCount
        {
            get { return m_selectedEntities.Count; }
        }

        public ImagePropertyHolder PEGraphicProperties { get; private set; }
        public LinePropertyHolder LineProperties { get; private set; }
        public RectanglePropertyHolder RectangleProperties { get; private set; }
        public BarcodePropertyHolder BarcodeProperties { get; private set; }
        public RichTextPropertyHolder RichTextProperties { get; private set; }
        public EntityPropertyHolder LabelEntityProperties { get; private set; }
        public FontPropertyHolder FontProperties { get; private set; }
        public StackedTextPropertyHolder StackedTextProperties { get; private set; }
        public PolylinePropertyHolder PolyLineProperties { get; private set; }

        public IDictionary<Guid, SelectedEntity> SelectedEntityDictionary { get { return m_selectedEntities; } }
        public IList<IPropertyHolder> SelectionPropertyHolders { get { return m_propertyHolders; } }

        public Type SelectionType { get; private set; }
        /// <summary>
        /// Recomputed on each read from the top-level selected entities only, so members inside a
        /// group are not counted.
        /// </summary>
        public IList<Type> SelectionTypes { get { return m_selectedEntities.Values.Select(v => v.Entity.GetType()).Distinct().ToList(); } }

        /// <summary>
        /// Compares exact runtime types, so a subclass of propType does not match. The loop does
        /// not stop early, so the last matching holder is returned, or null if none matches.
        /// </summary>
        public IPropertyHolder GetPropertyHolder(Type propType)
        {
            IPropertyHolder retPropholder = null;
            foreach (var propHolder in SelectionPropertyHolders)
            {
                if (propHolder.GetType() == propType)
                {
                    retPropholder= propHolder;
                }
            }
            return retPropholder;
        }
        public bool IsEmpty { get { return m_selectedEntities.Count == 0; } }

        public bool CanChangeNonTemplateItems { get; set; } = true;

        #region Events
        public event EventHandler<AppChangingPropertiesEventArgs> AppChangingPropertiesEvent;
        public event EventHandler<AppChangedPropertiesEventArgs> AppChangedPropertiesEvent;
        public event EventHandler SelectionChangingPropertiesEvent;
        public event EventHandler<AppValidateChangingPropertiesEventArgs> ValidateChangingPropertiesEvent;
        public event EventHandler<SelectionChangedPropertiesEventArgs> SelectionChangedPropertiesEvent;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Construction

        public SelectionProperties()
        {
            LabelEntityProperties = new EntityPropertyHolder();
            BarcodeProperties = new BarcodePropertyHolder();
            // The rich text and font holders receive a reference back to this instance; the other
            // holders do not.
            RichTextProperties = new RichTextPropertyHolder() { SelectionProperties = this };
            LineProperties = new LinePropertyHolder();
            RectangleProperties = new RectanglePropertyHolder();
            PEGraphicProperties = new ImagePropertyHolder();
            FontProperties = new FontPropertyHolder() { SelectionProperties = this };
            StackedTextProperties = new StackedTextPropertyHolder();
            PolyLineProperties = new PolylinePropertyHolder();
            StackedTextProperties = new StackedTextPropertyHolder();

            // Subscribes the rich text holder to font size changes, so a font size edit also
            // reaches the rich text holder.
            FontProperties.FontSizeChangedEvent += RichTextProperties.OnFontSizeChanged;

            // Must run after all holders are created, because the list captures the holder objects
            // as they are at this point.
            m_propertyHolders = CreateListOfPropertyHolders();

            m_selectedEntities = new Dictionary<Guid, SelectedEntity>();

            // Here ConstrainToLabel ends up true, although its initializer default is false.
            ConstrainToLabel = true;
            CanChangeNonTemplateItems = true;
            PercentageAllowedOffLabel = 0;
        }

        /// <summary>
        /// Copies each holder through that holder's own copy constructor. The selected-entity
        /// dictionary reference and SelectionType are taken over from the source; LabelProperties
        /// and PercentageAllowedOffLabel are not copied.
        /// </summary>
        public SelectionProperties(SelectionProperties selectionProperties)
        {
            LabelEntityProperties = new EntityPropertyHolder(selectionProperties.LabelEntityProperties);
            BarcodeProperties = new BarcodePropertyHolder(selectionProperties.BarcodeProperties);
            RichTextProperties = new RichTextPropertyHolder(selectionProperties.RichTextProperties);
            LineProperties = new LinePropertyHolder(selectionProperties.LineProperties);
            RectangleProperties = new RectanglePropertyHolder(selectionProperties.RectangleProperties);
            PEGraphicProperties = new ImagePropertyHolder(selectionProperties.PEGraphicProperties);
            FontProperties = new FontPropertyHolder(selectionProperties.FontProperties);
            StackedTextProperties = new StackedTextPropertyHolder(selectionProperties.StackedTextProperties);
            PolyLineProperties = new PolylinePropertyHolder(selectionProperties.PolyLineProperties);

            FontProperties.PropertyChanged += RichTextProperties.OnFontSizeChanged;

            m_propertyHolders = CreateListOfPropertyHolders();

            m_selectedEntities = selectionProperties.m_selectedEntities;
            SelectionType = selectionProperties.SelectionType;

            ConstrainToLabel = true;
            CanChangeNonTemplateItems = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null when nothing changed, when neither snapshot has entries, or when a handler
        /// cancels. Otherwise it returns the validation result. Passing skipIsChangedCheck skips
        /// only the first test; the empty-snapshot test still applies.
        /// </summary>
        public bool? ApplyChanges(bool skipIsChangedCheck = false)
        {
            if (!skipIsChangedCheck && !IsChanged())
                return null;

            // Both snapshots are taken before ApplyChangesToEntities and ResetOriginal run.
            // GetState reads each holder's original and new values and skips holders that report
            // no change, so it has to run before the originals are reset.
            var previousState = GetState(false);
            var newState = GetState(true);

            if (previousState.Count == 0 && newState.Count == 0)
                return null;

            var eventArgs = OnPropertiesChanging(previousState, newState);
            if (eventArgs.Cancel)
                return null;

            // All holders write to the entities before any holder is reset, so no holder resets
            // while another is still applying.
            foreach (var propertyHolder in m_propertyHolders)
                propertyHolder.ApplyChangesToEntities();

            foreach (var propertyHolder in m_propertyHolders)
                propertyHolder.ResetOriginal();

            OnPropertiesChanged(previousState, newState);

            // Validation runs after the entities were changed and the changed event was raised, so
            // a handler sees values that are already applied.
            bool changesAreValid = OnValidateChangingProperties(previousState, newState).IsValid;

            return changesAreValid;
        }

        /// <summary>
        /// The method is used to set selection of the label entites for which the props are displayed
        /// </summary>
        /// <param name="selection"></param>
        public void SetSelection(IList<SelectedLabel> selection)
        {
            // Loading stays true for the whole comparison and reload, and is set back to false
            // even when the selection is unchanged.
            Loading = true;
            // The comparison returns false when either dictionary is empty, so an empty selection
            // always goes through the change path, even when it replaces another empty selection.
            if (!AreEqualDictionariesOfSelectedEntitites(m_selectedEntities, CreateSelectedEntitiesCollection(selection)))
            {
                // The changing event fires before the dictionary is replaced, so handlers still
                // see the old selection. The changed event fires only after the holders have been
                // reloaded.
                OnSelectionChanging();
                m_selectedEntities = CreateSelectedEntitiesCollection(selection);
                SelectionType = GetSelectionType();
                LoadPropertyHolders();
                OnSelectionChanged();
            }
            Loading = false;

        }

        /// <summary>
        /// Reload entites from the document
        /// </summary>
        public void Reload()
        {
            // Restores the earlier Loading value instead of forcing false, so a Reload inside
            // another loading step leaves that step's flag set.
            var prevLoading = Loading;
            Loading = true;
            LoadPropertyHolders();
            Loading = prevLoading;
        }

        public bool IsChanged()
        {
            // Every holder is asked, with no early stop; the result is true if any holder reports
            // a change.
            var changes = m_propertyHolders.Where(p => p.IsChanged()).ToList();
            return changes.Any();
        }

        public IEnumerable<EntityBase> GetSelectedEntities()
        {
            return m_selectedEntities.Values.Select(s => s.Entity);
        }
        /// <summary>
        /// Adds the direct members of each selected group after the top-level entities, and the
        /// group itself stays in the list. Example: a selection of one line and a group holding two
        /// texts gives four entities. Groups nested inside a group are not expanded.
        /// </summary>
        public IEnumerable<EntityBase> GetAllSelectedEntities()
        {
            var allEnts = GetSelectedEntities();
            var entList = allEnts.ToList();
            foreach (EntityBase entity in allEnts.Where(x => x is GroupEntity))
            {
                entList.AddRange((entity as GroupEntity).EntityList);
            }

            IEnumerable<EntityBase> ret = entList;
            return ret;
        }

        public bool IsAnyEntityFromTemplate()
        {
            // Counts only entities whose TemplateObjectId is not Guid.Empty. Members inside
            // selected groups are not examined.
            IEnumerable<Guid> ids = from s in m_selectedEntities.Values where s.Entity.TemplateObjectId != Guid.Empty select s.Entity.TemplateObjectId;
            if(ids !=null && ids.Count()>0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds one composite property set for each entity that has at least one changed holder,
        /// taking only holders whose type also exists in the instance used for that entity. For the
        /// new state, and for a single entity, this instance's holders are used. For the old state
        /// with several entities, a one-entity SelectionProperties is built per entity, so each
        /// entity gets back its own original values instead of the combined ones.
        /// </summary>
        public IDictionary<EntityBase, IEntityProperties> GetState(bool getNewState)
        {
            var previousState = new Dictionary<EntityBase, IEntityProperties>();

            var selectedEntities = GetAllSelectedEntities().GetOriginalEntities();

            SelectionProperties selPropForEntity = this;

            foreach (var entity in selectedEntities)
            {
                var entityProperites = new CompositeLabelEntityProperties();

                // selPropForEntity is declared outside the loop, so with one entity, or with
                // getNewState, it stays this instance for every pass.
                if (selectedEntities.Count() > 1 && !getNewState)
                    selPropForEntity = GetSelectionPropertiesForEntity(entity);

                foreach (var propertyHolder in SelectionPropertyHolders)
                {
                    // The change test uses this instance's holder even when the values come from
                    // the per-entity instance.
                    if (!propertyHolder.IsChanged())
                        continue;

                    if (!selPropForEntity.SelectionPropertyHolders.Any(x => x.GetType() == propertyHolder.GetType()))
                        continue;

                    var holderForOriginalEntity = selPropForEntity.SelectionPropertyHolders.First(x => x.GetType() == propertyHolder.GetType());

                    var properties = getNewState ? holderForOriginalEntity.CloneNewState() : holderForOriginalEntity.CloneOriginalState();

                    var fontProp = properties as FontProperties;
                    if (fontProp != null)
                    {
                        var richTextProp = entity as RichTextEntity;
                        if (richTextProp != null)
                        {
                            var fontPropHolder = (FontPropertyHolder)holderForOriginalEntity;
                            // The original rich text document is cloned only for the previous
                            // state of a rich text entity, so the old formatting can be put back.
                            if(!getNewState)
                                entityProperites.RichTextDocument = fontPropHolder.CloneOriginalRichTextDocument(richTextProp);
                        }
                    }

                    entityProperites.Add(properties);
                }

                // Entities with no changed property are left out, so an edit that touches no
                // holder yields empty snapshots and ApplyChanges returns null.
                if (!entityProperites.IsEmpty)
                    previousState.Add(entity, entityProperites);
            }

            return previousState;
        }
        #endregion

        #region Private Instance Methods
        private List<IPropertyHolder> CreateListOfPropertyHolders()
        {
            return new List<IPropertyHolder>
            {
                LabelEntityProperties,
                FontProperties,
                BarcodeProperties,
                RichTextProperties,
                LineProperties,
                RectangleProperties,
                PEGraphicProperties,
                PolyLineProperties,
                StackedTextProperties
            };
        }

        /// <summary>
        /// Builds a temporary SelectionProperties holding only this entity and loads its holders.
        /// An entity reached through a group is wrapped in a new SelectedEntity carrying the
        /// group's first label number, because the entity itself has no entry in the dictionary.
        /// </summary>
        private SelectionProperties GetSelectionPropertiesForEntity(EntityBase entity)
        {
            SelectedEntity selDirectoryValue = null;

            if (!entity.IsInGroup)
            {
                SelectedEntity tmpVal;

                if (SelectedEntityDictionary.TryGetValue(entity.ID, out tmpVal))
                {
                    selDirectoryValue = tmpVal;
                }
                else
                {
                    var groupEntity = GetGroupForEntity(entity);
                    selDirectoryValue = SelectedEntityDictionary[groupEntity.ID];
                    selDirectoryValue = new SelectedEntity(entity, selDirectoryValue.Labels[0]);
                }
            }
            else
            {
                var groupEntity = GetGroupForEntity(entity);
                selDirectoryValue = SelectedEntityDictionary[groupEntity.ID];
                selDirectoryValue = new SelectedEntity(entity, selDirectoryValue.Labels[0]);
            }

            var selectionProperties = new SelectionProperties();
            selectionProperties.SelectedEntityDictionary.Add(entity.ID, selDirectoryValue);

            // The Loading flag of this instance, not of the temporary one, is raised during the
            // load and then restored to its earlier value.
            var prevLoading = Loading;
            Loading = true;
            selectionProperties.LoadPropertyHolders();
            Loading = prevLoading;

            return selectionProperties;
        }

        /// <summary>
        /// Searches only top-level selected groups and their direct members, and returns the first
        /// group that contains the entity, or null.
        /// </summary>
        private GroupEntity GetGroupForEntity(EntityBase entity)
        {
            var allEntities = GetSelectedEntities();

            var groupEnitities = allEntities.Where(x => x is GroupEntity);

            foreach (GroupEntity group in groupEnitities)
            {
                if (group.EntityList.Contains(entity))
                    return group;
            }

            return null;
        }

        /// <summary>
        /// Merges selections across labels by entity ID. Example: an entity selected on labels 1
        /// and 3 becomes one entry whose labels are 1 and 3, through AddLabel, rather than two
        /// entries.
        /// </summary>
        private static Dictionary<Guid, SelectedEntity> CreateSelectedEntitiesCollection(IEnumerable<SelectedLabel> selectionList)
        {
            var selectedEntities = new Dictionary<Guid, SelectedEntity>();

            foreach (var labelSelection in selectionList)
            {
                foreach (EntityBase entity in labelSelection.SelectedEntities)
                {
                    if (selectedEntities.ContainsKey(entity.ID))
                    {
                        selectedEntities[entity.ID].AddLabel(labelSelection.LabelNumber);
                    }
                    else
                    {
                        selectedEntities.Add(entity.ID, new SelectedEntity(entity, labelSelection.LabelNumber));
                    }
                }
            }

            return selectedEntities;
        }

        private void LoadPropertyHolders()
        {
            // The holders are loaded from the result of GetOriginalEntities over the top-level
            // selection, and every holder receives the same array.
            var entities = GetSelectedEntities().GetOriginalEntities().ToArray();

            foreach (var propertyHolder in m_propertyHolders)
                propertyHolder.LoadFromEntities(entities);
        }

        private void LoadPropertyHolder(IPropertyHolder propertyHolder)
        {
            if (!m_propertyHolders.Any(x => x == propertyHolder))
                return;

            var entities = GetSelectedEntities().ToArray();

            var properlyHolder = m_propertyHolders.First(x => x == propertyHolder);

            properlyHolder.LoadFromEntities(entities);
        }

        /// <summary>
        /// Example: two rich text entities give that entity's type, a rich text entity with a line
        /// gives typeof(EntityBase), and an empty selection gives null.
        /// </summary>
        private Type GetSelectionType()
        {
            if (IsEmptySelection())
                return null;

            var typesList = m_selectedEntities.Values.Select(v => v.Entity.GetType()).Distinct();

            if (typesList.Count() == 1)
                return typesList.First();

            return typeof(EntityBase);
        }

        private bool IsEmptySelection()
        {
            return m_selectedEntities == null || m_selectedEntities.Count == 0;
        }

        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Two selections are equal only when both have the same entity IDs and each entity has the
        /// same label numbers, ignoring order. Example: IDs {A,B} against {B,A} with matching
        /// labels is equal; A on labels {1} against A on {1,2} is not.
        /// </summary>
        private bool AreEqualDictionariesOfSelectedEntitites(Dictionary<Guid, SelectedEntity> first, Dictionary<Guid, SelectedEntity> second)
        {
            //if either one is empty
            if (first.Count() == 0 || second.Count() == 0)
                return false;

            //order both dict and check for key equality
            if (!first.Keys.OrderBy(x => x).SequenceEqual(second.Keys.OrderBy(x => x)))
                return false;

            //for each key check if the collection labels are the same
            foreach (var key in first.Keys)
            {
                if (!first[key].Labels.OrderBy(x => x).SequenceEqual(second[key].Labels.OrderBy(x => x)))
                    return false;
            }

            return true;
        }
        #endregion

        #region Protected Instance Methods
        /// <summary>
        /// The event arguments carry the top-level selected entities together with both snapshots.
        /// </summary>
        protected virtual void OnPropertiesChanged(IDictionary<EntityBase, IEntityProperties> previousState, IDictionary<EntityBase, IEntityProperties> newState)
        {
            var propertiesChanged = AppChangedPropertiesEvent;
            if (propertiesChanged != null)
            {
                propertiesChanged(this, new AppChangedPropertiesEventArgs(GetSelectedEntities(), previousState, newState));
            }
        }

        /// <summary>
        /// The arguments object is returned even when no handler is attached, and ApplyChanges
        /// reads IsValid from it.
        /// </summary>
        protected virtual AppValidateChangingPropertiesEventArgs OnValidateChangingProperties(IDictionary<EntityBase, IEntityProperties> previousState, IDictionary<EntityBase, IEntityProperties> newState)
        {
            var appValidate = ValidateChangingPropertiesEvent;
            var e = new AppValidateChangingPropertiesEventArgs(GetSelectedEntities(), previousState, newState);
            if (appValidate != null)
            {
                appValidate(this, e);
            }
            return e;
        }


        /// <summary>
        /// The arguments are returned so ApplyChanges can read Cancel after all handlers have run;
        /// with no handler attached, Cancel keeps the value it was created with.
        /// </summary>
        protected virtual AppChangingPropertiesEventArgs OnPropertiesChanging(IDictionary<EntityBase, IEntityProperties> previousState, IDictionary<EntityBase, IEntityProperties> newState)
        {
            var propertiesChanging = AppChangingPropertiesEvent;
            var e = new AppChangingPropertiesEventArgs(GetSelectedEntities(), previousState, newState);
            if (propertiesChanging != null)
            {
                propertiesChanging(this, e);
            }
            return e;
        }

        protected virtual void OnSelectionChanged()
        {
            var selectionChanged = SelectionChangedPropertiesEvent;
            if (selectionChanged != null)
            {
                // Passes the new dictionary itself, not a copy, to the handlers.
                selectionChanged(this, new SelectionChangedPropertiesEventArgs(m_selectedEntities));
            }
        }

        protected virtual void OnSelectionChanging()
        {
            var selectionChanging = SelectionChangingPropertiesEvent;
            if (selectionChanging != null)
            {
                selectionChanging(this, new EventArgs());
            }
        }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// Matching is on exact runtime types of top-level entities, so a base type such as
        /// EntityBase does not match a subclass.
        /// </summary>
        public bool ContainsType(Type type)
        {
            return SelectionTypes.Contains(type);
        }

        public bool ContainsTypes(params Type[] types)
        {
            // With no types passed, All is true for an empty list, so the method returns true.
            return types.All(t => SelectionTypes.Contains(t));
        }

        public bool ContainsAnyOfTypes(params Type[] types)
        {
            // With no types passed, the method returns false.
            return types.Any(t => SelectionTypes.Contains(t));
        }


        #endregion
    }
}
