/*
 * An autocomplete search entry over grouped chemical lists: typed text filters the items shown in
 * a grouped list below it, and a chosen item is passed to subscribers. Assigning DataList copies
 * its groups into _listData, which the text-change search filters. The search reads only the first
 * and last groups (clean fluid, then waste water), so groups in between are never shown. Matching
 * is a case-insensitive substring test on Content. With AlwaysShowListExpanded the list stays
 * visible, and changing DataList or the flag reruns the search with EntryText; otherwise the list
 * shows only while there is non-blank text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneNor.Models;
using Microsoft.Maui.Controls;

namespace BelneNor.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PipeContentAutoCompleteEntry : ContentView
{
    public PipeContentAutoCompleteEntry()
    {
        InitializeComponent();

        // Later changes to the flag set visibility through OnAlwaysShowListExpandedChanged.
        DataListView.IsVisible = AlwaysShowListExpanded;
    }

    #region Custom Event Handlers

    /// <summary>
    /// Raised with the chosen model, or with null when the current selection is empty.
    /// </summary>
    public event EventHandler<ChemicalCategoriesInfoModel> ListItemSelectedEvent;

    /// <summary>
    /// A named group whose base constructor copies the given items into the list.
    /// </summary>
    public class ChemicalCategoriesInfoModelGroup : List<ChemicalCategoriesInfoModel>
    {
        public string Name { get; set; }


        public ChemicalCategoriesInfoModelGroup(string name, IEnumerable<ChemicalCategoriesInfoModel> chemicals) :
            base(chemicals)
        {
            Name = name;
        }
    }

    #endregion

    #region Bindable Properties

    /// <summary>
    /// TwoWay, default empty; the expanded-mode reruns pass its value as the search text.
    /// </summary>
    public static readonly BindableProperty EntryTextProperty =
        BindableProperty.Create(nameof(EntryText), typeof(string), typeof(PipeContentAutoCompleteEntry), string.Empty,
            BindingMode.TwoWay);

    public string EntryText
    {
        get => (string)GetValue(EntryTextProperty);
        set => SetValue(EntryTextProperty, value);
    }

    public static readonly BindableProperty PlaceholderTextProperty =
        BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(PipeContentAutoCompleteEntry), null,
            BindingMode.OneWay);

    public string PlaceholderText
    {
        get => (string)GetValue(PlaceholderTextProperty);
        set => SetValue(PlaceholderTextProperty, value);
    }

    public static readonly BindableProperty EntryStyleProperty = BindableProperty.Create(
        nameof(EntryStyle), typeof(Style), typeof(PipeContentAutoCompleteEntry), null,
        BindingMode.OneWay);

    public Style EntryStyle
    {
        get => (Style)GetValue(EntryStyleProperty);
        set => SetValue(EntryStyleProperty, value);
    }

    public static readonly BindableProperty AlwaysShowListExpandedProperty = BindableProperty.Create(
        nameof(AlwaysShowListExpanded), typeof(bool), typeof(PipeContentAutoCompleteEntry), false,
        BindingMode.OneWay, propertyChanged: OnAlwaysShowListExpandedChanged);

    public bool AlwaysShowListExpanded
    {
        get => (bool)GetValue(AlwaysShowListExpandedProperty);
        set => SetValue(AlwaysShowListExpandedProperty, value);
    }

    public static readonly BindableProperty DataListHeightRequestProperty = BindableProperty.Create(
        nameof(DataListHeightRequest), typeof(double), typeof(PipeContentAutoCompleteEntry), 9999d,
        BindingMode.OneWay);

    public double DataListHeightRequest
    {
        get => (double)GetValue(DataListHeightRequestProperty);
        set => SetValue(DataListHeightRequestProperty, value);
    }

    public static readonly BindableProperty DataListProperty = BindableProperty.Create(
        nameof(DataList), typeof(IEnumerable<ChemicalCategoriesInfoModelGroup>), typeof(PipeContentAutoCompleteEntry),
        null,
        BindingMode.OneWay, propertyChanged: OnDataListPropertyChanged);

    public IEnumerable<ChemicalCategoriesInfoModelGroup> DataList
    {
        get => (IEnumerable<ChemicalCategoriesInfoModelGroup>)GetValue(DataListProperty);
        set => SetValue(DataListProperty, value);
    }

    /// <summary>
    /// When true, a selection writes the item's Content into the search entry.
    /// </summary>
    public static readonly BindableProperty UpdateEntryTextOnListSelectionProperty = BindableProperty.Create(
        nameof(UpdateEntryTextOnListSelection), typeof(bool), typeof(PipeContentAutoCompleteEntry), false,
        BindingMode.OneWay);

    public bool UpdateEntryTextOnListSelection
    {
        get => (bool)GetValue(UpdateEntryTextOnListSelectionProperty);
        set => SetValue(UpdateEntryTextOnListSelectionProperty, value);
    }

    #endregion

    #region Attached Properties

    /// <summary>
    /// Null means no active search, 0 means a search with no matches.
    /// </summary>
    private int? _numberOfSearchResults;

    /// <summary>
    /// The private setter raises PropertyChanged only when the value actually changes.
    /// </summary>
    public int? NumberOfSearchResults
    {
        get => _numberOfSearchResults;
        private set
        {
            if (_numberOfSearchResults != value)
            {
                _numberOfSearchResults = value;
                OnPropertyChanged();
            }
        }
    }

    #endregion

    #region Private Properties

    /// <summary>
    /// Starts empty, replaced on each DataList change, and set to null when DataList is null.
    /// </summary>
    private List<ChemicalCategoriesInfoModelGroup> _listData = new();

    #endregion

    #region Public Methods

    /// <summary>
    /// Null is ignored; otherwise the item becomes the list's selection and is scrolled into view.
    /// </summary>
    public void SelectPipeContent(ChemicalCategoriesInfoModel chemicalContent)
    {
        if (chemicalContent is null)
            return;

        DataListView.SelectedItem = chemicalContent;
        DataListView.ScrollTo(chemicalContent);
    }

    #endregion

    #region Private Methods

    private void SearchBarEntry_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        // A null DataList makes typing do nothing, which also keeps the search from reading a null
        // _listData.
        if (DataList is null)
            return;

        // The list is shown before filtering and may be hidden again below when nothing matches.
        if (!AlwaysShowListExpanded)
            DataListView.IsVisible = true;

        // Updates to the list are grouped until BatchCommit below.
        DataListView.BatchBegin();

        try
        {
            // Blank text in expanded mode falls through to filtering, where Contains("") matches
            // every item, so the full lists show.
            if (string.IsNullOrWhiteSpace(e.NewTextValue) && !AlwaysShowListExpanded)
            {
                NumberOfSearchResults = null;
                DataListView.IsVisible = false;
            }
            else
            {
                var filteredChemicalCategories = new List<ChemicalCategoriesInfoModelGroup>();

                #region Getting the filtered list to to display for the clean fluid list

                // The group name comes from DataList while the items come from _listData. Lowering
                // both sides makes "wat" match "Water". Null text throws here, and so does an
                // empty DataList, via First().
                filteredChemicalCategories.Add(new ChemicalCategoriesInfoModelGroup(DataList.First().Name,
                    new List<ChemicalCategoriesInfoModel>(_listData.First()
                        .Where(i => i.Content.ToLower().Contains(e.NewTextValue.ToLower())))));

                // A clean fluid group with no matches is removed so no empty header shows, and so
                // is a DataList's only group, which is its last too and is listed below. After
                // this the waste water group may be the only entry, at index 0.
                if (!filteredChemicalCategories.First().Any() || DataList.Count() == 1)
                    filteredChemicalCategories.Clear();

                #endregion

                #region Getting the filtered list to to display for the waste water list

                // In expanded mode, blank or whitespace-only text keeps every waste water item;
                // for example, "  " shows the whole waste water group, while the clean group is
                // filtered literally by the two spaces.
                if (AlwaysShowListExpanded)
                {
                    filteredChemicalCategories.Add(new ChemicalCategoriesInfoModelGroup(DataList.Last().Name,
                        string.IsNullOrWhiteSpace(e.NewTextValue)
                            ? _listData.Last()
                            : new List<ChemicalCategoriesInfoModel>(_listData.Last().Where(i =>
                                i.Content.ToLower().Contains(e.NewTextValue.ToLower())))));
                }
                else
                {
                    filteredChemicalCategories.Add(new ChemicalCategoriesInfoModelGroup(DataList.Last().Name,
                        new List<ChemicalCategoriesInfoModel>(_listData.Last()
                            .Where(i => i.Content.ToLower().Contains(e.NewTextValue.ToLower())))));
                }

                // When only the waste water group is left and it has no matches, nothing is shown
                // at all; an empty waste water group after a matching clean group still stays.
                if (filteredChemicalCategories.Count == 1 && filteredChemicalCategories[0].Count == 0)
                    filteredChemicalCategories.Clear();

                #endregion

                // Each search replaces the items and drops any selection from the previous
                // results.
                DataListView.ItemsSource = filteredChemicalCategories;
                DataListView.SelectedItem = null;

                // Blank text gives null, meaning no active search. Otherwise the count covers all
                // groups. For example, 3 clean matches and 2 waste water matches give
                // 5.
                NumberOfSearchResults = string.IsNullOrWhiteSpace(e.NewTextValue)
                    ? null
                    : filteredChemicalCategories.Count == 0
                        ? 0
                        : filteredChemicalCategories.Sum(g => g.Count);

                // Empty results hide the list only when it is not pinned open.
                if (!filteredChemicalCategories.Any())
                {
                    if (!AlwaysShowListExpanded)
                        DataListView.IsVisible = false;
                }
                else
                {
                    // Rebinds the template's TextCell text to the item itself; a null template
                    // throws and lands in the catch.
                    var template = DataListView.ItemTemplate;

                    template.SetBinding(TextCell.TextProperty, ".");

                    DataListView.ItemTemplate = template;
                }
            }
        }
        catch
        {
            // Just making sure the search will behave 
            if (!AlwaysShowListExpanded)
                DataListView.IsVisible = false;

            // Any exception, such as First() on an empty DataList or a null Content, ends with no
            // active search count.
            NumberOfSearchResults = null;
        }

        // Runs on every path past BatchBegin, because the catch swallows the exception.
        DataListView.BatchCommit();
    }

    /// <summary>
    /// Handles a selection change; only the first selected item is used.
    /// </summary>
    private void DataListView_OnItemTapped(object sender, SelectionChangedEventArgs e)
    {
        // An empty current selection is reported as a null model and ends the handler.
        if (!e.CurrentSelection.Any())
        {
            ListItemSelectedEvent?.Invoke(this, null);
            return;
        }

        var selectedChemicalCategoriesInfoModel = (ChemicalCategoriesInfoModel)e.CurrentSelection.First();

        // The text is written before the list is hidden and before subscribers are told.
        if (UpdateEntryTextOnListSelection)
            SearchBarEntry.Text = selectedChemicalCategoriesInfoModel.Content;

        // In expanded mode the list stays visible after a choice.
        if (!AlwaysShowListExpanded)
            DataListView.IsVisible = false;

        ListItemSelectedEvent?.Invoke(this, selectedChemicalCategoriesInfoModel);
    }

    /// <summary>
    /// Rebuilds _listData from the new groups, then in expanded mode reruns the search so the list
    /// shows at once.
    /// </summary>
    private static void OnDataListPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var typedBindable = (PipeContentAutoCompleteEntry)bindable;

        // The old list is cleared before being replaced.
        typedBindable._listData?.Clear();

        if (newValue is null)
            typedBindable._listData = null;
        else
        {
            // The search reads only the first and last entries of _listData.
            typedBindable._listData = ((IEnumerable<ChemicalCategoriesInfoModelGroup>)newValue).ToList();

            foreach (var rootList in (IEnumerable<ChemicalCategoriesInfoModelGroup>)newValue)
                typedBindable._listData.Add(new ChemicalCategoriesInfoModelGroup(rootList.Name,
                    new List<ChemicalCategoriesInfoModel>(rootList)));
        }

        // Execute the event to force fire the display of chemicals
        if (typedBindable.AlwaysShowListExpanded)
            typedBindable.SearchBarEntry_OnTextChanged(typedBindable,
                new TextChangedEventArgs(null, typedBindable.EntryText));
    }

    /// <summary>
    /// Sets the list's visibility to match the new flag; turning it on also reruns the search.
    /// </summary>
    private static void OnAlwaysShowListExpandedChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var typedBindable = (PipeContentAutoCompleteEntry)bindable;

        typedBindable.DataListView.IsVisible = (bool)newValue;

        // Turning the flag on reruns the search with EntryText, so the expanded list is filled at
        // once; turning it off only hides the list.
        if (newValue is bool p && p)
            typedBindable.SearchBarEntry_OnTextChanged(typedBindable, new TextChangedEventArgs(string.Empty, typedBindable.EntryText));
    }

    #endregion
}
