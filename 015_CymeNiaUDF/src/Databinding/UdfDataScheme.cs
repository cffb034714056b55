using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CymeNia.Common;
	using CymeNia.Logging;


namespace CymeNia.UDF.Databinding
{
	/// <summary>
	/// Binds a design to one data source: the adapter, the chosen table and columns, the selected
	/// record indices and the placement rules. Serialize and Deserialize must keep the same field
	/// order, gated by schema version on read.
	/// </summary>
	public class UdfDataScheme : ICloneable, IUdfSerializable
	{
		private readonly List<DataSourceColumnMetadata> _columns;
		private UdfDataTable _resultTable;

		private IUdfDataLayoutManager _dataLayoutManager;

		private bool _refreshDateWhenOpened = false;
		private bool _refreshDataBeforePrinted = false;

		/// <summary>
		/// SchemeId is always new here; Clone and Deserialize overwrite it when the identity must
		/// be kept.
		/// </summary>
		public UdfDataScheme(Guid typeId, int[] desiredLabelNumbers = null)
		{
			TypeId = typeId;
			SchemeId = Guid.NewGuid();

			_columns = new List<DataSourceColumnMetadata>();
			DataPlacement = new DataPlacementInfo();
			SelectedRecords = desiredLabelNumbers != null ? new List<int>(desiredLabelNumbers) : new List<int>();
			// Assigned after DynamicProperties would be needed by the setter; the basic manager's
			// id never reaches that branch, so the still-null holder is not touched.
			LayoutManager = new LayoutManagers.BasicDataLayoutManager();

			//Initialize
			EditorId = string.Empty;
			LabelCopiesColumnName = string.Empty;
			CreationDate = DateTime.Now;

			DynamicProperties = new DynamicPropertiesHolder();
		}

		#region Properties

		/// <summary>
		/// Gets the type id.
		/// </summary>
		public Guid TypeId { get; private set; }

		/// <summary>
		/// Gets or sets the SchemeId.
		/// </summary>
		public Guid SchemeId { get; set; }

		/// <summary>
		/// Gets or sets the id of the editor that created the scheme.
		/// </summary>
		public string EditorId { get; set; }

		/// <summary>
		/// Gets or sets the name of the column that contains label copies information.
		/// </summary>
		public string LabelCopiesColumnName { get; set; }
		
		/// <summary>
		/// Gets or sets the date when the scheme was added to a design.
		/// </summary>
		public DateTime CreationDate { get; set; }
		
		/// <summary>
		/// Gets or sets the layout manager.
		/// </summary>
		public IUdfDataLayoutManager LayoutManager
		{
			get { return _dataLayoutManager; }
			set
			{
				if (ReferenceEquals(_dataLayoutManager, value))
					return;

				_dataLayoutManager = value;
				// Only a non-basic manager id is recorded, because the manager itself is never
				// written to the file (see the end of Serialize).
				if (_dataLayoutManager.Id != Constants.BasicDataLayoutManagerId)
				{
					DynamicProperties.SetProperty("LayoutManagerId", _dataLayoutManager.Id.ToString());
				}
			}
		}

