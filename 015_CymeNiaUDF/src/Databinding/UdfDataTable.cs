using System;
using System.Collections.Generic;
using System.Linq;
using CymeNia.Logging;

namespace CymeNia.UDF.Databinding
{
	/// <summary>
	/// Row-major grid of rich text values whose columns follow TableInfo.Columns by position.
	/// </summary>
	public class UdfDataTable : ICloneable, IUdfSerializable
	{

		private List<UdfDataRow> _rowData = new List<UdfDataRow>();

		public UdfDataTable()
		{
			ID = Guid.NewGuid();
			DynamicProperties = new DynamicPropertiesHolder();
		}

		public UdfDataTable(Guid id)
		{
			ID = id;
			DynamicProperties = new DynamicPropertiesHolder();
		}

        #region Properties

		public Guid ID { get; private set; }

		public DataSourceTableMetadata TableInfo { get; set; }

		//This should be hidden (internal), but channels the UDFDataScheme's data.
		public IEnumerable<UdfDataRow> RowData
		{
			get { return _rowData; }
			// The cast means only a List<UdfDataRow> may be assigned; any other sequence throws
			// InvalidCastException.
			set { _rowData = (List<UdfDataRow>) value; }
		}

		/// <summary>
		/// The total number of rows as defined by the TagInformation.
		/// </summary>
		public int RowCount
		{
			get { return (_rowData == null ? 0 : _rowData.Count); }
		}

		/// <summary>
		/// The total number of columns that have been registered in the TagInformation.
		/// </summary>
		public int ColumnCount
		{
			get { return TableInfo.Columns.Count; }
		}

		/// <summary>
		/// Provides a CustomPropertyHolder for this object to store arbitrary values.
		/// </summary>
		public DynamicPropertiesHolder DynamicProperties { get; private set; }

        #endregion

		#region Methods

		/// <summary>
		/// Returns the row index of a particular data row, or -1 if it cannot be found.
		/// </summary>
		/// <param name="rowData"></param>
		/// <returns></returns>
		public int GetRowIndex(UdfDataRow rowData)
		{
			if (rowData == null)
				return -1;

			return _rowData.IndexOf(rowData);
		}

		/// <summary>
		/// Returns the row at the requested index.
		/// </summary>
		/// <param name="rowIndex"></param>
		/// <returns></returns>
		public UdfDataRow GetRow(int rowIndex)
		{
			return _rowData[rowIndex];
		}

		public UdfDataRow AddNewRow()
		{
			
			// The row is sized from TableInfo, which must be set before rows are added.
			int numColumns = TableInfo.Columns.Count;
			UdfDataRow row = new UdfDataRow(numColumns);
			_rowData.Add(row);
			return row;
		}

		/// <summary>
		/// Sets a record value at a specified (col, row) location to the data provided.
		/// </summary>
		/// <param name="col"></param>
		/// <param name="row"></param>
		/// <param name="data"></param>
		public void SetRecord(int col, int row, RichTextDocument data)
		{
			//THIS IS NOT SET FOR VERTICAL DATA SETS... THEY'RE FITTED INTO A HORIZONTAL DATA
			//DATASET FOR STORAGE, BUT THAT MEANS THAT THE COLUMNS HAVE TO GET TRANSLATED BACK INTO
			//VERTICAL IN ORDER TO MAKE THIS WORK.
			var udfDataRow = _rowData[row];
			udfDataRow.SetData(col, data);
		}

		/// <summary>
		/// Returns the record stored at a specific (col, row) location.
		/// </summary>
		/// <param name="col"></param>
		/// <param name="row"></param>
		public RichTextDocument GetRecord(int col, int row)
		{
			//THIS IS NOT SET FOR VERTICAL DATA SETS... THEY'RE FITTED INTO A HORIZONTAL DATA
			//DATASET FOR STORAGE, BUT THAT MEANS THAT THE COLUMNS HAVE TO GET TRANSLATED BACK INTO
			//VERTICAL IN ORDER TO MAKE THIS WORK.
			var udfDataRow = _rowData[row];
			return udfDataRow.GetData(col);
		}

		/// <summary>
		/// Just changes the stored data so that it reflects the correct range requested.
		/// </summary>
		/// <param name="rowsToKeep"></param>
		public void ApplyRowRangesFilter(IList<int> rowsToKeep)
		{
			// Indices refer to positions before filtering, so rows are collected first and removed
			// afterwards; removing during the loop would shift the positions and break the
			// enumeration.
			var toRemove = new List<UdfDataRow>();
			var curInd = 0;
			foreach (var row in _rowData)
			{
				// Contains is linear, so filtering costs rows times selected indices.
				if (!rowsToKeep.Contains(curInd))
				{
					try
					{
						toRemove.Add(row);
					}
					catch (Exception ex)
					{
						ProxyLogger.Instance.Error(GetType(), ex, $"An exception occurred in ApplyRowRangesFilter", "ApplyRowRangesFilter");
					}
				}
				++curInd;
			}
			foreach (var rowData in toRemove)
			{
				try
				{
					_rowData.Remove(rowData);
				}
				catch (Exception ex)
				{
					ProxyLogger.Instance.Error(GetType(), ex, $"An exception occurred in ApplyRowRangesFilter", "ApplyRowRangesFilter");
				}
			}
		}

