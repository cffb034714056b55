// Stand-in for the ExcelDataReader.DataSet package (not served here), written from its callers.

using System.Data;

namespace ExcelDataReader;

public static class ExcelDataReaderExtensions
{
    /// <summary>
    /// One table per sheet, named after the sheet, with a column per cell of the widest row
    /// ("Column0", "Column1", ... or the header row's texts) and the cells' values as rows.
    /// </summary>
    public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
    {
        var dataSet = new DataSet();
        do
        {
            ExcelDataTableConfiguration tableConfiguration = configuration?.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                for (int i = 0; i < values.Length; i++)
                    values[i] = reader.GetValue(i); // the reader's GetValues is not supported
                rows.Add(values);
            }

            var table = new DataTable(reader.Name);
            int columnCount = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
            object[] header = tableConfiguration.UseHeaderRow && rows.Count > 0 ? rows[0] : null;
            for (int i = 0; i < columnCount; i++)
            {
                string name = header != null && i < header.Length && header[i] != null ? Convert.ToString(header[i]) : $"Column{i}";
                while (table.Columns.Contains(name))
                    name += "_";
                table.Columns.Add(name, typeof(object));
            }

            foreach (object[] row in header != null ? rows.Skip(1) : rows)
            {
                var values = new object[columnCount];
                Array.Copy(row, values, row.Length);
                table.Rows.Add(values.Select(v => v ?? DBNull.Value).ToArray());
            }

            dataSet.Tables.Add(table);
        } while (reader.NextResult());

        return dataSet;
    }
}
