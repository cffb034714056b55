/*
 * Builds a page of preset category cards from the app categories: an "all presets" card first, one
 * card per category except the required one, and a custom presets card last. Tapping a card stores
 * the chosen category id in AppSettings, moves the selection marker to that card and refreshes the
 * home page's label gallery on a background task. On first-time setup the page preselects the data
 * and communications category and shows the explanation and start button. Finishing is signalled
 * through FinishedConfiguringEvent, raised by the start button or the back button.
 */
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Helpers;
using BelneNor.Models.AppDefaults;
using BelneNor.Resources.Translations;
using AsyncAwaitBestPractices;
using System.Collections.ObjectModel;
using BelneNor.Services;
using CymeNia.Logging;
using BelneNor.Models;
using BelneNor.ExtensionMethods;

namespace BelneNor.Pages;

public partial class PresetCategoryIconsPage : BaseContentPage
{
    /// <summary>
    /// Raised when the user finishes or presses back, so the page that opened this one can move on.
    /// </summary>
    public event EventHandler? FinishedConfiguringEvent;

    private string _currentTitle;
    /// <summary>
    /// Bound from XAML; the setter raises the change notification so the title shown follows each
    /// assignment.
    /// </summary>
    public string CurrentTitle
    {
        get => _currentTitle;
        set
        {
            _currentTitle = value;
            OnPropertyChanged(nameof(CurrentTitle));
        }
    }

    private bool _hideAppsListOnFirstTimeLoad = true;

    public PresetCategoryIconsPage(bool firstTimeSetup)
	{
        InitializeComponent();
        // Set before CurrentTitle is assigned so the title bindings resolve against this page.
        BindingContext = this;

        // first-time setup is when opening the app for the very first time and configuring which presets to have
        if (firstTimeSetup)
        {
            CurrentTitle = "Preset_Setup".Localize();
            ExplanationTextBoxes.IsVisible = true;
            StartLabelingButton.IsVisible = true;

            //Set default preset category to Data & Communications
            AppSettings.SelectedPresetCategoryId = "categoryDataComm";
            // Runs before the cards are built, so each card's selection marker is computed against
            // the newly saved id.
            UpdateGalleryItemNames("categoryDataComm");
        }
        else // accessing this page after user chose preset and loaded the homepage, this is when they reopen it from the preset icons menu button
        {
            CurrentTitle = "PresetPageTitle".Localize();
            ExplanationTextBoxes.IsVisible = false;
            StartLabelingButton.IsVisible = false;
        }

        // Built last in both modes so the markers reflect whatever SelectedPresetCategoryId holds
        // at that point.
        LoadPresetCategoriesFlexLayout();
    }

    private void LoadPresetCategoriesFlexLayout()
    {
        // Clearing first means repeated calls rebuild the cards instead of appending duplicates.
        PresetCategoryCards.Children.Clear();

        AddAllPresetsCard();

        // Don't add a categoryRequired item here
        var presets = Common.GetAppCategories().AppCategoriesList.Where(c => c.Id != "categoryRequired");
        foreach (var category in presets)
            AddPresetCategoryIconItem(category);

        AddCustomPresetCard();
    }

    private void AddPresetCategoryIconItem(AppCategory category)
    {
        var apps = new ObservableCollection<string>();

        foreach (var app in category.AppsData)
            apps.Add(app.LocalizationKey.Localize());

        // Apps are shown two per row at 25 units each, so the list height is the row count times
        // 25; 5 apps give ceil(2.5) = 3 rows and a height of 75.
        var categoryHeight = (int)Math.Ceiling(apps.Count / 2.0);

        var categoryItem = new PresetCategoryCardControl
        {
            CategoryImage = category.CategoryImage,
            CategoryText = category.LocalizationKey.Localize(),
            CollectionViewHeightRequest = categoryHeight * 25,
            AppsCollection = apps,
            AutomationId = category.CategoryAutomationId,
            TappedCommand = new Command(() => { OnCategoryPresetTapped(category); }),
            Category = category.Id
        };

        // adds an extra text box below the "UDF/U&D/LDM/Blank/GBR-Div" list with a warning about BMP-51 printers not working with the FN543
        if (category.Id == "categoryMaintenanceMechanical")
        {
            categoryItem.BottomText = "Preset_BMP51WarningText".Localize();
            categoryItem.ShowBottomText = true;
        }

        PresetCategoryCards.Children.Add(categoryItem);
        // Called after the card's Category is set, so the marker comparison uses this card's id.
        UpdateSelectionImagesBasedOnSettings(categoryItem);
    }

