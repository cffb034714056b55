/*
 * Builds a page listing open source packages grouped by author, read from an XML document supplied
 * by Common.OpenSourcePartnersReader. The constructor fills the list, loads the XAML, then makes
 * the page its own binding source, so the list and title property are what bindings read.
 */
using System.Xml.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;

namespace BelneNor.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class OpenSourcePartnersPage : BaseContentPage
{
    private readonly List<OpenSourceAuthorList> _openSourceMasterList = new();
    public List<OpenSourceAuthorList> OpenSourceMasterList => _openSourceMasterList;

    /// <inheritdoc />
    public OpenSourcePartnersPage()
    {
        // A plain List raises no change notices, so it is filled before the binding context is
        // set.
        InitializeOpenSourcePartnerList();

        InitializeComponent();

        BindingContext = this;
    }

    /// <summary>
    /// Initializes the open source partner list by reading the open source partners document.
    /// </summary>
    private void InitializeOpenSourcePartnerList()
    {
        var openSourceDocument = Common.OpenSourcePartnersReader();

        // A document without a root gives an empty sequence, leaving the master list empty.
        var authorLists = openSourceDocument.Root?.Elements("AuthorList") ?? [];

        foreach (var xElement in authorLists)
        {
            var authorListName = xElement.Attribute("AuthorName")?.Value ?? "None";

            var openSourceAuthorList = new OpenSourceAuthorList(authorListName);

            var openSourcePackages = xElement.Elements("Package");

            foreach (var openSourcePackage in openSourcePackages)
            {
                // Missing attributes fall back to placeholder text, for example a package without
                // Version shows "No version".
                var packageName = openSourcePackage.Attribute("PackageName")?.Value ?? "No package name";
                var packageVersion = openSourcePackage.Attribute("Version")?.Value ?? "No version";
                var packageUrl = openSourcePackage.Attribute("Url")?.Value ?? "";

                var packageInfo = new PackageInfo(packageName, packageVersion, packageUrl);
                openSourceAuthorList.PackageList.Add(packageInfo);
            }

            _openSourceMasterList.Add(openSourceAuthorList);
        }
    }

    /// <summary>
    /// Gets the page title.
    /// </summary>
    public string PageTitleString
    {
        get
        {
            // The lite build shows its own localized app name as the title.
            return Common.IsELMLite == true
                ? "AppName_Lite".Localize()
                : "AppName".Localize();
        }
    }
}
