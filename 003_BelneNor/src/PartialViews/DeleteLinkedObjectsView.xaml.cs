/*
 * Shows a choice between deleting one linked object or the whole set, and reports the decision
 * through events. Two tap commands flip a pair of mutually exclusive flags, with the entire set
 * selected by default. The delete button raises the event that matches the flag, and cancel raises
 * its own event.
 */
using CymeNia.Logging;
using System;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using CymeNia.Logging;

namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DeleteLinkedObjectsView : ContentView
{
    private bool _entireSet;
   public bool EntireSet
    {
        get => _entireSet;
        set
        {
            // Returning early on an equal value stops PropertyChanged from firing when nothing
            // changed.
            if (value == _entireSet)
                return;
            _entireSet = value;
            OnPropertyChanged();
        }
    }

    private bool _thisObject;
    public bool ThisObject
    {
        get => _thisObject;
        set
        {
            if (value == _thisObject)
                return;
            _thisObject = value;
            OnPropertyChanged();
        }
    }

    public event EventHandler DeleteSingleObjectEvent;
    public event EventHandler DeleteEntireSetEvent;
    public event EventHandler CancelDeleteObjectEvent;

    ICommand _onThisObjectTapped;
    /// <summary>
    /// The command is created on first read and then reused.
    /// </summary>
    public ICommand OnThisObjectTapped => _onThisObjectTapped ?? (_onThisObjectTapped = new Command(OnChooseThisObject));

    ICommand _onEntireSetTapped;
    public ICommand OnEntireSetTapped => _onEntireSetTapped ?? (_onEntireSetTapped = new Command(OnChooseEntireSet));
    
    public DeleteLinkedObjectsView()
    {
        InitializeComponent();
        EntireSet = true;
        ThisObject = false;
        // The view is its own binding context, so bindings resolve against these properties and
        // commands.
        BindingContext = this;
    }

    void OnChooseEntireSet(object obj)
    {
        EntireSet = true;
        ThisObject = false;
    }
    void OnChooseThisObject(object obj)
    {
        EntireSet = false;
        ThisObject = true;
    }
    
    private void OnDeleteButton_OnClicked(object sender, EventArgs e)
    {
        try
        {
            // Only EntireSet is checked, so any false value leads to the single-object event.
            if (EntireSet)
            {
                DeleteEntireSetEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                DeleteSingleObjectEvent?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (Exception ex)
        {
            // Exceptions thrown by subscribers are logged here rather than escaping the click
            // handler.
            ProxyLogger.Instance.Error(GetType(), ex, "Error deleting linked objects");
        }
    }

    private void OnCancelButton_OnClicked(object sender, EventArgs e)
    {
        CancelDeleteObjectEvent?.Invoke(this, EventArgs.Empty);
    }
    
}
