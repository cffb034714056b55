using System.Xml.Serialization;

namespace CymeNia.UDF
{
    /// <summary>
    /// AllLabels is 0, the value of an unset field.
    /// </summary>
    public enum ObjectCopyLayoutType
    {
        AllLabels,
        AllLabelsEveryX,
        DiscreteSet
    }
}
