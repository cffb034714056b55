/*
 * Checks the data files embedded in the app's assembly, each fetched by name through Resource: the
 * supported-apps JSON holds the categories the presets ask for, the custom parts XML loads as an
 * empty database, and the partners list and M710 map are present.
 */
using System.Reflection;
using System.Xml.Linq;
using BelneNor.Models.AppDefaults;
using CymeNia.LabelPartsDB;
using Xunit;

namespace BelneNor.Tests.App;

/// <summary>
/// The data files 003 ships for Common (read by the names Common asks for).
/// </summary>
public class ShippedDataTests
{
    /// <summary>
    /// Looks the stream up as "{AssemblyName}.Data.{name}" in the assembly that holds AppConstants;
    /// a missing resource gives null, so the test fails as soon as it reads it.
    /// </summary>
    private static Stream Resource(string name) =>
        typeof(AppConstants).GetTypeInfo().Assembly.GetManifestResourceStream($"{AppConstants.AssemblyName}.Data.{name}");

    [Fact]
    public void SupportedApps_HaveTheCategoriesThePresetsAskFor()
    {
        using var reader = new StreamReader(Resource("SupportedAppsData.json"));
        var categories = AppCategories.FromJson(reader.ReadToEnd());

        var ids = categories.AppCategoriesList.Select(c => c.Id).ToList();
        Assert.Contains("categoryRequired", ids);
        Assert.Contains("categoryDataComm", ids);
        // Single also fails the test if no category, or more than one, has the id
        // categoryRequired.
        Assert.Contains(categories.AppCategoriesList.Single(c => c.Id == "categoryRequired").AppsData, a => a.AppTypeId == "blank");
        // Every app in every category must name a launcher type in the AppLaunchers namespace.
        Assert.All(categories.AppCategoriesList.SelectMany(c => c.AppsData),
            a => Assert.StartsWith("BelneNor.Models.AppLaunchers.", a.LaunchType));
    }

    [Fact]
    public void CustomParts_StartsAsAnEmptyPartsDatabase()
    {
        using var stream = Resource("CustomParts.xml");
        var customParts = new PartsDatabase(XDocument.Load(stream));
        customParts.Load(true);

        Assert.Empty(customParts.Parts);
        Assert.Empty(customParts.TapeColors);
    }

    [Fact]
    public void OpenSourcePartnersAndM710Map_AreThere()
    {
        using (var stream = Resource("OpenSourcePartners.xml"))
            Assert.NotEmpty(XDocument.Load(stream).Root!.Elements("AuthorList").Elements("Package"));

        using var reader = new StreamReader(Resource("M710PartsMap.csv"));
        // Only the CSV's first line, its header, is checked.
        Assert.Contains("Old", reader.ReadLine());
    }
}
