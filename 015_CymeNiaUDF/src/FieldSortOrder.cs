/*
 * Sort direction for a field: ascending or descending.
 */
using System.Xml.Serialization;

namespace CymeNia.UDF
{
    public enum FieldSortOrder
    {
        Ascending,
        Descending
    }
}
