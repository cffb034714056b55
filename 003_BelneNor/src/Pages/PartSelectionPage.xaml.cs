using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using System;
using System.Linq;

namespace BelneNor.Pages;

/// <summary>
/// The part picker the label setup views open, on the view model they loaded with LoadPartsDatabase:
/// one tab per label family ("All parts" first), the tab's parts narrowed by the search text.
/// Tapping a part makes it the view model's SelectedPart, which tells the setup view and closes
/// the page. The filter button opens the supply filter (SupplyFilterView) over the list.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PartSelectionPage : BaseContentPage
{
    private readonly PartSelectionViewModel _viewModel;
    private LabelFamilyInfo _selectedFamily;
    private SupplyFilterView _supplyFilter;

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
            .Where(p => _viewModel.FullPartInfos.Any(f => f.Id == p.Id))
            .Where(p => _viewModel.SelectedSupplyTypes.Count == 0 || _viewModel.SelectedSupplyTypes.Any(type => IsOfSupplyType(p, type)))
            .Where(p => IsOfSize(_supplyFilter?.FilterLength, p.LengthInInches) && IsOfSize(_supplyFilter?.FilterWidth, p.WidthInInches))
            .ToList();
    }

    /// <summary>
    /// The supply types of the filter's chips (by their AutomationId); a part shows when it is of any
    /// chosen type.
    /// </summary>
    private static bool IsOfSupplyType(PartListItemModel part, string type) => type switch
    {
        "Recent" => part.IsRecent,
        "DieCut" => part.IsDieCut,
        "Continuous" => part.IsContinuous,
        "TerminalBlock" => part.IsTerminalBlock,
        "Wraps" => part.IsWrap,
        "Sleeves" => part.IsSleeve,
        "Custom" => part.IsCustom,
        "MULTI-COLUMN" => part.LabelPartInfo.IsMultiColumn,
        "TWOSIDED" => part.LabelPartInfo.IsDoubleSided,
        _ => true
    };

    /// <summary>
    /// A length or width typed in the filter, in the unit of measure shown, matches a part of that
    /// size to two decimals; no number typed, no filter.
    /// </summary>
    private static bool IsOfSize(string filter, double inches) =>
        !double.TryParse(filter, out var size)
        || Math.Round(AppSettings.IsUnitOfMeasureInInches ? inches : inches.InchesToMM(), 2) == Math.Round(size, 2);

    /// <summary>
    /// Opens the supply filter over the list, or closes it and applies it: the chosen printers
    /// become the view model's SelectedPrinters (RefreshFullPartInfos keeps the parts of those
    /// printers), the chosen supply types its SelectedSupplyTypes, and the typed sizes narrow the list.
    /// </summary>
    private void OnFilterTapped(object sender, EventArgs e)
    {
        _supplyFilter ??= new SupplyFilterView(_viewModel);
        FilterHolder.Content = _supplyFilter;
        FilterHolder.IsVisible = !FilterHolder.IsVisible;
        if (FilterHolder.IsVisible)
            return;

        _viewModel.SelectedPrinters.Clear();
        _viewModel.SelectedPrinters.AddRange(_supplyFilter.GetSelectedPrinters.OfType<Chip>().Select(c => c.Text));
        _viewModel.SelectedSupplyTypes.Clear();
        _viewModel.SelectedSupplyTypes.AddRange(_supplyFilter.GetSelectedSupplyTypes.Select(c => c.AutomationId));
        _viewModel.RefreshFullPartInfos();
        ShowParts(_viewModel.Search);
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
