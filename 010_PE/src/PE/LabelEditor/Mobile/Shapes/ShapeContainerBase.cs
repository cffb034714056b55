/*
 * Combines child shapes into one composite shape whose state is built from the children. It counts
 * as locked when any child is locked, and it can move or be selected only when every child can.
 * AddShape and RemoveShape keep the child list free of duplicates and set or clear each child's
 * ParentGroup link, calling InvalidateMeasure only when the list actually changed. Label-object
 * and entity lookups recurse into the children, so nested containers are searched depth-first in
 * list order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PE.LabelProperties;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Renderers;
using PE.LabelEditor.Mobile.Shapes.Interfaces;

namespace PE.LabelEditor.Mobile.Shapes
{
    public class ShapeContainerBase : ShapeBase, IShapeContainer
    {
        /// <summary>
        /// Shapes hands out this list itself, so adding through it directly skips the ParentGroup
        /// link and the InvalidateMeasure call that AddShape makes.
        /// </summary>
        private readonly List<IShape> m_shapes = new List<IShape>();

        public virtual Guid ZoneId { get; set; }

        public IList<IShape> Shapes
        {
            get
            {
                return m_shapes;
            }
        }

        public override RectangleF BoundsInInches
        {
            get
            {
                var inchBounds = RectangleF.Empty;

                foreach (var shape in Shapes)
                {
                }

                return inchBounds;
            }
        }

        public override bool IsLocked
        {
            get
            {
                bool locked = false;
                // Each child is cast to ShapeBase here and in CanMove and CanSelect, so every
                // child must derive from it; an empty container is unlocked.
                foreach (ShapeBase shape in Shapes)
                {
                    if (shape.IsLocked)
                    {
                        locked = true;
                    }
                }
                return locked;
            }
        }

        public override bool CanMove
        {
            get
            {
                bool canMove = true;
                // With no children the container can move; a single immobile child makes it false.
                foreach (ShapeBase shape in Shapes)
                {
                    if (!shape.CanMove)
                    {
                        canMove = false;
                    }
                }
                return canMove;
            }
        }

        public override bool CanSelect
        {
            get
            {
                // Stops at the first child that can't be selected; an empty container is
                // selectable.
                foreach (ShapeBase shape in Shapes)
                {
                    if (!shape.CanSelect)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public ShapeContainerBase(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
        }

        public override IEnumerable<EntityBase> GetLabelObjects()
        {
            List<EntityBase> objects = new List<EntityBase>(Shapes.Count);
            foreach (var shape in Shapes)
            {
                objects.AddRange(shape.GetLabelObjects());
            }

            return objects;
        }


        public virtual void AddShape(IShape shape)
        {
            if (!Shapes.Contains(shape))
            {
                Shapes.Add(shape);

                InvalidateMeasure();
            }
            // The parent link is set even when the shape was already present, so adding it again
            // only re-parents it, without remeasuring.
            shape.ParentGroup = this;
        }

        public virtual void RemoveShape(IShape shape)
        {
            if (Shapes.Contains(shape))
            {
                Shapes.Remove(shape);

                InvalidateMeasure();
            }

            // Cleared even when the shape was not a child here, so calling this on a container
            // that doesn't hold the shape still detaches it from its parent.
            shape.ParentGroup = null;
        }

        public override bool ContainsLabelEntityId(Guid labelEntityId)
        {
            bool found = false;
            foreach (var shape in Shapes)
            {
                // Once a child reports a match, the next pass breaks out, so the result is true on
                // the first hit and false for an empty container.
                if (found) break;

                found = shape.ContainsLabelEntityId(labelEntityId);
            }

            return found;
        }

        public override bool ContainsLabelEntity(EntityBase labelEntity)
        {
            bool found = false;
            foreach (var shape in Shapes)
            {
                if (found) break;

                found = shape.ContainsLabelEntity(labelEntity);
            }

            return found;
        }

        public bool HasValue()
        {
            bool found = false;
            foreach (var shape in Shapes)
            {
                //only care about the text shapes, 
                var tshape = shape as ISupportText;
                // Non-text children are ignored, and every text child is asked without stopping
                // early; with no text children the result is false.
                if (tshape != null)
                {
                    found |= tshape.HasValue();
                }
            }

            return found;
        }

        public virtual void ArrangeShape(IShape theShape)
        {
        }

        private bool IsAnyShapeInGroupRotated()
        {
            bool isRotate = false;
            foreach (var shape in Shapes)
            {
                if (shape.ShapeRotation != 0)
                {
                    isRotate = true;
                    break;
                }
            }

            return isRotate;
        }
    }
}
