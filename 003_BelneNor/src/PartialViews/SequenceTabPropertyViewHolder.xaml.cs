using static BelneNor.Common;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.ViewModels;
using PE.LabelProperties;
using CymeNia.Logging;
using CymeNia.UDF;

namespace BelneNor.PartialViews;

/// <summary>
/// UI to display the sequence tabs for up to two sequences with the add/remove button below
/// </summary>
public partial class SequenceTabbedPropertyViewHolder
{
    private readonly SequenceData _sequenceData;
    private bool _showAddRemoveButton;
    
    private readonly SequenceTabPropertyView _firstSequenceTabPropView;
    private SequenceTabPropertyView _secondSequenceTabPropView;
    
    private ICommand _addRemoveButtonTappedCommand;

    #region Public Properties
    public string AddRemoveButtonText => _sequenceData.NumberOfSequenceElements == 1
        ? "SequenceTabPropertyView_AddSecondSequence".Localize()
        : "Remove".Localize();

    public bool ShowAddRemoveButton
    {
        get => _showAddRemoveButton;
        set
        {
            if (_showAddRemoveButton == value) return;
            _showAddRemoveButton = value;
            OnPropertyChanged();
        }
    }

    public ICommand AddRemoveButtonTappedCommand => _addRemoveButtonTappedCommand ??= new AsyncCommand(OnAddRemoveButtonTapped,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to add/remove a sequence."));
    #endregion

    #region Public Methods

    public SequenceTabbedPropertyViewHolder(EntityBase entity, SelectionProperties selectionProperties) : base(
        entity, selectionProperties)
    {
        InitializeComponent();

        var tabbedView = new TabbedPropertyView(entity, selectionProperties)
        {
            TabSelectedCommand = new Command<TabItemSelectedArgs>(OnSequenceTabSelected)
        };

        IDictionary<string, View> tabContents = new Dictionary<string, View>();
        _sequenceData = new(entity);
        // Priority changes on either sequence are mirrored onto the other tab's view, so the two
        // advance orders stay in step.
        _sequenceData.FirstSequence.PriorityChangedEvent += (_, priority) =>
        {
            OnPriorityChanged(true, priority);
        };
        _firstSequenceTabPropView = new(_sequenceData.FirstSequence);
        tabContents.Add("TextPropertyView_SequenceTab".Localize(), _firstSequenceTabPropView);
        tabbedView.LoadTabs(tabContents);
        
        if (_sequenceData.SecondSequence != null)
        {
            // Restoring an existing second sequence does not select its tab; only a user-initiated
            // add does.
            AddSecondSequenceTab(tabbedView, false);
            _sequenceData.SecondSequence.PriorityChangedEvent += (_, priority) =>
            {
                OnPriorityChanged(false, priority);
            };
            // Both sequences exist on open, and tab 1 is selected at first, so the button starts
            // hidden.
            ShowAddRemoveButton = false;
            _secondSequenceTabPropView.DoShowPriority = true;
            _firstSequenceTabPropView.DoShowPriority = true;
        }
        
        GridLayout.Children.Add(tabbedView);
        Grid.SetRow(tabbedView, 0);

        BindingContext = this;
    }

    public override void Cleanup(bool cleanViewModel = false)
    {
        _sequenceData.Cleanup();
        base.Cleanup(cleanViewModel);
    }
    #endregion

    #region Private Event Handling

    private void OnSequenceTabSelected(TabItemSelectedArgs tabItemSelectedArgs)
    {
        // Button text depends on the sequence count, which can change between tab selections, so
        // it is re-raised here.
        OnPropertyChanged(nameof(AddRemoveButtonText));
        _firstSequenceTabPropView.RefreshSequenceTab();
        // The add/remove button is hidden only while two sequences exist and tab 1 is selected, so
        // removal is offered from the second tab and adding from the single tab.
        ShowAddRemoveButton = _sequenceData.SecondSequence == null ||
            !tabItemSelectedArgs.TabName.Equals(string.Format("SequenceTabPropertyView_TabName".Localize(), 1));        
    }

    private async Task OnAddRemoveButtonTapped()
    {
        await CustomNavigation.ShowLoadingSpinner().ConfigureAwait(true);
        try
        {
            // The constructor adds exactly one TabbedPropertyView to the grid, so First() finds
            // it.
            var tabbedView = GridLayout.Children.OfType<TabbedPropertyView>().First();

            if (_sequenceData.NumberOfSequenceElements == 1) // Add second sequence
            {
                _sequenceData.AddSecondSequence();
                // The handler is subscribed after AddSecondSequence so it attaches to the newly
                // created second sequence.
                _sequenceData.SecondSequence.PriorityChangedEvent += (_, priority) =>
                {
                    OnPriorityChanged(false, priority);
                };
                AddSecondSequenceTab(tabbedView, true);
                _secondSequenceTabPropView.DoShowPriority = true;
                _firstSequenceTabPropView.DoShowPriority = true;
                // A new second sequence starts with element 1 advancing first.
                _secondSequenceTabPropView.SetPriorityAdvances(SequenceData.PriorityAdvancesType.Element1First);
            }
            else // Remove second sequence
            {
                _sequenceData.RemoveSecondSequence();
                tabbedView.RemoveTab(1);
                // Clearing the field makes OnPriorityChanged skip mirroring to a view that no
                // longer exists.
                _secondSequenceTabPropView = null;
                tabbedView.RenameTab(0, "TextPropertyView_SequenceTab".Localize());
                // With a single sequence the label count moves back to the first tab and priority
                // is hidden, because there is nothing to order against.
                _firstSequenceTabPropView.DoShowLabelCount = true;
                _firstSequenceTabPropView.DoShowPriority = false;
                // A lone sequence advances independently.
                _firstSequenceTabPropView.SetPriorityAdvances(SequenceData.PriorityAdvancesType.Independently);
            }
        }
        finally
        {
            // Runs even when add/remove throws, so the spinner never stays up; the exception then
            // goes to the command's logger.
            await CustomNavigation.HideLoadingSpinner();
        }
    }

    private void AddSecondSequenceTab(TabbedPropertyView tabbedPropertyView, bool doSelectSecondTab)
    {
        _secondSequenceTabPropView = new(_sequenceData.SecondSequence)
        {
            DoShowLabelCount = false
        };

        tabbedPropertyView.AddTab(string.Format("SequenceTabPropertyView_TabName".Localize(), 2),
            _secondSequenceTabPropView, doSelectSecondTab);

        // With two sequences neither tab shows the label count.
        _firstSequenceTabPropView.DoShowLabelCount = false;
        _secondSequenceTabPropView.DoShowLabelCount = false;
        // Tab names switch from the single-sequence title to numbered ones, so the first becomes
        // number 1 and the second number 2.
        tabbedPropertyView.RenameTab(0,  string.Format("SequenceTabPropertyView_TabName".Localize(),1));
    }

    private void OnPriorityChanged(bool firstElementPriorityChanged, SequenceData.PriorityAdvancesType priority)
    {
        if (firstElementPriorityChanged)
        {
            // The second view may be null after removal or before one is added.
            if (_secondSequenceTabPropView?.SequenceElementViewModel != null)
            {
                _secondSequenceTabPropView.SetPriorityAdvances(priority);
            }
        }
        else
        {
            _firstSequenceTabPropView.SetPriorityAdvances(priority);
        }
    }
    #endregion
}
