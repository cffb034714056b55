/*
 * Exercises pipe marker data access: reading the shipped data, saving a UK custom classification
 * to a folder, reporting malformed input, and storing legend texts. Each test gets a new empty
 * folder under the temp path, created in the constructor and deleted with everything in it in
 * Dispose, which xUnit calls after each test. An empty error string means the factory succeeded.
 */
using System.Drawing;
using Pipemarkers;
using Pipemarkers.PipemarkerDataAccessLayer;
using Pipemarkers.UkPipemarker;
using Pipemarkers.UKStandard;
using Xunit;

namespace BelneNor.Tests.Pipemarkers;

public class PipemarkerDataAccessTests : IDisposable
{
    /// <summary>
    /// The GUID gives each test instance its own folder, so saved files never carry over between
    /// tests.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "pipemarkers-" + Guid.NewGuid().ToString("N"));

    public PipemarkerDataAccessTests()
    {
        Directory.CreateDirectory(_folder);
    }

    public void Dispose()
    {
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void UkCustomClassification_IsSavedInTheDataFolderAndReadBackWithItsColours()
    {
        var dataAccess = (IUKPipemarkerDataAccess)PipemarkerDataAccessFactory.GetPipemarkerDataAccess(PipemarkerStandard.UK, PipemarkerTestData.Open(), out _);
        // The custom store is opened over the empty folder, so it starts with no classifications.
        var custom = (IUKPipemarkerCustomDataAccess)PipemarkerCustomDataAccessFactory.GetPipemarkerCustomDataAccess(PipemarkerStandard.UK, _folder, out string error);
        Assert.Equal(string.Empty, error);
        Assert.Empty(custom.Classifications);
        // The custom store takes its colours from the shipped data and is attached to the main
        // data access, which saves through it.
        custom.BasicIdColors = dataAccess.BasicIdColors;
        custom.SafetyAndColorCodes = dataAccess.SafetyAndColorCodes;
        dataAccess.CustomDataAccess = custom;

        // Only one safety colour is given, so the second safety colour comes back with a null
        // name.
        dataAccess.SaveCustomClassification(new CustomUKPipemarkersClassification("Drinking water", PipemarkerTestData.UkGreen, new[] { PipemarkerTestData.UkRed }));

        Assert.True(File.Exists(Path.Combine(_folder, "CustomizedClassification.xml")));
        var saved = (UKPipemarkerClassification)Assert.Single(custom.Classifications);
        Assert.Equal("Drinking water", saved.ContentsCategory);
        Assert.Equal(Color.FromArgb(255, 0, 122, 61), saved.DefaultColorScheme.TapeColor);
        Assert.Equal(Color.FromArgb(255, 200, 16, 46), saved.SafetyAndCodeColorOne.ColorScheme.TapeColor);
        Assert.Null(saved.SafetyAndCodeColorTwo.Name);
    }

    [Fact]
    public void MalformedData_IsReportedAsAnErrorByTheGenericReader()
    {
        // An unclosed root element must come back as an error message, not as an exception from
        // the factory.
        PipemarkerDataAccessFactory.GetPipemarkerDataAccess(PipemarkerStandard.US, new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<PipemarkerData>")), out string error);

        Assert.NotEqual(string.Empty, error);
    }

    [Fact]
    public void UkLegendTexts_StartFromTheShippedListAndKeepWhatIsSaved()
    {
        var legends = new LegendTextDataAccess(_folder);
        // A new folder starts with no saved legend texts.
        Assert.Empty(legends.GetLegendTexts());

        Assert.True(legends.SaveLegendTexts("Chilled Water"));

        // A new instance over the same folder finds the saved text when asked for it in capitals.
        Assert.True(new LegendTextDataAccess(_folder).ExistLegendTexts("CHILLED WATER"));
    }
}