    private void AddAllPresetsCard()
    {
        // Takes names from every category, the required one included, and Distinct drops a name
        // that appears in several categories.
        var appNames = Common.GetAppCategories().AppCategoriesList.SelectMany(ac => ac.AppsData.Select(ad => ad.LocalizationKey.Localize())).Distinct();
        var appNamesCollection = new ObservableCollection<string>(appNames);

        var categoryHeight = (int)Math.Ceiling(appNamesCollection.Count / 2.0);

        var categoryItem = new PresetCategoryCardControl
        {
            CategoryImage = "preset_all.png",
            CategoryText = "Preset_All".Localize(),
            CollectionViewHeightRequest = categoryHeight * 25,
            AppsCollection = appNamesCollection,
            AutomationId = "AllPresetsButton",
            TappedCommand = new Command(OnAllPresetsTapped),
            Category = AppResource.Preset_All,
            ShowBottomText = false
        };

        PresetCategoryCards.Children.Add(categoryItem);
        UpdateSelectionImagesBasedOnSettings(categoryItem);
    }

    private void AddCustomPresetCard()
    {
        // Has no apps list; it only explains custom presets and opens the custom presets page when
        // tapped.
        var presetCategoryCard = new PresetCategoryCardControl
        {
            CategoryImage = "preset_custom.png",
            CategoryText = "Preset_CustomPresets".Localize(),
            AutomationId = "CustomPresetsButton",
            TappedCommand = new Command(OnCustomPresetsTapped),
            Category = AppResource.Preset_CustomPresets,
            BottomText = "Preset_CustomPresetText".Localize(),
            ShowBottomText = true
        };

        PresetCategoryCards.Children.Add(presetCategoryCard);
        UpdateSelectionImagesBasedOnSettings(presetCategoryCard);
    }

    private void UpdateSelectionImagesBasedOnSettings(PresetCategoryCardControl presetCategoryCard)
    {
        // Only the card whose Category equals the saved selection id shows its selection image.
        presetCategoryCard.SelectionImageIsVisible = presetCategoryCard.Category == AppSettings.SelectedPresetCategoryId;
    }

    private void OnCategoryPresetTapped(AppCategory appCategory)
    {
        AppSettings.SelectedPresetCategoryId = appCategory.Id;
        UpdateGalleryItemNames(appCategory.Id);

        foreach (var card in PresetCategoryCards.Children.OfType<PresetCategoryCardControl>())
            card.SelectionImageIsVisible = card.CategoryText == appCategory.LocalizationKey.Localize();
        
        // Track analytics, depending on which category user chose
        AnalyticsHelper.TryLogAnalytics(() =>
        {
            var name = appCategory.Id switch
            {
                "categoryDataComm" => "Electrical_Presets",
                "categoryLab" => "Lab_Presets",
                "categoryMaintenanceMechanical" => "MaintenanceMechanical_Presets",
                _ => string.Empty
            };

            // Analytics may be null, in which case no event is logged.
            Common.Analytics?.LogEvent("Environment", "Presets", name);
        });
    }

