/*
 * Shows app categories, except the one with id "categoryRequired", as a gallery of items that is
 * rebuilt whenever the page appears. Closing by command or back button runs one shutdown path:
 * selected presets go to analytics, the home page's label gallery reloads in the background, and
 * each item is cleaned up. Only the close command pops the page; the back button leaves navigation
 * to the base handler.
 */
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using System.Windows.Input;
using System.Text;
using CymeNia.Logging;
using BelneNor.Models.AppDefaults;

namespace BelneNor.Pages;

public partial class CustomPresetsPage : BaseContentPage
{
	private ICommand? _closeCommand;

    public string CurrentTitle { get; set; }

    public ICommand CloseCommand => _closeCommand ??= new AsyncCommand(async () => await OnClose(true), onException: ex =>
    {
        ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to close the custom presets page.", nameof(CloseCommand));
    });

    public CustomPresetsPage()
	{
        InitializeComponent();
        BindingContext = this;
        NavigationPage.SetHasNavigationBar(this, false);

        CurrentTitle = "Preset_CustomPresets".Localize();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Loading starts on a pool thread, but LoadPresetCategoryGallery moves its work back to
        // the main thread itself; failures are only logged.
        Task.Run(LoadPresetCategoryGallery).SafeFireAndForget(ex => ProxyLogger.Instance.Error(ex));
    }

    protected override bool OnBackButtonPressed()
    {
        // Passes false because base.OnBackButtonPressed handles navigation; the close work is not
        // awaited.
        OnClose(doPopPage: false).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when closing the custom presets page via the back button.", nameof(OnBackButtonPressed)));

        return base.OnBackButtonPressed();
    }

    private void LoadPresetCategoryGallery()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Clearing first stops repeated appearances from stacking duplicate items.
            PresetCategoryGallery.Children.Clear();

            var categories = Common.GetAppCategories();
            var presetCategories = categories.AppCategoriesList.Where(c => c.Id != "categoryRequired");
            foreach (var category in presetCategories)
            {
                AddPresetCategoryAndAppListItem(category);
                
            }
        });
    }

    private void AddPresetCategoryAndAppListItem(AppCategory category)
    {
        var presetCategoryAndAppListItem = new PresetCategoryAndAppListItem(category);
        PresetCategoryGallery.Children.Add(presetCategoryAndAppListItem);
    }

    private async Task OnClose(bool doPopPage)
    {
        AnalyticsHelper.TryLogAnalytics(() =>
        {
            var presetsText = new StringBuilder("Custom_Presets: ");
            foreach (var shortName in Common.GetSelectedAppPresets().Select(a => a.ShortName))
            {
                // The short name "blk" is left out of the logged text, compared
                // case-insensitively; with selections "wrk", "BLK", "sch" the event text is "wrk
                // sch".
                if (!string.Equals(shortName, "blk", StringComparison.OrdinalIgnoreCase))
                {
                    presetsText.Append($"{shortName} ");
                }
            }

            Common.Analytics?.LogEvent("Environment", "Presets", presetsText.ToString().Trim(), null);
        });
        Task.Run(() =>
        {
            // Only the first HomePage on the navigation stack is refreshed, and nothing happens if
            // none is present.
            Common.CustomNavigation.NavigationStack.OfType<HomePage>().FirstOrDefault()?.LoadLabelGallery();
        }).SafeFireAndForget(ex => ProxyLogger.Instance.Error(ex));

        foreach (var item in PresetCategoryGallery.Children.OfType<PresetCategoryAndAppListItem>())
        {
            item.Cleanup();
        }

        if (doPopPage)
        {
            await Common.CustomNavigation.PopAsync();
        }
    }
}
