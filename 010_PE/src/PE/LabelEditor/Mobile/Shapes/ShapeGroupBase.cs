/*
 * A container that always reports zero rotation, whatever its children's rotations. Draw runs the
 * base drawing first and then draws each child in list order with forceDrawOniOs false, so the
 * force flag is never passed down.
 */
using PE.LabelProperties;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Renderers;

namespace PE.LabelEditor.Mobile.Shapes
{
    public class ShapeGroupBase : ShapeContainerBase
    {
        public override double ShapeRotation
        {
            get
            {
                return 0.0;
            }
        }

        public ShapeGroupBase(EntityBase entity, int labelNumber)
            : base(entity, labelNumber)
        {
        }

        public override void Draw(bool forceDrawOniOs = false)
        {
            base.Draw(forceDrawOniOs);
            foreach (var shape in Shapes)
            {
                shape.Draw(false);
            }
        }
    }
}
