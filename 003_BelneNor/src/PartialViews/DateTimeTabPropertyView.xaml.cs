/*
 * Lets the user bind a rich text entity to a date/time value and edit that binding. All edits go
 * to a working data scheme, either a clone of the entity's existing date/time scheme or a new one
 * built from app defaults, so the label design is untouched until ApplyDateTimeDataToEntity runs.
 * The bindable properties write into that scheme's DateTimeDataAdapter, raise change
 * notifications, and broadcast messages through WeakReferenceMessenger so previews can update.
 * ApplyDateTimeDataToEntity then swaps the working scheme into the design inside one change block
 * and records undo items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Messages;
using BelneNor.Models;
using Microsoft.Maui.Controls;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Messages;
using PE.UDF.Extension_Methods;
using CymeNia.BuildUDF;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Databinding.DateTimeData;

namespace BelneNor.PartialViews
{
    public partial class DateTimeTabPropertyView : ContentView
    {
        public const string DateTimeUpdatedMessage = "Date Time Updated";

        /// <summary>
        /// Built lazily by the FormatPickerCollection getter. Holds the built-in format options
        /// rendered for the current date, followed by any custom expressions.
        /// </summary>
        private ObservableCollection<DateTimeExpression> _formatValues;
        /// <summary>
        /// Re-entrancy guard shared by DateValue and TimeValue. Each setter raises notifications
        /// that can make bindings write the other property back while the first update is still
        /// running.
        /// </summary>
        private bool _dateTimeChanging;
        private readonly EditorSurface _editorSurface;
        private readonly UdfDataScheme _dataScheme;
        private readonly DateTimeDataAdapter _dateTimeDataAdapter;
        private DateTimeExpression _format;
        private ICommand _dateTimeFormatPickerClickedCommand;
        /// <summary>
        /// Expressions that match no built-in option. They are kept here so that every rebuild of
        /// the picker list still contains them.
        /// </summary>
        private readonly List<DateTimeExpression> _customDateTimeExpressions = new List<DateTimeExpression>();

        public RichTextEntity Entity { get; }

        public ObservableCollection<DateTimeExpression> FormatPickerCollection
        {
            get => _formatValues ?? (_formatValues = RefreshFormatPickerCollection());
            private set
            {
                if (ReferenceEquals(_formatValues, value))
                {
                    return;
                }

                _formatValues = value;
                OnPropertyChanged(nameof(FormatPickerCollection));
                OnPropertyChanged(nameof(Format));
            }
        }

        public DateTimeExpression Format
        {
            get => _format;
            set
            {
                // Null is ignored, so clearing the picker selection leaves the current format in
                // place.
                if (ReferenceEquals(_format, value) || value == null)
                {
                    return;
                }

                // The stored value is the collection's own instance with the same format string.
                // It is not the object that was passed in, which keeps the picker selection and
                // the adapter pointing at the same item.
                _format = FormatPickerCollection.FirstOrDefault(x => x.Format == value.Format);
                // The expression is stamped with the time it will display: the current time when
                // UseCurrent is on, otherwise the user's chosen value.
                var dateTime = UseCurrent ? DateTime.Now : _dateTimeDataAdapter.DateTimeValue;
                _format.SetCommandTokenDate(dateTime);
                _dateTimeDataAdapter.Expression = _format;
                // Only built-in formats are saved as the default for new schemes. A custom
                // expression shows up in the picker but never becomes
                // AppSettings.DateTimeFormatString.
                if (DateTimeUtilities.GetDateFormatOptions(dateTime).Any(expression => expression.Format == value.Format))
                {
                    AppSettings.DateTimeFormatString = value.Format;
                }

                OnPropertyChanged(nameof(Format));
                WeakReferenceMessenger.Default.Send(new Messages.DateTimeUpdatedMessage(_dateTimeDataAdapter.Expression?.Value));
            }
        }

        public bool RefreshOnOpen
        {
            get => _dataScheme.RefreshDataWhenOpened;
            set
            {
                if (RefreshOnOpen == value)
                {
                    return;
                }

                // This writes only to the working scheme. The label design changes only when
                // ApplyDateTimeDataToEntity runs.
                _dataScheme.RefreshDataWhenOpened = value;
                OnPropertyChanged(nameof(RefreshOnOpen));
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(_editorSurface.CurrentSelectedLabelNumber));
                // Also saved as the app default, which CreateNewDateTimeDataScheme reads when it
                // builds the next new scheme.
                AppSettings.RefreshDateTimeOnOpen = value;
            }
        }

        public bool RefreshOnPrint
        {
            get => _dataScheme.RefreshDataBeforePrinted;
            set
            {
                if (RefreshOnPrint == value)
                {
                    return;
                }

                _dataScheme.RefreshDataBeforePrinted = value;
                OnPropertyChanged(nameof(RefreshOnPrint));
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(_editorSurface.CurrentSelectedLabelNumber));
                WeakReferenceMessenger.Default.Send(new Messages.DateTimeUpdatedMessage(null));
                AppSettings.RefreshDateTimeOnPrint = value;
            }
        }

        public DateTime DateValue
        {
            get => _dateTimeDataAdapter.DateTimeValue.Date;
            set
            {
                // The _dateTimeChanging check stops this setter from running while a TimeValue
                // update is in progress.
                if (DateValue == value || _dateTimeChanging)
                {
                    return;
                }

                _dateTimeChanging = true;
                // Only the date part of the incoming value is kept. It is joined to the stored
                // time of day, so picking a new date keeps a time of 14:30 unchanged.
                _dateTimeDataAdapter.DateTimeValue = value.Date.Add(TimeValue);
                // The expression's command token carries its own date. It has to be restamped, or
                // the message below would still carry the text for the old date.
                _dateTimeDataAdapter.Expression.SetCommandTokenDate(_dateTimeDataAdapter.DateTimeValue);
                RefreshFormatPickerCollection();
                OnPropertyChanged(nameof(DateValue));
                WeakReferenceMessenger.Default.Send(new Messages.DateTimeUpdatedMessage(_dateTimeDataAdapter.Expression?.Value));
                _dateTimeChanging = false;
            }
        }

        public TimeSpan TimeValue
        {
            get => _dateTimeDataAdapter.DateTimeValue.TimeOfDay;
            set
            {
                // Only hours and minutes are compared, because the time picker has minute
                // resolution. A stored 09:15:42 and a picked 09:15:00 count as equal and leave the
                // value alone.
                if (TimeValue.Hours == value.Hours && TimeValue.Minutes == value.Minutes || _dateTimeChanging)
                {
                    return;
                }

                _dateTimeChanging = true;
                // Keeps the stored date and replaces only the time of day.
                _dateTimeDataAdapter.DateTimeValue = _dateTimeDataAdapter.DateTimeValue.Date.Add(value);
                _dateTimeDataAdapter.Expression.SetCommandTokenDate(_dateTimeDataAdapter.DateTimeValue);
                RefreshFormatPickerCollection();
                OnPropertyChanged(nameof(TimeValue));
                // DateValue is raised too because both pickers read the same underlying
                // DateTimeValue.
                OnPropertyChanged(nameof(DateValue));
                WeakReferenceMessenger.Default.Send(new Messages.DateTimeUpdatedMessage(_dateTimeDataAdapter.Expression?.Value));
                _dateTimeChanging = false;
            }
        }

        public bool UseCurrent
        {
            // The adapter stores the inverse flag, UseCustomDateTimeValue, so UseCurrent is true
            // exactly when no custom value is set.
            get => !_dateTimeDataAdapter.UseCustomDateTimeValue;
            set
            {
                // Because the flag is inverted, this inequality means the requested state is
                // already in effect, so the setter returns with no change.
                if (_dateTimeDataAdapter.UseCustomDateTimeValue != value)
                {
                    return;
                }

                _dateTimeDataAdapter.UseCustomDateTimeValue = !value;
                if (UseCurrent)
                {
                    // When switching to current time, the stored value is refreshed to now.
                    // DateValue keeps only the date part and joins it to the old time, then
                    // TimeValue replaces that time with now's time of day.
                    DateValue = DateTime.Now;
                    TimeValue = DateTime.Now.TimeOfDay;
                }

                OnPropertyChanged(nameof(UseCurrent));
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(_editorSurface.CurrentSelectedLabelNumber));
                WeakReferenceMessenger.Default.Send(new Messages.DateTimeUpdatedMessage(_dateTimeDataAdapter.Expression?.Value));
            }
        }

        public ICommand DateTimeFormatPickerClickedCommand =>
            _dateTimeFormatPickerClickedCommand ?? (_dateTimeFormatPickerClickedCommand = new Command(() => DateTimeFormatPicker.Focus()));

        public DateTimeTabPropertyView(EditorSurface editorSurface, RichTextEntity entity)
        {
            _editorSurface = editorSurface;
            Entity = entity;

            // The existing scheme is reused only when the entity is already bound to date/time
            // data. Any other binding, or no binding, starts from a fresh scheme.
            if (Entity.IsDataBound &&
                _editorSurface.LabelDesign.GetDataScheme(Entity.DataSchemeId).TypeId.Equals(BoundDataTypeGuids.DateTimeData))
            {
                // A clone is used so that edits in this view can be dropped without touching the
                // design.
                _dataScheme = LabelDesignFile.Instance.UdfDesign.GetDataScheme(entity.DataSchemeId).Clone();
            }
            else
            {
                _dataScheme = CreateNewDateTimeDataScheme();
            }

            _dataScheme.LayoutManager = new MobileDataLayoutManager();
            _dateTimeDataAdapter = (DateTimeDataAdapter)_dataScheme.DataAdapter;

            // A single CommandToken is the expression shape that CreateNewDateTimeDataScheme
            // builds. The token's date is taken as the stored value so that the pickers show what
            // the label shows.
            if (_dateTimeDataAdapter.Expression?.Tokens?.Count == 1 &&
                _dateTimeDataAdapter.Expression.Tokens.FirstOrDefault() is CommandToken commandToken)
            {
                _dateTimeDataAdapter.DateTimeValue = commandToken.Date;
            }

            // This must run before any named control such as DateTimeFormatPicker is touched, and
            // before the first read of FormatPickerCollection.
            InitializeComponent();
            BindingContext = this;

            var format = _dateTimeDataAdapter.Expression;
            Format = FormatPickerCollection.FirstOrDefault(x => x.Format == format.Format);

            // Matching is done on the rendered Value text rather than on the format string, to
            // choose which picker row to highlight.
            foreach (var formatOption in FormatPickerCollection)
            {
                if (formatOption.Value == format.Value)
                {
                    DateTimeFormatPicker.PickerSelectedIndex = FormatPickerCollection.IndexOf(formatOption);
                    DateTimeFormatPicker.PickerSelectedItem = formatOption;
                    break;
                }
            }

            // No built-in option renders the same text, so the saved expression is treated as a
            // custom format and added as an extra picker row.
            if (DateTimeFormatPicker.PickerSelectedItem == null)
            {
                if (!_customDateTimeExpressions.Contains(format))
                {
                    _customDateTimeExpressions.Add(format);
                }

                FormatPickerCollection.Add(format);
                DateTimeFormatPicker.PickerSelectedItem = format;
                DateTimeFormatPicker.PickerSelectedIndex = DateTimeFormatPicker.PickerItems.IndexOf(format);
            }

            DatePickerControl.Format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            TimePickerControl.Format = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            // Each of these three assignments passes the property its own current value, which the
            // setter's equality check turns away. The explicit notifications that follow push the
            // initial values to the bindings.
            UseCurrent = !_dateTimeDataAdapter.UseCustomDateTimeValue;
            RefreshOnOpen = _dataScheme.RefreshDataWhenOpened;
            RefreshOnPrint = _dataScheme.RefreshDataBeforePrinted;
            OnPropertyChanged(nameof(UseCurrent));
            OnPropertyChanged(nameof(TimeValue));
            OnPropertyChanged(nameof(DateValue));
        }

        public void ApplyDateTimeDataToEntity()
        {
            var originalScheme = _editorSurface.LabelDesign.GetDataScheme(Entity.DataSchemeId);
            EntityBase appliedEntity = Entity;
            IDataBoundEntity dataBoundEntity = Entity;

            // The design is rebuilt only when the entity is not yet bound to a date/time scheme or
            // when DidDataChange finds a difference. Otherwise only the final IsAppDefaultText
            // cleanup runs.
            var isUnchanged = dataBoundEntity.IsDataBound
                && _editorSurface.LabelDesign.GetDataScheme(dataBoundEntity.DataSchemeId).TypeId.Equals(BoundDataTypeGuids.DateTimeData)
                && !DidDataChange(originalScheme, _dataScheme);

            if (!isUnchanged)
            {
                var isObjectCopied = Entity.IsEntityObjectCopiedToAllOrX();
                // Every design edit below is grouped into one change block, and the undo items are
                // pushed inside it.
                using (_editorSurface.DeclareChangeBlock())
                {
                    if (isObjectCopied)
                    {
                        // Copies of the entity on other labels are deleted before the scheme is
                        // reapplied. They are recreated from the newly bound entity further down.
                        var removedCopies = ObjectCopiesHelper.DeleteRelatedCopiedEntities(LabelDesignFile.Instance.UdfDesign, new[] { Entity });
                        _editorSurface.PushUndoItem(new CreateAndDeleteEntitiesHistoryItem(removedCopies.DeletedEntities, removedCopies.CreatedEntities, removedCopies.WasWireMarked, null));
                    }

                    // The affected label numbers are captured before the original scheme is
                    // removed and the new one applied.
                    var affectedLabelNumbers = _dataScheme.BuildListOfAffectedLabelNumbers(_editorSurface.PartInfo.ColumnsPerSheet);
                    _dataScheme.Columns.First().ClearColumnFormats();
                    // The entity becomes the layout prototype, so generated content takes on its
                    // appearance.
                    _dataScheme.LayoutManager.SetDefaultEntityProtoType(Entity);
                    _dataScheme.RefreshData();
                    if (originalScheme != null)
                    {
                        _editorSurface.LabelDesign.RemoveDataScheme(originalScheme.SchemeId);
                    }

                    var deletedEntities = _dataScheme.ApplyDataSchemeToDesign(_editorSurface.LabelDesign, affectedLabelNumbers).ToList();

                    if (Entity != null && !Entity.HasFixedDataSetKey())
                    {
                        // The clone keeps the original SchemeId, so this branch handles re-editing
                        // an existing binding. The old entity and its mirror-linked entities are
                        // removed and recorded for undo, unless applying the scheme has already
                        // deleted the entity.
                        if (originalScheme?.SchemeId == _dataScheme.SchemeId)
                        {
                            if (!deletedEntities.Select(de => de.LabelEntity).Contains(Entity))
                            {
                                deletedEntities.Add(Entity.CreateDeletedEntity(null, null, null));
                                Entity.ParentRegion.RemoveLabelEntity(Entity);
                                foreach (EntityWithDynamicProperties mirrorEntity in Entity.ParentRegion.GetAllMirrorLinkedEntities(Entity))
                                {
                                    deletedEntities.Add(mirrorEntity.CreateDeletedEntity(null, null, null));
                                    Entity.ParentRegion.RemoveLabelEntity(mirrorEntity);
                                }
                            }
                        }
                        else
                        {
                            // For a new binding, the prototype and its related entities are
                            // removed. If the entity then appears more than once among the
                            // deletions, one record is dropped: the first one on a label other
                            // than the first affected one, or failing that the last.
                            deletedEntities.AddRange(SerializedDataUtilities.RemovePrototypeAndRelatedEntities(Entity));
                            if (deletedEntities.Count(de => de.LabelEntity == Entity) > 1)
                            {
                                var duplicate = deletedEntities.FirstOrDefault(de => de.LabelEntity == Entity && de.LabelNumber != affectedLabelNumbers.First());
                                deletedEntities.Remove(duplicate ?? deletedEntities.Last(de => de.LabelEntity == Entity));
                            }
                        }
                    }

                    // The entity that now carries the binding is the first non-container entity on
                    // the first side bound to the new scheme. First throws if applying the scheme
                    // produced none.
                    appliedEntity = (EntityBase)_editorSurface.LabelDesign.FirstSide.LabelEntities.GetNonContainerEntities()
                        .OfType<IDataBoundEntity>()
                        .First(boundEntity => boundEntity.DataSchemeId == _dataScheme.SchemeId);

                    CreatedAndDeletedEntityModel copiedEntities = null;
                    if (isObjectCopied)
                    {
                        copiedEntities = appliedEntity.TurnOnObjectCopyToAllLabels(_editorSurface);
                    }

                    _editorSurface.CurrentSelectedLabel.DeselectAllShapes();
                    _editorSurface.UpdateDataBoundRichTextEntitiesBasedOnAutofitProperties(_dataScheme.SchemeId);
                    _editorSurface.ResizeContinuousFitToContentLabelContents(null);
                    _editorSurface.CurrentSelectedLabel.RefreshLabelShapes();
                    // Undo items are pushed in this order: entity deletions, then the data source
                    // swap together with the original scheme, then the recreated copies.
                    _editorSurface.PushUndoItem(new DeleteSelectionHistoryItem(deletedEntities));
                    _editorSurface.PushUndoItem(new AddDbDataSourceHistoryItem(_editorSurface.LabelDesign, _dataScheme, originalScheme)
                    {
                        DeleteEmptyContentsOnRedo = false
                    });

                    if (copiedEntities != null)
                    {
                        var copyHistoryItem = new CreateAndDeleteEntitiesHistoryItem(copiedEntities.DeletedEntities, copiedEntities.CreatedEntities, copiedEntities.WasWireMarked, null);
                        _editorSurface.PushUndoItem(copyHistoryItem);
                    }
                }

                WeakReferenceMessenger.Default.Send(new SequenceCsvDateTimeAppliedMessage(appliedEntity));
                // -1 is passed here, whereas the other EditorDesignChangedMessage sends in this
                // view pass the current label number.
                WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
            }

            // This runs whether or not anything changed. It strips the IsAppDefaultText marker
            // from every entity in the active region bound to this scheme.
            foreach (var boundEntity in _editorSurface.ActiveRegion.GetDataAllBoundEntites(_dataScheme.SchemeId).Cast<EntityWithDynamicProperties>())
            {
                boundEntity.RemoveStringProperty("IsAppDefaultText");
            }
        }

        /// <summary>
        /// Returns a new collection on every call. Built-in options are rendered for the current
        /// time when UseCurrent is on, otherwise for the stored value, and the custom expressions
        /// follow in the order they were added.
        /// </summary>
        private ObservableCollection<DateTimeExpression> RefreshFormatPickerCollection()
        {
            var dateTime = _dateTimeDataAdapter.DateTimeValue;
            if (UseCurrent)
            {
                dateTime = DateTime.Now;
            }

            var expressions = DateTimeUtilities.GetDateFormatOptions(dateTime).ToList();
            expressions.AddRange(_customDateTimeExpressions);

            var collection = new ObservableCollection<DateTimeExpression>();
            foreach (var expression in expressions)
            {
                collection.Add(expression);
            }

            return collection;
        }

        /// <summary>
        /// Returns true at the first difference found. The checks cover a missing original, the
        /// refresh flags, the adapter's custom-value and custom-format flags, the expression
        /// commands, and finally the stored date.
        /// </summary>
        private static bool DidDataChange(UdfDataScheme originalScheme, UdfDataScheme newScheme)
        {
            if (originalScheme == null)
            {
                return true;
            }

            if (originalScheme.RefreshDataWhenOpened != newScheme.RefreshDataWhenOpened ||
                originalScheme.RefreshDataBeforePrinted != newScheme.RefreshDataBeforePrinted)
            {
                return true;
            }

            var originalAdapter = (DateTimeDataAdapter)originalScheme.DataAdapter;
            var newAdapter = (DateTimeDataAdapter)newScheme.DataAdapter;

            if (originalAdapter.UseCustomDateTimeValue != newAdapter.UseCustomDateTimeValue ||
                originalAdapter.UseCustomFormat != newAdapter.UseCustomFormat)
            {
                return true;
            }

            if (!originalAdapter.Expression.CommandsEqual(newAdapter.Expression))
            {
                return true;
            }

            // The stored date counts only when a custom value is in use. When both schemes use the
            // current time, differing stored values still count as unchanged.
            if (newAdapter.UseCustomDateTimeValue && originalAdapter.DateTimeValue != newAdapter.DateTimeValue)
            {
                return true;
            }

            return false;
        }

        private UdfDataScheme CreateNewDateTimeDataScheme()
        {
            // New schemes start at the current time. They use a single CommandToken in the app's
            // default format string, which is the shape the constructor recognises when reading
            // the date back.
            var adapter = (DateTimeDataAdapter)DataBindingFactory.GetAdapter(DataBindingConstants.DateTimeDataAdapterTypeId);
            adapter.DateTimeValue = DateTime.Now;

            var expression = new DateTimeExpression();
            expression.Tokens.Add(new CommandToken(AppSettings.DateTimeFormatString, true, adapter.DateTimeValue, 0));
            adapter.Expression = expression;

            // The scheme is placed once, starting at the currently selected label with a step of
            // one. Its refresh flags come from the app defaults that the RefreshOnOpen and
            // RefreshOnPrint setters save.
            var dataScheme = new UdfDataScheme(BoundDataTypeGuids.DateTimeData, (int[])null)
            {
                DataAdapter = adapter,
                DataPlacement = new DataPlacementInfo
                {
                    LabelStep = 1,
                    NumberOfCopies = 1,
                    StartLabelNumber = _editorSurface.CurrentSelectedLabelNumber
                },
                LayoutManager = new MobileDataLayoutManager(),
                RefreshDataBeforePrinted = AppSettings.RefreshDateTimeOnPrint,
                RefreshDataWhenOpened = AppSettings.RefreshDateTimeOnOpen
            };

            dataScheme.TableToUse = dataScheme.DataAdapter.GetTablesInformation(dataScheme).FirstOrDefault();
            // The column format and data refresh are set up only when the adapter reports a table
            // that has at least one column. Otherwise the scheme is returned without a column.
            if (dataScheme.TableToUse != null && dataScheme.TableToUse.Columns.Any())
            {
                var column = dataScheme.TableToUse.Columns.First();
                column.AddColumnFormat(new ColumnFormat
                {
                    EntityTypeId = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"),
                    EntityBounds = new System.Drawing.RectangleF(new System.Drawing.PointF(), new System.Drawing.SizeF()),
                    SideIndex = 0
                });
                dataScheme.AddUdfDataColumnInfo(column);
                dataScheme.RefreshData();
            }

            return dataScheme;
        }
    }
}
