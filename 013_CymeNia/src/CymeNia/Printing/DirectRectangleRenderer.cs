/*
 * Checks that the entity is not null and carries the rectangle type id, then draws it with the
 * inherited RectangleRender.
 */
using System;
using CymeNia.UDF;

namespace CymeNia.Printing
{
    public class DirectRectangleRenderer : DirectBaseRenderer
    {
        private Guid SupportedTypeId = new Guid("2B0AA1D3-9929-4dca-8D3D-278440B6CAD6");

        public override void Render(EntityBase labelEntity, DirectRenderData renderData)
        {
            if (labelEntity == null)
                throw new ArgumentNullException("labelEntity", "labelEntity cannot be null.");

            // This id must match the one DirectRenderersFactory uses to choose this renderer.
            if (labelEntity.TypeId != SupportedTypeId)
                throw new NotSupportedException();

            RectangleRender(labelEntity, renderData);
        }
    }
}