		/// <summary>
		/// Gets or sets the data adapter
		/// </summary>
		public IUdfDataAdapter DataAdapter { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the labels are created for all records, or a subject of records
		/// </summary>
		public bool UseAllRecords { get; set; }

		/// <summary>
		/// This will hold the row indices of all data rows that should be used for creating labels.
		/// </summary>
		public List<int> SelectedRecords { get; private set; }
 
		/// <summary>
		/// Gets the table retrieved by the dataAdapter with the result or null if it hasn't been retrieved yet.
		/// </summary>
		public UdfDataTable ResultTable
		{
			get { return _resultTable; }
		}

		/// <summary>
		/// Gets or sets the table to use. This table will hold all data sources (columns, rows, metadata, etc.)
		/// </summary>
		public DataSourceTableMetadata TableToUse { get; set; }

		/// <summary>
		/// Gets the columns this Edtor exposes to DataBindings.
		/// </summary>
		public IEnumerable<DataSourceColumnMetadata> Columns
		{
			get { return _columns; }
		}

		/// <summary>
		/// Gets or sets the data placement information
		/// </summary>
		public DataPlacementInfo DataPlacement { get; set; }

		public bool RefreshDataWhenOpened
		{
			get { return _refreshDateWhenOpened; }
			set { _refreshDateWhenOpened = value; }
		}

		public bool RefreshDataBeforePrinted
		{
			get { return _refreshDataBeforePrinted; }
			set { _refreshDataBeforePrinted = value; }
		}

		public DynamicPropertiesHolder DynamicProperties { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// Adds the DataColumnInfo to the list used by the report.
		/// </summary>
		/// <param name="dataSourceColumnMetadata"></param>
		public void AddUdfDataColumnInfo(DataSourceColumnMetadata dataSourceColumnMetadata)
		{
			// A column is accepted only if TableToUse holds an equal one, and a duplicate is
			// ignored, so Columns is always a subset of TableToUse.Columns.
			if (TableToUse != null && TableToUse.Columns.Any(c => c.Equals(dataSourceColumnMetadata)))
			{
				if (!_columns.Any(c => c.Equals(dataSourceColumnMetadata)))
				{
					_columns.Add(dataSourceColumnMetadata);
				}
			}
			else
			{
				throw new InvalidOperationException("The TableToUse is null or doesn't contain the specified 'udfDataColumnInfo'.");
			}
		}

		/// <summary>
		/// Removes the DataColumnInfo.
		/// </summary>
		/// <param name="dataSourceColumnMetadata"></param>
		public void RemoveUdfDataColumnInfo(DataSourceColumnMetadata dataSourceColumnMetadata)
		{
			// First, try to remove the column from the list of columns
			if (_columns.Any(c => c.Equals(dataSourceColumnMetadata)))
			{
				_columns.Remove(dataSourceColumnMetadata);
			}
		}

		/// <summary>
		/// Resets the scheme and places it in its original state.
		/// </summary>
		public void Reset()
		{
			LabelCopiesColumnName = string.Empty;
			_columns.Clear();
			// The list object is cleared in place rather than replaced, so callers holding
			// SelectedRecords see the reset.
			SelectedRecords.Clear();
			DataPlacement = new DataPlacementInfo();
		}

		/// <summary>
		/// Creates an exact copy of this object.
		/// </summary>
		/// <returns></returns>
		object ICloneable.Clone()
			=> this.Clone();

		/// <summary>
		/// Creates an exact copy of this object.
		/// </summary>
		/// <returns></returns>
		public UdfDataScheme Clone()
		{
			//Create the new scheme
			var copy = new UdfDataScheme(this.TypeId)
		{
			//Create an exact copy of the adapter
			DataAdapter = (IUdfDataAdapter)( DataAdapter).Clone(),
			};

			// These records are added again by the later assignment to SelectedRecords, which
			// replaces this list with a new copy; the copy still ends up with one copy of each
			// entry.
			copy.SelectedRecords.AddRange(this.SelectedRecords);

			//Now... clone the data table.
			// Note that we are forcing the RefreshData to happen so that we know
			// that we always clone something
			if (ResultTable == null)
			{
				// Filling the source's own ResultTable here means a clone also changes the
				// original, and it can hit the data source.
				RefreshData();
			}
			copy._resultTable = ResultTable?.Clone();

			// Copy the root table to use.
			copy.TableToUse = TableToUse != null ? TableToUse.Clone() : null;

			//Now, lets walk the list of data columns and create duplicates
			if (copy.TableToUse != null)
			{
				foreach (var udfDataColumnInfo in Columns)
				{
					// Columns are matched by name in the cloned table, so the copy's columns refer
					// to its own metadata and pass the check in AddUdfDataColumnInfo.
					var col = copy.TableToUse.Columns.FirstOrDefault(x => x.Name == udfDataColumnInfo.Name);
					if (col != null)
						copy.AddUdfDataColumnInfo(col); // copy the currently selected column
				}
			}
			
			//Now copy over the primitive types
			copy.LayoutManager = LayoutManager; // note that these are read-only and there is no need to clone them
			copy.DataPlacement = DataPlacement.Clone();
			copy.SchemeId = SchemeId;
			copy.EditorId = EditorId;
			copy.LabelCopiesColumnName = LabelCopiesColumnName;
			copy.CreationDate = CreationDate;
			copy.UseAllRecords = UseAllRecords;
			copy.SelectedRecords = SelectedRecords.ToList();
			copy.RefreshDataBeforePrinted = RefreshDataBeforePrinted;
			copy.RefreshDataWhenOpened = RefreshDataWhenOpened;
			copy.DynamicProperties = DynamicProperties.Clone();

			//And we're done
			return copy;
		}

		/// <summary>
		/// Populates this object with data from the reader.
		/// </summary>
		public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
		{
			SchemeId = reader.ReadGuid();

			//Use the DataBindingFactory to generate the data adapter
			var dataAdapterId = reader.ReadGuid();

			// convert old delimited text adapter to basic
			DataBindingFactory.ConvertFromDelimitedTextAdapter = dataAdapterId == DataBindingConstants.DelimitedTextFileAdapterTypeId;
			DataBindingFactory.ConvertFromBwsExcelAdapter = dataAdapterId == DataBindingConstants.ExcelAdapterTypeId;
			try
			{
				DataAdapter = DataBindingFactory.GetAdapter(dataAdapterId);
				DataAdapter.Deserialize(reader, context);
			}
			catch (Exception ex)
			{
                // Marks the load as unsupported before rethrowing so callers can report it; the
                // reader position is then undefined and loading cannot continue.
                DataBindingFactory.HasUnsupportedSchemeOrAdapter = true;
				throw new Exception("Cannot load data adapter with ID = " + dataAdapterId, ex);
			}

			//Get a list of all of the selected records to print
			SelectedRecords.Clear();
			var numSelectedRec = reader.ReadInt32();
			for (var rec = 0; rec < numSelectedRec; ++rec)
			{
				var selectedRecord = reader.ReadInt32();
				SelectedRecords.Add(selectedRecord);
			}

			//Now load the data table
			_resultTable = new UdfDataTable();
			_resultTable.Deserialize(reader, context);

			// The read order below must match the write order in Serialize exactly; each block
			// exists only from the schema version that introduced it.
			DataPlacement.Deserialize(reader, context);

			// 'TypeId' is serialized since the UDF Schema V40
			if (context.UdfSchemaVersion >= 40)
			{
				TypeId = reader.ReadGuid();
			}

			// Since UDF Schema V41 the scheme contains a selected data source
			// 'TableToUse' and selected column info objects
			if (context.UdfSchemaVersion >= 41)
			{
				var schemeContainsTableToUse = reader.ReadBoolean();
				if (schemeContainsTableToUse)
				{
					//Serializing down the actual table structure because what youre selecting is chunks of the 
					//actual metadata.  This means the complete object graph must be serialized.
					TableToUse = new DataSourceTableMetadata(string.Empty, string.Empty);
					TableToUse.Deserialize(reader, context);
				}

				var selectedColumnsCount = reader.ReadInt32();
				for (var i = 0; i < selectedColumnsCount; i++)
				{
					var columnName = reader.ReadString();
					// Lets find the column by name in the 'TableToUse'
					var udfDataColumnInfo = TableToUse.Columns.First(x => x.Name == columnName);
					AddUdfDataColumnInfo(udfDataColumnInfo);
				}
			}

			// Sinde the version 55 there are two more options for the data scheme
			if (context.UdfSchemaVersion >= 55)
			{
				RefreshDataWhenOpened = reader.ReadBoolean();
				RefreshDataBeforePrinted = reader.ReadBoolean();
			}

			// V V Following lines were added since schema version 57 V V
			if (context.UdfSchemaVersion >= 57)
			{
				EditorId = reader.ReadString();
				LabelCopiesColumnName = reader.ReadString();
				CreationDate = reader.ReadDateTime();
				UseAllRecords = reader.ReadBoolean();

				// Dynamic Properties
				DynamicProperties.Deserialize(reader, context);
			}
		}
		
		/// <summary>
		/// Serializes the data object using the writer.
		/// </summary>
		public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
		{
			writer.Write(SchemeId);
			writer.Write(DataAdapter.TypeId);
			DataAdapter.Serialize(writer, context);

			//Save the number of selected records
			var numRecords = SelectedRecords.Count;
			writer.Write(numRecords);
			//For each of the records, save the relative recordIndex
			foreach (var selectedRecord in SelectedRecords)
			{
				writer.Write(selectedRecord);
			}
			// A table that was never loaded is written as an empty placeholder so the reader
			// always finds a table record; note this also assigns _resultTable.
			if (_resultTable == null)
			{
				_resultTable = new UdfDataTable();
				_resultTable.TableInfo = new DataSourceTableMetadata(string.Empty, string.Empty);
			}
			_resultTable.Serialize(writer, context);

			DataPlacement.Serialize(writer, context);

			// Since UDF Schema V40
			writer.Write(TypeId); // Saving the UDF scheme Type-Id

			// Since UDF Schema V41
			writer.Write(TableToUse != null); // Saving the flag indicator if the 'TableToUse' available
			if (TableToUse != null)
			{
				TableToUse.Serialize(writer, context);
			}
			writer.Write(Columns.Count());
			foreach (var udfDataColumnInfo in Columns)
			{
				// Only names are written; Deserialize looks them up again in TableToUse.
				writer.Write(udfDataColumnInfo.Name); // Saving the selected column name only.
			}

			// Since an unidentified version
			writer.Write(RefreshDataWhenOpened);
			writer.Write(RefreshDataBeforePrinted);

			// Following lines were added since schema version 57 
			writer.Write(EditorId ?? string.Empty);
			writer.Write(LabelCopiesColumnName ?? string.Empty);
			writer.Write(CreationDate);
			writer.Write(UseAllRecords);

			// Dynamic Properties
			DynamicProperties.Serialize(writer, context);
			
			//Why not save the LayoutManager into the file...
			//Think about the implications of Pulling a design file from 
			//one XPE to another XPE.  Since the layoutmanagers are referenced
			//by reference, there's no way to serialize it in a stock manner.
			//Yes, there are ways to have it grab the appropriate
			//layout manager from the references file, but that doesn't
			//really help us build up designs at runtime that don't have any
			//real effective means to access a layout manager for a given tag...
		}
		
		
		/// <summary>
		/// Gets a list of possible data tables that the Data Source can read data from.  An Excel spreadsheet, for example, could return
		/// one table for each spreadsheet.
		/// </summary>
		public IEnumerable<DataSourceTableMetadata> GetTablesInformation()
		{
			return DataAdapter.GetTablesInformation(this);
		}

		/// <summary>
		/// Queries the database and stores the data locally, and returns the previous retrieved data.
		/// </summary>
		public UdfDataTable RefreshData()
		{
			var oldTable = _resultTable;
			// The new table replaces the old one before filtering; the previous table is returned
			// so callers can compare or restore it.
			_resultTable = DataAdapter.GetDataTable(TableToUse, this);
			//If we're supposed to use only a subset, give it to the dataTable to filter out the non-selected records.
			if (!UseAllRecords && SelectedRecords != null && SelectedRecords.Count > 0)
			{
				_resultTable.ApplyRowRangesFilter(SelectedRecords);
			}
			return oldTable;
		}

		/// <summary>
		/// Sets a record value at a specific (col, row) location in the UDFDataScheme.
		/// </summary>
		/// <param name="col"></param>
		/// <param name="row"></param>
		public void SetRecordValue(int col, int row, RichTextDocument data)
		{
			if (ResultTable == null)
				return;

			ResultTable.SetRecord(col,row, data);
		}

		/// <summary>
		/// Gets a record value at a specific (col, row) location in the UDFDataScheme.
		/// </summary>
		/// <param name="col"></param>
		/// <param name="row"></param>
		public RichTextDocument GetRecordValue(int col, int row)
		{
			if (ResultTable == null)
				return null;
				
			return ResultTable.GetRecord(col, row);
		}

		/// <summary>
		/// Sets the result table for this UDF scheme.
		/// </summary>
		/// <param name="table"></param>
		[Obsolete]
		public void SetResultsTable(UdfDataTable table)
		{
			_resultTable = table;
		}

		/// <summary>
		/// Applies the data scheme to the flow, either inserting or deleting boundLabelEntities with associated information.
		/// </summary>
		public IEnumerable<DeletedEntity> ApplyDataSchemeToDesign(Design design, int[] affectedLabelNumbers)
		{
			List<DeletedEntity> retval = new List<DeletedEntity>();
			// With no columns chosen, every column of TableToUse is bound.
			if (!Columns.Any() && TableToUse != null)
			{
				foreach (var column in TableToUse.Columns)
				{
					AddUdfDataColumnInfo(column);
				}
			}
			// A scheme with the same id is removed together with its bound entities first, so
			// reapplying never creates duplicates.
			if (design.GetDataScheme(SchemeId) != null)
			{
				foreach (var region in design.Regions)
				{
					var delEntitiesReady = region.RemoveBoundLabelEntities(SchemeId);
					retval.AddRange(delEntitiesReady);
				}
				design.RemoveDataScheme(SchemeId);
			}
			design.AddDataScheme(this);
			var delEntities = LayoutManager.Apply(this, design, affectedLabelNumbers);

			//Last up.. restore indenting on all rows
			foreach (var region in design.Regions)
			{
				foreach (var label in region.LabelEntities)
				{
					if (label is ZoneContainerEntity zone)
					{
						foreach (var zoneContained in zone.LabelEntities)
						{
							if (zoneContained is RichTextEntity rt && rt.TextJustificationBounds == RectangleF.Empty)
							{
								foreach (var ent in retval)
								{
									if (ent.LabelEntity is RichTextEntity deletedRt && deletedRt.LineNumber == rt.LineNumber &&
									    deletedRt.DataRow == rt.DataRow)
									{
										rt.TextJustificationBounds = deletedRt.TextJustificationBounds;
										break;
									}
								}
							}
						}
					}
				}
			}

			// Union removes duplicate entries between the two deletion lists.
			return retval.Union(delEntities);
		}

		/// <summary>
		/// Builds a list of affected label numbers for the application of the specified data scheme.
		/// </summary>
		/// <returns></returns>
		public int[] BuildListOfAffectedLabelNumbers(int columnsPerSheet)
		{
			// Throws when no data has been loaded, as ResultTable is null.
			int[] affectedLabels = BuildListOfAffectedLabelNumbers(ResultTable.RowCount, columnsPerSheet);

			return affectedLabels;
		}

		/// <summary>
		/// Builds a list of affected label numbers for the application of the specified data scheme.
		/// </summary>
		/// <returns></returns>
		public int[] BuildListOfAffectedLabelNumbers(int rowCount, int columnsPerSheet)
		{
			int[] labelNumbers = null;
			if (DataPlacement.RowMode)
			{
				// One label per sheet row: the range is stepped by columnsPerSheet. For example
				// start 1, repeats 1, 3 rows, 1 copy, 4 columns gives range 1..12 filtered to 1,
				// 5, 9.
				labelNumbers = Enumerable.Range(DataPlacement.StartLabelNumber, (DataPlacement.SequenceRepeats * rowCount * DataPlacement.NumberOfCopies) * columnsPerSheet).Where(x => ((x - DataPlacement.StartLabelNumber) % columnsPerSheet == 0)).ToArray();
			}
			else if ((DataPlacement.ProcessingDirection == LabelProcessingDirection.Horizontal) || (DataPlacement.ProcessingDirection == LabelProcessingDirection.Vertical && DataPlacement.VerticalLabelsDown == 1))
			{
				//For horizontal and 1 vertical label, we can accomplish it by returning a single incremental range
				if (DataAdapter.TypeId == DataBindingConstants.SerializedDataAdapterTypeId)
				{
					labelNumbers = Enumerable.Range(DataPlacement.StartLabelNumber, ((rowCount * DataPlacement.NumberOfCopies) * DataPlacement.LabelStep)).Where(x => ((x - DataPlacement.StartLabelNumber) % DataPlacement.LabelStep == 0)).ToArray();
				}
				else
				{
					// Start 2, step 2, 3 rows, 1 copy and 1 repeat gives range 2..7 filtered to 2,
					// 4, 6.
					labelNumbers = Enumerable.Range(DataPlacement.StartLabelNumber, ((DataPlacement.SequenceRepeats * rowCount * DataPlacement.NumberOfCopies) * DataPlacement.LabelStep)).Where(x => ((x - DataPlacement.StartLabelNumber) % DataPlacement.LabelStep == 0)).ToArray();
				}
			}
			else
			{
				//For multiple vertical or all variable, we do this approach
				int labelstep = DataPlacement.LabelStep;
				// Labels in one column run are filled downward before moving right; labelsDown
				// counts slots in units of labelstep, so the inner loop makes VerticalLabelsDown
				// labels.
				int labelsDown = DataPlacement.VerticalLabelsDown * labelstep;
				int totalLabels = (DataPlacement.SequenceRepeats * rowCount * DataPlacement.NumberOfCopies);
				labelNumbers = new int[totalLabels];

				int count = 0;
				int currentLabel = DataPlacement.StartLabelNumber;
				while (count < totalLabels)
				{
					for (int curlabel = 0; curlabel < labelsDown; curlabel += labelstep)
					{
						labelNumbers[count] = currentLabel + curlabel * columnsPerSheet;
						count++;
						if (count >= totalLabels)
						{
							break;
						}
					}
					// At the last column the start jumps down past the filled block to column 0.
					// For example 3 columns, 2 labels down, step 1, current 2: 2 + 6 - 2 = 6.
					if ((currentLabel + 1) % columnsPerSheet == 0)
					{
						currentLabel = currentLabel + (labelsDown * columnsPerSheet) - (currentLabel % columnsPerSheet);
					}
					else
					{
						currentLabel++;
					}
				}
			}
			return labelNumbers;
		}

		/// <summary>
		/// Checks whether the dataset from the current datasource is different from what is stored here.
		/// </summary>
		public bool CheckHasUpdates()
		{
			// The clone is refreshed rather than this scheme, so the stored data stays as it is,
			// although Clone itself may fill this ResultTable first.
			var clone = this.Clone();
			clone.RefreshData(); // get the new data as it would if it poofed onto the print object and didn't know anything else
			return !ResultTable.ContainsData(clone.ResultTable);
		}
		#endregion
	}
}
