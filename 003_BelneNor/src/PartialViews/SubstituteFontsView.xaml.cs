/*
 * Popup that asks the user to pick an installed font to stand in for each missing font in a list,
 * one at a time. PromptForSubstituteFonts gives each font a fresh completion source, shows its
 * name and awaits that task. The substitute button completes it after saving the mapping through
 * FontMapper, so the loop moves on to the next font.
 */
using CommunityToolkit.Maui.Views;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using PE.Fonts;
using FontFile = PE.Fonts.FontFile;
using CymeNia.Common;
using System.Linq;

namespace BelneNor.PartialViews;

public partial class SubstituteFontsView : Popup
{
    private TaskCompletionSource<object> _tcsFontSubstituted;
    private FontFile _currentFont;

    public FontsViewModel CurrentViewModel { get; }

    public string SubstituteFontTitle => CurrentViewModel.SubstituteFontTitle;

    public string MissingFontTitle => CurrentViewModel.MissingFontTitle;

    public string MissingFontName => CurrentViewModel.MissingFontName;

    public string ChooseReplacementTitle => CurrentViewModel.ChooseReplacementTitle;

    public string SubstituteText => CurrentViewModel.SubstituteText;

    public SubstituteFontsView()
    {
        CurrentViewModel = new FontsViewModel(null);
        InitializeComponent();

        // Width is in device-independent units: a 2048 px wide tablet at density 2 gets 0.5 * 2048
        // / 2 = 512, and a 1080 px phone at density 2.75 gets about 353.
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            RootGrid.WidthRequest = 0.5 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
        else
            RootGrid.WidthRequest = 0.9 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;

        // XAML binds to this popup, whose properties forward to the view model.
        BindingContext = this;
    }

    public async Task PromptForSubstituteFonts(IList<FontFile> unmappedFonts)
    {
        foreach (var f in unmappedFonts)
        {
            // The source must be replaced before PromptForSingleFontSubstitution returns its Task.
            // An empty list returns at once.
            _tcsFontSubstituted = new TaskCompletionSource<object>();
            await PromptForSingleFontSubstitution(f);
        }
    }

    protected override void OnParentSet()
    {
        base.OnParentSet();

        // If no item's Title matches the default font family, the list is not scrolled.
        var selectedItem = CurrentViewModel.ItemsSource.OfType<FontListItem>().FirstOrDefault(i => i.Title == AppSettings.DefaultFontSetting.FontFamily);
        if (selectedItem != null)
        {
            // ScrollTo runs after a 100 ms delay and is sent back to the main thread, because the
            // continuation may run on another thread.
            Task.Delay(100).ContinueWith(_ =>
            {
                MainThread.BeginInvokeOnMainThread(() => InstalledFontListView.ScrollTo(selectedItem, null, ScrollToPosition.MakeVisible, false));
            });
        }
    }

    Task PromptForSingleFontSubstitution(FontFile fontFile)
    {
        _currentFont = fontFile;
        CurrentViewModel.MissingFontName = fontFile.FullFontName;
        // MissingFontName only forwards to the view model, so the change is raised here.
        OnPropertyChanged(nameof(MissingFontName));
        return _tcsFontSubstituted.Task;
    }

    void HandleInstalledFontsTapped(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not CollectionView collectionView || e.CurrentSelection.FirstOrDefault() is not BaseSettingItemModel selectedPrinter)
            return;

        // Clears the previous flag so at most one item is marked selected.
        if (CurrentViewModel.ItemsSource.FirstOrDefault(t => t.IsSelected) is BaseSettingItemModel lastSelected)
            lastSelected.IsSelected = false;

        if (e.CurrentSelection.FirstOrDefault() is FontListItem newSelected)
            newSelected.IsSelected = true;

        // Clearing the selection fires this handler again with an empty selection, which returns
        // at the first check.
        collectionView.SelectedItem = null;
    }

    void HandleSubstituteButtonClicked(object sender, EventArgs e)
    {
        var selectedFontMap = CurrentViewModel.GetSelectedMappedFont();
        FontMapper.AddOrReplaceFontMapping(_currentFont, selectedFontMap, true);
        AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Error", "Missing Font", CurrentViewModel.MissingFontName));
        // TrySetResult ignores a second completion of the same task, for example by a second click
        // before the next font is shown.
        _tcsFontSubstituted.TrySetResult(null);
    }
}
