/*
 * Text entry with a title that reports typed text and the return-key press through events, and
 * binds its XAML to itself.
 */
using System.Windows.Input;

namespace BelneNor.PartialViews;

public partial class PipemarkerTextInputView : ContentView
{
    private ICommand? _returnTypedCommand;

    private string _entryTitle;
    private string _entryText;
    
    public ICommand ReturnTypedCommand => _returnTypedCommand ??= new Command(() =>
    {
        DoneEnteringTextEvent?.Invoke(this, EventArgs.Empty);
    });
    
    public PipemarkerTextInputView()
    {
        InitializeComponent();
        BindingContext = this;
    }
    
    public String EntryTitle
    {
        get => _entryTitle;
        set
        {
            if (_entryTitle == value)
                return;
            _entryTitle = value;
            OnPropertyChanged();
        }
    }
    public String EntryText
    {
        get => _entryText;
        set
        {
            if (_entryText == value)
                return;
            _entryText = value;
            OnPropertyChanged();
            // Raised only after a real change, and after the property notification, carrying the
            // new text.
            TextChangedEvent?.Invoke(this, _entryText);
        }
    }

    public event EventHandler<string>? TextChangedEvent;
    public event EventHandler? DoneEnteringTextEvent;
    
    public void SetFocusToInput()
    {
        EntryControl.Focus();
        EntryControl.CursorPosition=0;
        // Cursor at 0 with a selection as long as the text highlights all existing text, so typing
        // replaces it; null text gives an empty selection.
        EntryControl.SelectionLength= EntryControl.Text?.Length ?? 0;
    }
}
