/*
 * Records the removal of one or more label entities so the editor can put them back and take them
 * out again. Each DeletedEntity holds an entity with its region, label number, zone and line data;
 * Undo restores them and Redo removes them, and both keep the data scheme's columns for data-bound
 * entities in step. When any entity has a fixed data set key, both steps also refit rich text and
 * resize fit-to-content labels. EditorSurface has to be set before Undo runs on any entity,
 * because Undo reads it for each one.
 */
using CymeNia.DataProviders;
using PE.LabelEditor.Mobile;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Extensions;
using System.Collections.ObjectModel;
using PE.LabelEditor.Mobile.ExtensionMethods;
using Region = CymeNia.UDF.Region;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class DeleteSelectionHistoryItem : IHistoryItemEx, IHistoryAffectedLabels
    {
        /// <summary>
        /// Materialised at construction; its order sets the order in which entities are restored
        /// and removed.
        /// </summary>
        private readonly DeletedEntity[] _deletedEntities;
        /// <summary>
        /// When true, Undo in line mode prunes duplicate lines after restoring; only the
        /// four-argument constructor can set it to false.
        /// </summary>
        private readonly bool _deleteDuplicateLines;

        /// <summary>
        /// Wraps one entity and its placement data into a one-element deletion.
        /// </summary>
        public DeleteSelectionHistoryItem(CymeNia.UDF.EntityBase labelEntity, Region region, int labelNumber, Guid? zoneId, int? lineNumberOfLastOriginalText)
        {
            _deletedEntities = new DeletedEntity[1] { new DeletedEntity(labelEntity, region, labelNumber, zoneId, lineNumberOfLastOriginalText) };
            _deleteDuplicateLines = true;
        }

        public DeleteSelectionHistoryItem(IEnumerable<DeletedEntity> entities)
        {
            _deletedEntities = entities.ToArray();
            _deleteDuplicateLines = true;
        }

        public DeleteSelectionHistoryItem(DeletedEntity entity)
        {
            _deletedEntities = new DeletedEntity[1] { entity };
            _deleteDuplicateLines = true;
        }

        public DeleteSelectionHistoryItem(IEnumerable<DeletedEntity> entities, bool deleteDuplicateLines)
        {
            _deletedEntities = entities.ToArray();
            _deleteDuplicateLines = deleteDuplicateLines;
        }

        /// <summary>
        /// Builds a new read-only list on each read, in deletion order, so callers cannot change
        /// the stored entities.
        /// </summary>
        public ReadOnlyCollection<EntityBase> Entities
        {
            get
            {
                IList<EntityBase> entities = new List<EntityBase>(_deletedEntities.Select((DeletedEntity x) => x.LabelEntity));
                return new ReadOnlyCollection<EntityBase>(entities);
            }
        }

        public IEditorSurface EditorSurface { get; set; }

        public void Undo()
        {
            bool isLineMode = false;
            foreach (DeletedEntity deletedEntity in _deletedEntities)
            {
                // Restored first, because the steps below read the entity's ParentRegion.
                deletedEntity.AddEntityToRegion();
                
                if (deletedEntity.LabelEntity is IDataBoundEntity dbEntity)
                {
                    PlaceAllAddPreviouslyDeletedColumn(dbEntity); 
                }
                
                // Once line mode is seen, the flag stays set for the rest of the loop and for the
                // duplicate-line step after it.
                if (EditorSurface.IsLineMode)
                {
                    isLineMode = true;
                }

                if (isLineMode && deletedEntity.LabelEntity is RichTextEntity entity)
                {
                    // Finds the label content by label number, not by index; if none matches, this
                    // entity gets no zone handling.
                    LabelContent labelContent = entity.ParentRegion.LabelContents.FirstOrDefault((LabelContent l) => l.LabelNumber == deletedEntity.LabelNumber);
                    if (labelContent == null)
                    {
                        continue;
                    }

                    foreach (ZoneContainerEntity zoneContainer in labelContent.LabelEntities.OfType<ZoneContainerEntity>())
                    {
                        // Reattaches the text to the zone container that already lists it,
                        // restarts a running wire mark, and then lays out the stacked lines again;
                        // break stops at the first matching container.
                        if (zoneContainer.LabelEntities.Contains(entity))
                        {
                            entity.Parent = zoneContainer;

                            if (zoneContainer.IsWiremarked)
                            {
                                zoneContainer.StopWireMark(false);
                                zoneContainer.StartWireMark();
                            }
                            zoneContainer.AddRemoveLinesToStackedText();
                            zoneContainer.ArrangeTextItems();
                            break;
                        }
                    }
                }
            }


            // Runs only if at least one restored entity has a fixed data set key, and then refits
            // every restored rich text. The casts need EditorSurface to be the concrete
            // EditorSurface type, or they throw.
            if (_deletedEntities.Any((DeletedEntity de) => de.LabelEntity.HasFixedDataSetKey()))
            {
                foreach (RichTextEntity richTextEntity in _deletedEntities.Select((DeletedEntity de) => de.LabelEntity).OfType<RichTextEntity>())
                {
                    ((EditorSurface)EditorSurface).UpdateRichtextEntityBasedOnAutofitProperties(richTextEntity);
                }

                ((EditorSurface)EditorSurface).ResizeContinuousFitToContentLabelContents();
            }


            // Duplicate lines are pruned only in the region of the first deleted entity, with all
            // deleted entities passed in.
            Region region = _deletedEntities.Select((DeletedEntity e) => e.Region).FirstOrDefault();
            if (region is not null && isLineMode && _deleteDuplicateLines)
            {
                LabelContentHelper.DeleteDuplicateLines(region, _deletedEntities.Select((DeletedEntity e) => e.LabelEntity));
            }
        }

        /// <summary>
        /// Grouping by region only changes the order: the entities of one region are removed
        /// together, with regions taken in order of first appearance.
        /// </summary>
        public void Redo()
        {
            IEnumerable<IGrouping<Region, DeletedEntity>> entitiesByRegion = from x in _deletedEntities
                group x by x.Region;
            foreach (IGrouping<Region, DeletedEntity> regionEntities in entitiesByRegion)
            {
                foreach (DeletedEntity deletedEntity in regionEntities)
                {
                    deletedEntity.RemoveEntityFromRegion();
                    PlaceAllRemoveColumn(deletedEntity);
                }
            }

            if (_deletedEntities.Any((DeletedEntity de) => de.LabelEntity.HasFixedDataSetKey()))
            {
                foreach (RichTextEntity richTextEntity in _deletedEntities.Select((DeletedEntity de) => de.LabelEntity).OfType<RichTextEntity>())
                {
                    ((EditorSurface)EditorSurface).UpdateRichtextEntityBasedOnAutofitProperties(richTextEntity);
                }

                ((EditorSurface)EditorSurface).ResizeContinuousFitToContentLabelContents();
            }
        }
        
        /// <summary>
        /// For a data-bound entity whose scheme has at least two columns, removes the column
        /// metadata at the entity's DataColumn index. Other entities and single-column schemes are
        /// left as they are.
        /// </summary>
        private static void PlaceAllRemoveColumn(DeletedEntity entity)
        {
            var idbEntity = entity.LabelEntity as IDataBoundEntity;

            if (idbEntity is null) return;
            
            Design ownerDesign = idbEntity.ParentRegion.OwnerDesign;
            UdfDataScheme dataScheme = ownerDesign.GetDataScheme(idbEntity.DataSchemeId);

            if (dataScheme is not null && dataScheme.Columns.Count() > 1)
            {
                // Redo may run more than once for the same item; skip when the column is already gone.
                if (dataScheme.TableToUse.Columns.ElementAtOrDefault(idbEntity.DataColumn) is null)
                {
                    return;
                }

                var fieldMetaData = dataScheme.TableToUse.Columns[idbEntity.DataColumn];
                
                dataScheme.RemoveUdfDataColumnInfo(fieldMetaData);
            }
        }
        
        /// <summary>
        /// Counterpart of PlaceAllRemoveColumn used by Undo: it adds the column metadata at
        /// DataColumn back, under the same two-column condition.
        /// </summary>
        private void PlaceAllAddPreviouslyDeletedColumn(IDataBoundEntity dbEntity)
        {
            Design ownerDesign = dbEntity.ParentRegion.OwnerDesign;
            UdfDataScheme dataScheme = ownerDesign.GetDataScheme(dbEntity.DataSchemeId);

            if (dataScheme is not null && dataScheme.Columns.Count() > 1)
            {
                var fieldMetaData = dataScheme.TableToUse.Columns[dbEntity.DataColumn];
                
                dataScheme.AddUdfDataColumnInfo(fieldMetaData);
            }
        }

        /// <summary>
        /// Joins the label numbers of every deleted entity into one list; repeats are kept.
        /// </summary>
        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            return _deletedEntities.SelectMany((DeletedEntity x) => x.GetLabelNumbers()).ToList();
        }
    }
}
