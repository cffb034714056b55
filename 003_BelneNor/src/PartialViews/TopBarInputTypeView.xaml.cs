/*
 * Lets the top bar switch a label's input type between text, sequence, spreadsheet, date-time and
 * scanner entry. Each command calls SetTextInputType, which sets one TopBarIs flag and raises
 * change notifications for the flags and the Show icon properties. It then optionally passes the
 * type and a slide-view height to the command supplied by the owner. The Show properties are
 * recomputed on each read from the editor's current selection and the shared LabelDesignFile
 * instance, so their bindings refresh only when a notification is raised.
 */
using BelneNor.Converters;
using BelneNor.Models;
using PE.LabelEditor;
using PE.LabelEditor.Mobile;
using CymeNia.UDF;
using System.Windows.Input;

namespace BelneNor.PartialViews;

public partial class TopBarInputTypeView : ContentView
{
    /// <summary>
    /// Editor supplied by the constructor; the date-time and scanner icon getters return false
    /// while it is null.
    /// </summary>
    private EditorSurface _editorSurfaceInstance;
    private ICommand _textInputCommand;
    private ICommand _sequenceInputCommand;
    private ICommand _csvInputCommand;
    private ICommand _dateTimeInputCommand;
    private ICommand _scannerInputCommand;

    /// <summary>
    /// When true, the date-time, sequence and spreadsheet icons are hidden; setting it raises no
    /// notification, so bound icons catch up at the next SetTextInputType call.
    /// </summary>
    public bool IsPromptAtPrint
    {
        get;
        set;
    } = false;

    /// <summary>
    /// These five flags raise no notification themselves; after any SetTextInputType call exactly
    /// one of them is true, and before the first call all are false.
    /// </summary>
    public bool TopBarIsTextData
    {
        get;
        set;
    }

    public bool TopBarIsSequenceData
    {
        get;
        set;
    }

    public bool TopBarIsCsvData
    {
        get;
        set;
    }

    public bool TopBarIsDateTimeData
    {
        get;
        set;
    }

    public bool TopBarIsScannerData
    {
        get;
        set;
    }

    public bool ShowDateTimeIcon
    {
        get
        {
            bool showDateTimeMenuItem = false;
            if (_editorSurfaceInstance != null
                && !LabelDesignFile.Instance.HasDataValidationObjects
                && !IsPromptAtPrint)
            {
                // Only the first selected entity in the active region is considered, whatever else
                // is selected.
                var editableEntityBase = _editorSurfaceInstance.SelectionManager.GetSelectedEntities(_editorSurfaceInstance.ActiveRegion).FirstOrDefault();
                if (editableEntityBase != null)
                {
                    var textEntity = editableEntityBase as RichTextEntity;
                    // For example, a rich-text entity with no fixed data set key and no TopBounds
                    // double property shows the icon, while a barcode fails the cast and hides it.
                    if (textEntity != null
                        && !textEntity.HasFixedDataSetKey()
                        && !textEntity.ContainsDoublePropertyKey("TopBounds"))
                    {
                        showDateTimeMenuItem = true;
                    }
                }
            }
            return showDateTimeMenuItem;
        }
    }

    public bool ShowSequenceIcon
    {
        get
        {
            // Ignores the selection, so this can be true even with nothing selected or no editor.
            return !LabelDesignFile.Instance.HasDataValidationObjects && !IsPromptAtPrint;
        }
    }

    public bool ShowCsvIcon
    {
        get
        {
            return !LabelDesignFile.Instance.HasDataValidationObjects && !IsPromptAtPrint;
        }
    }

    public bool ShowScannerIcon
    {
        get
        {
            bool showScannerMenuItem = false;
            if (_editorSurfaceInstance != null)
            {
                var editableEntityBase = _editorSurfaceInstance.SelectionManager.GetSelectedEntities(_editorSurfaceInstance.ActiveRegion).FirstOrDefault();
                if (editableEntityBase != null)
                {
                    // Unlike the date-time icon, this does not check data validation objects or
                    // prompt-at-print.
                    if (editableEntityBase is RichTextEntity || editableEntityBase is BarcodeEntity)
                    {
                        if (!editableEntityBase.HasFixedDataSetKey())
                        {
                            var textEntity = editableEntityBase as RichTextEntity;
                            // A barcode passes once it lacks a fixed data set key; rich text must
                            // also lack the TopBounds double property key.
                            showScannerMenuItem = textEntity != null ? !textEntity.ContainsDoublePropertyKey("TopBounds") : true;
                        }
                    }
                }
            }
            return showScannerMenuItem;
        }
    }

