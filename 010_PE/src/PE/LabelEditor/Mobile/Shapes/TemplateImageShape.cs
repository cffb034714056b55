/*
 * Image shape for a template object whose label entity carries dynamic properties. Prompt text,
 * default image path and the centering and aspect flags are read and written straight through that
 * entity. Bounds saved by SaveBounds as three dynamic properties override the entity's own bounds
 * whenever the position key is present, and UpdateImage uses them in place of the rectangle it is
 * given. Each UpdateImage overload puts a new entity into the region in place of the current one
 * with the same label contents, makes it this shape's LabelEntity, and redraws.
 */
using System;
using System.Drawing;
using CymeNia.UDF;
using System.IO;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using System.Drawing.Imaging;
using Region = CymeNia.UDF.Region;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;

namespace PE.LabelEditor.Mobile.Shapes
{
    public class TemplateImageShape : ImageShape
    {
        /// <summary>
        /// Keys of the three saved-bounds properties; only the position key decides whether saved
        /// bounds exist.
        /// </summary>
        const string SAVED_BOUNDS_BOX_POSITION = "SAVED_BOUNDS_BOX_POSITION";
        const string SAVED_BOUNDS_BOX_WIDTH = "SAVED_BOUNDS_BOX_WIDTH";
        const string SAVED_BOUNDS_BOX_HEIGHT = "SAVED_BOUNDS_BOX_HEIGHT";

        public override RectangleF BoundsInInches
        {
            get
            {
                RectangleF bounds = base.BoundsInInches;

                if (HasSavedBounds())
                {
                    bounds = GetSavedBoundsRect();
                }

                return bounds;
            }
        }

        /// <summary>
        /// These accessors cast LabelEntity directly (all but the centering getter), so it must be
        /// an EntityWithDynamicProperties or the access throws InvalidCastException.
        /// </summary>
        public string PromptText
        {
            get
            {
                return ((EntityWithDynamicProperties)LabelEntity).GetTemplatePrompt();
            }
            set
            {
                ((EntityWithDynamicProperties)LabelEntity).SetTemplatePrompt(value);
            }
        }

        public string DefaultImagePath
        {
            get
            {
                return ((EntityWithDynamicProperties)LabelEntity).GetDefaultImagePath();
            }
            set
            {
                ((EntityWithDynamicProperties)LabelEntity).SetDefaultImagePath(value);
            }
        }

        /// <summary>
        /// Gets value indicating if the image will be 
        /// scaled and centered automatically when
        /// loaded into a template object.
        /// </summary>
        public bool CenterImageInBoundingBoxFlag
        {
            get
            {
                return LabelEntity.IsImageCentered();
            }
            set
            {
                ((EntityWithDynamicProperties)LabelEntity).SetCenterImageFlag(value);
            }
        }

        /// <summary>
        /// if you are replacing a bounding box image or text in template mode, you need to scale the default image to match the outside bounding box.
        /// (ie your ID image is a square (150x150), so when you replace a smaller square, you need to scale it down.
        /// </summary>
        public bool MaintainImageAspectRatioLoadingIntoBoundingBoxFlag
        {
            get
            {
                return ((EntityWithDynamicProperties)LabelEntity).GetMainRatioImageFlag();
            }
            set
            {
                ((EntityWithDynamicProperties)LabelEntity).SetMainRatioImageFlag(value);
            }
        }

        /// <summary>
        /// Static, so it applies to every instance; only the stream overload of UpdateImage reads
        /// it.
        /// </summary>
        public static bool CopyImageEntityColor { get; set; }

        public TemplateImageShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            // Placeholder entities get one fixed config type id, and all other entities get the
            // other.
            if( labelEntity is EntityWithDynamicProperties && 
                (labelEntity as EntityWithDynamicProperties).IsPlaceholder())
                ConfigTypeId = new Guid("3ED3AD31-8011-4D20-B127-51BC56A0BED3");
            else                
                ConfigTypeId = new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E");
        }

