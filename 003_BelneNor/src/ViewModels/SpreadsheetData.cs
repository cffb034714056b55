/*
 * Lets a user choose a CSV or Excel file as the data source of a data-bound label entity, and pick
 * its sheet, delimiter, header and empty-row options, key column, sort order and the first and
 * last rows to use. The adapter and data scheme come either from the selected entity or from a
 * newly picked file. RefreshDataFromAdapter then copies the adapter's settings into the properties
 * while _isAlreadyLoadingData mutes notifications, and raises them all together at the end.
 * Setting DataTable rebuilds the column, start-row and end-row picker lists through
 * RefreshDataTable and RefreshEndRows. Most setters push the new value into the adapter, reload
 * the sheet list or table, and broadcast SpreadsheetDataChangedMessage through
 * WeakReferenceMessenger. The _resetRowsAndColumns and _resetSheet flags, set before a reload,
 * make those rebuilds fall back to the first sheet, the first column and the full row range
 * instead of restoring earlier choices.
 */
using SyranexWebAPI.Models;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Messages;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.Pages;
using BelneNor.Services;
using Microsoft.Maui.Controls;
using CymeNia.Common;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using static BelneNor.Common;

namespace BelneNor.ViewModels
{
    /// <summary>
    /// State is shared across the setters through the private fields below. _adapter may be a
    /// CsvAdapter, an ExcelDataReaderAdapter or null, and most setters branch on that type; for any
    /// other adapter they only store the backing field.
    /// </summary>
    public class SpreadsheetData : ViewModel
    {
        #region Constants

        /// <summary>
        /// Candidate delimiters handed to a CsvAdapter for auto-detection, both when auto-detect is
        /// switched on and when a loaded adapter has no candidate list of its own.
        /// </summary>
        public static readonly IEnumerable<char> SupportedDelimiters = new List<char>() { ',', ';', ':', '\t', '|', '^' };

        public const string SpreadsheetDataLoadedMessage = "Spreadsheet data loaded";
        public const string SpreadsheetDataChangedMessage = "Spreadsheet data changed";
        public const string SpreadsheetPreviewCreatedMessage = "Spreadsheet data preview created";
        public const int MaxLabelCount = 9999;
        #endregion

        /// <summary>
        /// Loads state from the entity first, then subscribes so that whenever a preview announces
        /// it was created, the current state is rebroadcast as a change. A preview built after
        /// loading therefore still gets the data. RefreshDataFromEntity is async void, so the
        /// constructor can return while loading is still running.
        /// </summary>
        public SpreadsheetData(EntityBase selectedEntity)
        {
            RefreshDataFromEntity(selectedEntity);
            WeakReferenceMessenger.Default.Register<SpreadsheetPreviewCreatedMessage>(this, (r, m) =>
            {
                WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
            });
        }

        /// <summary>
        /// The adapter this view model edits: either the result of cloning the entity's adapter, or
        /// a default adapter created for a picked file.
        /// </summary>
        private IUdfDataAdapter _adapter;
        private UdfDataTable _dataTable;
        private UdfDataScheme _scheme;
        private ObservableCollection<string> _columnPickerList;
        private ObservableCollection<string> _sheetPickerList;
        private ObservableCollection<string> _startRowPickerList;
        private ObservableCollection<string> _endRowPickerList;

        private string _filePath;
        private bool _firstRowIsColumnHeader;
        private bool _excludeEmptyRows;
        private string _selectedColumn;
        private DataSourceTableMetadata _selectedSheet;
        private string _delimiter;
        private string _selectedStartRow;
        private string _selectedEndRow;
        private string _selectedOrder;
        /// <summary>
        /// Starts true, and the setter returns early on an unchanged value. Copying a true flag
        /// from a CSV adapter during loading therefore pushes nothing back into it.
        /// </summary>
        private bool _autoDetectDelimiter = true;
        /// <summary>
        /// While true, setters still store values and update the adapter, but skip notifications,
        /// reloads and messages. RefreshDataFromAdapter sets it and clears it in its finally block,
        /// then raises every notification at once.
        /// </summary>
        private bool _isAlreadyLoadingData;
        private ObservableCollection<DataSourceTableMetadata> _allSheets;
        private int _selectedColumnIndex;
        private int _selectedSheetIndex;
        private bool _isCsv = true;
        /// <summary>
        /// Makes SelectedSheet return the first sheet whatever the index is. It is set when a new
        /// file is picked and cleared at the end of RefreshDataFromAdapter.
        /// </summary>
        private bool _resetSheet;
        /// <summary>
        /// While true, rebuilds ignore earlier column, start-row and end-row choices and the
        /// scheme's stored records, and take the first column and the whole row range instead.
        /// </summary>
        private bool _resetRowsAndColumns;
        /// <summary>
        /// Order matters: index 0 maps to FieldSortOrder.Ascending, and every other index,
        /// including -1 for an unknown string, maps to Descending.
        /// </summary>
        public List<string> OrderPickerList { get; } = new List<string>() { "SpreadsheetData_Order_Ascending".Localize(), "SpreadsheetData_Order_Descending".Localize() };

        private ICommand _selectFileCommand;
        private ICommand _autoDelimiterCommand;
        private ICommand _setDelimiterCommand;
        private ICommand _firstRowIsColumnHeaderSwitchToggleCommand;
        private ICommand _excludeEmptyRowsSwitchToggleCommand;

        /// <summary>
        /// Set only after a picked file has loaded without an exception; loading from the entity
        /// leaves it as it was.
        /// </summary>
        public bool FileSelectionMade { get; private set; }

