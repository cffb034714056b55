/*
 * Ties a layout element to one drawing entity and keeps the element's Bounds in step with the
 * entity's position and size. Initialize reads Bounds from the entity, and ResetLocation and
 * ResetSize write changes back to it. Render hands the entity to a region, and the static centring
 * helpers move an entity within a frame rectangle. When there is no entity, only Bounds change.
 */
using CymeNia.UDF;
using System.Drawing;

namespace Pipemarkers.Common
{
    public class LayoutElement<T> : LayoutElement
        where T : EntityBase
    {
        public LayoutElement(T entity)
        {
            Initialize(entity);
        }

        /// <summary>
        /// Bounds are read from the entity, so they match its real extent rather than any size a
        /// caller had in mind.
        /// </summary>
        protected void Initialize(T entity)
        {
            Entity = entity;
            Bounds = Entity.GetBounds();
        }

        /// <summary>
        /// Lets a derived class build its entity first and then pass it to Initialize.
        /// </summary>
        protected LayoutElement() 
        {
        }

        public T Entity { get; protected set; }

        #region LayoutElement

        /// <summary>
        /// After the entity moves, Bounds are re-read from it, so any adjustment the entity makes
        /// to its own extent replaces the requested rectangle.
        /// </summary>
        public override void ResetLocation(PointF newValue)
        {
            Bounds = new RectangleF(newValue, Bounds.Size);
            if (Entity == null)
            {
                return;
            }

            Entity.Position = Bounds.Location;
            Bounds = Entity.GetBounds();
        }

        /// <summary>
        /// Unlike ResetLocation, Bounds keep the requested size here and are not re-read from the
        /// entity afterwards.
        /// </summary>
        public override void ResetSize(SizeF newValue)
        {
            Bounds = new RectangleF(Bounds.Location, newValue);
            if (Entity == null)
            {
                return;
            }
            Entity.Width = Bounds.Width;
            Entity.Height = Bounds.Height;
        }

        public override void Render(CymeNia.UDF.Region region)
        {
            if (Entity != null)
            {
                MakeCoreEntities.AddEntityToRegion(Entity, region);
            }
        }

        /// <summary>
        /// Nothing is removed from the region here; TextLayoutElement overrides this to take its
        /// entity out.
        /// </summary>
        public override void Hide()
        {

        }

        /// <summary>
        /// Measures from the entity's current bounds rather than the cached Bounds.
        /// </summary>
        public override void CenterHorizontally(RectangleF frameRectangle)
        {
            CenterHorizontally(Entity, Entity.GetBounds(), frameRectangle);
        }

        /// <summary>
        /// ResetLocation then copies the entity's new position back into Bounds.
        /// </summary>
        public override void CenterVertically(RectangleF frameRectangle)
        {
            CenterVertically(Entity, Bounds, frameRectangle);
            this.ResetLocation(Entity.Position);
        }

        #endregion

        /// <summary>
        /// Example: a frame at Y 2 with height 4 and an element 1 high give Y = 2 + (4 - 1) / 2 =
        /// 3.5, and X is kept.
        /// </summary>
        protected static void CenterVertically(EntityBase entity, RectangleF bounds, RectangleF frameRectangle)
        {
            PointF location = bounds.Location;
            location.Y = frameRectangle.Y + ((frameRectangle.Height - bounds.Height) / 2);
            entity.Position = location;
        }

        protected static void CenterHorizontally(EntityBase entity, RectangleF bounds, RectangleF frameRectangle)
        {
            PointF location = bounds.Location;
            // An element wider than the frame overhangs it equally on both sides.
            // Example: frame 4 wide, element 6 wide gives Left - 1.
            location.X = frameRectangle.Left + ((frameRectangle.Width - bounds.Width) / 2);
            entity.Position = location;
        }
    }
}
