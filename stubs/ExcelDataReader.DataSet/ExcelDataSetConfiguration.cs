// Stand-in for the ExcelDataReader.DataSet package (not served here), written from its callers.

namespace ExcelDataReader;

/// <summary>
/// How a reader is turned into a data set; ConfigureDataTable gives each sheet's table settings.
/// </summary>
public class ExcelDataSetConfiguration
{
    public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
}