        public EntityBase SelectedEntity { get; set; }

        /// <summary>
        /// Casts the entity, so SelectedEntity must implement IDataBoundEntity. A null entity makes
        /// the property access throw.
        /// </summary>
        public Guid SchemeId => ((IDataBoundEntity)SelectedEntity).DataSchemeId;

        /// <summary>
        /// True only when a table with at least one row is loaded and a start row, an end row and a
        /// column all resolve to non-blank picker entries.
        /// </summary>
        public bool IsValid => DataTable?.RowCount > 0 && !string.IsNullOrWhiteSpace(SelectedStartRow) &&
                               !string.IsNullOrWhiteSpace(SelectedEndRow) &&
                               !string.IsNullOrWhiteSpace(SelectedColumn);
        /// <summary>
        /// Checks only that a path is set; whether the file is actually on disk is tracked
        /// separately in FileExists.
        /// </summary>
        public bool IsFileLoaded => !string.IsNullOrWhiteSpace(_filePath);
        public string FilePath
        {
            get => _filePath;
            // Also raises FileName and IsFileLoaded, because both are computed from this path.
            set
            {
                _filePath = value;
                OnPropertyChanged(nameof(FilePath));
                OnPropertyChanged(nameof(FileName));
                OnPropertyChanged(nameof(IsFileLoaded));
            }
        }

        public bool FileExists { get; private set; }

