/*
 * Tests the mobile file browser against two sources: a temp folder listed through
 * CloudFileService, and a file service whose listings always throw. The first test follows the
 * page's setup order (service, extensions, loading text, page size, NavigateToPath, then
 * SetFilebrowserView) and taps rows of the browser's one ListView. The row test builds a cell from
 * the list's item template and rebinds it. The error tests share Browse, which navigates and
 * collects FileBrowserErrorEncountered events.
 */
using System.Globalization;
using System.Net;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using CloudFileProvider.UI.Mobile;
using CloudFileProvider.UI.Mobile.ViewModels;
using CloudFileProvider.UI.Mobile.Views;
using Microsoft.Maui.Controls;
using SyranexWebAPI.Models;
using Xunit;

namespace BelneNor.Tests.CloudFileProviderUIMobile;

/// <summary>
/// Tests in one xUnit collection never run in parallel, so the shared app, the environment variable
/// and the culture these tests change are not altered under another test.
/// </summary>
[Collection("MAUI application")]
public class FileBrowserTests : IDisposable
{
    readonly string _folder = Directory.CreateTempSubdirectory("filebrowser").FullName;

    readonly CultureInfo _culture = CultureInfo.CurrentCulture;

    public void Dispose()
    {
        Directory.Delete(_folder, true);
        // Clears the folder setting and restores the culture, both process-wide and changed by the
        // tests below.
        Environment.SetEnvironmentVariable(CloudFileService.FolderSetting, null);
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = _culture;
    }

    [Fact]
    public async Task BrowsesIntoAFolderAndPicksAFile()
    {
        // At the root only the Labels folder should show, since readme.csv lacks the .pms
        // extension. Inside Labels, notes.txt is filtered out while pipe.PMS matches .pms
        // regardless of case.
        Directory.CreateDirectory(Path.Combine(_folder, "Labels", "Old"));
        File.WriteAllText(Path.Combine(_folder, "Labels", "pipe.PMS"), "label");
        File.WriteAllText(Path.Combine(_folder, "Labels", "notes.txt"), "text");
        File.WriteAllText(Path.Combine(_folder, "readme.csv"), "a,b");
        Environment.SetEnvironmentVariable(CloudFileService.FolderSetting, _folder);

        var app = TestApp.Start();
        var browser = new FileBrowser();
        app.Page.Content = browser;
        var service = new CloudFileService("http://127.0.0.1/api/") { RootFolderPath = [], DefaultFolderPath = [] };
        FileModel selected = null;
        browser.FileSelected += (_, e) => selected = e.File;
        var spinners = new List<string>();
        // Every modal pushed is taken to be the loading spinner, and its text is recorded to check
        // that each load shows LoadingString.
        app.Windows[0].ModalPushed += (_, e) => spinners.Add(((SpinnerViewModel)((ContentPage)e.Modal).Content.BindingContext).Text);

        // As the app's file browser page sets it up.
        browser.FileService = service;
        browser.FileExtensions = [".pms"];
        browser.LoadingString = "Loading files";
        browser.PageSize = 20;
        await browser.NavigateToPath(service.DefaultFolderPath);
        browser.SetFilebrowserView();

        Assert.True(browser.IsAtRoot);
        Assert.Equal(["/Labels"], browser.Files.Select(f => f.Path));

        var list = (ListView)browser.Children.Single();
        // Row 0 is the Labels folder, so this tap navigates into it instead of raising
        // FileSelected.
        list.NotifyRowTapped(0);

        Assert.Equal(["Labels"], browser.CurrentPath);
        Assert.False(browser.IsAtRoot);
        Assert.Equal(["/Labels/Old", "/Labels/pipe.PMS"], browser.Files.Select(f => f.Path));
        Assert.Null(selected);

        // Row 1 is the file pipe.PMS, listed after the Old folder, so this tap selects it.
        list.NotifyRowTapped(1);

        Assert.Equal("/Labels/pipe.PMS", selected.Path);
        // Each load showed the spinner and closed it again.
        Assert.Equal(["Loading files", "Loading files"], spinners);
        Assert.Empty(app.Page.Navigation.ModalStack);
    }

