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
        DiscreteSet,
        /// <summary>
        /// Copies on the labels made for data, which get their label contents first.
        /// </summary>
        AutoNumber,
        /// <summary>
        /// Copies laid out by a data scheme every so many labels; the step is kept on the source.
        /// </summary>
        DataSchemeLayout,
        /// <summary>
        /// Copies placed by hand as a set of copies of one source (the editor's copy association).
        /// </summary>
        Array,
        /// <summary>
        /// Copies still linked to their set but with no layout that places them.
        /// </summary>
        None,
        /// <summary>
        /// Copies that take the width of the element they stand on (the app's graphics mode).
        /// </summary>
        AdaptToElementWidth,
        /// <summary>
        /// Copies on every label that no longer follow their source.
        /// </summary>
        Decouple,
        /// <summary>
        /// Copies on every label that follow their source.
        /// </summary>
        Mirror,
        /// <summary>
        /// Copies laid out the usual way.
        /// </summary>
        Standard
    }
}
