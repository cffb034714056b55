/*
 * Collects a country, an optional email and a data-use choice before the app can be used, and
 * saves them to AppSettings when accepted. The constructor guesses the starting country from the
 * device's native culture and fills the picker with the native names of every country that has
 * one. The XAML binds to the page itself. Its commands are built on first read. Accept stores the
 * choices, logs them, awaits AppCommon, raises LicenseAcceptedEvent and pops the page. Decline
 * logs the refusal and quits the app.
 */
using Nager.Country;
using System.Collections.Generic;
using System.Windows.Input;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.PlatformDependencies;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace BelneNor.Pages;

public partial class PolicyAcceptPage : BaseContentPage
{
    /// <summary>
    /// Supplies both the initial country lookup and the full list that Countries and OnAccept match
    /// against.
    /// </summary>
    private CountryProvider _countryProvider = new CountryProvider();
    private List<string> _countries = new List<string>();

    private ICommand _declineCommand;
    private ICommand _acceptCommand;
    private ICommand _termsOfServiceTappedCommand;
    private ICommand _privacyPolicyTappedCommand;

    private IEnumerable<ICountryInfo> _countriesList;
    private bool _useData;

    /// <summary>
    /// Set only as the last constructor step, so a picker change raised before construction
    /// finishes is not logged as a user selection.
    /// </summary>
    private readonly bool _isInitialized;

    public ICommand DeclineCommand
    {
        get
        {
            if (_declineCommand == null)
            {
                _declineCommand = new Command(() =>
                {
                    // Records the refusal before quitting, because nothing runs after Quit.
                    Common.Analytics?.LogEvent("Environment", "Privacy Policy Page Accepted", "false");
                    Application.Current.Quit();
                });
            }
            return _declineCommand;
        }
    }

    public ICommand AcceptCommand
    {
        get
        {
            if (_acceptCommand == null)
            {
                // The can-execute check always allows running, and any exception thrown from
                // OnAccept is logged rather than rethrown.
                _acceptCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnAccept, (_) => true, (ex) => 
                {
                    CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), ex, "Error when tapping accept.");
                });
            }
            return _acceptCommand;
        }
    }

    public ICommand TermsOfServiceTappedCommand
    {
        get
        {
            if (_termsOfServiceTappedCommand == null)
            {
                _termsOfServiceTappedCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand(async () =>
                {
                    await Common.CustomNavigation.PushAsync(new LicensePage(false));
                    AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "About Accessed", $"License Accessed"));
                });
            }
            return _termsOfServiceTappedCommand;
        }
    }

    public ICommand PrivacyPolicyTappedCommand
    {
        get
        {
            if (_privacyPolicyTappedCommand == null)
            {
                _privacyPolicyTappedCommand = new Command(() =>
                {
                    Common.ShowPrivacyPolicy();
                });
            }
            return _privacyPolicyTappedCommand;
        }
    }

    public string PageTitleString => Common.IsELMLite ? "AppName_Lite".Localize() : "AppName".Localize();

    public string EmailText { get; set; }
    public string Country { get; set; }
    public List<string> Countries => _countries;

    public bool UseData
    {
        get => _useData;
        set
        {
            // The value is stored before it is logged, so the analytics event reports the new
            // state.
            _useData = value;
            AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "Privacy Policy Page Use Data Checked", $"{_useData}"));
        }
    }

    /// <summary>
    /// Country is compared with this exact string; on a match the toggle is hidden and OnAccept
    /// stores consent as true.
    /// </summary>
    public bool ShowUseData => Country != "United States";

    public Color AppBackgroundColor => Common.IsELMLite ? (Color)Application.Current.Resources["ELMLiteAppBarColor"] : (Color)Application.Current.Resources["AppBarColor"];

    public event EventHandler LicenseAcceptedEvent;

    public PolicyAcceptPage()
    {
        AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "Privacy Policy Page Accessed", null));

        var native = Common.GetInstance<ICultureService>().GetNativeCulture().Split('-');
        // Takes the last hyphen-separated part as the region code, for example "de-AT" gives "AT"
        // and "zh-Hans-CN" gives "CN". A culture with no hyphen, such as "fr", falls back to "US".
        string code = native.Length > 1 ? native[native.Length - 1] : "US";
        try
        {
            Country = _countryProvider.GetCountry(code)?.NativeName;
        }
        catch (Exception ex)
        {
            // If the lookup throws for an unexpected region code, it is logged and the US entry is
            // used instead.
            CymeNia.Logging.ProxyLogger.Instance.Error(typeof(PolicyAcceptPage), ex, $"Error when getting country from code: {code}");
            Country = _countryProvider.GetCountry("US")?.NativeName;
        }
        AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "Privacy Policy Page Initial Country", Country));

        _countriesList = _countryProvider.GetCountries();
        foreach (var country in _countriesList)
        {
            // Skips entries without a native name, because the picker shows and matches only by
            // that name.
            if (country != null && !string.IsNullOrEmpty(country.NativeName))
            {
                _countries.Add(country.NativeName);
            }
        }
        NavigationPage.SetHasBackButton(this, false);

        InitializeComponent();

        // The XAML bindings resolve against the page's own properties, since there is no separate
        // view model.
        BindingContext = this;

        _isInitialized = true;
    }

    public async Task OnAccept()
    {
        // Maps the displayed native name back to the country record. If no record matches,
        // AppSettings.Country is set to null.
        var selectedCountry = _countriesList.FirstOrDefault(c => c.NativeName == Country);
        AppSettings.Country = selectedCountry?.CommonName;
        AppSettings.Email = EmailText;
        AppSettings.UsePersonalData = ShowUseData ? UseData : true;
        using (AnalyticsHelper.StartSuperEvent("PrivacyPolicyActionSuperEvent"))
        {
            AnalyticsHelper.TryLogAnalytics(() =>
            {
                Common.Analytics?.LogEvent("Environment", "Privacy Policy Page Accepted", "true");
                Common.Analytics?.LogEvent("Environment", "Privacy Policy Page Country Submitted", Country);
                Common.Analytics?.LogEvent("Environment", "Privacy Policy Page Email Is Valid", $"{EmailText.IsValidEmail()}");
                Common.Analytics?.LogEvent("Environment", "Privacy Policy Page Use Data Submitted", $"{UseData}");
            });
        }

        await AppCommon.SendToEloqua();

        // Listeners are notified before the page is popped, so they run while it is still on the
        // navigation stack.
        LicenseAcceptedEvent?.Invoke(this, null);
        await Common.CustomNavigation.PopAsync();
    }

    private void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        if (this._isInitialized)
        {
            AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "Privacy Policy Page Country Selected", $"{Country}"));
        }
        // ShowUseData is computed from Country, whose setter raises no change notification, so the
        // binding is refreshed here after each selection.
        OnPropertyChanged(nameof(this.ShowUseData));
    }
}
