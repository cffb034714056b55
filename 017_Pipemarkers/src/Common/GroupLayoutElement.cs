/*
 * Groups layout elements under one group entity and, when rendered, centers each member inside the
 * group's measured bounds. Call Add for every member before Render, because Render measures only
 * the entities already added to the group.
 */
using System.Collections.Generic;
using PE.UDF.Enumerations;
using CymeNia.UDF;

namespace Pipemarkers.Common
{
    public class GroupLayoutElement : LayoutElement<GroupEntity>
    {
        private readonly List<LayoutElement> _allElements;

        public GroupLayoutElement() : base(new GroupEntity())
        {
            _allElements = new List<LayoutElement>();
        }

        public void Add(LayoutElement<EntityBase> element)
        {
            _allElements.Add(element);
            Entity.AddEntity(element.Entity);
        }

        public override void Render(Region region)
        {
            base.Render(region);

            // Измерить размеры
            Bounds = Entity.GetBounds();
            // The cast always holds, because Add is the only way into the list and it only takes
            // LayoutElement<EntityBase>.
            foreach (LayoutElement<EntityBase> element in _allElements)
            {
                if (element.HorizontalAlignment == HorizontalAlignment.Center)
                {
                    CenterHorizontally(element.Entity, element.Bounds, Bounds);
                    // Only the horizontal branch pushes the entity's new position back into the
                    // element through ResetLocation.
                    element.ResetLocation(element.Entity.Position);
                }

                if (element.VerticalAlignment == VerticalAlignment.Center)
                {
                    CenterVertically(element.Entity, element.Bounds, Bounds);
                }
            }
        }
    }
}
