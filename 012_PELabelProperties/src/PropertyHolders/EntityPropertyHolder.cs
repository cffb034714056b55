/*
 * Edits one shared set of display properties for a selection of label entities and writes the
 * edits back. ReloadNewValues fills the inherited properties by combining each property across the
 * selection. LoadFromEntities also copies those values into a baseline snapshot. IsChanged
 * compares the current values with that baseline, and ApplyChangesToEntities writes them to every
 * entity only when they differ. Size changes go through ApplySize, which scales poly-line entities
 * and can keep an image's aspect ratio.
 */
using System.Collections.Generic;
using System.Linq;
using PE.LabelProperties.Extension_Methods;
using CymeNia.UDF;

namespace PE.LabelProperties.PropertyHolders
{
    public class EntityPropertyHolder : EntityProperties, IPropertyHolder
    {
        /// <summary>
        /// The last selection passed to ReloadNewValues; ApplyPropertiesToEntities writes to this
        /// sequence.
        /// </summary>
        private IEnumerable<EntityBase> m_entities;
        /// <summary>
        /// Baseline snapshot filled by LoadFromEntities or ResetOriginal; IsChanged and ApplySize
        /// compare against it.
        /// </summary>
        private readonly EntityProperties m_original;
        /// <summary>
        /// When set, IsChanged skips the Position comparison.
        /// </summary>
        public bool IgnorePosition { get; set; }

        public EntityProperties Original
        {
            get { return m_original; }
        }

        public IEnumerable<EntityBase> Entities
        {
            get { return m_entities; }
        }

        public EntityPropertyHolder()
        {
            m_entities = new List<EntityBase>();
            m_original = new EntityProperties();
        }

        public EntityPropertyHolder(EntityPropertyHolder properties)
        {
            // The entity sequence is shared with the source holder, but Original goes through
            // Clone so the two holders keep separate baselines.
            m_entities = properties.m_entities;
            m_original = properties.m_original.Clone();
            properties.CopyTo((EntityProperties)this);
        }

        public void LoadFromEntities(IEnumerable<EntityBase> labelEntities)
        {
            // Reloading must come first so the baseline copied next matches the freshly read
            // values, which leaves IsChanged false.
            ReloadNewValues(labelEntities);
            CopyTo(m_original);
        }


        public void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
        {
            m_entities = labelEntities;
            // Groups are expanded so colours, flags and Name reflect the grouped children rather
            // than the group itself.
            var allEntities = GetAllEntities(labelEntities);

            BackColor = allEntities.GetDistinctValue(entity => entity.BackColor);
            BorderColor = allEntities.GetDistinctValue(entity => entity.BorderColor);
            BorderWidth = allEntities.GetDistinctValue(entity => entity.BorderWidth);
            DrawBorder = allEntities.GetDistinctValue(entity => entity.DrawBorder);
            CanSelect = allEntities.GetDistinctValue(entity => entity.CanSelect);
            CanMove = allEntities.GetDistinctValue(entity => entity.CanMove);
            CanResize = allEntities.GetDistinctValue(entity => entity.CanResize);
            ResizePattern = allEntities.GetDistinctValue(entity => entity.ResizePattern);
            ForeColor = allEntities.GetDistinctValue(entity => entity.ForeColor);
            IsLocked = allEntities.GetDistinctValue(entity => entity.IsLocked);
            IsTemplate = allEntities.GetDistinctValue(entity => entity.IsTemplate);
            CanPrint = allEntities.GetDistinctValue(entity => entity.CanPrint);
            CanCut =  allEntities.GetDistinctValue(entity => entity.CanCut);
            CanShowOnScreen = allEntities.GetDistinctValue(entity => entity.CanShowOnScreen);
            Name = allEntities.GetDistinctObject(entity => entity.Name);
            
            // read size and position only from toplevel
            Rotation = labelEntities.GetDistinctValue(entity => entity.Rotation);
            Width = labelEntities.GetDistinctValue(entity => entity.Width);
            Height = labelEntities.GetDistinctValue(entity => entity.Height);
            
            Position = labelEntities.GetDistinctValue(entity => entity.Position);

            Left = labelEntities.GetDistinctValue(entity => entity.Position.X);

            Top = labelEntities.GetDistinctValue(entity => entity.Position.Y);
        }

        // Get list of all Entities except GroupEntities. GroupEntities are replaced by their Childrens
        // Used to set Properties which are independent of size and position
        private IEnumerable<EntityBase> GetAllEntities(IEnumerable<EntityBase> labelEntities)
        {
            // Only one level is expanded: a group nested inside a group is added as it is. For [A,
            // G{B, C}] the result is [A, B, C], with non-group entities first.
            var allEntities = labelEntities.Where(x => !(x is GroupEntity)).ToList();
            foreach (var groupEntity in labelEntities.Where(x => x is GroupEntity))
            {
                allEntities.AddRange((groupEntity as GroupEntity).EntityList.ToList());
            }

            IEnumerable<EntityBase> result = allEntities;
            return result;
        }

