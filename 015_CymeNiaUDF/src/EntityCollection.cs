using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CymeNia.UDF
{
    /// <summary>
    /// An ordered list of entities: the top-level entities of a region or a label, or the lines of
    /// a zone container. Entities inside containers are reached through GetAllEntities and
    /// GetNonContainerEntities.
    /// </summary>
    public class EntityCollection : Collection<EntityBase>
    {
        /// <summary>
        /// Every entity of the collection, each container followed by the entities inside it.
        /// </summary>
        public IEnumerable<EntityBase> GetAllEntities()
        {
            foreach (EntityBase entity in this.ToList())
            {
                yield return entity;

                if (entity is IEntityContainer container)
                {
                    foreach (EntityBase child in container.LabelEntities.GetAllEntities())
                        yield return child;
                }
            }
        }

        /// <summary>
        /// Every entity that is not a container: the free entities and the entities inside the
        /// containers.
        /// </summary>
        public IEnumerable<EntityBase> GetNonContainerEntities()
        {
            return GetAllEntities().Where(e => !(e is IEntityContainer));
        }

        /// <summary>
        /// The entities of the type among those that are not containers.
        /// </summary>
        public IEnumerable<T> GetNonContainerEntities<T>()
        {
            return GetNonContainerEntities().OfType<T>();
        }

        /// <summary>
        /// The entity of the collection with the ID, inside a container or not, or null.
        /// </summary>
        public EntityBase FindLabelEntity(Guid entityId)
        {
            return GetAllEntities().FirstOrDefault(e => e.ID == entityId);
        }

        /// <summary>
        /// Removes the entities of the collection (not those inside containers) that match.
        /// </summary>
        public void RemoveEntities(Func<EntityBase, bool> predicate)
        {
            foreach (EntityBase entity in this.Where(predicate).ToList())
                Remove(entity);
        }

        /// <summary>
        /// The zone container of this collection with the given zone id, or null.
        /// </summary>
        public ZoneContainerEntity FindZoneContainer(Guid zoneId)
        {
            return this.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.ZoneId == zoneId);
        }

        /// <summary>
        /// Moves <paramref name="item"/> to <paramref name="index"/>; an item not yet in the
        /// collection is inserted there.
        /// </summary>
        public void SetIndexToItem(int index, EntityBase item)
        {
            int currentIndex = IndexOf(item);
            if (currentIndex == index)
                return;

            if (currentIndex >= 0)
                RemoveAt(currentIndex);

            Insert(Math.Min(index, Count), item);
        }

        /// <summary>
        /// A new, empty collection of the same kind, tied to the same owner.
        /// </summary>
        protected virtual EntityCollection CreateRawNewInstance()
        {
            return new EntityCollection();
        }
    }
}
