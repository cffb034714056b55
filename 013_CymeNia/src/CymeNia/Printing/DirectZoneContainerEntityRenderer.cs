/*
 * Renders a group container for cutting. When the group is rotated, it sets a shared group
 * rotation on renderData. It then renders each cuttable child through the renderer the factory
 * picks, and afterwards clears the rotation. The child renderers read the rotation from the same
 * renderData, so the set, render, clear order keeps the group's rotation from reaching entities
 * rendered after the group.
 */
using System;
using System.Drawing;
using CymeNia.UDF;
using PE.Renderers;
using CymeNia.Common;

namespace CymeNia.Printing
{
    public class DirectZoneContainerEntityRenderer : IDirectLabelObjectRenderer
    {
        private Guid SupportedTypeId = new Guid("43186070-E858-4A40-AFBC-25245C4823F6");

        public void Render(EntityBase labelEntity, DirectRenderData renderData)
        {
            if (labelEntity == null)
                throw new ArgumentNullException("LabelObject", "LabelObject cannot be null.");

            if (labelEntity.TypeId != SupportedTypeId)
                throw new NotSupportedException();

            // A direct cast, so an entity that carries this id but is not a ZoneContainerEntity
            // throws InvalidCastException.
            ZoneContainerEntity groupEntity = (ZoneContainerEntity)labelEntity;

            // rotate the blocks in the group
            if (groupEntity.Rotation != 0)
            {
                // The anchor is the group's centre in device units. For example, Position.X 1 and
                // Width 2 with an xUPI of 300 and a Location.X of 0 give an anchor X of 600.
                renderData.groupEntityRotationAnchor = new PointF(renderData.Location.X +
                    ((float)(groupEntity.Position.X + groupEntity.Width / 2) * renderData.xUPI),
                    renderData.Location.Y + ((float)(groupEntity.Position.Y + groupEntity.Height / 2) * renderData.yUPI));
                renderData.groupEntityRotationAngle = groupEntity.Rotation;
            }

            foreach (EntityBase groupEntityElement in groupEntity.LabelEntities)
            {
                // Children are rendered only while cutting is on and the child allows cutting.
                // With bCutting false, no child is rendered at all.
                if (renderData.bCutting == true && groupEntityElement.CanCut == true) 
                {
                   RenderZoneContainerEntityElement(groupEntityElement, renderData);
                }
            }

            // rotate back the blocks in the group
            if (groupEntity.Rotation != 0)
            {
                renderData.groupEntityRotationAnchor = new PointF();
                renderData.groupEntityRotationAngle = 0;
            }

        }

        private void RenderZoneContainerEntityElement(EntityBase groupEntityElement, DirectRenderData renderData)
        {
            // The factory may return another zone container renderer for a nested group.
            IDirectLabelObjectRenderer renderer = DirectRenderersFactory.GetRenderer(groupEntityElement);
            renderer.Render(groupEntityElement, renderData);
        }
    }
}
