using BelneNor.ViewModels;
using AsyncAwaitBestPractices.MVVM;
using CymeNia.LabelPartsDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BelneNor.PartialViews;
using CymeNia.Logging;

public partial class PreprintSelectionView
{
    /// <summary>
    /// This view is for choosing what preprint YNumber you want to get back.
    /// The user should only get to this view when there are multiple preprints to choose from.
    /// </summary>
    /// <param name="goBackFunction">A function that will take you back once you've selected your preferred preprint.</param>
    /// <param name="yNumber">The ynumber to get the preprint for.</param>
    public PreprintSelectionView(Func<string, Task> goBackFunction, string yNumber)
    {
        InitializeComponent();
        YNumber = yNumber;
        // Must follow setting YNumber, since the list is built from it; an empty or unknown number
        // leaves the list empty.
        InitializeImageList();
        _goBackFunction = goBackFunction;
        BindingContext = this;
    }

    private ICommand _goBackCommand;
    private readonly Func<string, Task> _goBackFunction;
    private string _yNumber;
    private PreprintSelectionListItemViewModel _selectedPreprint;

    /// <summary>
    /// The command to go back to Label configurator from the preprint chooser.
    /// </summary>
    public ICommand GoBackCommand => _goBackCommand ??= new AsyncCommand(async () => { 
        await _goBackFunction(YNumber); },
    onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping back on preprint selection view."),
    continueOnCapturedContext: false);


    /// <summary>
    /// The YNumber property of the view
    /// </summary>
    public string YNumber
    {
        get => _yNumber;

        set
        {
            if (_yNumber == value)
            {
                return;
            }
            _yNumber = value;
            OnPropertyChanged();
        }

    }

    /// <summary>
    /// The preprint number your chose.
    /// </summary>
    public PreprintSelectionListItemViewModel SelectedPreprint
    {
        get => _selectedPreprint;
        set
        {
            if (_selectedPreprint != value)
            {
                // Clears every check mark before setting the new one, so only one row shows as
                // selected.
                PreprintCollection.ForEach(p => { p.IsSelected = false; });
                _selectedPreprint = value;
                _selectedPreprint.IsSelected = true;
                OnPropertyChanged(nameof(SelectedPreprint));
                // Updating YNumber here makes the back command return the picked preprint instead
                // of the one the view was opened with.
                YNumber = _selectedPreprint.YNumber;
            }
            // Runs even when the same row is chosen again, so re-tapping the current preprint
            // still returns to the caller. The command is null until GoBackCommand has been read,
            // which the XAML binding does on load.
            _goBackCommand?.Execute(YNumber);
        }
    }

    /// <summary>
    /// The collection of preprints you can get back.
    /// </summary>
    public List<PreprintSelectionListItemViewModel> PreprintCollection { get; } = [];

    private void InitializeImageList()
    {
        if (string.IsNullOrEmpty(YNumber))
        {
            return;
        }

        var info = Common.GetPartsDb().GetLabelPartByYNumber(YNumber, true);
        if (info == null)
        {
            return;
        }
        foreach (var part in info.RelatedParts)
        {
            // Every row takes the orientation of the chosen part, so landscape previews are
            // rotated 90 degrees.
            PreprintCollection.Add(new PreprintSelectionListItemViewModel(part.YNumber, info.OutputOrientation == LabelOutputOrientation.Landscape));
        }
        // First throws if the chosen YNumber is not among the related parts, so that list is
        // expected to include the part itself.
        PreprintCollection.First(p => p.YNumber == YNumber).IsSelected = true;
    }
}
