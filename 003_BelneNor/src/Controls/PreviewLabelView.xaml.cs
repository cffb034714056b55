/*
 * Acts as a self-bound preview tile for one label. Its commands raise the delete, print and edit
 * handler fields, and a tap broadcasts a selection message through WeakReferenceMessenger.
 * Changing the selection re-announces the computed text colour. Setting the label number also sets
 * AutomationId. Drawing is handed to PreviewLabelInstance through ShowLabelPreview and Refresh.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Devices;
using PE.LabelEditor.Mobile;
using System;
using System.Windows.Input;
using BelneNor.Messages;
using BelneNor.Services;
namespace BelneNor.Controls;

public partial class PreviewLabelView
{
    /// <summary>
    /// These are public delegate fields rather than events, so assigning one replaces any earlier
    /// handler; the commands pass this tile as the sender.
    /// </summary>
    public EventHandler? DeleteLabelEvent;
    public EventHandler? PrintLabelEvent;
    public EventHandler? EditLabelEvent;
    private int _labelNumber;
    private bool _isSelected;
    private bool _showError;
    private bool _canPrint;
    private bool _isDeleteLabelAllowed;
    private ICommand? _tappedCommand;
    private ICommand? _deleteCommand;
    private ICommand? _printCommand;
    private Command? _editCommand;
    /// <summary>
    /// Each command is created on first read and cached, so repeated bindings get the same
    /// instance.
    /// </summary>
    public ICommand TappedCommand => _tappedCommand ??= new Command(SelectLabel);

    public ICommand DeleteCommand =>
        _deleteCommand ??= new Command(() => DeleteLabelEvent?.Invoke(this, EventArgs.Empty));

    public ICommand PrintCommand =>
        _printCommand ??= new Command(() => PrintLabelEvent?.Invoke(this, EventArgs.Empty));

    public ICommand EditCommand => _editCommand ??= new Command(() => EditLabelEvent?.Invoke(this, EventArgs.Empty));

    public int LabelNumber

    {
        get => _labelNumber;
        set
        {
            if (_labelNumber == value)
                return;
            _labelNumber = value;
            OnPropertyChanged();
            // Runs only when the number actually changes; for example, 3 yields "LabelPreview3".
            AutomationId = "LabelPreview" + _labelNumber;
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value)
                return;
            _isSelected = value;
            OnPropertyChanged();
            // TextColor has no backing field, so its change must be raised here or bound text
            // would keep the old colour.
            OnPropertyChanged(nameof(TextColor));
        }
    }

    public bool CanPrint
    {
        // The setter stores the raw flag, so in ELM Lite mode setting true still reads as false.
        get => _canPrint && !Common.IsELMLite; // set as false for elm lite
        set
        {
            if (_canPrint == value)
                return;
            _canPrint = value;
            OnPropertyChanged();
        }
    }

    public bool IsELMLitePhone => Common.IsELMLite && DeviceInfo.Idiom == DeviceIdiom.Phone;

    public bool ShowError
    {
        get => _showError;
        set
        {
            if (_showError == value)
                return;
            _showError = value;
            OnPropertyChanged();
        }
    }

    public Color TextColor
    {
        get
        {
            if (!IsSelected)
            {
                return (Color)Application.Current.Resources["BlackTextColor"];
            }
            else
            {
                return (Color)Application.Current.Resources["AppBackgroundColor"];
            }
        }
    }

    public bool IsDeleteLabelAllowed
    {
        get => _isDeleteLabelAllowed;
        set
        {
            if (_isDeleteLabelAllowed == value)
                return;
            _isDeleteLabelAllowed = value;
            OnPropertyChanged();
        }
    }

    public PreviewLabelView()
    {
        InitializeComponent();
        IsClippedToBounds = true;
        // Binding to itself lets the XAML bind directly to these properties.
        BindingContext = this;
    }

    public void SelectLabel()
    {
            // IsSelected is not changed here; message receivers decide the selection.
            WeakReferenceMessenger.Default.Send(new LabelPreviewSelectedMessage(this));
    }

    /// <summary>
    /// Reads LabelNumber at call time, so set it before calling.
    /// </summary>
    public void ShowLabelPreview(IEditorSurface editorSurfaceProperties) => PreviewLabelInstance.CreateLabel(0, LabelNumber, editorSurfaceProperties);

    public void Refresh() => PreviewLabelInstance.Refresh();

    public void CanPrintStatusChanged(bool canPrint)
    {
        // Goes through the setter, so no notification is raised when the value is unchanged.
        CanPrint = canPrint;
    }
}