    /// <summary>
    /// Sizes are shown in base 1024 (1536 bytes is 1.5KB, 1048576 is 1MB). A folder shows no size
    /// and the folder icon whatever its extension, and a file's icon follows its extension
    /// regardless of case.
    /// </summary>
    [Theory]
    [InlineData("/Labels/report.csv", false, 1536L, "report.csv", "3/14/24", "1.5KB", "file_csv.png")]
    [InlineData("/Labels/Photo.JPG", false, 1048576L, "Photo.JPG", "3/14/24", "1MB", "file_image.png")]
    [InlineData("/Labels/data.bin", false, 500L, "data.bin", "3/14/24", "500B", "ic_file.png")]
    [InlineData("/Labels/Old.lbl", true, 0L, "Old.lbl", "3/14/24", "", "ic_folder.png")]
    public void ShowsAFileRowWithItsNameDateSizeAndIcon(string path, bool isFolder, long size, string name, string date, string sizeText, string icon)
    {
        TestApp.Start();
        // Pins the culture so the date text does not vary by machine.
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        var browser = new FileBrowser();
        browser.SetFilebrowserView();
        var list = (ListView)browser.Children.Single();

        var cell = (ViewCell)list.ItemTemplate.CreateContent();
        cell.BindingContext = new FileModel { Path = path, IsFolder = isFolder, Size = size, ModifiedDate = new DateTime(2024, 3, 14, 9, 30, 0) };
        var row = (Grid)cell.View;

        Assert.Equal(icon, ((FileImageSource)((Image)row.Children[0]).Source).File);
        Assert.Equal(name, ((Label)row.Children[1]).Text);
        Assert.Equal(date, ((Label)row.Children[2]).Text);
        Assert.Equal(sizeText, ((Label)row.Children[3]).Text);

        // Rebinding the same cell updates the row, and a missing date shows empty text.
        cell.BindingContext = new FileModel { Path = path, ModifiedDate = null };
        Assert.Equal("", ((Label)row.Children[2]).Text);
    }

    /// <summary>
    /// A 404 means the cloud folder is missing, which is not reported. A 503 is reported with the
    /// same exception instance.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.NotFound, false)]
    [InlineData(HttpStatusCode.ServiceUnavailable, true)]
    public async Task ReportsServiceErrorsButNotAMissingCloudFolder(HttpStatusCode status, bool reported)
    {
        var error = await FileServiceApiException.Create(new HttpResponseMessage(status));
        var events = await Browse(new FailingFileService(error));

        Assert.Equal(reported ? [error] : [], events.Select(e => e.Exception));
    }

    [Fact]
    public async Task ReportsAMissingLocalFolder()
    {
        var events = await Browse(new FailingFileService(new DirectoryNotFoundException("/storage/emulated/0/Nowhere")));

        Assert.IsType<DirectoryNotFoundException>(Assert.Single(events).Exception);
    }

    static async Task<List<FileBrowserErrorEventArgs>> Browse(IFileService service)
    {
        TestApp.Start();
        var browser = new FileBrowser { FileService = service, FileExtensions = [], PageSize = 20 };
        var events = new List<FileBrowserErrorEventArgs>();
        browser.FileBrowserErrorEncountered += (_, e) => events.Add(e);

        await browser.NavigateToPath(["storage", "emulated", "0", "Nowhere"]);

        // After a failed listing the browser must leave the loading state and offer no more pages.
        Assert.False(browser.Loading);
        Assert.False(browser.CanLoadMore);
        return events;
    }

    /// <summary>
    /// A file service whose folders cannot be had: every listing throws the given exception.
    /// </summary>
    sealed class FailingFileService(Exception exception) : IFileService
    {
        public StorageProviderType StorageProvider => StorageProviderType.Local;
        public IEnumerable<string> RootFolderPath => [];
        public IEnumerable<string> DefaultFolderPath => [];
        public Task<bool> FileExists(PathRequest request) => Task.FromResult(false);
        /// <summary>
        /// These expression-bodied members throw when called instead of returning a faulted task,
        /// so the browser has to handle a synchronous throw from GetFolder.
        /// </summary>
        public Task<Stream> OpenFile(PathRequest request) => throw exception;
        public Task<FileModel> GetFolder(FolderRequest request) => throw exception;
    }
}
