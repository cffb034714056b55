/*
 * Records the clearing of text and barcode values so the clear can be undone and redone. Each
 * ClearedEntity captures its entity's original value and data scheme id when constructed. Undo
 * writes those values back, and Redo empties them again and may remove labels left empty. In line
 * mode, rich text inside a zone container also updates the container's wiremark, stacked lines and
 * layout, and the affected shapes are notified. EditorSurface must be assigned before Undo or Redo
 * is called.
 */
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using Region = CymeNia.UDF.Region;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class ValueClearedHistoryItem : IHistoryItemEx, IHistoryItemEntities
    {
        #region ClearedEntity

        /// <summary>
        /// A snapshot of one entity's value and data scheme before it was cleared, with the label
        /// and zone it sat on.
        /// </summary>
        public class ClearedEntity
        {
            public EntityBase Entity { get; }
            public string OriginalValue { get; }
            public Guid? OriginalDataSchemeId { get; }
            public Region Region { get; }
            public int LabelNumber { get; }
            public Guid? ZoneId { get; }
            /// <summary>
            /// This per-entity flag controls only whether its label number is collected; the
            /// item-level flag below decides whether any removal runs, so both must be true.
            /// </summary>
            public bool DeleteEmptyContentsOnRedo { get; set; } = true;

            public ClearedEntity(Region region, EntityBase entity, int labelNumber, Guid? zoneId = null)
            {
                // Only rich text and barcode entities are accepted; any other type throws before
                // any field is set.
                if (!(entity is RichTextEntity) && !(entity is BarcodeEntity))
                    throw new ArgumentException("Entity type is not supported.");

                Entity = entity;
                // The value is read at construction, so the snapshot must be taken before the
                // entity is cleared.
                OriginalValue = entity is RichTextEntity entity1 ? entity1.Value.Text : ((BarcodeEntity)entity).Value;
                // The scheme id is read through IDataBoundEntity for both accepted types.
                OriginalDataSchemeId = ((IDataBoundEntity)entity).DataSchemeId;
                Region = region;
                LabelNumber = labelNumber;
                ZoneId = zoneId;
            }
        }

        #endregion

        private readonly List<ClearedEntity> _clearedEntities;
        public bool DeleteEmptyContentsOnRedo { get; set; } = true;

        public ValueClearedHistoryItem(IEnumerable<ClearedEntity> clearedEntities)
        {
            _clearedEntities = clearedEntities.ToList();
        }

        public void Undo()
        {
            foreach (var clearedEntity in _clearedEntities)
            {
                if (clearedEntity.Entity is IDataBoundEntity dataEntity)
                    dataEntity.DataSchemeId = clearedEntity.OriginalDataSchemeId ?? Guid.Empty;

                if (clearedEntity.Entity is RichTextEntity entity)
                {
                    entity.Value.Text = clearedEntity.OriginalValue;

                    if (EditorSurface.IsLineMode)
                    {
                        // The following zone container steps run only in line mode and only for
                        // rich text that has a parent zone container.
                        entity.SetRichTextBoundsForZoneContainer();

                        var zoneContainer = entity.ParentZoneContainer;
                        if (zoneContainer != null)
                        {
                            if (zoneContainer.IsWiremarked)
                                zoneContainer.UpdateWiremarkLinkedEntitiesText(entity);

                            var label = EditorSurface.ActiveRegion.LabelContents.Find(clearedEntity.LabelNumber);
                            // The zone container is added back when its label is missing or no
                            // longer holds it, for example after Redo removed the emptied label.
                            if (label is null || !label.LabelEntities.Contains(zoneContainer))
                                EditorSurface.ActiveRegion.AddLabelEntity(zoneContainer, clearedEntity.LabelNumber);

                            EditorSurface.NotifyShapesOfPropertyChange(new[] { entity });

                            if (zoneContainer.IsWiremarked)
                            {
                                // Stopping and then starting the wiremark makes it restart with
                                // the restored text.
                                zoneContainer.StopWireMark();
                                zoneContainer.StartWireMark();
                            }

                            zoneContainer.AddRemoveLinesToStackedText(true);

                            zoneContainer.ArrangeTextItems();

                            EditorSurface.NotifyShapesOfPropertyChange(zoneContainer.LabelEntities);
                        }
                    }
                }
                else
                    ((BarcodeEntity)clearedEntity.Entity).Value = clearedEntity.OriginalValue;
            }

            // After the loop, every cleared entity is notified and the selection properties are
            // reloaded, for barcode entities too.
            EditorSurface.NotifyShapesOfPropertyChange(Entities);
            EditorSurface.SelectionPropertiesInstance.Reload();
        }

        public void Redo()
        {
            // Collects labels that may be left empty, so removal can run once after all values are
            // cleared.
            var labelNumbersToRedelete = new List<int>();

            foreach (var clearedEntity in _clearedEntities)
            {
                if (clearedEntity.Entity is IDataBoundEntity dataEntity)
                    dataEntity.DataSchemeId = Guid.Empty;

                if (clearedEntity.Entity is RichTextEntity entity)
                {
                    entity.Value.Text = string.Empty;

                    if (EditorSurface.IsLineMode)
                    {
                        var zoneContainer = entity.ParentZoneContainer;
                        if (zoneContainer != null)
                        {
                            if (zoneContainer.IsWiremarked)
                                zoneContainer.UpdateWiremarkLinkedEntitiesText(entity);

                            EditorSurface.NotifyShapesOfPropertyChange(new[] { entity });

                            zoneContainer.AddRemoveLinesToStackedText(true);

                            zoneContainer.ArrangeTextItems();

                            EditorSurface.NotifyShapesOfPropertyChange(zoneContainer.LabelEntities);
                        }
                    }
                }
                else
                    ((BarcodeEntity)clearedEntity.Entity).Value = string.Empty;

                if (clearedEntity.DeleteEmptyContentsOnRedo)
                {
                    // A label number is collected only if that label still exists in the active
                    // region.
                    var label = EditorSurface.ActiveRegion.LabelContents.Find(clearedEntity.LabelNumber);
                    if (label != null) 
                        labelNumbersToRedelete.Add(label.LabelNumber);
                }

            }

            if(DeleteEmptyContentsOnRedo)
                EditorSurface.ActiveRegion.RemoveEmptyLabelContents(labelNumbersToRedelete.Distinct(), EditorSurface.ActiveRegion.GenerateEmptyLabelContents);

            EditorSurface.NotifyShapesOfPropertyChange(Entities);
            EditorSurface.SelectionPropertiesInstance.Reload();
        }

        /// <summary>
        /// Must be set before Undo or Redo, since both read line mode, the active region and the
        /// selection from it.
        /// </summary>
        public IEditorSurface EditorSurface { get; set; }

        /// <summary>
        /// Each access builds a new list of the entities.
        /// </summary>
        public ReadOnlyCollection<EntityBase> Entities =>
            new ReadOnlyCollection<EntityBase>(_clearedEntities.Select(c => c.Entity).ToList());
    }
}
