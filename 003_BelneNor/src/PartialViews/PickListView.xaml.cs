using BelneNor.BaseClasses;
using BelneNor.Pages;
using CymeNia.UDF;
using System.Collections.ObjectModel;
using System.ComponentModel;
using PE.LabelProperties;
using PE.LabelProperties.PropertyHolders;


namespace BelneNor.PartialViews;

public partial class PickListView : PropertyViewBase
{
    public class PickListItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Notify only on a real change so unchanged rows are not redrawn.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(IsChecked)));
                }
            }
        }

        public string ItemString { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public List<PickListItem> ListItemsSource { get; private set; }
    public EventHandler PickListItemSelectedEvent;
    public string SelectedItemText;
    public string PickListHintText => TemplateObjectHelper.GetTemplatePrompt(Entity);


    /// <summary>
    /// Creates instance of PickListView
    /// </summary>
    /// <param name="entity">RichTextEntity created for uniqueVariablesProperty</param>
    /// <param name="selectionProperties">Collection bound to the variable data entry</param>
    public PickListView(RichTextEntity entity,
        SelectionProperties selectionProperties) : base(entity, selectionProperties)
    {
        InitializeComponent();
        PopulatePickList();
        // ListItemsSource raises no change notification, so it is filled before binding for the
        // list to pick it up.
        BindingContext = this;
    }

    public void ScrollSelectedItemIntoView()
    {
        var selectedItem = ListItemsSource.FirstOrDefault(i => i.IsChecked);
        if (selectedItem != null)
        {
            ItemsList.ScrollTo(selectedItem, ScrollToPosition.MakeVisible, true);
        }
    }

    private void PopulatePickList()
    {
        ListItemsSource = new List<PickListItem>();
        var pickList = TemplateObjectHelper.GetPickList(Entity);

        foreach (var pickListItem in pickList)
        {
            foreach (var item in pickListItem.Value)
            {
                // Values from all pick-list entries are flattened in order. Every value equal to
                // the current text is ticked, so duplicates can give several ticks.
                ListItemsSource.Add(new PickListItem()
                {
                    IsChecked = item == ((RichTextEntity)Entity).Value.Text,
                    ItemString = item
                });
            }
        }

        ScrollSelectedItemIntoView();
    }

    private void ItemsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // Clearing SelectedItem at the end of this handler raises ItemSelected again with null, so
        // this return stops that second pass from unticking everything.
        if (e.SelectedItem == null)
        {
            return;
        }

        // Untick everything first so at most one item shows the tick after a choice.
        foreach (var item in ListItemsSource)
        {
            item.IsChecked = false;
        }

        var pli = e.SelectedItem as PickListItem;

        if (pli != null)
        {
            pli.IsChecked = true;

            if (Entity is RichTextEntity)
            {
                // only single instance of ui property needed to publish variable value change
                if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                {
                    // TryEnter does not wait, so if another UI property holds the lock, the tick
                    // still moves but the value is not written or applied.
                    try
                    {
                        SelectedItemText = pli.ItemString;

                        SelectionPropertiesInstance.RichTextProperties.Value = pli.ItemString;
                        SelectionPropertiesInstance.RichTextProperties.IsUnique = true;

                        SelectionPropertiesInstance.ApplyChanges(false);
                    }
                    finally
                    {
                        Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                    }
                }
            }
        }

        ((ListView)sender).SelectedItem = null;
        // Listeners are notified on every non-null selection, even when the lock was busy and no
        // value was written.
        PickListItemSelectedEvent?.Invoke(this, null);
    }
}
