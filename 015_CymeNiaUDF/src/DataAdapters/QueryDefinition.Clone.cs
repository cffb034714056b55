using System.Linq;

namespace CymeNia.UDF.DataAdapters
{
    public partial class QueryDefinition
    {
        /// <summary>
        /// A copy with copies of the filter and sort criteria.
        /// </summary>
        public QueryDefinition Clone()
        {
            var clone = new QueryDefinition(IsDistinct, FilterCriteria.Select(f => f.Clone()).ToList(),
                SortCriteria.Select(s => s.Clone()).ToList(), IsCustomSql, CustomSql)
            {
                QueryNotation = QueryNotation
            };
            clone.ColumnNames.AddRange(ColumnNames);
            return clone;
        }
    }
}
