/*
 * Cuts an image entity: it checks that the entity's TypeId matches the image type id, then cuts
 * the entity's rectangle through the base class's RectangleRender.
 */
using System;
using CymeNia.UDF;

namespace CymeNia.Printing
{
    public class DirectImageRenderer : DirectBaseRenderer
    {

        #region Instance variables

        private Guid SupportedTypeId = new Guid("006A4243-C44E-47d3-86E4-690ADD99A87E");


        #endregion
        public DirectImageRenderer()
		{
		}

        public override void Render(EntityBase labelEntity, DirectRenderData renderData)
        {
            if (labelEntity == null)
            {
                throw new ArgumentNullException("labelEntity", "labelEntity cannot be null.");
            }

            // Any other entity type raises NotSupportedException.
            if (labelEntity.TypeId != this.SupportedTypeId)
            {
                throw new NotSupportedException();
            }

            RectangleRender(labelEntity, renderData);
        }
    }
}
