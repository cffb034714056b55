/*
 * Comparison operators a filter criterion can use, from Equal to Like.
 */
namespace CymeNia.UDF
{
    public enum FilterOperator
    {
        Equal,
        NotEqual,
        GreaterThan,
        LessThan,
        GreaterThanOrEqual,
        LessThanOrEqual,
        In,
        Like
    }
}
