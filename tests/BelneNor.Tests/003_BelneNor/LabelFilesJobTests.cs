using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using BelneNor.Tests.Full;
using BelneNor.Tests.Udf;
using CymeNia.Common;
using CymeNia.UDF;
using WebServicesStandIn;
using Xunit;

namespace BelneNor.Tests.Jobs;

/// <summary>
/// Label files, driven through the program as it starts: saved and opened on the phone, in cloud storage, and
/// imported from a cable-test project. The UDF reading of the saved files shares the one DI container.
/// </summary>
[Collection(nameof(DI))]
public class LabelFilesJobTests
{
    [Fact]
    public void ALabelIsSavedUnderANameOpenedAgainRenamedDuplicatedSharedDeletedAndHandedInByAnotherApp()
    {
        using var phone = new Phone();
        var userFiles = phone.UserFiles;

        var output = phone.Run([.. Phone.FirstRun,
            // a blank label with a text and a circle, saved: "Rack:1" is refused, "Rack1" taken
            "tap \"Blank\"", "tap \"fab_add\"", "tap \"Text\"", "wait \"Value\"", "tap \"fab_add\"", "tap \"Shape\"",
            "tap \"ic_circle\"", "tap \"ic_more_vert_white\"", "tap \"Save file\"", "wait \"SaveLabelPopup\"",
            "type \"New label 1.BWS\" Rack:1", "tap \"OK\"", "wait 300", "type \"Rack:1\" Rack1", "tap \"OK\"", "tap \"Got it\"",
            // opened from the recent files, saved as Rack1copy
            "tap \"baseline_home\"", "wait \"Recent files\"", "tap \"Rack1.BWS\"", "tap \"ic_more_vert_white\"", "tap \"Save file as\"",
            "wait \"SaveLabelPopup\"", "type \"Rack1.BWS\" Rack1copy", "tap \"OK\"", "tap \"Got it\"", "tap \"baseline_home\"",
            // Rack1copy (the first recent file) renamed: Rack1 is taken, Rack2 is not; Rack2 duplicated, shared (the second), its copy deleted
            "wait \"Recent files\"", "tap 13", "tap \"Rename\"", "wait \"SaveLabelPopup\"", "type \"Rack1copy.BWS\" Rack1", "tap \"OK\"",
            "wait \"is already in use\"", "tap \"OK\"", "type \"Rack1\" Rack2", "tap \"OK\"",
            "wait \"Rack2.BWS\"", "tap 13", "tap \"Duplicate\"", "wait \"Rack2 - Copy.BWS\"", "tap 15", "tap \"Share\"",
            "tap 13", "tap \"Delete\"", "tap \"Delete\"",
            // Rack1 opened from the open-label view
            "tap \"ic_folder_white\"", "tap \"menu_btn_open\"", "tap \"Rack1.BWS\"", "wait \"EditorPage\""]);

        // the name with a colon stayed in the name popup through OK and after
        Assert.Equal(3, Regex.Matches(output, @"\[1\] Entry ""Rack:1""").Count);
        Assert.Contains("\"The name Rack1.BWS is already in use.\"", output);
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

        output = phone.Run("intent view " + Path.Combine(handed, "Panel7.bws"), "wait \"Panel7.bws\"", "intent view " + Path.Combine(handed, "manual.pdf"),
            "wait \"The file could not be opened.\"");

        Assert.Contains("[2] Label \"Panel7.bws\"", output);
        Assert.Equal(Objects(Path.Combine(userFiles, "Rack2.BWS")), Objects(Path.Combine(userFiles, "Panel7.bws")));
        Assert.Contains("\"The file could not be opened.\"", Phone.LastScreen(output));
    }

