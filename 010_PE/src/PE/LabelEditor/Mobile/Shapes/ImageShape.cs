/*
 * Shape for image entities that can swap its entity for a group built from a new image stream, and
 * that limits resize handles when proportions must hold. UpdateImage creates the replacement group
 * and copies the ID, rotation, dynamic properties and template link across. It then swaps the
 * group into the region under the same labels and redraws. After that swap the shape holds a
 * GroupEntity, so ImageEntity returns null and PolyPolyLineGroupEntity returns the new entity.
 */
using System;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;
using Color = Microsoft.Maui.Graphics.Color;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Handles;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using Region = CymeNia.UDF.Region;

namespace PE.LabelEditor.Mobile.Shapes
{
    public class ImageShape : ShapeBase
    {
        #region properties

        internal ImageEntity ImageEntity
        {
            get { return LabelEntity as ImageEntity; }
        }

        internal GroupEntity PolyPolyLineGroupEntity
        {
            get { return LabelEntity as GroupEntity; }
        }

        #endregion

        public ImageShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {

        }

        #region Update Image

        public void UpdateImage(Region region, RectangleF boundsRect, Stream imageStream, bool maintainAspectRatio = true)
        {
            // The region, bounds, stream and aspect flag go to the helper, which returns the
            // replacement group entity.
            var newGroupEntity = UdfObjectCreationHelper.CreateSVGGroupEntity(region, boundsRect, string.Empty,
                 true, imageStream, maintainAspectRatio);

            //The label entity will be replaced, so set the new entity's ID to the old entity's ID to preserve anything that
            //is looking at this ID to reference the shape.
            newGroupEntity.ID = this.LabelEntity.ID;

            //Apply the same rotation 
            newGroupEntity.Rotation = this.LabelEntity.Rotation;

            ((EntityWithDynamicProperties)this.LabelEntity).CloneDynamicProperties(newGroupEntity);
            newGroupEntity.TemplateObjectId = this.LabelEntity.TemplateObjectId;

            newGroupEntity.ShapeTypeId = new Guid("A01C2EE7-92DC-4E37-B440-D677516414B1");

            //Replace the existing label entity with the new one, and retain the label association of the label entity
            var existingEntityLabels = region.GetLabelEntityLabelContents(this.LabelEntity);
            // Label contents are read before the old entity is removed, then passed to
            // AddLabelEntity so the new entity keeps the same label membership.
            region.RemoveLabelEntity(this.LabelEntity);
            region.AddLabelEntity(newGroupEntity, existingEntityLabels);

            // Reassigned only after the region swap, so the forced Draw works on the new entity.
            this.LabelEntity = newGroupEntity;

            this.Draw(true);
        }

        #endregion

        #region resize handles

        protected override IList<HandleBase> CreateHandles(Color handleColor, Color secondaryColor, HandleType desiredHandles = HandleType.All)
        {
            var entity = this.LabelEntity as ImageEntity;
            // Gives corner-only handles when the image is aspect-fit or keeps its aspect ratio.
            // After UpdateImage the entity is no longer an ImageEntity, so only
            // IsMaintainAspectRatio decides.
            if (entity?.SizeType == SizingType.AspectFit || LabelEntity.IsMaintainAspectRatio())
                desiredHandles = HandleType.TopLeft | HandleType.TopRight | HandleType.BottomLeft | HandleType.BottomRight;
            return base.CreateHandles(handleColor, secondaryColor, desiredHandles);
        }
        #endregion
    }
}
