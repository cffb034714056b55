using System.Text.RegularExpressions;
using BelneNor.Tests.Full;
using BelneNor.Tests.Udf;
using CymeNia.Common;
using CymeNia.UDF;
using WebServicesStandIn;
using Xunit;

namespace BelneNor.Tests.Jobs;

/// <summary>
/// Issue 18, driven through the program as it starts: label files saved and opened on the phone, in cloud storage, and
/// imported from a cable-test project. The UDF reading of the saved files shares the one DI container.
/// </summary>
[Collection(nameof(DI))]
public class LabelFilesJobTests
{
    /// <summary>A new user's first run: the policy, no printer, the presets, the voice bubble.</summary>
    private static readonly string[] FirstRun =
    [
        "wait 2000", "type 2 tech@example.com", "tap 6", "wait 2000", "tap 5", "wait", "tap 4", "wait 1000", "tap 11", "wait 1000", "tap 13",
    ];

    [Fact]
    public void ALabelIsSavedUnderANameOpenedAgainRenamedDuplicatedSharedDeletedAndHandedInByAnotherApp()
    {
        using var phone = new Phone();
        var userFiles = Path.Combine(phone.Folder, "external", "files", "Express Labels");

        var output = phone.Run([.. FirstRun,
            // a blank label with a text and a circle, saved: "Rack:1" is refused, "Rack1" taken
            "tap 5", "wait 2000", "tap 13", "wait 500", "tap 18", "wait 1000", "tap 15", "wait 500", "tap 33", "wait 500", "tap 22", "wait 1000",
            "tap 6", "wait 500", "tap 20", "wait 1000", "type 1 Rack:1", "tap 3", "wait 300", "type 1 Rack1", "tap 3", "wait 500", "tap 2",
            // opened from the recent files, saved as Rack1copy
            "tap 1", "wait 2000", "tap 12", "wait 3000",
            "tap 6", "wait 500", "tap 22", "wait 1000", "type 1 Rack1copy", "tap 3", "wait 500", "tap 2", "wait 500", "tap 1", "wait 2000",
            // Rack1copy renamed: Rack1 is taken, Rack2 is not; Rack2 duplicated, shared, its copy deleted
            "tap 13", "wait 500", "tap 18", "wait 1000", "type 1 Rack1", "tap 3", "wait 500", "tap 1", "type 1 Rack2", "tap 3", "wait 1000",
            "tap 13", "wait 500", "tap 19", "wait 1000", "tap 15", "wait 500", "tap 23", "wait 500",
            "tap 13", "wait 500", "tap 22", "wait 500", "tap 21", "wait 1000",
            // Rack1 opened from the open-label view
            "tap 2", "wait 1500", "tap 2", "wait 1500", "tap 3", "wait 3000"]);

        // the name with a colon stayed in the name popup through OK and after
        Assert.Equal(3, Regex.Matches(output, @"\[1\] Entry ""Rack:1""").Count);
        Assert.Contains("\"SaveLabelView_Overwrite\"", output);
        Assert.Matches(@"I/ShareSheet: shared \S+/cache/Rack2\.BWS", output);
        Assert.Equal(["Rack1.BWS", "Rack2.BWS"], Directory.GetFiles(userFiles).Select(Path.GetFileName).Order());
        // Rack2 was written by the editor from Rack1 as it opened again: the same objects
        Assert.Collection(Objects(Path.Combine(userFiles, "Rack1.BWS")),
            circle => Assert.Equal("PolyPolyLineEntity", circle), text => Assert.StartsWith("RichTextEntity ", text));
        Assert.Equal(Objects(Path.Combine(userFiles, "Rack1.BWS")), Objects(Path.Combine(userFiles, "Rack2.BWS")));
        Assert.Matches(@"^--- BelneNor\.Pages\.EditorPage[^\n]*\n[^\n]*\n  \[2\] Label ""Rack1\.BWS""", Phone.LastScreen(output));

        // another app hands the phone a label, then a file of a kind the app does not open
        var handed = Directory.CreateDirectory(Path.Combine(phone.Folder, "mail")).FullName;
        File.Copy(Path.Combine(userFiles, "Rack2.BWS"), Path.Combine(handed, "Panel7.bws"));
        File.WriteAllText(Path.Combine(handed, "manual.pdf"), "%PDF-1.4");

        output = phone.Run("intent view " + Path.Combine(handed, "Panel7.bws"), "wait 3000", "intent view " + Path.Combine(handed, "manual.pdf"), "wait 1000");

        Assert.Contains("[2] Label \"Panel7.bws\"", output);
        Assert.Equal(Objects(Path.Combine(userFiles, "Rack2.BWS")), Objects(Path.Combine(userFiles, "Panel7.bws")));
        Assert.Contains("\"The file could not be opened.\"", Phone.LastScreen(output));
    }

