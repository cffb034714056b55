/*
 * A ribbon colour built on the shared colour base, which receives its own type name.
 */
using CymeNia.Common;

namespace CymeNia.LabelPartsDB
{
    public class RibbonColor : AbstractColor
    {
        public RibbonColor() : base("RibbonColorType") { }

        public RibbonColor(RibbonColor color) : base(color) { }

        protected override AbstractColor CreateRawCopyInstance()
        {
            return new RibbonColor();
        }
    }
}
