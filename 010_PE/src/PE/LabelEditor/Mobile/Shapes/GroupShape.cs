/*
 * Passes the entity and label number to ShapeBase and adds nothing.
 */
using CymeNia.UDF;

namespace PE.LabelEditor.Mobile.Shapes
{
    public class GroupShape : ShapeBase
    {
        public GroupShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {

        }
    }
}
