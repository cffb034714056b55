/*
 * Builds, compares and applies data schemes that bind label entities either to generated sequences
 * or to CSV and Excel spreadsheet rows. The public Create*DataScheme methods turn the user's
 * choices into an adapter. They then pass it to SetupDataScheme, which looks up, clones, removes
 * or creates the scheme and sets its prototype entity. AreDataSchemesEqual checks the type id and
 * selected records, then hands off to the sequence or spreadsheet comparison. ApplyData refreshes
 * a scheme, creates any missing target labels and applies the data, while
 * RemovePrototypeAndRelatedEntities removes a bound prototype and its linked entities. The
 * ExcludeEmptyRows setting is copied between adapters and scheme dynamic properties in both
 * directions.
 */
using CloudFileProvider.ServiceProxy;
using BelneNor.Models;
using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using PE.UDF.Extension_Methods;
using CymeNia;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Databinding.SerializedData;
using CymeNia.UDF.Enumerations;
using System.IO;
using Region = CymeNia.UDF.Region;

namespace BelneNor.Data
{
    public static class SerializedDataUtilities
    {
        /// <summary>
        /// Pairs a serialized-data adapter built from the sequence settings with a mobile layout
        /// manager, using the SerializedData type id, and returns whatever SetupDataScheme
        /// produces.
        /// </summary>
        public static UdfDataScheme CreateSequenceDataScheme(Design design, SequenceData sequenceData, int currentLabelNumber, bool removeSchemeIfExists = true)
        {
            SerializedDataAdapter adapter = CreateSerializedDataAdapter(sequenceData);
            IUdfDataLayoutManager layoutManager = new MobileDataLayoutManager();
            return SetupDataScheme(adapter, layoutManager, design, sequenceData.SchemeId, BoundDataTypeGuids.SerializedData, currentLabelNumber, sequenceData.SelectedEntity, removeSchemeIfExists);
        }

        /// <summary>
        /// Maps the first sequence, and the second when present, onto SerializedCounters in that
        /// order, then stores the estimated label count on the adapter. A blank or whitespace start
        /// or end value on the first sequence throws ArgumentNullException before any counter is
        /// added.
        /// </summary>
        private static SerializedDataAdapter CreateSerializedDataAdapter(SequenceData sequenceData)
        {
            var adapter = new SerializedDataAdapter { Prefix = sequenceData.FirstSequence.PrefixText, Suffix = sequenceData.FirstSequence.SuffixText };
            // Clearing first leaves the adapter holding only the counters added below.
            adapter.Counters.Clear();
            if (string.IsNullOrWhiteSpace(sequenceData.FirstSequence.StartValue))
                throw new ArgumentNullException(sequenceData.FirstSequence.StartValue);
            if (string.IsNullOrWhiteSpace(sequenceData.FirstSequence.EndValue))
                throw new ArgumentNullException(sequenceData.FirstSequence.EndValue);
            var firstCounter = new SerializedCounter
            {
                StartValue = sequenceData.FirstSequence.StartValue.ToUpper(),
                EndValue = sequenceData.FirstSequence.EndValue.ToUpper(),
                StepValue = sequenceData.FirstSequence.StepValue,
                BaseSequenceType = sequenceData.FirstSequence.SequenceType,
                Priority = sequenceData.FirstSequence.PriorityAdvances switch
                {
                    SequenceData.PriorityAdvancesType.Independently => 0,
                    SequenceData.PriorityAdvancesType.Element1First => 1,
                    _ => 2,
                },
                MaxLabels = 1000
            };
            adapter.Counters.Add(firstCounter);
            if (sequenceData.SecondSequence is not null)
            {
                var sequencerSerialized = new SerializedCounter
                {
                    StartValue = sequenceData.SecondSequence.StartValue.ToUpper(),
                    EndValue = sequenceData.SecondSequence.EndValue.ToUpper(),
                    StepValue = sequenceData.SecondSequence.StepValue,
                    BaseSequenceType = sequenceData.SecondSequence.SequenceType,
                    Priority = sequenceData.SecondSequence.PriorityAdvances switch
                    {
                        SequenceData.PriorityAdvancesType.Independently => 0,
                        SequenceData.PriorityAdvancesType.Element1First => 2,
                        _ => 1,
                    },
                    MaxLabels = 1000
                };
                adapter.Counters.Add(sequencerSerialized);
            }
            // The estimate depends on the priorities set above, because
            // CalculateEstimatedLabelCount orders counters by priority.
            adapter.NumberOfLabels = CalculateEstimatedLabelCount(adapter.Counters);
            return adapter;
        }