	/// <summary>
	/// Each command is created on first read and cached in its backing field, so repeated binding
	/// reads get the same instance.
	/// </summary>
	public ICommand TextInputCommand => _textInputCommand ??= new Command(() => SetTextInputType(InputDataType.Text));

    public ICommand DateTimeInputCommand => _dateTimeInputCommand ??= new Command(() => SetTextInputType(InputDataType.DateTime));

	public ICommand SequenceInputCommand => _sequenceInputCommand ??= new Command(() => SetTextInputType(InputDataType.Sequence));

	public ICommand CsvInputCommand => _csvInputCommand ??= new Command(() => SetTextInputType(InputDataType.Spreadsheet));

	public ICommand ScannerInputCommand => _scannerInputCommand ??= new Command(() => SetTextInputType(InputDataType.Scanner));

	public ICommand ShowBottomSlideViewCommand { get; }

	public TopBarInputTypeView(ICommand showBottomSlideViewCommand, 
        EditorSurface editorSurfaceInstance)
	{
        // Both values are stored before InitializeComponent and BindingContext so the XAML
        // bindings see them when they first resolve.
        _editorSurfaceInstance = editorSurfaceInstance;
        ShowBottomSlideViewCommand = showBottomSlideViewCommand;
        InitializeComponent();
        BindingContext = this;
	}

	public void SetTextInputType(InputDataType inputDataType, bool showSlideView = true)
    {
		double height;
        // Text also serves as the fallback for any unlisted value.
        switch (inputDataType)
        {
			case InputDataType.Spreadsheet:
			TopBarIsTextData = false;
			TopBarIsSequenceData = false;
			TopBarIsCsvData = true;
            TopBarIsDateTimeData = false;
			TopBarIsScannerData = false;
			// Every branch asks for the height with the same object-properties key, so the height
			// sent on does not vary with the chosen type.
			height = PropertyViewFactory.GetSlideViewHeightForObjectProperties(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
            break;

            case InputDataType.Sequence:
            TopBarIsTextData = false;
			TopBarIsSequenceData = true;
            TopBarIsCsvData = false;
            TopBarIsDateTimeData = false;
			TopBarIsScannerData = false;
			height = PropertyViewFactory.GetSlideViewHeightForObjectProperties(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
            break;

			case InputDataType.DateTime:
			TopBarIsTextData = false;
			TopBarIsSequenceData = false;
			TopBarIsCsvData = false;
            TopBarIsDateTimeData = true;
			height = PropertyViewFactory.GetSlideViewHeightForObjectProperties(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
			TopBarIsScannerData = false;
			break;
			
			case InputDataType.Scanner:
                TopBarIsTextData = false;
                TopBarIsSequenceData = false;
                TopBarIsCsvData = false;
                TopBarIsDateTimeData = false;
                TopBarIsScannerData = true;
                height = PropertyViewFactory.GetSlideViewHeightForObjectProperties(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
                break;

            case InputDataType.Text:
            default:
            TopBarIsTextData = true;
			TopBarIsSequenceData = false;
			TopBarIsCsvData = false;
            TopBarIsDateTimeData = false;
			TopBarIsScannerData = false;
			height = PropertyViewFactory.GetSlideViewHeightForObjectProperties(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
            break;
        }
		// Notifications come after all assignments, so listeners never see two flags true; the
		// computed Show properties are included because nothing else makes bindings re-read them.
		OnPropertyChanged(nameof(TopBarIsTextData));
		OnPropertyChanged(nameof(TopBarIsSequenceData));
		OnPropertyChanged(nameof(TopBarIsCsvData));
        OnPropertyChanged(nameof(TopBarIsDateTimeData));
		OnPropertyChanged(nameof(TopBarIsScannerData));
		OnPropertyChanged(nameof(ShowDateTimeIcon));
		OnPropertyChanged(nameof(ShowSequenceIcon));
		OnPropertyChanged(nameof(ShowCsvIcon));
		OnPropertyChanged(nameof(ShowScannerIcon));
        // Passing false updates flags and icons without opening the slide view; the receiver gets
        // type and height as a KeyValuePair, and a null command is skipped.
        if (showSlideView)
        {
            var param = new KeyValuePair<InputDataType, double>(inputDataType, height);
            ShowBottomSlideViewCommand?.Execute(param);
        }
    }
}
