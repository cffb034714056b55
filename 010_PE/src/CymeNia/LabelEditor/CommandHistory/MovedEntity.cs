/*
 * Immutable pair of positions for one entity, which ToNewPosition and ToPreviousPosition write to
 * the entity's Position; for example, with previous (10,5) and new (40,5), undo and redo move the
 * entity between those two points.
 */
using CymeNia.UDF;
using System.Drawing;
using PointF = System.Drawing.PointF;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class MovedEntity
    {
        public EntityBase LabelEntity { get; }

        public PointF PreviousPosition { get; }

        public PointF NewPosition { get; }

        public MovedEntity(EntityBase labelEntity, PointF previousPosition, PointF newPosition)
        {
            LabelEntity = labelEntity;
            PreviousPosition = previousPosition;
            NewPosition = newPosition;
        }

        public void ToNewPosition()
        {
            LabelEntity.Position = NewPosition;
        }

        public void ToPreviousPosition()
        {
            LabelEntity.Position = PreviousPosition;
        }
    }
}
