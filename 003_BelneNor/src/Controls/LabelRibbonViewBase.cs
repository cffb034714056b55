/*
 * Supplies the shared behaviour of a label ribbon view, whose subclasses provide the scroll view
 * and a PageSelectControl. Label selection, preview refresh, message subscriptions and the delete
 * permission are all passed on to that control. The add button's tap command forwards to an
 * externally assigned AddLabelCommand and passes the ribbon itself as the parameter. PagesControl
 * is used directly, so it has to be set before these members run.
 */
using System.Windows.Input;
using PE.LabelEditor.Mobile;

namespace BelneNor.Controls;



public abstract class LabelRibbonViewBase : ContentView
{
    private ICommand _addLabelTappedCommand;
    public static readonly BindableProperty ShowAddButtonProperty = BindableProperty.Create(
        nameof(ShowAddButton), typeof(bool), typeof(LabelRibbonViewBase), true);

    public bool ShowAddButton
    {
        get => (bool)GetValue(ShowAddButtonProperty);
        set => SetValue(ShowAddButtonProperty, value);
    }

    public abstract ScrollView ScrlMain { get; set; }

    /// <summary>
    /// Created on first access and cached, so every binding gets the same command instance.
    /// </summary>
    public ICommand AddLabelTappedCommand => _addLabelTappedCommand ?? (_addLabelTappedCommand = new Command(OnAddLabel));

    public ICommand AddLabelCommand { get; set; }

    private void OnAddLabel(object obj)
    {
        // Nothing happens when no AddLabelCommand is assigned or when it refuses to execute for
        // this ribbon.
        if (AddLabelCommand != null && AddLabelCommand.CanExecute(this))
        {
            AddLabelCommand.Execute(this);
        }
    }
    protected abstract void ScrlMain_Scrolled(object sender, ScrolledEventArgs e);

    public abstract PageSelectControl PagesControl { get; set; }

    public void SelectNextLabel()
    {
        // The number stops at the label count: with 3 labels, 2 becomes 3 and 3 stays 3.
        if (PagesControl.CurrentSelectedLabelNumber < PagesControl.EditorSurfaceProperties.ActiveRegion.LabelContents.Count)
        {
            PagesControl.CurrentSelectedLabelNumber++;
        }
    }
    public void SelectLabel(int labelNumber)
    {
        // Only numbers above the label count are rejected, so zero or negative values still reach
        // SelectLabel.
        if (labelNumber <= PagesControl.EditorSurfaceProperties.ActiveRegion.LabelContents.Count)
        {
            PagesControl.SelectLabel(labelNumber);
        }
    }

    public void RefreshPreviews()
    {
        PagesControl.UpdateAllLabelPreviews();
    }

    public void HandleMessageSubscriptions(bool subscribe)
    {
        PagesControl.HandleMessageSubscriptions(subscribe);
    }

    /// <summary>
    /// The callback copies each change into PagesControl.IsDeleteLabelAllowed, but the default true
    /// is never copied because the callback fires only on a change.
    /// </summary>
    public static readonly BindableProperty CanDeleteLabelsProperty = BindableProperty.Create(
        nameof(CanDeleteLabels), typeof(bool), typeof(LabelRibbonViewBase), true,
        propertyChanged: CanDeleteLabelsPropertyChanged);


    public bool CanDeleteLabels
    {
        get => (bool)GetValue(CanDeleteLabelsProperty);
        set => SetValue(CanDeleteLabelsProperty, value);
    }


    // ReSharper disable once UnusedParameter.Local
    private static void CanDeleteLabelsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // ReSharper disable once PossibleInvalidCastException
        ((LabelRibbonViewBase)bindable).PagesControl.IsDeleteLabelAllowed = (bool)newValue;
    }

    public abstract void Initialize(EditorSurface editorSurfaceProperties);
    public abstract void Refresh();
    public abstract void Refresh(int labelNumber);


    public abstract Task ScrollToChildLocation(int labelNumber, bool animateScroll = true);
}
