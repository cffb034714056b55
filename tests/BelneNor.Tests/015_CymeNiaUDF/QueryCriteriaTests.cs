/*
 * Checks how QueryDefinition turns filter and sort criteria into SQL fragments for each field
 * notation. Also checks that its binary round trip and Clone keep the criteria, type, columns and
 * custom SQL.
 */
using CymeNia.UDF;
using CymeNia.UDF.DataAdapters;
using Xunit;

namespace BelneNor.Tests.Udf;

public class QueryCriteriaTests
{
    /// <summary>
    /// AndOr joins a criterion to the next one. The last criterion's joiner is not written, so None
    /// suits a single criterion.
    /// </summary>
    private static FilterCriteria Filter(string field, Type type, FilterOperator op, string value, FilterCriteriaBoolean andOr = FilterCriteriaBoolean.None)
    {
        return new FilterCriteria { Field = field, FieldType = type, Operator = op, Value = value, AndOr = andOr };
    }

    /// <summary>
    /// SQL Server brackets field names and Oracle leaves them bare. Quotes in text values are
    /// doubled, not-equal also matches NULL fields, and every fragment ends in a space.
    /// </summary>
    [Theory]
    [InlineData(FieldSQLQueryNotation.SqlServer, FilterOperator.Equal, "O'Neil", "[Name] = 'O''Neil' ")]
    [InlineData(FieldSQLQueryNotation.Oracle, FilterOperator.Like, "A%", "Name LIKE 'A%' ")]
    [InlineData(FieldSQLQueryNotation.SqlServer, FilterOperator.NotEqual, "x", "([Name] <> 'x' OR [Name] IS NULL) ")]
    public void FilterCriteriaString_QuotesText(FieldSQLQueryNotation notation, FilterOperator op, string value, string expected)
    {
        var query = new QueryDefinition { QueryNotation = notation };
        query.FilterCriteria.Add(Filter("Name", typeof(string), op, value));

        Assert.Equal(expected, query.FilterCriteriaString);
    }

    /// <summary>
    /// Other notation marks dates with #, while SQL Server and Oracle quote them. Less-than
    /// comparisons, like not-equal, also admit NULL, but greater-than ones do not.
    /// </summary>
    [Theory]
    [InlineData(FieldSQLQueryNotation.Other, FilterOperator.GreaterThan, "[Made] > #2024-01-01# ")]
    [InlineData(FieldSQLQueryNotation.SqlServer, FilterOperator.GreaterThanOrEqual, "[Made] >= '2024-01-01' ")]
    [InlineData(FieldSQLQueryNotation.Oracle, FilterOperator.LessThanOrEqual, "(Made <= '2024-01-01' OR Made IS NULL) ")]
    public void FilterCriteriaString_MarksDates(FieldSQLQueryNotation notation, FilterOperator op, string expected)
    {
        var query = new QueryDefinition { QueryNotation = notation };
        query.FilterCriteria.Add(Filter("Made", typeof(DateTime), op, "2024-01-01"));

        Assert.Equal(expected, query.FilterCriteriaString);
    }

    [Fact]
    public void FilterCriteriaString_JoinsCriteriaAndUnquotesNumberLists()
    {
        // A new QueryDefinition's notation gives bracketed names. For a numeric field the quotes
        // inside an In list are dropped, so ('1','2') becomes (1,2). The first criterion's Or is
        // written and the last one's And is not.
        var query = new QueryDefinition();
        query.FilterCriteria.Add(Filter("Qty", typeof(int), FilterOperator.LessThan, "5", FilterCriteriaBoolean.Or));
        query.FilterCriteria.Add(Filter("Id", typeof(int), FilterOperator.In, "('1','2')", FilterCriteriaBoolean.And));

        Assert.Equal("([Qty] < 5 OR [Qty] IS NULL) OR [Id] IN (1,2) ", query.FilterCriteriaString);
    }

    [Theory]
    [InlineData(FieldSQLQueryNotation.SqlServer, "[Name],[Qty] DESC")]
    [InlineData(FieldSQLQueryNotation.Oracle, "Name,Qty DESC")]
    public void SortCriteriaString_ListsTheFieldsInOrder(FieldSQLQueryNotation notation, string expected)
    {
        // Fields come in insertion order, comma-joined without spaces. The default order adds
        // nothing, and Descending adds DESC.
        var query = new QueryDefinition { QueryNotation = notation };
        query.SortCriteria.Add(new SortCriteria { Field = "Name" });
        query.SortCriteria.Add(new SortCriteria { Field = "Qty", SortOrder = FieldSortOrder.Descending });

        Assert.Equal(expected, query.SortCriteriaString);
    }

    [Fact]
    public void QueryDefinition_WrittenAndReadBack_KeepsItsCriteria()
    {
        var query = new QueryDefinition { IsDistinct = true, QueryNotation = FieldSQLQueryNotation.Oracle, IsCustomSql = true, CustomSql = "SELECT 1" };
        query.FilterCriteria.Add(Filter("Made", typeof(DateTime), FilterOperator.LessThan, "2024", FilterCriteriaBoolean.And));
        query.SortCriteria.Add(new SortCriteria { Field = "Qty", SortOrder = FieldSortOrder.Descending });
        query.ColumnNames.Add("Qty");
        var context = new UdfSerializationContext { UdfSchemaVersion = Design.UdfSchemaVersion };
        var stream = new MemoryStream();
        query.Serialize(new UdfBinaryWriter(stream), context);
        stream.Position = 0;

        var read = new QueryDefinition();
        read.Deserialize(new UdfBinaryReader(stream), context);

        Assert.Equal(query.FilterCriteriaString, read.FilterCriteriaString);
        Assert.Equal(query.SortCriteriaString, read.SortCriteriaString);
        Assert.Equal(typeof(DateTime), read.FilterCriteria[0].FieldType);
        Assert.Equal(new[] { "Qty" }, read.ColumnNames);
        Assert.Equal("SELECT 1", read.CustomSql);
        // Position reaching Length shows that Deserialize read exactly what Serialize wrote.
        Assert.Equal(stream.Length, stream.Position);

        QueryDefinition clone = read.Clone();
        // The source's value is unchanged, so the clone holds its own criteria rather than sharing
        // them.
        clone.FilterCriteria[0].Value = "1999";
        Assert.Equal("2024", read.FilterCriteria[0].Value);
    }
}
