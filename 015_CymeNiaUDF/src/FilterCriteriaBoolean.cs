/*
 * How a filter criterion joins the others: none, And, or Or.
 */
namespace CymeNia.UDF
{
    public enum FilterCriteriaBoolean
    {
        None,
        And,
        Or
    }
}