        public bool IsChanged()
        {
            // Returns at the first property that differs from the baseline.
            if (!IgnorePosition &&
                (m_original.Position != Position))
            {
                return true;
            }
            if (m_original.BackColor != BackColor)
            {
                return true;
            }
            if (m_original.BorderColor != BorderColor)
            {
                return true;
            }
            if (m_original.BorderWidth != BorderWidth)
            {
                return true;
            }
            if (m_original.DrawBorder != DrawBorder)
            {
                return true;
            }
            if (m_original.CanSelect != CanSelect)
            {
                return true;
            }
            if (m_original.CanMove != CanMove)
            {
                return true;
            }
            if (m_original.CanResize != CanResize)
            {
                return true;
            }
            if (m_original.ResizePattern != ResizePattern)
            {
                return true;
            }
            if (m_original.ForeColor != ForeColor)
            {
                return true;
            }
            if (m_original.IsLocked != IsLocked)
            {
                return true;
            }
            if (m_original.IsTemplate != IsTemplate)
            {
                return true;
            }
            if (m_original.CanPrint != CanPrint)
            {
                return true;
            }
            if (m_original.CanCut != CanCut)
            {
                return true;
            }
            if (m_original.Rotation != Rotation)
            {
                return true;
            }
            if (m_original.CanShowOnScreen != CanShowOnScreen)
            {
                return true;
            }
            if (m_original.Height != Height)
            {
                return true;
            }
            if (m_original.Width != Width)
            {
                return true;
            }
            if (m_original.Left != Left)
            {
                return true;
            }
            if (m_original.Top != Top)
            {
                return true;
            }
            if (m_original.Name != Name)
            {
                return true;
            }
            return false;
        }


        public void ApplyChangesToEntities()
        {
            // Nothing is written when no property differs from the baseline.
            if (!IsChanged()) return;
            ApplyPropertiesToEntities();
        }

        public void ApplyPropertiesToEntities()
        {
            foreach (var entity in m_entities)
            {
                ApplyTo(entity);
            }

             // Width and height are read back from the entities because ApplySize may have clamped
             // them or kept an image's aspect ratio, so the holder shows the sizes actually
             // applied.
             Height = m_entities.GetDistinctValue(entity => entity.Height);
             Width = m_entities.GetDistinctValue(entity => entity.Width);
        }

        public void ResetOriginal()
        {
            // The current values become the new baseline, so IsChanged returns false until further
            // edits.
            CopyTo(m_original);
        }

        public IEntityProperties CloneOriginalState()
        {
            return m_original.Clone();
        }

        public IEntityProperties CloneNewState()
        {
            return Clone();
        }

        protected override void ApplySize(EntityBase entity)
        {
            var imgTmp = entity as ImageEntity;
            var polyTmp = entity as PolyPolyLineEntity;
            // Only images and poly-lines get special sizing; every other entity uses the base
            // behaviour.
            if (imgTmp == null && polyTmp == null)
            {
                base.ApplySize(entity);
                return;
            }

            // Sizes below 0.01 are raised before use, which also changes the holder's own values.
            if (Width < 0.01) Width = 0.01;
            if (Height < 0.01) Height = 0.01;

            if (polyTmp != null)
            {
                // The scale is new size over baseline size, or over the entity's width when the
                // baseline has none. Baseline 10 and Width 20 give scaleX 2; an unset or unchanged
                // value gives 1.
                double scaleX = (m_original.Width == Width || !Width.HasValue)?1 : Width.Value / (m_original.Width ?? polyTmp.Width);
                double scaleY = (m_original.Height == Height || !Height.HasValue)?1 : Height.Value / (m_original.Height ?? polyTmp.Height);

                polyTmp.Resize(scaleX, scaleY);
                return;
            }

            // A stretchable image takes the new width and height directly, and an unset value
            // leaves that dimension as it is.
            if (imgTmp.SizeType == SizingType.AllowStretching)
            {
                if (Width.HasValue)
                    entity.Width = Width.Value;
                if (Height.HasValue)
                    entity.Height = Height.Value;
                return;
            }

            bool isWidthChanged = m_original.Width != Width;
            bool isHeightChanged = m_original.Height != Height;
            double height = Height != null ? Height.Value : imgTmp.Height;
            double width = Width != null ? Width.Value : imgTmp.Width;
            // The ratio is height over width from the image's current size. A 100-wide, 50-high
            // image gives 0.5, so a new width of 200 yields height 100.
            double ratio = imgTmp.Height/imgTmp.Width;

            if (isWidthChanged)
            {
                height = ratio*width;
            }

            // When both dimensions change, width is recomputed from the height just derived from
            // it, so the new width decides the size.
            if (isHeightChanged)
            {
                width = height/ratio;
            }
            // A 0-by-0 image makes the ratio NaN, and NaN results are stored as 0.
            imgTmp.Height = double.IsNaN(height) ? 0 : height;
            imgTmp.Width = double.IsNaN(width) ? 0 : width;
        }
    }
}
