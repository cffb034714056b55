/*
 * Collects shapes into a group that has no label entity of its own; the constructor throws for any
 * non-null entity. Adding and removing follow the container's duplicate and InvalidateMeasure
 * rules but set each shape's SelectionGroup instead of its ParentGroup.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Renderers;

namespace PE.LabelEditor.Mobile.Shapes.ShapeGroup
{
    public class SelectionShape : ShapeGroupBase
    {
        public bool IsMultipleShapeSelection { get { return Shapes.Count > 1; } }

        public SelectionShape(EntityBase entity, int labelNumber)
            : base(entity, labelNumber)
        {
            if (entity != null) throw new ArgumentException($"SelectionShape should not have a label entity", nameof(entity));
        }

        public override void AddShape(IShape shape)
        {
            if (!Shapes.Contains(shape))
            {
                Shapes.Add(shape);

                InvalidateMeasure();
            }
            // Because this link is separate from ParentGroup, a shape can sit in a zone or group
            // and in this selection at once.
            shape.SelectionGroup = this;
        }

        public override void RemoveShape(IShape shape)
        {
            if (Shapes.Contains(shape))
            {
                Shapes.Remove(shape);

                InvalidateMeasure();
            }
            shape.SelectionGroup = null;
        }
    }
}