        public void UpdateImage(Region region, RectangleF boundsRect, System.IO.Stream imageStream, bool maintainAspectRatio = true)
        {
            // Saved bounds replace the rectangle passed in, so the new image is laid out in the
            // saved box.
            if (HasSavedBounds())
            {
                boundsRect = GetSavedBoundsRect();
            }

            //need to load image again, as aspect ratio could be impaced by the shape rotation and crops. 

            var imageEntity = UdfObjectCreationHelper.CreateSVGGroupEntity(region, boundsRect, String.Empty, true, imageStream, maintainAspectRatio);


            // The replacement keeps the old ID, the old dynamic properties and the template object
            // id, so it stays the same template object for later lookups.
            imageEntity.ID = LabelEntity.ID;
            

            (LabelEntity as EntityWithDynamicProperties).CloneDynamicProperties(imageEntity);

            imageEntity.TemplateObjectId = LabelEntity.TemplateObjectId;
            imageEntity.ShapeTypeId = new Guid("A01C2EE7-92DC-4E37-B440-D677516414B1");

            // Colors go to the group and to its direct children only, not to deeper descendants.
            if (CopyImageEntityColor)
            {
                imageEntity.ForeColor = LabelEntity.ForeColor;
                imageEntity.BackColor = LabelEntity.BackColor;

                foreach (var child in imageEntity.EntityList)
                {
                    child.ForeColor = LabelEntity.ForeColor;
                    child.BackColor = LabelEntity.BackColor;
                }
            }

            // Label contents are read before the old entity is removed, so the replacement is
            // added to the same labels.
            var labelNbrs = region.GetLabelEntityLabelContents(LabelEntity);

            region.RemoveLabelEntity(LabelEntity);

            region.AddLabelEntity(imageEntity, labelNbrs);

            // LabelEntity is reassigned only after the region swap, which still needed the old
            // entity.
            LabelEntity = imageEntity;

            //image caching for TS doesn't work when we swap images. 
            Draw(true);
        }

        /// <summary>
        /// Replace the existing group entity with a new one.  
        /// This is here to facilitate the renderer being able to pull the type
        /// id off of group entity equal to TemplateBoundingBox
        /// </summary>
        /// <param name="region"></param>
        /// <param name="boundsRect"></param>
        /// <param name="entity"></param>
        public void UpdateImage(Region region, RectangleF boundsRect, GroupEntity entity)
        {
            if (HasSavedBounds())
            {
                boundsRect = GetSavedBoundsRect();
            }

            // Same swap as the stream overload, but the given entity is used as is, with no id,
            // property or color copying.
            var labelNbrs = region.GetLabelEntityLabelContents(LabelEntity);
            region.RemoveLabelEntity(LabelEntity);
            region.AddLabelEntity(entity, labelNbrs);
            LabelEntity = entity;
            // Only the position moves, to the rectangle's top-left; the rectangle's width and
            // height are not applied, and the redraw is not forced.
            LabelEntity.Position = new PointF((float)boundsRect.Left, (float)boundsRect.Top);
            
            Draw(false);
        }

        public static void SaveBounds(RectangleF boundsRect, EntityWithDynamicProperties entity)
        {
            // Overwrites any earlier saved values; the position is stored as a point, and the
            // width and height as doubles.
            PointF position = new PointF((float)boundsRect.Left, (float)boundsRect.Top);
            entity.SetProperty(SAVED_BOUNDS_BOX_POSITION, position);
            entity.SetProperty(SAVED_BOUNDS_BOX_WIDTH, (double)boundsRect.Width);
            entity.SetProperty(SAVED_BOUNDS_BOX_HEIGHT, (double)boundsRect.Height);
        }

        private RectangleF GetSavedBoundsRect()
        {
            EntityWithDynamicProperties entity = LabelEntity as EntityWithDynamicProperties;
            PointF position;
            // Each missing key falls back to 0, so a saved position (1, 2) with only a height of 3
            // yields a zero-width rectangle (1, 2, 0, 3).
            if (entity.ContainsPointPropertyKey(SAVED_BOUNDS_BOX_POSITION))
            {
                position = (PointF)entity.GetPointProperty(SAVED_BOUNDS_BOX_POSITION);
            }
            else
            {
                position = new PointF(0, 0);
            }

            double width;
            if (entity.ContainsDoublePropertyKey(SAVED_BOUNDS_BOX_WIDTH))
            {
                width = entity.GetDoubleProperty(SAVED_BOUNDS_BOX_WIDTH);
            }
            else
            {
                width = 0;
            }

            double height;
            if (entity.ContainsDoublePropertyKey(SAVED_BOUNDS_BOX_HEIGHT))
            {
                height = entity.GetDoubleProperty(SAVED_BOUNDS_BOX_HEIGHT);
            }
            else
            {
                height = 0;
            }

            RectangleF boundsRect = new RectangleF(position, new SizeF((float)width, (float)height));

            return boundsRect;
        }

        private bool HasSavedBounds()
        {
            // A width or height saved without a position is ignored; because of the as-cast, an
            // entity without dynamic properties throws here.
            EntityWithDynamicProperties entity = LabelEntity as EntityWithDynamicProperties;
            return entity.ContainsPointPropertyKey(SAVED_BOUNDS_BOX_POSITION);
        }
    }
}
