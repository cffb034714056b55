/*
 * Entity whose text value can be read and set as an object.
 */
namespace CymeNia.UDF
{
    public interface IEntitySupportsText
    {
        object ValueAsObject { get; set; }
    }
}
