/*
 * Only passes its entity and label number on to ShapeBase.
 */
using CymeNia.UDF;

namespace PE.LabelEditor.Mobile.Shapes
{
    public class RectangleShape : ShapeBase
    {
        public RectangleShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {

        }

    }
}
