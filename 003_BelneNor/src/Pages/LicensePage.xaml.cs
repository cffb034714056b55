/*
 * Shows the localized license text in a web view and lets the user accept it. The page binds to
 * itself, so its title, colour and ShowAccept properties drive the XAML, and Common.IsELMLite
 * selects the Lite or standard text and resources.
 */
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using SharedCommonUtilities;

namespace BelneNor.Pages;

public partial class LicensePage : BaseContentPage
{
    public bool ShowAccept { get; }
    public string PageTitleString => Common.IsELMLite ? "AppName_Lite".Localize() : "AppName".Localize();

    public Color AppBackgroundColor =>
        Common.IsELMLite
            ? (Color)Application.Current.Resources["ELMLiteAppBarColor"]
            : (Color)Application.Current.Resources["AppBarColor"];

    public event EventHandler LicenseAcceptedEvent;

    public LicensePage(bool showAccept = true)
    {
        ShowAccept = showAccept;

        if (ShowAccept)
        {
            // When acceptance is required, the navigation bar's back button is hidden.
            NavigationPage.SetHasBackButton(this, false);
        }

        InitializeComponent();
        BindingContext = this;

        var licenseTextKey = Common.IsELMLite ? "EULA_ELM_Lite" : "EULA";
        var html = licenseTextKey.Localize();
        Browser.Source = new HtmlWebViewSource { Html = html };
    }

    private void AcceptButton_OnClicked(object sender, EventArgs e)
    {
        // Handlers receive null event args and must not read them.
        LicenseAcceptedEvent?.Invoke(this, null);
    }
}
