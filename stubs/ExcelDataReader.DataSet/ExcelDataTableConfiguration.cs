// Stand-in for the ExcelDataReader.DataSet package (not served here), written from its callers.

namespace ExcelDataReader;

/// <summary>
/// How one sheet becomes a table: with UseHeaderRow the first row gives the column names.
/// </summary>
public class ExcelDataTableConfiguration
{
    public bool UseHeaderRow { get; set; }
}
