using System;

namespace CymeNia.LabelPartsDB
{
    [Flags]
    public enum PartSensorType
    {
        /// <summary>
        /// None is -1, all bits set, so HasFlag against it matches every value.
        /// </summary>
        None = -1,
        Continuous = 0,
        Gap = 1,
        Notch = 2,
        /// <summary>
        /// A sensor the part's source names in a way no other member stands for.
        /// </summary>
        Invalid = 4
    };
}
