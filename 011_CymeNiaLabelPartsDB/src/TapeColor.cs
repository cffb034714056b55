/*
 * A tape colour built on the shared colour base; it can be created empty, from an id, or copied
 * from another.
 */
using CymeNia.Common;
using System;

namespace CymeNia.LabelPartsDB
{
    public class TapeColor : AbstractColor
    {
        public TapeColor() : base("TapeColorType") { }

        protected override AbstractColor CreateRawCopyInstance()
        {
            return new TapeColor();
        }

        public TapeColor(Guid id) : base(id) { }

        public TapeColor(TapeColor color) : base(color) { }
    }
}