    [Fact]
    public void CloudStorageOffersTheProvidersSignsInBrowsesOpensALabelAndAsksAgainAfterSigningOut()
    {
        using var phone = new Phone();
        var cloud = Directory.CreateDirectory(Path.Combine(phone.Folder, "cloud", "Site-A", "Racks")).Parent!.Parent!.FullName;
        File.WriteAllText(Path.Combine(cloud, "Site-A", "Broken.bws"), "not a label");
        File.WriteAllText(Path.Combine(cloud, "Site-A", "cables.csv"), "Name\nA1\n");
        using var web = StartWebServices(phone, Path.Combine(phone.Folder, "cabletest"));
        phone.Settings["CLOUD_FILE_SERVICE_FOLDER"] = cloud;

        // a label of the phone's own put in the cloud folder
        phone.Run([.. FirstRun, "tap 5", "wait 2000", "tap 6", "wait 500", "tap 20", "wait 1000", "type 1 Panel7", "tap 3", "wait 500"]);
        File.Copy(Path.Combine(phone.Folder, "external", "files", "Express Labels", "Panel7.BWS"), Path.Combine(cloud, "Site-A", "Racks", "Panel7.bws"));
        File.Delete(Path.Combine(phone.Folder, "external", "files", "Express Labels", "Panel7.BWS"));

        var output = phone.Run("tap 2", "wait 1500", "show",
            // Dropbox: signed in, Site-A: the broken label refused (back to the locations), then Site-A/Racks/Panel7.bws opened
            "tap 6", "wait 2000", "tap 2", "wait 1500", "tap 4", "wait 2000", "tap 1", "wait 500",
            "tap 6", "wait 2000", "tap 2", "wait 1500", "tap 3", "wait 1500", "tap 4", "wait 3000",
            // home (never saving on leaving), signed out from the settings' cloud page, then Dropbox again
            "tap 1", "wait 1000", "tap 3", "wait 2000", "tap 1", "wait 1000", "tap 19", "wait 1500", "tap 1", "wait 1500", "tap 2", "wait 1500",
            "tap 6", "wait 2000");

        var offered = Regex.Match(output, @"> show\n(.*?)\n> ", RegexOptions.Singleline).Groups[1].Value;
        Assert.All(new[] { "Dropbox", "Google Drive", "OneDrive", "Box" }, name => Assert.Contains($"Label \"{name}\"", offered));
        Assert.Contains("There was an error loading the file.", output);
        Assert.DoesNotContain("cables.csv", output);
        Assert.Contains("[2] Label \"Panel7.bws\"", output);
        Assert.True(File.Exists(Path.Combine(phone.Folder, "external", "files", "Express Labels", "Panel7.bws")));
        Assert.Equal(2, Regex.Matches(output, @"I/Browser: signed in at https://www\.dropbox\.com/oauth2/authorize").Count);
        Assert.Matches(@"^--- BelneNor\.Pages\.FileBrowserPage[^\n]*\n[^\n]*\n[^\n]*\n  ListView 1 items", Phone.LastScreen(output));
    }

