using BelneNor.BaseClasses;
using BelneNor.Models;
using BelneNor.ViewModels;
using CymeNia.LabelPartsDB;
using System;
using System.Linq;

namespace BelneNor.Pages;

/// <summary>
/// The part picker the label setup views open, on the view model they loaded with LoadPartsDatabase:
/// one tab per label family ("All parts" first), the tab's parts narrowed by the search text.
/// Tapping a part makes it the view model's SelectedPart, which tells the setup view and closes
/// the page.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PartSelectionPage : BaseContentPage
{
    private readonly PartSelectionViewModel _viewModel;
    private LabelFamilyInfo _selectedFamily;

    public PartSelectionPage(PartSelectionViewModel viewModel) : base(viewModel)
    {
        _viewModel = viewModel;
        InitializeComponent();
        // The page draws its own back button.
        NavigationPage.SetHasNavigationBar(this, false);

        // LoadPartsDatabase puts "All parts" at index 0.
        _selectedFamily = _viewModel.LabelFamilies[0];
        ShowParts(_viewModel.Search);
        BindingContext = _viewModel;
        HighlightSelectedFamily();
    }

    /// <summary>
    /// Parts is what the list shows and what SelectedPart picks from: the parts of the selected
    /// family whose name holds the search text.
    /// </summary>
    private void ShowParts(string search)
    {
        _viewModel.Parts = _viewModel.AllParts
            .Where(p => _selectedFamily == _viewModel.LabelFamilies[0]
                        || p.LabelFamily.Any(f => f == _selectedFamily || (f.Id != Guid.Empty && f.Id == _selectedFamily.Id)))
            .Where(p => string.IsNullOrWhiteSpace(search) || p.PartName.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    private void HighlightSelectedFamily()
    {
        foreach (var tab in FamilyTabs.Children.OfType<Label>())
        {
            tab.Opacity = tab.BindingContext == _selectedFamily ? .87 : .43;
        }
    }

    private void OnFamilyTapped(object sender, TappedEventArgs e)
    {
        _selectedFamily = (LabelFamilyInfo)((BindableObject)sender).BindingContext;
        HighlightSelectedFamily();
        ShowParts(_viewModel.Search);
    }

    private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
    {
        ShowParts(e.NewTextValue);
    }

    private void OnPartTapped(object sender, TappedEventArgs e)
    {
        _viewModel.SelectedPart = (PartListItemModel)((BindableObject)sender).BindingContext;
    }
}