    [Fact]
    public void ANewLabelSharedWhileSavingIsAlwaysIsSavedUnderTheNameTypedAndThatFileShared()
    {
        using var phone = new Phone();

        var output = phone.Run([.. Phone.FirstRun,
            // a blank label with a text left by the back button: saving set to always, the label saved as Rack3
            "tap \"Blank\"", "tap \"fab_add\"", "tap \"Text\"", "wait \"Value\"", "back", "tap \"ALWAYS\"",
            "wait \"SaveLabelPopup\"", "type \"New label 1.BWS\" Rack3", "tap \"OK\"",
            // another blank label with a text shared from the editor's menu: saved first, as Rack4
            "tap \"Blank\"", "tap \"fab_add\"", "tap \"Text\"", "wait \"Value\"", "tap \"ic_more_vert_white\"", "tap \"Share\"",
            "wait \"SaveLabelPopup\"", "type \"New label 1.BWS\" Rack4", "tap \"OK\"", "wait 1500"]);

        Assert.Matches(@"I/ShareSheet: shared \S+/cache/Rack4\.BWS", output);
        Assert.Equal(["Rack3.BWS", "Rack4.BWS"], Directory.GetFiles(phone.UserFiles).Select(Path.GetFileName).Order());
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
        phone.Run([.. Phone.FirstRun, "tap \"Blank\"", "tap \"ic_more_vert_white\"", "tap \"Save file as\"", "wait \"SaveLabelPopup\"",
            "type \"New label 1.BWS\" Panel7", "tap \"OK\"", "wait \"Changes saved\""]);
        File.Copy(Path.Combine(phone.UserFiles, "Panel7.BWS"), Path.Combine(cloud, "Site-A", "Racks", "Panel7.bws"));
        File.Delete(Path.Combine(phone.UserFiles, "Panel7.BWS"));

        var output = phone.Run("tap \"ic_folder_white\"", "wait \"Open from\"", "show",
            // Dropbox: signed in, Site-A: the broken label refused (back to the locations), then Site-A/Racks/Panel7.bws opened
            "tap \"menu_btn_dropbox\"", "tap \"Site-A\"", "tap \"Broken.bws\"", "tap \"OK\"",
            "tap \"menu_btn_dropbox\"", "tap \"Site-A\"", "tap \"Racks\"", "tap \"Panel7.bws\"",
            // home, signed out from the settings' cloud page, then Dropbox again
            "tap \"baseline_home\"", "tap \"toolbar menu\"", "tap \"Cloud\"", "tap \"Dropbox\"", "tap \"ic_folder_white\"",
            "tap \"menu_btn_dropbox\"", "wait \"Site-A\"");

        var offered = Regex.Match(output, @"> show\n(.*?)\n> ", RegexOptions.Singleline).Groups[1].Value;
        Assert.All(new[] { "Dropbox", "Google Drive", "OneDrive", "Box" }, name => Assert.Contains($"Label \"{name}\"", offered));
        Assert.Contains("There was an error loading the file.", output);
        Assert.DoesNotContain("cables.csv", output);
        Assert.Contains("[2] Label \"Panel7.bws\"", output);
        Assert.True(File.Exists(Path.Combine(phone.UserFiles, "Panel7.bws")));
        Assert.Equal(2, Regex.Matches(output, @"I/Browser: signed in at https://www\.dropbox\.com/oauth2/authorize").Count);
        Assert.Matches(@"^--- BelneNor\.Pages\.FileBrowserPage[^\n]*\n[^\n]*\n[^\n]*\n  ListView 1 items", Phone.LastScreen(output));
    }