        /// <summary>
        /// Compares two sequence schemes field by field. Two missing adapters count as equal, while
        /// one missing adapter or a non-serialized adapter makes them unequal. After that it
        /// compares prefix, suffix, label count and the counters position by position.
        /// </summary>
        private static bool AreSequenceDataSchemesEqual(UdfDataScheme sa1, UdfDataScheme sa2)
        {
            static bool AreCountersEqual(SerializedCounter c1, SerializedCounter c2)
            {
                return c1.StartValue == c2.StartValue
                    && c1.EndValue == c2.EndValue
                    && c1.StepValue == c2.StepValue
                    && c1.BaseSequenceType == c2.BaseSequenceType
                    && c1.MaxLabels == c2.MaxLabels
                    && c1.Priority == c2.Priority;
            }

            if (sa1?.DataAdapter is null && sa2?.DataAdapter is null)
                return true;
            // The patterns bind adap1 and adap2 only when both adapters are SerializedDataAdapter.
            // Otherwise it returns false.
            if (sa1?.DataAdapter is not SerializedDataAdapter adap1 || sa2?.DataAdapter is not SerializedDataAdapter adap2)
                return false;
            if (adap1.Prefix != adap2.Prefix || adap1.Suffix != adap2.Suffix)
                return false;
            if (adap1.NumberOfLabels != adap2.NumberOfLabels)
                return false;
            if (adap1.Counters.Count != adap2.Counters.Count)
                return false;
            if (adap1.Counters.Count == 0 && adap2.Counters.Count == 0)
                return true;
            for (int i = 0; i < adap1.Counters.Count; ++i)
            {
                if (!AreCountersEqual(adap1.Counters[i], adap2.Counters[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a CSV or Excel adapter from the IsCsv flag and sets up a DatabaseData scheme. It
        /// then selects the sheet, makes sure the chosen column is present and appends the record
        /// indices to use.
        /// </summary>
        public static UdfDataScheme CreateSpreadsheetDataScheme(Design design, SpreadsheetData spreadsheetData, int currentLabelNumber, bool removeSchemeIfExists = true)
        {
            IUdfDataAdapter adapter;
            if (spreadsheetData.IsCsv)
                adapter = CreateCsvAdapter(spreadsheetData);
            else
                adapter = CreateExcelAdapter(spreadsheetData);
            IUdfDataLayoutManager layoutManager = new MobileDataLayoutManager();
            UdfDataScheme scheme = SetupDataScheme(adapter, layoutManager, design, spreadsheetData.SchemeId, BoundDataTypeGuids.DatabaseData, currentLabelNumber, spreadsheetData.SelectedEntity, removeSchemeIfExists);
            // Set after SetupDataScheme because SetupDataScheme picks a table only for a newly
            // created scheme, and it does so by choosing the first table.
            scheme.TableToUse = spreadsheetData.SelectedSheet;
            DataSourceColumnMetadata column = scheme.TableToUse.Columns[spreadsheetData.SelectedColumnIndex];
            // A column is added only when no existing column has the same name, so repeated calls
            // don't duplicate it.
            if (scheme.Columns.All(c => c.Name != column.Name))
                scheme.AddUdfDataColumnInfo(column);
            // The range starts at the picker index of the chosen start row and covers LabelCount
            // rows. For example, index 3 with LabelCount "5" gives records 3 to 7. A non-numeric
            // LabelCount makes int.Parse throw.
            IEnumerable<int> recordsToUse = Enumerable.Range(spreadsheetData.StartRowPickerList.IndexOf(spreadsheetData.SelectedStartRow), int.Parse(spreadsheetData.LabelCount));
            scheme.SelectedRecords.AddRange(recordsToUse);

            return scheme;
        }

        private static ExcelDataReaderAdapter CreateExcelAdapter(SpreadsheetData spreadsheetData)
        {
            // Only the first picker entry means Ascending. Any other entry, including one not
            // found (index -1), gives Descending.
            FieldSortOrder selectedOrder = spreadsheetData.OrderPickerList.IndexOf(spreadsheetData.SelectedOrder) == 0 ? FieldSortOrder.Ascending : FieldSortOrder.Descending;
            var adapter = new ExcelDataReaderAdapter { FileLocation = spreadsheetData.FilePath, FirstRowIsColumnHeader = spreadsheetData.FirstRowIsColumnHeader, ExcludeEmptyRows = spreadsheetData.ExcludeEmptyRows, Order = selectedOrder };

            return adapter;
        }

        private static CsvAdapter CreateCsvAdapter(SpreadsheetData spreadsheetData)
        {
            FieldSortOrder selectedOrder = spreadsheetData.OrderPickerList.IndexOf(spreadsheetData.SelectedOrder) == 0 ? FieldSortOrder.Ascending : FieldSortOrder.Descending;
            var adapter = new CsvAdapter { AutoDetectDelimiter = spreadsheetData.AutoDetectDelimiter, Delimiter = spreadsheetData.Delimiter, FileLocation = spreadsheetData.FilePath, FirstRowIsColumnHeader = spreadsheetData.FirstRowIsColumnHeader, Order = selectedOrder, SupportedAutoDetectDelimiters = SpreadsheetData.SupportedDelimiters, ExcludeEmptyRows = spreadsheetData.ExcludeEmptyRows };

            return adapter;
        }

        /// <summary>
        /// Default CSV adapter: the first row is the header, empty rows are skipped, and the
        /// delimiter is auto-detected from the supported list.
        /// </summary>
        public static CsvAdapter CreateCsvAdapterDefault(string filePath)
        {
            var adapter = new CsvAdapter { FileLocation = filePath, FirstRowIsColumnHeader = true, AutoDetectDelimiter = true, SupportedAutoDetectDelimiters = SpreadsheetData.SupportedDelimiters, ExcludeEmptyRows = true };

            return adapter;
        }

        /// <summary>
        /// Default Excel adapter: the first row is the header and empty rows are skipped.
        /// </summary>
        public static ExcelDataReaderAdapter CreateExcelAdapterDefault(string filePath)
        {
            var adapter = new ExcelDataReaderAdapter { FileLocation = filePath, FirstRowIsColumnHeader = true, ExcludeEmptyRows = true };

            return adapter;
        }

        /// <summary>
        /// Walks the first region's non-container data-bound entities. It returns the file name,
        /// without directory, of the first CSV or Excel scheme flagged to refresh before printing
        /// or on opening. Schemes with other adapters are passed over, and the result is null when
        /// nothing matches or the design has no regions.
        /// </summary>
        public static string CheckForSpreadsheetEntityDesiringRefresh(Design design)
        {
            var region = design.Regions.FirstOrDefault();
            if (region is not null)
            {
                foreach (var entity in region.LabelEntities.GetNonContainerEntities().OfType<IDataBoundEntity>())
                {
                    if (region.OwnerDesign.HasDataScheme(entity.DataSchemeId))
                    {
                        var scheme = design.GetDataScheme(entity.DataSchemeId);
                        if (scheme is not null && (scheme.RefreshDataBeforePrinted || scheme.RefreshDataWhenOpened))
                        {
                            if (scheme.DataAdapter is CsvAdapter csvAdapter)
                                return Path.GetFileName(csvAdapter.FileLocation);
                            else if (scheme.DataAdapter is ExcelDataReaderAdapter excelAdapter)
                                return Path.GetFileName(excelAdapter.FileLocation);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Two missing adapters count as equal. If either adapter is CSV, both must be CSV with
        /// matching settings; SequenceEqual means the supported delimiter lists must also match in
        /// order. Excel is handled the same way, and any other adapter type is reported unequal.
        /// Refresh flags, UseAllRecords and columns are compared last.
        /// </summary>
        private static bool AreSpreadsheetDataSchemesEqual(UdfDataScheme sa1, UdfDataScheme sa2)
        {
            if (sa1?.DataAdapter is null && sa2?.DataAdapter is null)
                return true;
            if (sa1?.DataAdapter is CsvAdapter || sa2?.DataAdapter is CsvAdapter)
            {
                if (sa1?.DataAdapter is not CsvAdapter csvAdapter1 || sa2?.DataAdapter is not CsvAdapter csvAdapter2)
                    return false;
                if (csvAdapter1.AutoDetectDelimiter != csvAdapter2.AutoDetectDelimiter || csvAdapter1.Delimiter != csvAdapter2.Delimiter || csvAdapter1.FileLocation != csvAdapter2.FileLocation || csvAdapter1.FirstRowIsColumnHeader != csvAdapter2.FirstRowIsColumnHeader || csvAdapter1.ExcludeEmptyRows != csvAdapter2.ExcludeEmptyRows || csvAdapter1.Order != csvAdapter2.Order || !csvAdapter1.SupportedAutoDetectDelimiters.SequenceEqual(csvAdapter2.SupportedAutoDetectDelimiters))
                    return false;
            }
            else if (sa1?.DataAdapter is ExcelDataReaderAdapter || sa2?.DataAdapter is ExcelDataReaderAdapter)
            {
                if (sa1?.DataAdapter is not ExcelDataReaderAdapter excelAdapter1 || sa2?.DataAdapter is not ExcelDataReaderAdapter excelAdapter2)
                    return false;
                if (excelAdapter1.FileLocation != excelAdapter2.FileLocation || excelAdapter1.FirstRowIsColumnHeader != excelAdapter2.FirstRowIsColumnHeader || excelAdapter1.ExcludeEmptyRows != excelAdapter2.ExcludeEmptyRows || excelAdapter1.Order != excelAdapter2.Order)
                    return false;
            }
            else
                return false;

            // This line is reached only after both adapters matched the same type, so sa1 and sa2
            // are non-null here.
            if (sa1.RefreshDataBeforePrinted != sa2.RefreshDataBeforePrinted || sa1.RefreshDataWhenOpened != sa2.RefreshDataWhenOpened)
                return false;
            if (sa1.UseAllRecords != sa2.UseAllRecords)
                return false;

            if (!AreDataColumnsEqual(sa1.Columns?.ToList(), sa2.Columns?.ToList()))
                return false;

            return true;
        }

        /// <summary>
        /// Compares columns position by position on data type and name, so the same columns in a
        /// different order are unequal. Two null lists are equal, and exactly one null list is not.
        /// </summary>
        private static bool AreDataColumnsEqual(IList<DataSourceColumnMetadata> cols1, IList<DataSourceColumnMetadata> cols2)
        {
            if (cols1 is null && cols2 is null)
                return true;
            if (cols1 is null || cols2 is null)
                return false;

            if (cols1.Count != cols2.Count)
                return false;

            for (int i = 0; i < cols1.Count; ++i)
            {
                if (cols1[i].DataType != cols2[i].DataType)
                    return false;
                if (cols1[i].Name != cols2[i].Name)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when no design is loaded, when the entity's scheme isn't found, or when the
        /// scheme has no adapter.
        /// </summary>
        public static Guid? GetDataAdapterTypeId(IDataBoundEntity entity)
        {
            UdfDataScheme? scheme = LabelDesignFile.Instance?.UdfDesign?.GetDataScheme(entity.DataSchemeId);
            if (scheme == null)
                return null;
            return scheme.DataAdapter?.TypeId;
        }

        /// <summary>
        /// Text is the fallback, so an entity with no scheme, no adapter or an unlisted adapter
        /// type id counts as Text.
        /// </summary>
        public static InputDataType GetInputDataType(this IDataBoundEntity entity)
        {
            Guid? typeId = GetDataAdapterTypeId(entity);
            if (typeId == DataBindingConstants.SerializedDataAdapterTypeId)
                return InputDataType.Sequence;
            if (typeId == DataBindingConstants.CsvAdapterTypeId || typeId == DataBindingConstants.ExcelDataReaderAdapterTypeId)
                return InputDataType.Spreadsheet;
            if (typeId == DataBindingConstants.DateTimeDataAdapterTypeId)
                return InputDataType.DateTime;
            return InputDataType.Text;
        }

        /// <summary>
        /// A null entity or an empty scheme id gives null before any lookup. Beyond that,
        /// LabelDesignFile.Instance and its UdfDesign must be set.
        /// </summary>
        public static IUdfDataAdapter? GetDataAdapter(IDataBoundEntity? databoundEntity)
        {
            if (databoundEntity is null || databoundEntity.DataSchemeId == Guid.Empty)
                return null;
            UdfDataScheme defExcel = LabelDesignFile.Instance.UdfDesign.GetDataScheme(databoundEntity.DataSchemeId);

            return defExcel?.DataAdapter;
        }

        /// <summary>
        /// After the null checks, schemes must share a type id and the same selected records in the
        /// same order. Only SerializedData and DatabaseData schemes are compared further; schemes
        /// of any other type id are reported unequal.
        /// </summary>
        public static bool AreDataSchemesEqual(UdfDataScheme sa1, UdfDataScheme sa2)
        {
            if (sa1 == null && sa2 == null)
                return true;
            if (sa1 == null || sa2 == null)
                return false;

            if (sa1.TypeId != sa2.TypeId)
                return false;
            if (!sa1.SelectedRecords.SequenceEqual(sa2.SelectedRecords))
                return false;

            if (sa1.TypeId == BoundDataTypeGuids.SerializedData)
                return AreSequenceDataSchemesEqual(sa1, sa2);
            else if (sa1.TypeId == BoundDataTypeGuids.DatabaseData)
                return AreSpreadsheetDataSchemesEqual(sa1, sa2);

            return false;
        }

        /// <summary>
        /// Removes the prototype, its mirror-linked entities, and standalone text entities.
        /// Standalone text entities have a "TextEntity" double property and no
        /// "DualEntitySequenceOrCSVMember" flag. It also removes the data-bound entities related to
        /// the prototype on each label. Each removed entity's DeletedEntity record is returned in
        /// removal order.
        /// </summary>
        public static List<DeletedEntity> RemovePrototypeAndRelatedEntities(EntityBase prototypeEntity)
        {
            var deletedEntities = new List<DeletedEntity>() { prototypeEntity.CreateDeletedEntity() };
            Region parentRegion = prototypeEntity.ParentRegion;
            parentRegion.RemoveLabelEntity(prototypeEntity);
            foreach (EntityWithDynamicProperties mirrorLinkedField in parentRegion.GetAllMirrorLinkedEntities(prototypeEntity))
            {
                deletedEntities.Add(mirrorLinkedField.CreateDeletedEntity());
                parentRegion.RemoveLabelEntity(mirrorLinkedField);
            }
            // Matches are collected first and removed in one call afterwards, so LabelEntities
            // isn't changed while the foreach is enumerating it.
            var deletedTextEntities = new List<EntityWithDynamicProperties>();
            foreach (var entity in parentRegion.LabelEntities.OfType<EntityWithDynamicProperties>())
            {
                if (entity.ContainsDoublePropertyKey("TextEntity") && !entity.ContainsBooleanPropertyKey("DualEntitySequenceOrCSVMember"))
                {
                    deletedTextEntities.Add(entity);
                    deletedEntities.Add(entity.CreateDeletedEntity());
                }
            }
            parentRegion.RemoveLabelEntites(deletedTextEntities);

            // Related entities are grouped by label number, and each DeletedEntity records the
            // label it came from.
            foreach (KeyValuePair<int, EntityBase[]> keyValuePair in Region.GetAllRelatedDataBoundEntitesByLabelNumber(parentRegion.GetEntitiesByLabelNumber(), new[] { prototypeEntity }))
            {
                foreach (EntityBase entity in keyValuePair.Value)
                {
                    deletedEntities.Add(entity.CreateDeletedEntity(parentRegion, labelNumber: keyValuePair.Key));
                    // Rich text inside a zone container is removed by zone id. Every other entity
                    // is removed from the region directly.
                    if (entity is RichTextEntity richTextEntity && richTextEntity.ParentZoneContainer is not null)
                        parentRegion.RemoveLabelEntity(richTextEntity, richTextEntity.ParentZoneContainer.ZoneId);
                    else
                        parentRegion.RemoveLabelEntity(entity);
                }
            }

            return deletedEntities;
        }

        /// <summary>
        /// Refreshes the data before working out the affected label numbers, so the list reflects
        /// the current rows. The number of columns per sheet is passed to that calculation. Missing
        /// labels are created before the data is applied so that every target label exists. The
        /// DeletedEntity records from the apply step are returned.
        /// </summary>
        public static IEnumerable<DeletedEntity> ApplyData(UdfDataScheme scheme, Design design, bool isLineMode)
        {
            scheme.RefreshData();
            int[] labelsNumbers = scheme.BuildListOfAffectedLabelNumbers(LabelDesignFile.Instance.PartInfo.ColumnsPerSheet);
            foreach (int labelNumber in labelsNumbers)
            {
                // Only the first region's labels are checked, and each missing label is added on
                // its own as a one-label range.
                if (design.Regions[0].LabelContents.Find(labelNumber) is null)
                    design.AddTemplateItemsToNewLabels(labelNumber, labelNumber, isLineMode);
            }
            return scheme.ApplyDataSchemeToDesign(design, labelsNumbers);
        }

        /// <summary>
        /// Stores the adapter's ExcludeEmptyRows value in the scheme's dynamic properties for CSV
        /// and Excel adapters. Other adapters leave the scheme unchanged, and a null scheme or
        /// adapter makes the call do nothing.
        /// </summary>
        public static void UpdateSchemeDynamicPropertiesFromAdapter(UdfDataScheme scheme, IUdfDataAdapter adapter)
        {
            if (scheme is null || adapter is null)
                return;

            if (adapter is CsvAdapter csvAdapter)
            {
                scheme.DynamicProperties.SetProperty("ExcludeEmptyRows", csvAdapter.ExcludeEmptyRows);
            }
            if (adapter is ExcelDataReaderAdapter excelAdapter)
            {
                scheme.DynamicProperties.SetProperty("ExcludeEmptyRows", excelAdapter.ExcludeEmptyRows);
            }
        }

        /// <summary>
        /// The reverse of the method above. When the scheme has no "ExcludeEmptyRows" flag, the
        /// adapter keeps its own value.
        /// </summary>
        public static void UpdateAdapterFromSchemeDynamicProperties(UdfDataScheme scheme, IUdfDataAdapter adapter)
        {
            if (scheme is null || adapter is null)
                return;

            if (!scheme.DynamicProperties.ContainsBooleanPropertyKey("ExcludeEmptyRows"))
                return;

            if (adapter is CsvAdapter csvAdapter)
            {
                csvAdapter.ExcludeEmptyRows = scheme.DynamicProperties.GetBoolProperty("ExcludeEmptyRows");
            }
            if (adapter is ExcelDataReaderAdapter excelAdapter)
            {
                excelAdapter.ExcludeEmptyRows = scheme.DynamicProperties.GetBoolProperty("ExcludeEmptyRows");
            }
        }

        /// <summary>
        /// Looks up an existing scheme when a non-empty id is given. If a CSV or Excel scheme's
        /// file is missing locally, it clones that scheme with a fresh id and a copy of the new
        /// adapter. With removeSchemeIfExists, it either keeps the existing scheme (conversion
        /// flags set, DatabaseData type) or removes it from the design. When no scheme remains, it
        /// creates a new one.
        /// </summary>
        private static UdfDataScheme SetupDataScheme(IUdfDataAdapter adapter, IUdfDataLayoutManager layoutManager, Design design, Guid? schemeId, Guid typeId, int startLabelNumber, EntityBase prototypeEntity, bool removeSchemeIfExists = true)
        {
            UdfDataScheme existingScheme = null;
            if (schemeId.HasValue && schemeId != Guid.Empty)
                existingScheme = design.GetDataScheme(schemeId.Value);
            UdfDataScheme scheme = null;
            bool fileLocationForceChange = false;
            // The file check runs only when an existing scheme was found. A new scheme never takes
            // the clone path.
            if (adapter is CsvAdapter csvAdapter && existingScheme is not null)
                fileLocationForceChange = !Common.GetInstance<ILocalFileService>().FileExistsNonAsync(csvAdapter.FileLocation);
            else if (adapter is ExcelDataReaderAdapter excelAdapter && existingScheme is not null)
                fileLocationForceChange = !Common.GetInstance<ILocalFileService>().FileExistsNonAsync(excelAdapter.FileLocation);

            if (fileLocationForceChange && existingScheme is not null)
            {
                //This is an unusual case where the data file is not on the current device 
                //anymore, therefore recreate(Clone) the scheme so binding still works off the stream of the new adapter.
                scheme = existingScheme.Clone();
                scheme.SchemeId = Guid.NewGuid();
                scheme.LayoutManager = layoutManager;
                scheme.DataPlacement = new DataPlacementInfo { StartLabelNumber = startLabelNumber };
                // The new adapter must implement ICloneable, or this cast throws.
                scheme.DataAdapter = (IUdfDataAdapter)((ICloneable)adapter).Clone();
                // The rows kept from the old scheme are in its adapter's order, so they are turned
                // round when the new adapter asks for the other order.
                if (scheme.ResultTable != null
                    && ((existingScheme.DataAdapter as CsvAdapter)?.Order != (adapter as CsvAdapter)?.Order
                        || (existingScheme.DataAdapter as ExcelDataReaderAdapter)?.Order != (adapter as ExcelDataReaderAdapter)?.Order))
                {
                    scheme.ResultTable.RowData = scheme.ResultTable.RowData.Reverse().ToList();
                }
                //Clear the column formats since the file is on a different computer
                //an the formatting is unlikely to be correct, users can fix it if needed.
                //It is better than asking them to choose it on their mobile device.
                foreach (DataSourceColumnMetadata column in scheme.TableToUse.Columns)
                {
                    column.ClearColumnFormats();
                }
            }

            // When the existing scheme is kept here, it replaces any clone made above and keeps
            // its own adapter rather than the new one.
            if (removeSchemeIfExists && schemeId.HasValue && schemeId != Guid.Empty)
            {
                if (existingScheme is not null && (DataBindingFactory.ConvertFromDelimitedTextAdapter || DataBindingFactory.ConvertFromBwsExcelAdapter) && typeId == BoundDataTypeGuids.DatabaseData)
                    scheme = existingScheme;
                else
                    design.RemoveDataScheme(schemeId.Value);
            }

            // Reached when there was no existing scheme, or the old scheme was removed without
            // being cloned. First() throws if the adapter exposes no tables.
            if (scheme is null)
            {
                scheme = new UdfDataScheme(typeId)
                {
                    DataAdapter = adapter,
                    LayoutManager = layoutManager,
                    DataPlacement = { StartLabelNumber = startLabelNumber },
                };
                UpdateSchemeDynamicPropertiesFromAdapter(scheme, adapter);
                scheme.TableToUse = scheme.GetTablesInformation().First();
            }

            // Runs on every path, so kept, cloned and new schemes all get the current prototype
            // entity.
            scheme.LayoutManager.SetDefaultEntityProtoType(prototypeEntity);
            // Sequence schemes use every record. Spreadsheet schemes rely on the SelectedRecords
            // the caller fills.
            scheme.UseAllRecords = typeId != BoundDataTypeGuids.DatabaseData;

            return scheme;
        }

        /// <summary>
        /// Visits counters in ascending priority. A counter with BaseSequenceType.None counts as 1
        /// step. While no earlier counter had priority above zero, counts combine by maximum; after
        /// that they multiply. For example, priorities 1 and 2 with 10 and 5 steps give
        /// max(1,10)=10 and then 10×5=50. Two priority-0 counters with 10 and 5 steps give 10.
        /// </summary>
        private static int CalculateEstimatedLabelCount(SerializedCounters allCounters)
        {
            int result = 1;
            // Holds whether the previously visited counter had priority above zero. It is false
            // for the first counter.
            bool first = false;
            int maxLabelCount = SerializedDataAdapter.MaxLabelNumber;

            foreach (var counter in allCounters.OrderBy(c => c.Priority))
            {
                int currentCount = 1;
                if (counter.BaseSequenceType != BaseSequenceType.None)
                    currentCount = StringMath.CalculateNumberOfStepsFromStartEndStep(counter.StartValue, counter.EndValue, counter.StepValue ?? 0, counter.GetBaseSequence(), maxLabelCount + 1);

                if (!first)
                    result = Math.Max(result, currentCount);
                else
                    result *= currentCount;
                first = counter.Priority > 0;
            }
            // The estimate is clamped to 10000 labels.
            result = result > 10000 ? 10000 : result;
            return result;
        }
    }
}
