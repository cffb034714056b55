using BelneNor.Data;
using BelneNor.ViewModels;
using System.Collections.ObjectModel;

namespace BelneNor.PartialViews;

public partial class SafetySignalWordLanguagesView : ContentView
{
    public Command<string>? OnLanguageSelectedCommand { get; set; }

    public ObservableCollection<SafetySignalWordLanguageViewModel> Languages
    {
        get => _languages;
        set
        {
            _languages = value;
            OnPropertyChanged(nameof(Languages));
        }
    }

    private List<string> _supportedLanguageCodes = new List<string>() { "en-US", "ar", "bg-BG", "cs-CZ", "da-DK", "de-DE", "es", "et-EE",
    "fi-FI", "fr", "he-IL", "hi-IN", "hr-HR", "hu-HU", "it-IT", "ko-KR", "lt-LT", "lv-LV", "nb-NO", "nl-NL", "pl-PL", "pt", "ro-RO",
    "ru-RU", "sk-SK", "sl-SI", "sv-SE", "tr-TR", "zh-TW" };

    private string _culture;
    private ObservableCollection<SafetySignalWordLanguageViewModel> _languages = new();

    public SafetySignalWordLanguagesView(string culture)
    {
        // With no culture given, the app-wide language decides which row starts ticked.
        _culture = culture ?? AppSettings.SelectedLanguage.CultureCode;
        var languagesList = new ObservableCollection<LanguageViewModel>((List<LanguageViewModel>)new LanguageData());
        foreach (var language in languagesList)
        {
            // Only languages whose code is in the supported list appear, in the order LanguageData
            // gives them; a current culture outside the list leaves no row ticked.
            if(_supportedLanguageCodes.Contains(language.CultureCode))
                Languages.Add(new SafetySignalWordLanguageViewModel() { LanguageVM = language, IsSelected = _culture == language.CultureCode });
        }

        // Languages is filled before InitializeComponent, so the first binding already sees the
        // full list.
        InitializeComponent();
        BindingContext = this;
    }

    /// <summary>
    /// Triggers whenever the language is tapped. Method is referenced on the XAML markup language
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void LanguageTapped(object sender, SelectionChangedEventArgs e)
    {
        // Every tick is cleared before the new one is set, so exactly one row shows it after a
        // tap.
        if (sender is CollectionView cv)
        {
            foreach (SafetySignalWordLanguageViewModel language in cv.ItemsSource)
                language.IsSelected = false;
        }

        // CurrentSelection is empty when the selection is cleared; then all ticks stay off and the
        // host is not told.
        if (e.CurrentSelection.FirstOrDefault() is SafetySignalWordLanguageViewModel selectedLanguage)
        {
            selectedLanguage.IsSelected = true;
            _culture = selectedLanguage.LanguageVM.CultureCode;
            // Non-null is assumed: the host must set this command before the user can tap, or a
            // tap throws here.
            OnLanguageSelectedCommand!.Execute(_culture);
        }
    }

    /// <summary>
    /// Scrolls to the selected language
    /// </summary>
    public void ScrollToSelectedLanguage()
    {
        var selectedLanguage = Languages.FirstOrDefault(l => l.IsSelected);

        // Nothing scrolls when no row is ticked.
        if (selectedLanguage != null)
            CollectionViewControl.ScrollTo(selectedLanguage, animate: false);
    }

    /// <summary>
    /// Triggers when this content view size is changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ContentView_SizeChanged(object sender, EventArgs e)
    {
        //Scroll to selected language as soon as this view appears
        ScrollToSelectedLanguage();

        //remove this event, as we don't need to track the subsequent size changeds
        SizeChanged -= ContentView_SizeChanged;
    }
}

/// <summary>
/// View model of the SafetySignalWordLanguageViewModel
/// </summary>
public class SafetySignalWordLanguageViewModel : ViewModel
{
    private bool _isSelected;

    /// <summary>
    /// The view model of language
    /// </summary>
    public LanguageViewModel LanguageVM { get; set; }

    /// <summary>
    /// Gets or sets whether this language is selected
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;

        set
        {
            // Skipping unchanged values avoids a change notification for every row that was
            // already unticked.
            if (_isSelected == value)
                return;

            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }
}
