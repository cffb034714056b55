/*
 * Keeps each entity placed in the collection linked to every LabelContent in the owning
 * container's Contents. Inserting or assigning an entity adds all those contents to it, and
 * removing, replacing or clearing takes them away, so membership in the collection and each
 * entity's contents stay in step.
 */
using System.Linq;
using CymeNia.Common;

namespace CymeNia.UDF
{
    public class ContainerEntityCollection<TContainer> : EntityCollection where TContainer: EntityBase, IEntityContainer
    {
        private TContainer container;

        public ContainerEntityCollection(TContainer container)
        {
            ExceptionHelper.EnsureArgumentNotNull(container, "container");
            this.container = container;
        }

        /// <summary>
        /// Adds the content to all entities in the collection
        /// </summary>
        public void AddContent(LabelContent content)
        {
            // Affects only the entities present now; an entity inserted later receives the
            // container's current Contents, not this content unless the container holds it.
            foreach (EntityBase entity in this)
            {
                entity.AddContent(content);
            }
        }

        /// <summary>
        /// Removes the content from all entities in the collection
        /// </summary>
        public void RemoveContent(LabelContent content)
        {
            foreach (EntityBase entity in this)
            {
                entity.RemoveContent(content);
            }
        }

        protected override void InsertItem(int index, EntityBase newItem)
        {
            base.InsertItem(index, newItem);

            if (newItem != null)
            {
                AddContentForItem(newItem);
            }
        }

        protected override void SetItem(int index, EntityBase newItem)
        {
            // The old entity is read before base.SetItem replaces it. Removing its contents before
            // adding the new one's means assigning an entity to its own slot leaves it still
            // linked.
            EntityBase oldItem = Items[index];

            base.SetItem(index, newItem);

            //Remove the content before adding
            if (oldItem != null)
            {
                RemoveContentForItem(oldItem);
            }

            if (newItem != null)
            {
                AddContentForItem(newItem);
            }
        }

        protected override void RemoveItem(int index)
        {
            EntityBase entity = Items[index];

            base.RemoveItem(index);

            if (entity != null)
            {
                RemoveContentForItem(entity);
            }
        }

        protected override void ClearItems()
        {
            // Runs before base.ClearItems, since the entities can no longer be enumerated once the
            // list is empty.
            foreach (EntityBase entityBase in this)
            {
                if (entityBase != null)
                {
                    RemoveContentForItem(entityBase);
                }
            }

            base.ClearItems();
        }

        private void AddContentForItem(EntityBase item)
        {
            foreach (LabelContent content in container.Contents)
            {
                item.AddContent(content);
            }
        }

        private void RemoveContentForItem(EntityBase item)
        {
            foreach (LabelContent content in container.Contents)
            {
                item.RemoveContent(content);
            }
        }

        /// <summary>
        /// Returns an empty collection bound to the same container.
        /// </summary>
        protected override EntityCollection CreateRawNewInstance()
        {
            return new ContainerEntityCollection<TContainer>(container);
        }
    }
}
