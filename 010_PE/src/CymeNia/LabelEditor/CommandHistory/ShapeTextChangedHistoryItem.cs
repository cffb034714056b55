/*
 * Undoes and redoes text edits on one or more rich-text entities. Each ShapeTextChangedEntity
 * writes its old or new text. When the text sits in a zone container, the container then updates
 * wiremark-linked texts, adjusts its stacked lines and rearranges its items, with shape
 * notifications around these steps. The label numbers touched are computed once at construction
 * for IHistoryAffectedLabels.
 */
using PE.LabelEditor.Mobile;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class ShapeTextChangedHistoryItem : IHistoryItemEx, IHistoryAffectedLabels, IHistoryItemEntities
    {
        private readonly ShapeTextChangedEntity[] _changedEntities;
        private readonly int[] _affectedLabels;

        public ShapeTextChangedHistoryItem(RichTextEntity text, RichTextDocument previousText, RichTextDocument newText)
        {
            _changedEntities = new[] { new ShapeTextChangedEntity(text, previousText, newText) };
            _affectedLabels = _changedEntities
                .Select(x => x.Text)
                .GetLabelNumbers()
                .ToArray();
        }

        public ShapeTextChangedHistoryItem(IEnumerable<ShapeTextChangedEntity> changedEntities)
        {
            // Copied to an array so Undo and Redo walk the same records each time.
            _changedEntities = changedEntities.ToArray();
            _affectedLabels = changedEntities
                .Select(x => x.Text)
                .GetLabelNumbers()
                .ToArray();
        }

        public ReadOnlyCollection<EntityBase> Entities
        {
            get
            {
                IList<EntityBase> entityList = new List<EntityBase>(
                    _changedEntities
                    .Where(x => x.Text != null)
                    .Select(x => x.Text));

                return new ReadOnlyCollection<EntityBase>(entityList);
            }
        }
        public IEditorSurface EditorSurface { get; set; }

        /// <summary>
        /// Requires EditorSurface to be set; every change is reported through it.
        /// </summary>
        public void Undo()
        {
            foreach (var x in _changedEntities)
            {
                x.SetPreviousText();
                var entity = x.GetRichTextEntity();
                var containerEntity = entity.ParentZoneContainer;
                if (containerEntity != null)
                {                    
                    // Wiremarked containers push the restored text to their linked entities before
                    // the layout is redone.
                    if (containerEntity.IsWiremarked)
                    {
                        containerEntity.UpdateWiremarkLinkedEntitiesText(entity);
                    }
                    
                    // The edited entity is notified before the container adjusts its lines and
                    // arranges, and all the container's entities are notified again afterwards.
                    EditorSurface.NotifyShapesOfPropertyChange(new[] { entity });
                    containerEntity.AddRemoveLinesToStackedText(true);
                    containerEntity.ArrangeTextItems();
                    EditorSurface.NotifyShapesOfPropertyChange(containerEntity.LabelEntities);
                }
            }

            // After the loop, all edited entities are reported together, including those outside
            // containers, and the selection properties are reloaded.
            EditorSurface.NotifyShapesOfPropertyChange(GetEntities());
            EditorSurface.SelectionPropertiesInstance.Reload();
        }

        /// <summary>
        /// Mirrors Undo with the new text.
        /// </summary>
        public void Redo()
        {
            foreach (var x in _changedEntities)
            {
                x.SetNewText();
                var entity = x.GetRichTextEntity();
                var containerEntity = entity.ParentZoneContainer;
                if (containerEntity != null)
                {                    
                    if (containerEntity.IsWiremarked)
                    {
                        containerEntity.UpdateWiremarkLinkedEntitiesText(entity);
                    }
                    
                    EditorSurface.NotifyShapesOfPropertyChange(new[] { entity });
                    containerEntity.AddRemoveLinesToStackedText(true);
                    containerEntity.ArrangeTextItems();
                    EditorSurface.NotifyShapesOfPropertyChange(containerEntity.LabelEntities);
                }
            }

            EditorSurface.NotifyShapesOfPropertyChange(GetEntities());
            EditorSurface.SelectionPropertiesInstance.Reload();
        }

        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            return _affectedLabels;
        }

        /// <summary>
        /// Materialised into a list; Text throws when a record has no entity.
        /// </summary>
        private IEnumerable<EntityBase> GetEntities()
        {
            return _changedEntities.Select(e => (EntityBase) e.Text).ToList();
        }
    }
}