    private void OnAllPresetsTapped()
    {
        // No gallery list is computed for this choice; the home page reload below picks up the new
        // selection id.
        AppSettings.SelectedPresetCategoryId = AppResource.Preset_All;

        foreach (var card in PresetCategoryCards.Children.OfType<PresetCategoryCardControl>())
            card.SelectionImageIsVisible = card.CategoryText == "Preset_All".Localize();

        // Only need to set this now that categories are not stored
        Task.Run(() =>
        {
            // Does nothing when no HomePage is on the navigation stack, for example during
            // first-time setup before the home page exists.
            var homePage = Common.CustomNavigation.NavigationStack.OfType<HomePage>().FirstOrDefault();
            homePage?.LoadLabelGallery();
        }).SafeFireAndForget(ex => { ProxyLogger.Instance.Error(ex); });
    }

    private async void OnCustomPresetsTapped()
    {
        // Saves the app type ids of the currently selected presets as the custom gallery before
        // the custom page opens.
        AppSettings.HomepageCustomGalleryItemNames = Common.GetSelectedAppPresets().Select(a => a.AppTypeId);
        AppSettings.SelectedPresetCategoryId = AppResource.Preset_CustomPresets;
        
        foreach (var card in PresetCategoryCards.Children.OfType<PresetCategoryCardControl>())
            card.SelectionImageIsVisible = card.CategoryText == "Preset_CustomPresets".Localize();

        var customPresetsPage = new CustomPresetsPage();
        
        // The menu is dismissed before the push so the custom presets page opens without the menu
        // over it.
        Common.CustomNavigation.DismissMenu();
        await Common.CustomNavigation.PushAsync(customPresetsPage);
    }

    private void UpdateGalleryItemNames(string category)
    {
        // Gathers the app type ids of the chosen category; an unknown id gives an empty list.
        var labelIconList = Common.GetAppCategories().AppCategoriesList
            .Where(c => c.Id == category).SelectMany(a => a.AppsData)
            .Select(n => n.AppTypeId)
            .ToList();

        // Adds the required apps to every other category; for the required category itself they
        // are not added twice.
        if (category != "categoryRequired")
        {
            // Always add Required category items also
            var requiredLabelIconList = Common.GetAppCategories().AppCategoriesList
                .Where(c => c.Id == "categoryRequired").SelectMany(a => a.AppsData)
                .Select(n => n.AppTypeId)
                .ToList();

            labelIconList.AddRange(requiredLabelIconList);
        }

        // only get custom list if custom category chosen
        // otherwise it will always set it when custom categories exist
        if (category == AppResource.Preset_CustomPresets)
            AppSettings.HomepageCustomGalleryItemNames = labelIconList;

        // refresh homepage
        Task.Run(() =>
        {
            var homePage = Common.CustomNavigation.NavigationStack.OfType<HomePage>().FirstOrDefault();
            homePage?.LoadLabelGallery();
        }).SafeFireAndForget(ex => { ProxyLogger.Instance.Error(ex); });
    }

    private void StartLabelingButton_OnClicked(object sender, EventArgs e)
    {
        // trigger StartPage to navigate to create label page
        FinishedConfiguringEvent?.Invoke(this, EventArgs.Empty);
    }

    protected override bool OnBackButtonPressed()
    {
        // pretend as if user clicked Finish button to start labelling EventArgs.Empty; the finish
        // handlers leave the page, so the back press is handled (told unhandled, the navigation
        // page found the page already gone and the app closed)
        StartLabelingButton_OnClicked(this, EventArgs.Empty);
        // Returning true marks the back press as handled, because the finish handlers already
        // leave the page.
        return true;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The flag makes the app lists collapse only on the first appearance; returning to the
        // page later keeps the state the user left them in.
        if (_hideAppsListOnFirstTimeLoad)
        {
            _hideAppsListOnFirstTimeLoad = false;

            foreach (var x in PresetCategoryCards.Children.OfType<PresetCategoryCardControl>())
                x.ToggleAppListGridIsVisible(false);
        }
    }
}