    [Fact]
    public void ALabelSetOfACableTestProjectComesIntoTheEditor()
    {
        using var phone = new Phone();
        var cableTest = Path.Combine(phone.Folder, "cabletest");
        Directory.CreateDirectory(Path.Combine(cableTest, "acme", "bldg1", "cat6a"));
        Directory.CreateDirectory(Path.Combine(cableTest, "acme", "bldg2"));
        File.WriteAllText(Path.Combine(cableTest, "users.json"), """[{ "id": "1001", "email": "tech@example.com", "password": "Secret-42", "organizations": ["acme"] }]""");
        File.WriteAllText(Path.Combine(cableTest, "acme", "organization.json"), """{ "name": "Acme Networks" }""");
        File.WriteAllText(Path.Combine(cableTest, "acme", "bldg1", "project.json"), """{ "name": "Building 1" }""");
        File.WriteAllText(Path.Combine(cableTest, "acme", "bldg2", "project.json"), """{ "name": "Building 2" }""");
        File.WriteAllText(Path.Combine(cableTest, "acme", "bldg1", "cat6a", "testsetup.json"), """{ "description": "Cat 6A Permanent Link" }""");
        File.WriteAllText(Path.Combine(cableTest, "acme", "bldg1", "cat6a", "panelB.json"), """{ "type": "List", "name": "Panel B", "labels": ["B-01", "B-02"] }""");
        File.WriteAllText(Path.Combine(cableTest, "acme", "bldg1", "cat6a", "rackA.json"), """{ "type": "Sequential", "start": "A001", "stop": "A004" }""");
        using var web = StartWebServices(phone, cableTest);

        var output = phone.Run([.. FirstRun,
            // a spreadsheet text box on a blank label, its file from LinkWare Live
            "tap 5", "wait 2000", "tap 13", "wait 500", "tap 42", "wait 500", "tap 19", "wait 2000", "tap 21", "wait 1500", "tap 6", "wait 1500",
            // a wrong password first
            "type 1 tech@example.com", "type 2 wrong", "tap 3", "wait 1500", "tap 1", "type 2 Secret-42", "tap 3", "wait 2000",
            // Acme Networks, Building 1, Cat 6A Permanent Link, A001 to A004; its first row is no header
            "tap 1", "wait 1500", "tap 1", "wait 1500", "tap 1", "wait 1500", "tap 2", "wait 3000", "toggle 24", "wait 1000"]);

        Assert.Contains("Label \"Unauthorized\"", output);
        Assert.Contains("Label \"Building 2\"", output);
        var screen = Phone.LastScreen(output);
        Assert.Contains("Label \"A001 to A004.csv\"", screen);
        Assert.Contains("Label \"A001, A002, A003, A004\"", screen);
        Assert.Equal(["A001", "A002", "A003", "A004"],
            File.ReadAllLines(Path.Combine(phone.Folder, "external", "files", "Express Labels", "Building 1", "Cat 6A Permanent Link", "A001 to A004.csv")));
    }

    /// <summary>The web stand-in for this phone: the cable-test cloud of the folder, and the network the app checks for.</summary>
    private static StandInWebServices StartWebServices(Phone phone, string cableTestFolder)
    {
        var web = new StandInWebServices().Start(0, cableTestFolder, Path.Combine(phone.Folder, "certificates"));
        phone.Settings["HTTPS_PROXY"] = $"http://127.0.0.1:{web.Port}";
        phone.Settings["SSL_CERT_FILE"] = web.CertificatePath;
        return web;
    }

    /// <summary>The objects of a label file's first side, each by kind (a text by its text).</summary>
    private static string[] Objects(string file)
    {
        UdfTestServices.Register();
        using var stream = File.OpenRead(file);
        var design = new UdfSerializer().Deserialize(stream, out _);
        return design.FirstSide.LabelEntities.Select(e => e is RichTextEntity text ? "RichTextEntity " + text.Value.Text : e.GetType().Name).Order().ToArray();
    }
}