        public string FileName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FilePath))
                    return "SpreadsheetTabPropertyView_File_None".Localize();

                // Backslashes are turned into the platform separator so that a stored
                // Windows-style path still yields just the file name. For example, a path ending
                // in \data\list.csv gives list.csv where the separator is '/'.
                return Path.GetFileName(FilePath.Replace('\\', Path.DirectorySeparatorChar));
            }
        }
        public bool FirstRowIsColumnHeader
        {
            get => _firstRowIsColumnHeader;
            set
            {
                // Returning on an unchanged value avoids reloading every sheet when the same value
                // is copied in again.
                if (value == _firstRowIsColumnHeader)
                    return;

                _firstRowIsColumnHeader = value;
                // Only CSV and Excel adapters are told about the header setting; for any other
                // adapter only the field changes.
                if (_adapter is CsvAdapter adapter)
                {
                    adapter.FirstRowIsColumnHeader = value;
                    // refresh info on data from adapter
                    if (!_isAlreadyLoadingData)
                    {
                        OnPropertyChanged(nameof(FirstRowIsColumnHeader));

                        // Header handling can change the sheet metadata, so the sheet list is
                        // rebuilt. SheetPickerList[i] always holds AllSheets[i].Name, which lets
                        // SelectedSheetIndex index both lists. Calling the SheetPickerList getter
                        // first also creates _sheetPickerList before the loop adds to it.
                        var tables = adapter.GetTablesInformation(_scheme);
                        AllSheets.Clear();
                        SheetPickerList?.Clear();
                        foreach (DataSourceTableMetadata meta in tables)
                        {
                            AllSheets.Add(meta);
                            _sheetPickerList.Add(meta.Name);
                        }

                        OnPropertyChanged(nameof(AllSheets));
                        OnPropertyChanged(nameof(SheetPickerList));

                        // The index setter reloads the table only when the index actually changes.
                        // The explicit GetDataTable below therefore covers the case where the
                        // index was already 0.
                        SelectedSheetIndex = 0;
                        OnPropertyChanged(nameof(SelectedSheet));
                        DataTable = adapter.GetDataTable(SelectedSheet, _scheme);
                        WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
                    }
                }
                else if (_adapter is ExcelDataReaderAdapter excelAdapter)
                {
                    excelAdapter.FirstRowIsColumnHeader = value;
                    // refresh info on data from adapter
                    if (!_isAlreadyLoadingData)
                    {
                        OnPropertyChanged(nameof(FirstRowIsColumnHeader));

                        var tables = excelAdapter.GetTablesInformation(_scheme);
                        AllSheets.Clear();
                        SheetPickerList?.Clear();
                        foreach (DataSourceTableMetadata meta in tables)
                        {
                            AllSheets.Add(meta);
                            _sheetPickerList.Add(meta.Name);
                        }

                        OnPropertyChanged(nameof(AllSheets));
                        OnPropertyChanged(nameof(SheetPickerList));
                        // Unlike the CSV branch, the sheet index is kept here, and SelectedSheet
                        // reads the sheet at that index from the rebuilt list.
                        OnPropertyChanged(nameof(SelectedSheetIndex));
                        OnPropertyChanged(nameof(SelectedSheet));

                        DataTable = excelAdapter.GetDataTable(SelectedSheet, _scheme);
                        WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
                    }
                }
            }
        }

        public bool ExcludeEmptyRows
        {
            get => _excludeEmptyRows;
            set
            {
                // Follows the same flow as FirstRowIsColumnHeader: the adapter is updated, and
                // outside loading the sheets and table are reloaded and a change message is sent.
                if (value == _excludeEmptyRows)
                    return;

                _excludeEmptyRows = value;
                if (_adapter is CsvAdapter adapter)
                {
                    adapter.ExcludeEmptyRows = value;
                    // refresh info on data from adapter
                    if (!_isAlreadyLoadingData)
                    {
                        OnPropertyChanged(nameof(ExcludeEmptyRows));

                        var tables = adapter.GetTablesInformation(_scheme);
                        AllSheets.Clear();
                        SheetPickerList?.Clear();
                        foreach (DataSourceTableMetadata meta in tables)
                        {
                            AllSheets.Add(meta);
                            _sheetPickerList.Add(meta.Name);
                        }

                        OnPropertyChanged(nameof(AllSheets));
                        OnPropertyChanged(nameof(SheetPickerList));

                        // Same as the header setter: the index resets to the first sheet, and the
                        // table is reloaded explicitly in case the index was already 0.
                        SelectedSheetIndex = 0;
                        OnPropertyChanged(nameof(SelectedSheet));
                        DataTable = adapter.GetDataTable(SelectedSheet, _scheme);
                        WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
                    }
                }
                else if (_adapter is ExcelDataReaderAdapter excelAdapter)
                {
                    excelAdapter.ExcludeEmptyRows = value;
                    if (!_isAlreadyLoadingData)
                    {
                        OnPropertyChanged(nameof(ExcludeEmptyRows));

                        var tables = excelAdapter.GetTablesInformation(_scheme);
                        AllSheets.Clear();
                        SheetPickerList?.Clear();
                        foreach (DataSourceTableMetadata meta in tables)
                        {
                            AllSheets.Add(meta);
                            _sheetPickerList.Add(meta.Name);
                        }

                        OnPropertyChanged(nameof(AllSheets));
                        OnPropertyChanged(nameof(SheetPickerList));
                        OnPropertyChanged(nameof(SelectedSheetIndex));
                        OnPropertyChanged(nameof(SelectedSheet));

                        DataTable = excelAdapter.GetDataTable(SelectedSheet, _scheme);
                        WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
                    }
                }
            }
        }
        public UdfDataTable DataTable
        {
            get => _dataTable;
            // Private, because a new table must go through RefreshDataTable. The picker lists are
            // rebuilt before DataTable and IsValid are announced, so bindings read lists that
            // already match the new table.
            private set
            {
                _dataTable = value;
                RefreshDataTable(_dataTable);
                OnPropertyChanged(nameof(DataTable));
                OnPropertyChanged(nameof(IsValid));
            }
        }
        public ObservableCollection<string> ColumnPickerList
        {
            // Created on first access and then cleared and refilled in place, so bindings keep the
            // same collection instance.
            get => _columnPickerList ?? (_columnPickerList = new ObservableCollection<string>());
        }
        public ObservableCollection<string> SheetPickerList
        {
            get => _sheetPickerList ?? (_sheetPickerList = new ObservableCollection<string>());
        }

        public string SelectedColumn
        {
            get
            {
                string selectedColumn;

                // A valid index wins. When the list is empty or the index is -1, the stored name
                // is matched instead, and then the first column is used. The result is written
                // back to _selectedColumn, so a fallback becomes the remembered choice.
                if (ColumnPickerList.Count > 0 && SelectedColumnIndex != -1)
                {
                    selectedColumn = ColumnPickerList.ElementAt(SelectedColumnIndex);
                }
                else
                {
                    selectedColumn = ColumnPickerList.FirstOrDefault(x => x == _selectedColumn);
                }

                if (selectedColumn == null)
                { selectedColumn = ColumnPickerList.FirstOrDefault(); }

                return _selectedColumn = selectedColumn;
            }
        }
        public ObservableCollection<DataSourceTableMetadata> AllSheets
        {
            get => _allSheets ?? (_allSheets = new ObservableCollection<DataSourceTableMetadata>());
        }

        public DataSourceTableMetadata SelectedSheet
        {
            get
            {
                // The sheet at SelectedSheetIndex wins when sheets exist. Otherwise the stored
                // sheet is matched by reference. A null result, or _resetSheet being set, gives
                // the first sheet. The choice is written back to _selectedSheet.
                DataSourceTableMetadata selectedSheet = AllSheets.FirstOrDefault(x => x == _selectedSheet);
                if (AllSheets.Any() && SelectedSheetIndex != -1)
                {
                    selectedSheet = AllSheets.ElementAt(SelectedSheetIndex);
                }
                else
                {
                    selectedSheet = AllSheets.FirstOrDefault(x => x == _selectedSheet);
                }

                if (selectedSheet == null || _resetSheet)
                { selectedSheet = AllSheets.FirstOrDefault(); }

                return _selectedSheet = selectedSheet;
            }
        }

        public int SelectedColumnIndex
        {
            get => _selectedColumnIndex;
            set
            {
                if (_selectedColumnIndex == value)
                    return;

                _selectedColumnIndex = value;
                // During loading only the index is stored; EffectOnPropertyChangedNotifications
                // announces it later.
                if (!_isAlreadyLoadingData)
                {
                    OnPropertyChanged(nameof(SelectedColumnIndex));
                    OnPropertyChanged(nameof(SelectedColumn));
                    OnPropertyChanged(nameof(IsValid));
                    WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
                }
            }
        }
        public int SelectedSheetIndex
        {
            get => _selectedSheetIndex;
            set
            {
                if (_selectedSheetIndex == value)
                    return;

                // Changing the sheet reloads the table through whatever adapter is set, so
                // _adapter must not be null here outside loading.
                _selectedSheetIndex = value;
                if (!_isAlreadyLoadingData)
                {
                    OnPropertyChanged(nameof(SelectedSheetIndex));
                    OnPropertyChanged(nameof(SelectedSheet));

                    // Set around the reload so that RefreshDataTable and RefreshEndRows pick the
                    // first column and the full row range of the new sheet instead of carrying
                    // over positions from the old one.
                    _resetRowsAndColumns = true;
                    DataTable = _adapter.GetDataTable(SelectedSheet, _scheme);
                    OnPropertyChanged(nameof(SelectedColumn));
                    OnPropertyChanged(nameof(IsValid));
                    WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
                    _resetRowsAndColumns = false;
                }
            }
        }
        public string Delimiter
        {
            get => _delimiter;
            set
            {
                // Null or empty values are ignored, so the last non-empty delimiter stays in
                // effect.
                if (value == _delimiter || string.IsNullOrEmpty(value))
                    return;

                _delimiter = value;
                // Only a CsvAdapter uses the delimiter; with an Excel adapter the value is only
                // stored.
                if (_adapter is CsvAdapter adapter)
                {
                    adapter.Delimiter = value;
                    // refresh info on data from adapter
                    if (!_isAlreadyLoadingData)
                    {
                        OnPropertyChanged(nameof(Delimiter));

                        var tables = adapter.GetTablesInformation(_scheme);
                        AllSheets.Clear();
                        SheetPickerList?.Clear();
                        foreach (DataSourceTableMetadata meta in tables)
                        {
                            AllSheets.Add(meta);
                            _sheetPickerList.Add(meta.Name);
                        }

                        OnPropertyChanged(nameof(AllSheets));
                        OnPropertyChanged(nameof(SheetPickerList));

                        SelectedSheetIndex = 0;
                        OnPropertyChanged(nameof(SelectedSheet));
                        DataTable = adapter.GetDataTable(SelectedSheet, _scheme);
                        WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
                    }
                }
            }
        }
        public bool AutoDetectDelimiter
        {
            get => _autoDetectDelimiter;
            set
            {
                if (value == _autoDetectDelimiter)
                    return;

                _autoDetectDelimiter = value;
                // The candidate list is handed over every time the mode changes, so the adapter
                // always has SupportedDelimiters to try.
                if (_adapter is CsvAdapter adapter)
                {
                    adapter.AutoDetectDelimiter = value;
                    adapter.SupportedAutoDetectDelimiters = SupportedDelimiters;
                    if (!_isAlreadyLoadingData)
                    {
                        OnPropertyChanged(nameof(AutoDetectDelimiter));

                        DataTable = adapter.GetDataTable(SelectedSheet, _scheme);
                        WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
                    }
                    // Runs even during loading. It copies the adapter's current delimiter back
                    // into Delimiter, whose own setter reloads the sheets when the value differs
                    // and loading is not in progress.
                    Delimiter = adapter.Delimiter;
                }
            }
        }

        public ObservableCollection<string> StartRowPickerList
        {
            get => _startRowPickerList ?? (_startRowPickerList = new ObservableCollection<string>());
        }

        public string SelectedStartRow
        {
            get
            {
                // A stored value that is not in the current list falls back to the first entry,
                // which is then remembered.
                var selectedStartRow = StartRowPickerList.FirstOrDefault(x => x == _selectedStartRow);

                if (selectedStartRow == null)
                    selectedStartRow = _selectedStartRow = StartRowPickerList.FirstOrDefault();

                return selectedStartRow;
            }
            set
            {
                if (_selectedStartRow == value)
                    return;

                // A value that is not in StartRowPickerList is stored as null, so the getter then
                // returns the first entry.
                _selectedStartRow = StartRowPickerList.FirstOrDefault(x => x == value);

                if (!_isAlreadyLoadingData)
                {
                    OnPropertyChanged(nameof(SelectedStartRow));
                    // The end-row choices start at the chosen start row, so they must be rebuilt
                    // whenever the start changes.
                    RefreshEndRows();
                    OnPropertyChanged(nameof(LabelCount));
                    OnPropertyChanged(nameof(IsValid));
                    WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
                }
            }
        }

        public ObservableCollection<string> EndRowPickerList
        {
            get => _endRowPickerList ?? (_endRowPickerList = new ObservableCollection<string>());
        }

        public string SelectedEndRow
        {
            get
            {
                // Mirrors SelectedStartRow, except that the fallback is the last entry, so by
                // default the range runs to the final row.
                var selectedEndRow = EndRowPickerList.FirstOrDefault(x => x == _selectedEndRow);

                if (selectedEndRow == null)
                    selectedEndRow = _selectedEndRow = EndRowPickerList.LastOrDefault();

                return selectedEndRow;
            }
            set
            {
                if (_selectedEndRow == value)
                    return;

                _selectedEndRow = EndRowPickerList.FirstOrDefault(x => x == value);

                if (!_isAlreadyLoadingData)
                {
                    OnPropertyChanged(nameof(SelectedEndRow));
                    OnPropertyChanged(nameof(LabelCount));
                    OnPropertyChanged(nameof(IsValid));
                    WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
                }
            }
        }

        public string SelectedOrder
        {
            get => OrderPickerList.FirstOrDefault(x => x == _selectedOrder);
            set
            {
                if (_selectedOrder == value)
                    return;

                _selectedOrder = OrderPickerList.FirstOrDefault(x => x == value);

                // IndexOf returns -1 for a string that is not in the list, which maps to
                // descending. Both adapter types take the order and reload their table outside
                // loading.
                var selectedOrder = OrderPickerList.IndexOf(value);
                if (_adapter is CsvAdapter csvAdapter)
                {
                    csvAdapter.Order = (selectedOrder == 0 ? FieldSortOrder.Ascending : FieldSortOrder.Descending);
                    if (!_isAlreadyLoadingData)
                    {
                        OnPropertyChanged(nameof(SelectedOrder));
                        DataTable = csvAdapter.GetDataTable(SelectedSheet, _scheme);
                        WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
                    }
                }
                else if (_adapter is ExcelDataReaderAdapter excelAdapter)
                {
                    excelAdapter.Order = (selectedOrder == 0 ? FieldSortOrder.Ascending : FieldSortOrder.Descending);
                    if (!_isAlreadyLoadingData)
                    {
                        OnPropertyChanged(nameof(SelectedOrder));
                        DataTable = excelAdapter.GetDataTable(SelectedSheet, _scheme);
                        WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
                    }
                }
            }
        }
        public string LabelCount
        {
            get
            {
                // With a file, the count comes from the chosen range. For example, start "4" and
                // end "10" give 10 - 4 + 1 = 7. A value that does not parse counts as 0.
                if (FileExists)
                {
                    int.TryParse(SelectedStartRow, out int start);
                    int.TryParse(SelectedEndRow, out int end);

                    int count = end - start + 1;

                    return count.ToString() ?? "0";
                }
                else
                {
                    // Without a file, the table is the scheme's stored result table, so its row
                    // count is reported. When no table is set, the result is null.
                    return DataTable?.RowCount.ToString();
                }
            }
        }

        public bool IsCsv
        {
            get => _isCsv;
            set
            {
                if (_isCsv == value)
                    return;

                _isCsv = value;
                OnPropertyChanged(nameof(IsCsv));
            }
        }
        /// <summary>
        /// Both are false when the file is missing, so neither control is shown. Which one appears
        /// follows IsCsv.
        /// </summary>
        public bool ShowDelimiter => (FileExists && IsCsv);
        public bool ShowSheet => (FileExists && !IsCsv);

        public IUdfDataAdapter Adapter
        {
            get => _adapter;
            // Only stores the adapter and sets IsCsv; nothing is reloaded until
            // RefreshDataFromAdapter runs.
            set
            {
                _adapter = value;
                if (_adapter is CsvAdapter)
                {
                    IsCsv = true;
                }
                else
                {
                    IsCsv = false;
                }
            }
        }
        public UdfDataScheme Scheme
        {
            get => _scheme;
            set
            {
                _scheme = value;
            }
        }


        /// <summary>
        /// The commands are created lazily once and then reused.
        /// </summary>
        public ICommand SelectFileCommand => _selectFileCommand ?? (_selectFileCommand = new Command(OnSelectFile));
        public ICommand OnAutoDelimiterTapped => _autoDelimiterCommand ?? (_autoDelimiterCommand = new Command(() =>
        {
            AutoDetectDelimiter = true;
        }));

        public ICommand OnSetDelimiterTapped => _setDelimiterCommand ?? (_setDelimiterCommand = new Command(() =>
        {
            AutoDetectDelimiter = false;
        }));

        /// <summary>
        /// Only ToggledEventArgs are acted on; any other argument is ignored.
        /// </summary>
        public ICommand FirstRowIsColumnHeaderSwitchToggleCommand => _firstRowIsColumnHeaderSwitchToggleCommand ?? (_firstRowIsColumnHeaderSwitchToggleCommand = new Command((args) =>
        {
            if (args is ToggledEventArgs ea)
            {
                FirstRowIsColumnHeader = ea.Value;
            }
        }));

        public ICommand ExcludeEmptyRowsSwitchToggleCommand => _excludeEmptyRowsSwitchToggleCommand ?? (_excludeEmptyRowsSwitchToggleCommand = new Command((args) =>
        {
            if (args is ToggledEventArgs ea)
            {
                ExcludeEmptyRows = ea.Value;
            }
        }));

        /// <summary>
        /// async void, so exceptions are not observed by the caller. A null entity leaves the view
        /// model without an adapter or scheme.
        /// </summary>
        private async void RefreshDataFromEntity(EntityBase selectedEntity)
        {
            if (selectedEntity != null)
            {
                // get adapter from label component
                SelectedEntity = selectedEntity;
                var labelComponent = (IDataBoundEntity)selectedEntity;
                if (SerializedDataUtilities.GetDataAdapter(labelComponent) is ExcelDataReaderAdapter)
                {
                    // The data source type is tested first, and then the adapter is fetched again
                    // and cloned; edits go to the clone held in _adapter.
                    _adapter = SerializedDataUtilities.GetDataAdapter(labelComponent)?.Clone() as ExcelDataReaderAdapter;
                    IsCsv = false;
                }
                else
                {
                    _adapter = SerializedDataUtilities.GetDataAdapter(labelComponent)?.Clone() as CsvAdapter;
                    IsCsv = true;
                }

                // The scheme is looked up by the entity's DataSchemeId in the current label
                // design.
                _scheme = LabelDesignFile.Instance.UdfDesign.GetDataScheme(SchemeId);

                await RefreshDataFromAdapter();
            }
        }

        public async Task RefreshDataFromAdapter()
        {
            // Returns before the try block, so without an adapter no flags are cleared and no
            // notifications or messages are sent.
            if (_adapter == null)
                return;

            _isAlreadyLoadingData = true;
            try
            {
                // The scheme's dynamic properties are applied to the adapter before its settings
                // are read into this view model.
                SerializedDataUtilities.UpdateAdapterFromSchemeDynamicProperties(_scheme, _adapter);

                if (_adapter is CsvAdapter adapter)
                {
                    if (adapter.SupportedAutoDetectDelimiters == null)
                        adapter.SupportedAutoDetectDelimiters = SupportedDelimiters;

                    // FilePath must be set first, because CheckIfFileExists reads it. The result
                    // is stored both here and on the adapter.
                    FilePath = adapter.FileLocation;
                    FileExists = adapter.FileExists = await CheckIfFileExists();
                    var tables = new List<DataSourceTableMetadata>();
                    // When the file is missing, the scheme's TableToUse is offered as the only
                    // sheet, so the picker still shows the sheet that was saved.
                    if (_scheme != null && !FileExists)
                    {
                        tables.Add(_scheme.TableToUse);
                    }
                    else
                    {
                        tables = adapter.GetTablesInformation(_scheme).ToList();
                    }

                    AllSheets.Clear();
                    SheetPickerList?.Clear();
                    foreach (DataSourceTableMetadata meta in tables)
                    {
                        AllSheets.Add(meta);
                        _sheetPickerList.Add(meta.Name);
                    }
                    // During loading this only stores the index; the table is loaded below.
                    SelectedSheetIndex = 0;

                    // These setters only store values and update the adapter while loading.
                    // AutoDetectDelimiter still copies the adapter's delimiter back into
                    // Delimiter.
                    AutoDetectDelimiter = adapter.AutoDetectDelimiter;
                    Delimiter = adapter.Delimiter;
                    FirstRowIsColumnHeader = adapter.FirstRowIsColumnHeader;
                    ExcludeEmptyRows = adapter.ExcludeEmptyRows;

                    int selectedOrder = (adapter.Order == FieldSortOrder.Ascending ? 0 : 1);
                    SelectedOrder = OrderPickerList[selectedOrder];

                    // A missing file falls back to the scheme's saved result table, so the pickers
                    // are built from saved data.
                    if (FileExists)
                        DataTable = adapter.GetDataTable(SelectedSheet, _scheme);
                    else
                        DataTable = _scheme?.ResultTable;

                    if (FileExists)
                    {
                        // The saved record range is restored only when the file exists and no
                        // reset is pending. Record numbers are used as positions in
                        // StartRowPickerList. For example, with rows "1" to "10" and records [2,
                        // 3, 4], the start becomes "3" and the end becomes "5".
                        if (_scheme?.TableToUse != null && !_resetRowsAndColumns)
                        {
                            if (_scheme.SelectedRecords.Count > 0 &&
                                StartRowPickerList.Count > _scheme.SelectedRecords.FirstOrDefault())
                            {
                                SelectedStartRow = StartRowPickerList.ElementAt(_scheme.SelectedRecords.FirstOrDefault());
                                // Called explicitly, because while loading the SelectedStartRow
                                // setter skips its own RefreshEndRows call.
                                RefreshEndRows();
                            }
                            if (_scheme.SelectedRecords.Count > 0 &&
                                StartRowPickerList.Count > _scheme.SelectedRecords.LastOrDefault())
                            {
                                // The string is taken from the start-row list. The end setter
                                // stores it only if the rebuilt EndRowPickerList contains it;
                                // otherwise it stores null and the getter falls back to the last
                                // row.
                                SelectedEndRow = StartRowPickerList.ElementAt(_scheme.SelectedRecords.LastOrDefault());
                            }
                        }
                    }

                    if (_scheme?.Columns != null && !_resetRowsAndColumns)
                    {
                        // Selects the scheme's first column by name. When the name is missing,
                        // IndexOf gives -1, and SelectedColumn then falls back to the stored name
                        // or the first column.
                        SelectedColumnIndex = ColumnPickerList.IndexOf(ColumnPickerList.FirstOrDefault(c =>
                            c == _scheme.Columns.FirstOrDefault()?.Name));
                    }
                    else
                    {
                        SelectedColumnIndex = 0;
                    }
                }
                else if (_adapter is ExcelDataReaderAdapter excelAdapter)
                {
                    // Same flow as the CSV branch, without any delimiter handling.
                    FilePath = excelAdapter.FileLocation;
                    FileExists = excelAdapter.FileExists = await CheckIfFileExists();
                    var tables = new List<DataSourceTableMetadata>();
                    if (_scheme != null && !FileExists)
                    {
                        tables.Add(_scheme.TableToUse);
                    }
                    else
                    {
                        tables = excelAdapter.GetTablesInformation(_scheme).ToList();
                    }

                    AllSheets.Clear();
                    SheetPickerList?.Clear();
                    foreach (DataSourceTableMetadata meta in tables)
                    {
                        AllSheets.Add(meta);
                        _sheetPickerList.Add(meta.Name);
                    }
                    // Reselects the sheet whose name matches the scheme's TableToUse, and falls
                    // back to the first sheet when there is no match. With _resetSheet set,
                    // SelectedSheet returns the first sheet anyway.
                    SelectedSheetIndex = AllSheets.IndexOf(AllSheets.FirstOrDefault(s => s.Name == _scheme?.TableToUse?.Name));
                    if (SelectedSheetIndex == -1)
                    {
                        SelectedSheetIndex = 0;
                    }

                    FirstRowIsColumnHeader = excelAdapter.FirstRowIsColumnHeader;
                    ExcludeEmptyRows = excelAdapter.ExcludeEmptyRows;

                    int selectedOrder = (excelAdapter.Order == FieldSortOrder.Ascending ? 0 : 1);
                    SelectedOrder = OrderPickerList[selectedOrder];

                    if (FileExists)
                        DataTable = excelAdapter.GetDataTable(SelectedSheet, _scheme);
                    else
                        DataTable = _scheme?.ResultTable;

                    if (FileExists)
                    {
                        if (_scheme?.TableToUse != null && !_resetRowsAndColumns)
                        {
                            if (_scheme.SelectedRecords.Count > 0 &&
                                StartRowPickerList.Count > _scheme.SelectedRecords.FirstOrDefault())
                            {
                                SelectedStartRow = StartRowPickerList.ElementAt(_scheme.SelectedRecords.FirstOrDefault());
                                RefreshEndRows();
                            }
                            if (_scheme.SelectedRecords.Count > 0 &&
                                StartRowPickerList.Count > _scheme.SelectedRecords.LastOrDefault())
                            {
                                SelectedEndRow = StartRowPickerList.ElementAt(_scheme.SelectedRecords.LastOrDefault());
                            }
                        }
                    }

                    if (_scheme?.Columns != null && !_resetRowsAndColumns)
                    {
                        SelectedColumnIndex = ColumnPickerList.IndexOf(ColumnPickerList.FirstOrDefault(c =>
                            c == _scheme.Columns.FirstOrDefault()?.Name));
                    }
                    else
                    {
                        SelectedColumnIndex = 0;
                    }
                }
            }
            finally
            {
                // Runs even when loading throws, so the flags never stay set and bindings are
                // always refreshed once.
                _resetRowsAndColumns = false;
                _resetSheet = false;

                _isAlreadyLoadingData = false;
                EffectOnPropertyChangedNotifications();
            }
        }
        /// <summary>
        /// Announces every property that was set silently during loading.
        /// SpreadsheetDataLoadedMessage is sent before SpreadsheetDataChangedMessage.
        /// </summary>
        private void EffectOnPropertyChangedNotifications()
        {
            OnPropertyChanged(nameof(FileExists));
            OnPropertyChanged(nameof(Delimiter));
            OnPropertyChanged(nameof(ShowDelimiter));
            OnPropertyChanged(nameof(ShowSheet));
            OnPropertyChanged(nameof(AllSheets));
            OnPropertyChanged(nameof(SheetPickerList));
            OnPropertyChanged(nameof(SelectedSheetIndex));
            OnPropertyChanged(nameof(SelectedSheet));
            OnPropertyChanged(nameof(FirstRowIsColumnHeader));
            OnPropertyChanged(nameof(ExcludeEmptyRows));
            OnPropertyChanged(nameof(SelectedColumnIndex));
            OnPropertyChanged(nameof(SelectedColumn));
            OnPropertyChanged(nameof(SelectedOrder));
            OnPropertyChanged(nameof(SelectedStartRow));
            OnPropertyChanged(nameof(SelectedEndRow));
            OnPropertyChanged(nameof(LabelCount));
            OnPropertyChanged(nameof(IsValid));
            WeakReferenceMessenger.Default.Send(new SpreadsheetDataLoadedMessage(this));
            WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
        }

        /// <summary>
        /// Rebuilds the column and start-row lists for a new table, keeping the previous positions
        /// where they still fit, and then rebuilds the end rows. A null table leaves every list
        /// untouched.
        /// </summary>
        private void RefreshDataTable(UdfDataTable newDataTable)
        {
            try
            {
                if (newDataTable != null)
                {
                    // The previous index is captured before the list is cleared. It is restored
                    // only if it still fits the new column count and no reset is pending.
                    int prevSelection = SelectedColumnIndex;
                    var columns = newDataTable?.TableInfo?.ColumnNames?.ToList() ?? new List<string>();
                    ColumnPickerList.Clear();
                    foreach (string column in columns)
                    {
                        ColumnPickerList.Add(column);
                    }

                    if (prevSelection < ColumnPickerList.Count && !_resetRowsAndColumns)
                        SelectedColumnIndex = prevSelection;
                    else
                        SelectedColumnIndex = 0;

                    // The start row is remembered as a position rather than a value, so it can be
                    // mapped onto the rebuilt list.
                    int selectedStartRow = StartRowPickerList.IndexOf(SelectedStartRow);
                    StartRowPickerList.Clear();

                    var startingRows = new List<string>();
                    // Without a file, the saved record numbers become the start choices. Otherwise
                    // the choices are one-based row numbers, for example "1" to "8" for an
                    // eight-row table.
                    if (!FileExists && _scheme?.SelectedRecords.Count > 0)
                        startingRows = _scheme.SelectedRecords.Select(s => s.ToString()).ToList();
                    else
                        startingRows = Enumerable.Range(1, newDataTable.RowCount).Select<int, string>(x => x.ToString()).ToList();

                    if (startingRows.Count > 0)
                    {
                        foreach (string startRecord in startingRows)
                        {
                            StartRowPickerList.Add(startRecord);
                        }
                    }

                    // The old position is kept only when it falls within the new row count. For
                    // example, position 12 with an 8-row table falls back to the first row.
                    if (selectedStartRow >= 0 && selectedStartRow < newDataTable.RowCount && !_resetRowsAndColumns)
                        SelectedStartRow = StartRowPickerList.ElementAt(selectedStartRow);
                    else
                        SelectedStartRow = StartRowPickerList.FirstOrDefault();
                    RefreshEndRows();
                }
            }
            catch (Exception)
            {
                // Any failure during the rebuild is reported to the user as invalid input, and the
                // exception is swallowed.
                CustomNavigation.OpenPopupMessage("Error".Localize(), "Error_InvalidInputDescription".Localize());
            }
        }

        /// <summary>
        /// Offers end rows from the chosen start to the last row, keeping the previous end row when
        /// it is still offered and no reset is pending. Otherwise the last row is selected.
        /// </summary>
        private void RefreshEndRows()
        {
            if (DataTable == null || SelectedStartRow == null)
                return;

            int startIndex = StartRowPickerList.IndexOf(SelectedStartRow);
            int endIndex = EndRowPickerList.IndexOf(SelectedEndRow);
            string selectedEndRow = SelectedEndRow;

            // startIndex is zero-based. For example, with 10 rows and start "4" at index 3,
            // rowsRemaining is 7 and the end choices are "4" to "10".
            int rowsRemaining = DataTable.RowCount - startIndex;

            var endingRows = new List<string>();
            // Without a file, the end choices are the saved record numbers, matching the start
            // list built in RefreshDataTable.
            if (!FileExists && _scheme?.SelectedRecords.Count > 0)
            {
                endingRows = _scheme.SelectedRecords.Select<int, string>(s => s.ToString()).ToList();
            }
            else
            {
                endingRows = Enumerable.Range(startIndex + 1, rowsRemaining)
                    .Select(x => x.ToString()).ToList();
            }

            EndRowPickerList.Clear();

            if (endingRows.Count > 0)
            {
                foreach (string endRecord in endingRows)
                {
                    EndRowPickerList.Add(endRecord);
                }
            }

            if (EndRowPickerList.Contains(selectedEndRow) && !_resetRowsAndColumns)
            {
                SelectedEndRow = selectedEndRow;
            }
            else
            {
                SelectedEndRow = EndRowPickerList.LastOrDefault();
            }
            // A change message is sent even during loading, unlike most setters.
            WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
        }

        private async void OnSelectFile()
        {
            // Opens the file browser filtered to the CSV file family, starting in the folder that
            // was last used. The chosen file comes back through OnSpreadsheetFileSelected.
            var fileLocationPage = new FileLocationPage(OnSpreadsheetFileSelected, FileTypeFamilies.Csv)
            {
                DefaultFilePath = AppSettings.LastOpenedSpreadsheetPath
            };

            await CustomNavigation.PushAsync(fileLocationPage);
        }

        private async Task OnSpreadsheetFileSelected(FileModel fileModel)
        {
            try
            {
                // we are on the file location page because we filtered upon the spreadsheet file length..
                // but the call back ends on the label details page because the file browser 
                // had a pop to root so we need to go back to the current page...
                await CustomNavigation.PopToPageAsync(typeof(EditorPage));

                // The spinner is hidden on both the success and the error path.
                await CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
                string localFilePath = fileModel.Path;
                // A cloud file is first saved under the user files directory with the same file
                // name, so the adapters always read a local path.
                if (fileModel.IsCloudFile)
                {
                    var fileService = fileModel is CloudFileModel cloudFileModel
                        ? new CloudFilePickerService(cloudFileModel)
                        : Common.GetInstance<ICloudFileService>() as IFileService;

                    using (Stream fileStream = await fileService.OpenFile(new PathRequest { Path = fileModel.Path }))
                    {
                        localFilePath = Path.Combine(AppSettings.ApplicationUserFilesDirectoryPath,
                            Path.GetFileName(fileModel.Path));
                        await Common.GetInstance<ILocalFileService>().SaveFileAsync(localFilePath, fileStream);
                    }
                }

                // Extensions are compared case-insensitively. An extension other than these four
                // leaves the previous adapter in place.
                if (string.Equals(fileModel.FileExtension, ".csv", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(fileModel.FileExtension, ".txt", StringComparison.OrdinalIgnoreCase))
                {
                    _adapter = SerializedDataUtilities.CreateCsvAdapterDefault(localFilePath);
                    IsCsv = true;
                }
                else if (string.Equals(fileModel.FileExtension, ".xls", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(fileModel.FileExtension, ".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    _adapter = SerializedDataUtilities.CreateExcelAdapterDefault(localFilePath);
                    IsCsv = false;
                }

                // A new file must not inherit the old sheet, column or row choices, so both reset
                // flags are set before the refresh.
                _resetRowsAndColumns = true;
                _resetSheet = true;

                // The scheme is looked up again so that the refresh reads the current design.
                _scheme = LabelDesignFile.Instance.UdfDesign.GetDataScheme(SchemeId);
                await RefreshDataFromAdapter();

                // Stores the directory, not the file, to be used as the browser's start folder
                // next time.
                AppSettings.LastOpenedSpreadsheetPath = Path.GetDirectoryName(localFilePath);
                FileSelectionMade = true;
                await CustomNavigation.HideLoadingSpinner();
                WeakReferenceMessenger.Default.Send(new SpreadsheetDataChangedMessage(this));
            }
            catch (Exception ex)
            {
                // Errors are logged, shown in a popup and recorded in analytics; the view model
                // keeps whatever state the failed load left behind.
                await CustomNavigation.HideLoadingSpinner();
                ProxyLogger.Instance.Error(this.GetType(), ex, "Error occurred in OnSpreadsheetFileSelected.");

                await CustomNavigation.OpenPopupMessage("Error".Localize(), "Error_CsvFileError".Localize());
                AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Error", "Error loading spreadsheet file"));
            }
        }

        /// <summary>
        /// With no path set, no file service call is made and the file is treated as missing.
        /// </summary>
        private async Task<bool> CheckIfFileExists()
        {
            if (!IsFileLoaded)
                return false;

            return await Common.GetInstance<ILocalFileService>().FileExists(new PathRequest() { Path = FilePath }).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes this object's messenger handler for the SpreadsheetPreviewAreaView type.
        /// </summary>
        public void Cleanup()
        {
            WeakReferenceMessenger.Default.Unregister<SpreadsheetPreviewAreaView>(this);
        }
    }
}