    [Fact]
    public void ASpreadsheetLabelWhoseFileIsGoneKeepsItsRowsInTheOrderAsked()
    {
        using var phone = App.EditorJobTests.PhoneThatHasSeenTheInputTypesHints();
        var csv = Path.Combine(Directory.CreateDirectory(phone.UserFiles).FullName, "cables.csv");
        File.WriteAllText(csv, "Name,Rack\nA1,R1\nA2,R2\nA3,R3\n");
        // applied with a tap beside the spreadsheet tab, which the object's second tap opens again
        string[] apply = ["tap \"BoxView\"", "wait 2000", "tap \"RichTextShape\"", "wait 1500", "tap \"RichTextShape\"", "wait \"Order\""];

        // a spreadsheet text box from cables.csv, its rows then made descending, saved as Rack5
        phone.Run([.. Phone.FirstRun,
            "tap \"Blank\"", "tap \"fab_add\"", "tap \"Spreadsheet\"", "tap \"Text box\"", "tap \"menu_btn_open\"", "tap \"cables.csv\"",
            "wait \"A1, A2, A3\"", .. apply, "pick \"Ascending\" Descending", "wait \"A3, A2, A1\"", .. apply,
            "tap \"ic_more_vert_white\"", "tap \"Save file\"", "wait \"SaveLabelPopup\"", "type \"New label 1.BWS\" Rack5", "tap \"OK\"",
            "wait \"Changes saved\""]);
        File.Delete(csv);

        // Rack5 opened again without its file: its rows applied again as they are, then ascending
        var output = phone.Run(["tap \"Rack5.BWS\"", "wait \"EditorPage\"", "wait 2000", "tap \"RichTextShape\"", "wait 1500",
            "tap \"RichTextShape\"", "wait \"A3, A2, A1\"", .. apply, "show", "pick \"Descending\" Ascending", .. apply, "show"]);

        Assert.Contains("Label \"A3, A2, A1\"", Phone.Screen(output, "show"));
        Assert.Contains("Label \"A1, A2, A3\"", Phone.Screen(output, "show", 2));
    }

    [Theory]
    [InlineData("Panel7.bws", true)]
    [InlineData("Panel8.bws", false)]
    public async Task BaiduCloudTellsWhetherALabelIsInAFolder(string name, bool exists)
    {
        // the cloud's file list of /Site-A, served on this host
        var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var cloud = new HttpListener();
        cloud.Prefixes.Add($"http://127.0.0.1:{port}/");
        cloud.Start();
        _ = Task.Run(async () =>
        {
            var context = await cloud.GetContextAsync();
            var body = Encoding.UTF8.GetBytes("""{ "errno": 0, "list": [{ "fs_id": 1, "isdir": 0, "server_filename": "Panel7.bws", "path": "/Site-A/Panel7.bws" }] }""");
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });

        var service = new BelneNor.Baidu.BaiduCloudFileService($"http://127.0.0.1:{port}") { Token = "t" };

        Assert.Equal(exists, await service.FileExists(new CloudFileProvider.ServiceProxy.RequestObjects.PathRequest { Path = "/Site-A/" + name }));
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

        var output = phone.Run([.. Phone.FirstRun,
            // a spreadsheet text box on a blank label (the editor opens the file locations for its file), its file from LinkWare Live
            "tap \"Blank\"", "tap \"fab_add\"", "tap \"Spreadsheet\"", "tap \"Text box\"", "tap \"menu_btn_fluke\"",
            // a wrong password first
            "type \"Email address\" tech@example.com", "type \"Password\" wrong",
            "tap \"Log in\"", "tap \"OK\"", "type \"Password\" Secret-42", "tap \"Log in\"",
            // Acme Networks, Building 1, Cat 6A Permanent Link, A001 to A004; its first row is no header (the first switch)
            "tap \"Acme Networks\"", "tap \"Building 1\"", "tap \"Cat 6A Permanent Link\"", "tap \"A001 to A004\"", "wait \"A001 to A004.csv\"",
            "toggle \"Switch on\"", "wait \"A001, A002, A003, A004\""]);

        Assert.Contains("Label \"Unauthorized\"", output);
        Assert.Contains("Label \"Building 2\"", output);
        var screen = Phone.LastScreen(output);
        Assert.Contains("Label \"A001 to A004.csv\"", screen);
        Assert.Contains("Label \"A001, A002, A003, A004\"", screen);
        Assert.Equal(["A001", "A002", "A003", "A004"],
            File.ReadAllLines(Path.Combine(phone.UserFiles, "Building 1", "Cat 6A Permanent Link", "A001 to A004.csv")));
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
