/*
 * Ties every entity placed in the collection to one LabelContent: inserting or assigning an entity
 * adds that content to it, and removing, replacing or clearing removes it again.
 */
using CymeNia.Common;

namespace CymeNia.UDF
{
    public class ContentEntityCollection : EntityCollection
    {
        private LabelContent content;

        public ContentEntityCollection(LabelContent content)
        {
            ExceptionHelper.EnsureArgumentNotNull(content, "content");
            this.content = content;
        }

        protected override void InsertItem(int index, EntityBase newItem)
        {
            base.InsertItem(index, newItem);

            if (newItem != null)
            {
                newItem.AddContent(content);
            }
        }

        protected override void SetItem(int index, EntityBase newItem)
        {
            // Captured before base.SetItem overwrites the slot, so the replaced entity can still
            // be detached.
            EntityBase oldItem = Items[index];
            
            base.SetItem(index, newItem);

            if (newItem != null)
            {
                newItem.AddContent(content);
            }

            if (oldItem != null)
            {
                oldItem.RemoveContent(content);
            }
        }

        protected override void RemoveItem(int index)
        {
            EntityBase entity = Items[index];

            base.RemoveItem(index);

            if (entity != null)
            {
                entity.RemoveContent(content);
            }
        }

        protected override void ClearItems()
        {
            // Detaches each member before base.ClearItems empties the list, after which there
            // would be nothing left to enumerate.
            foreach (EntityBase entityBase in this)
            {
                if (entityBase != null)
                {
                    entityBase.RemoveContent(content);
                }
            }

            base.ClearItems();
        }

        /// <summary>
        /// Returns an empty collection bound to the same content.
        /// </summary>
        protected override EntityCollection CreateRawNewInstance()
        {
            return new ContentEntityCollection(content);
        }
    }
}
