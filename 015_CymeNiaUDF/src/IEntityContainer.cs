/*
 * Holds label entities in a collection; removal reports success as a bool.
 */
namespace CymeNia.UDF
{
    public interface IEntityContainer
    {
        EntityCollection LabelEntities { get; }

        void AddLabelEntity(EntityBase labelEntity);

        bool RemoveLabelEntity(EntityBase labelEntity);
    }
}
