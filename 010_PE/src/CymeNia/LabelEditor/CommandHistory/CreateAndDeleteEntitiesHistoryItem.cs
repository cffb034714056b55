/*
 * Records an edit that deleted some entities and created others, so that undo and redo swap the
 * two sets. Redo removes the deleted entities and adds the created ones, then re-arranges each
 * zone container that holds a created entity. Undo removes the created entities and restores the
 * deleted ones. Both refresh combined fields through EditorSurface, which must be assigned before
 * either call.
 */
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Linq;
using PE.LabelEditor.Mobile;
using CymeNia.UDF.Extensions;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class CreateAndDeleteEntitiesHistoryItem : IHistoryItemEx
    {
        /// <summary>
        /// The action passed to the constructor runs at the end of Redo only, and never in Undo.
        /// </summary>
        Action _redoAction;

        List<DeletedEntity> DeletedEntities;
        List<DeletedEntity> CreatedEntities;
        /// <summary>
        /// This flag gates the wiremark restart only in Undo; Redo checks each zone container's own
        /// IsWiremarked instead.
        /// </summary>
        bool IsWiremarked;

        public IEditorSurface EditorSurface { get; set; }

        public CreateAndDeleteEntitiesHistoryItem(List<DeletedEntity> deletedEntities, List<DeletedEntity> createdEntities, bool isWiremarked, Action redoAction = null)
        {
            DeletedEntities = deletedEntities;
            CreatedEntities = createdEntities;
            IsWiremarked = isWiremarked;
            _redoAction = redoAction;
        }

        #region IHistoryItem Members

        public void Redo()
        {
            foreach (DeletedEntity deletedEnt in DeletedEntities)
            {
                // All deleted entities are removed before any created entity is added back.
                deletedEnt.RemoveEntityFromRegion();
            }

            // Restore wiremarking on zone Containers because redo on a empty value typically causes
            // the removal of linkedAssembly1 and linkedAssembly2 from a wiremarked zone container.
            foreach (var createdEnt in CreatedEntities)
            {
                createdEnt.AddEntityToRegion();

                // Only entities that belong to a zone need container work; the label is looked up
                // by the entity's label number in its own region.
                if (createdEnt.ZoneId.HasValue)
                {
                    var label = createdEnt.Region.LabelContents.Where(x => x.LabelNumber == createdEnt.LabelNumber).FirstOrDefault();
                    if (label != null)
                    {
                        var zoneContainer = label.LabelEntities.OfType<ZoneContainerEntity>().Where(x => x.ZoneId == createdEnt.ZoneId).FirstOrDefault();
                        if (zoneContainer != null && zoneContainer.IsWiremarked)
                        {
                            // The last used line number is stored on the container before its
                            // wiremark is restarted.
                            zoneContainer.LineNumberOfLastOriginalText = zoneContainer.GetLastUsedLineNumber();
                            zoneContainer.StartWireMark();
                        }

                        // The container's text items are arranged even when it is not wiremarked.
                        zoneContainer?.ArrangeTextItems();
                    }
                }
            }

            // Runs once, after every entity has been processed.
            EditorSurface.UpdateCombinedFieldsForTemplates();

            _redoAction?.Invoke();
        }

        public void Undo()
        {
            foreach (DeletedEntity createdEnt in CreatedEntities)
            {
                createdEnt.RemoveEntityFromRegion();
            }

            foreach (var deletedEnt in DeletedEntities)
            {
                deletedEnt.AddEntityToRegion();

                // Both the entity's zone and this item's IsWiremarked flag are required; Redo has
                // no such item-level check.
                if (deletedEnt.ZoneId.HasValue && IsWiremarked)
                {
                    var label = deletedEnt.Region.LabelContents.Where(x => x.LabelNumber == deletedEnt.LabelNumber).FirstOrDefault();
                    if (label != null)
                    {
                        var zoneContainer = label.LabelEntities.OfType<ZoneContainerEntity>().Where(x => x.ZoneId == deletedEnt.ZoneId).FirstOrDefault();
                        if (zoneContainer != null && zoneContainer.IsWiremarked)
                        {
                            zoneContainer.StartWireMark();
                        }
                    }
                }
            }

            // As in Redo, combined fields are refreshed once after all entities are back.
            EditorSurface.UpdateCombinedFieldsForTemplates();
        }

        #endregion
    }
}
