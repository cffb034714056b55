/*
 * Plain shape whose PolyLineEntity view returns the label entity as a PolyPolyLineEntity, or null
 * when it is some other kind.
 */
using System.Drawing.Imaging;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Renderers;

namespace PE.LabelEditor.Mobile.Shapes
{
    public class TextartShape : ShapeBase
    {
        internal PolyPolyLineEntity PolyLineEntity
        {
            get
            {
                return LabelEntity as PolyPolyLineEntity;
            }
        }

        public TextartShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
        }

    }
}