		public void FilterRowDataUsingFirstColumn()
		{
			var ToRemove = new List<UdfDataRow>();

			foreach (var row in RowData)
			{
				// The first column is treated as a per-row flag; only the exact text "False" drops
				// a row.
				if (row.GetData(0).Text == "False")
				{
					ToRemove.Add(row);
				}

			}

			foreach (var rowData in ToRemove)
			{
				try
				{
					_rowData.Remove(rowData);
				}
				catch (Exception ex)
				{
					ProxyLogger.Instance.Error(GetType(), ex, "Error removing rows in FilterRowDataUsingFirstColumn.", "FilterRowDataUsingFirstColumn");
				}
			}

		}

		public void RemoveFirstColumn()
		{
			var tempRowData = new List<UdfDataRow>();

			foreach (var Row in RowData)
			{
				// Rows are rebuilt without column 0, and TableInfo drops its first column too, so
				// the two stay aligned.
				var row = new UdfDataRow(Row.ColumnData.Count()-1);
				tempRowData.Add(row);
				for (int i = 1; i < Row.ColumnData.Count(); i++)
				{

					row.SetData(i-1, Row.GetData(i));


				}
			}
			RowData = tempRowData;
			TableInfo.RemoveFirstColumn();
		}

		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		/// <returns></returns>
		object ICloneable.Clone()
			=> this.Clone();

		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		/// <returns></returns>
		public UdfDataTable Clone()
		{
			// The copy gets a new ID rather than this table's.
			var copy = new UdfDataTable
			{
				TableInfo = TableInfo?.Clone()
			};

			foreach (UdfDataRow row in _rowData)
			{
				copy._rowData.Add(row.Clone());
			}

            copy.DynamicProperties = DynamicProperties.Clone();
			return copy;
		}

		/// <summary>
		/// Deserializes data from the stream.
		/// </summary>
		/// <param name="reader"></param>
		public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
		{
			ID = reader.ReadGuid();
			TableInfo = new DataSourceTableMetadata(string.Empty, string.Empty);
			TableInfo.Deserialize(reader, context);

			var numRows = reader.ReadInt32();
			_rowData.Clear();
			for (var rowCount = 0; rowCount < numRows; rowCount++)
			{
				// Size 0 is a placeholder; the row's own Deserialize sets its contents.
				var row = new UdfDataRow(0);
				row.Deserialize(reader, context);
				_rowData.Add(row);
			}

			// Following lines were added since schema version 57
			if (context.UdfSchemaVersion >= 57)
			{
				// Dynamic Properties
				DynamicProperties.Deserialize(reader, context);
			}
		}

		/// <summary>
		/// Serializes data to the stream.
		/// </summary>
		/// <param name="writer"></param>
		public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
		{
			writer.Write(ID);
			TableInfo.Serialize(writer, context);
			var numRows = _rowData.Count;
			writer.Write(numRows);
			foreach (UdfDataRow row in _rowData)
			{
				row.Serialize(writer, context);
			}
			
			// Dynamic Properties
			DynamicProperties.Serialize(writer, context);
		}

		/// <summary>
		/// Returns whether or not this table contains all of the otherTable data.
		/// </summary>
		/// <param name="otherTable"></param>
		/// <returns></returns>
		public bool ContainsData(UdfDataTable otherTable)
		{
			// Compares row by row using the same row index and matches columns by name, so column
			// order may differ but row order may not. Extra columns in this table are ignored.
			if (RowCount != otherTable.RowCount)
			{
				return false;
			}
			IList<DataSourceColumnMetadata> oldColumnData = TableInfo.Columns;
			int colIndex = 0;
			foreach (DataSourceColumnMetadata columnData in otherTable.TableInfo.Columns)
			{
				int oldIndex = -1;
				for (int oldColCount = 0; oldColCount < oldColumnData.Count; oldColCount++)
				{
					DataSourceColumnMetadata oldCol = oldColumnData[oldColCount];
					if (string.Equals(oldCol.Name, columnData.Name))
					{
						oldIndex = oldColCount;
						break;
					}
				}
				if (oldIndex == -1)
				{
					return false;
				}
				for (int rowCount = 0; rowCount < RowCount; rowCount++)
				{
					RichTextDocument val = GetRecord(oldIndex, rowCount);
					RichTextDocument otherVal = otherTable.GetRecord(colIndex, rowCount);
					// Throws if a stored value is null.
					if (!val.Equals(otherVal))
					{
						return false;
					}
				}
				colIndex++;
			}
			return true;
		}
		#endregion
	}
}
