/*
 * Offers the ways to pick a file to open: a local file browser, the photo gallery, a system cloud
 * picker, OAuth cloud providers and a LinkWare Live project browser. Each route ends by handing a
 * FileModel to the FileSelectedAction given to the constructor, either directly or through the
 * browser or picker it opens. The page is its own BindingContext, so XAML binds to its lazily
 * created commands and to visibility flags built from platform flags, FileTypeToOpen and
 * IsInternetConnected. The provider route authenticates, then configures an ICloudFileService and
 * opens a cloud browser. The LinkWare route swaps an auth page for a project browser and saves the
 * chosen labels to a local file.
 */
using SyranexWebAPI.Models;
using CloudFileProvider.ServiceProxy;
using BelneNor.Data;
using CymeNia.Logging;

namespace BelneNor.Pages;

using BelneNor.ViewModels;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using BelneNor.OAuth;
using Path = System.IO.Path;

using CommunityToolkit.Mvvm.Messaging.Messages;

/// <summary>
/// This page will let the user choose how they want to browse for files to open.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FileLocationPage : BaseContentPage
{
    private ICommand _localFileCommand = null;
    private ICommand _openCloudFilePickerCommand = null;
    /// <summary>
    /// Each command is built on first read and cached in its backing field, so bindings get the
    /// same instance every time; AsyncCommand runs the Task-returning handlers.
    /// </summary>
    public ICommand LocalFileCommand => _localFileCommand is null ? _localFileCommand = new AsyncCommand(OnChooseLocalFile) : _localFileCommand;
    public ICommand OpenCloudFilePickerCommand => _openCloudFilePickerCommand is null ? _openCloudFilePickerCommand = new AsyncCommand(OnOpenCloudFilePicker) : _openCloudFilePickerCommand;

    private ICommand _photoCommand = null;
    /// <summary>
    /// A plain Command runs the async void handler, so OnChoosePhoto catches its own exceptions.
    /// </summary>
    public ICommand PhotoCommand => _photoCommand is null ? _photoCommand = new Command(OnChoosePhoto) : _photoCommand;

    private ICommand _openCloudFileCommand = null;

    /// <summary>
    /// The command parameter is the provider that OnOpenCloudFile authenticates with.
    /// </summary>
    public ICommand OpenCloudFileCommand => _openCloudFileCommand is null ? _openCloudFileCommand = new Command<StorageProviderType>(OnOpenCloudFile) : _openCloudFileCommand;

    private ICommand? _flukeCommand = null;

    /// <summary>
    /// The onException callback logs any exception thrown by OnOpenFlukeCloudFile, such as a failed
    /// page push.
    /// </summary>
    public ICommand FlukeCommand =>
        _flukeCommand ?? (_flukeCommand = new AsyncCommand(
            OnOpenFlukeCloudFile,
            onException: e =>
            {
                ProxyLogger.Instance.Error(e);
            }));

    public Func<FileModel, Task> FileSelectedAction { get; }

    public FileTypeFamilies FileTypeToOpen { get; }

    /// <summary>
    /// Set true just before AuthenticateForProviderAsync runs; every result branch and both catch
    /// blocks set it back to false.
    /// </summary>
    private bool _isAuthenticating = false;

    private bool _isInternetConnected = false;

    /// <summary>
    /// Static, so one client is shared by every page instance; both the auth view model and the
    /// project browser view model get this same client.
    /// </summary>
    private static readonly HttpClient _flukeLinkWareHttpClient = new();
    /// <summary>
    /// Visible only when Common.IsBaidu is false, the page opens Csv files and the connectivity
    /// check succeeded.
    /// </summary>
    public bool ShowFlukeOption => !Common.IsBaidu && FileTypeToOpen == FileTypeFamilies.Csv && IsInternetConnected;

    public bool ShowNonBaiduProviders => !Common.IsBaidu && IsInternetConnected;

    /// <summary>
    /// The cloud storage providers the user signs in to through their OAuth settings (LinkWare Live has its own option).
    /// </summary>
    public IEnumerable<StorageProviderModel> CloudStorageProviders => CloudAppConstants.StorageProviders.Where(p => p.AuthorizeUrl != null);

    public bool ShowBaiduProvider => Common.IsBaidu && IsInternetConnected;

    public bool ShowImageOption => FileTypeToOpen is FileTypeFamilies.Image;

    public bool IsInternetConnected
    {
        get => _isInternetConnected;
        set
        {
            // The guard skips redundant notifications; the dependent Show properties are computed
            // and raise nothing of their own, so they are notified here.
            if (_isInternetConnected != value)
            {
                _isInternetConnected = value;
                OnPropertyChanged(nameof(IsInternetConnected));
                OnPropertyChanged(nameof(ShowNonBaiduProviders));
                OnPropertyChanged(nameof(ShowBaiduProvider));
                OnPropertyChanged(nameof(ShowFlukeOption));
                OnPropertyChanged(nameof(ShowCloudStorage));
            }
        }
    }

    /// <summary>
    /// Hidden in the ELMLite build even when online.
    /// </summary>
    public bool ShowCloudStorage => !Common.IsELMLite && IsInternetConnected;

    /// <summary>
    /// Gets or sets the default file path used when opening files.
    /// </summary>
    public string? DefaultFilePath { get; set; }

    /// <summary>
    /// fileSelected receives every chosen file; fileType decides which options show and which cloud
    /// handler is used.
    /// </summary>
    public FileLocationPage(Func<FileModel, Task> fileSelected, FileTypeFamilies fileType)
    {
        InitializeComponent();

        FileSelectedAction = fileSelected;
        FileTypeToOpen = fileType;

        // Setting BindingContext to the page itself also triggers OnBindingContextChanged, which
        // starts the connectivity check.
        BindingContext = this;
    }

    protected override async void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // IsInternetConnected starts false, so the online options stay hidden until this check
        // returns true.
        IsInternetConnected = await Common.ConnectedToInternet();
    }

    async Task OnChooseLocalFile()
    {
        // The browser gets FileSelectedAction directly, so a file picked there never passes back
        // through this page.
        Page page = new FileBrowserPage(new FileBrowserViewModel(
            CymeNia.Common.DI.Container.GetInstance<ILocalFileService>(),
            FileTypeToOpen,
            FileSelectedAction)
        );

        await Common.CustomNavigation.PushAsync(page);
    }

    async Task OnOpenCloudFilePicker()
    {
        // Connectivity is checked again at tap time because IsInternetConnected is only set when
        // the binding context changes.
        if (!await Common.ConnectedToInternet())
        {
            await Common.CustomNavigation.ShowNoInternetMessage();
            return;
        }

        CloudFilePickerViewModel viewModel = new();

        try
        {
            await viewModel.PickFile(FileTypeToOpen, FileSelectedAction);
        }
        catch (Exception e)
        {
            // A picker failure is logged, shown as a popup and reported to analytics; the page
            // stays open.
            ProxyLogger.Instance.Error(GetType(), e, "Error on choosing a cloud file via the file picker.");

            await Common.CustomNavigation.OpenPopupMessage(
                               "Error".Localize(),
                               "FileBrowserPage_GeneralError".Localize());
            AnalyticsHelper.TryLogAnalytics(() =>
            {
                Common.Analytics?.LogEvent("Error", "Error opening file browser", null);
            });
        }
    }

    async void OnChoosePhoto(object obj)
    {
        try
        {
            // PickPhotoAsync returns null when the user cancels, which leads to the pop below.
            var result = await MediaPicker.PickPhotoAsync();
            if (result != null)
            {
                // The photo is copied into the cache folder under its own file name; for example
                // "IMG_1.jpg" becomes CacheDirectory/IMG_1.jpg, so a later photo with the same
                // name replaces it.
                string newFile = System.IO.Path.Combine(FileSystem.CacheDirectory, System.IO.Path.GetFileName(result.FileName));

                // Create truncates an existing file, so no bytes of an earlier, longer file
                // remain after the copy.
                await using (var stream = await result.OpenReadAsync())
                await using (var newStream = File.Create(newFile))
                {
                    await stream.CopyToAsync(newStream);
                }

                FileModel file = new FileModel
                {
                    IsCloudFile = false,
                    Path = newFile
                };

                await FileSelectedAction(file);
            }
            else
            {
                // No photo chosen, so this page is popped.
                await Common.CustomNavigation.PopAsync();
            }
        }
        catch (Exception e)
        {
            ProxyLogger.Instance.Error(GetType(), e, "Error on choosing a photo.");

            await Common.CustomNavigation.OpenPopupMessage(
                       "Error".Localize(),
                       "LocationPage_UnknownImageError".Localize());

            return;
        }
    }

    /// <summary>
    /// async void because a Command runs it; the catch blocks below handle failures from
    /// authentication and navigation.
    /// </summary>
    async void OnOpenCloudFile(StorageProviderType storageProviderType)
    {
        if (!await Common.ConnectedToInternet())
        {
            await Common.CustomNavigation.ShowNoInternetMessage();
            return;
        }

        // Part files go straight to the callback; every other type is wrapped with a loading
        // spinner in OnCloudLabelFileSelected.
        Func<FileModel, Task> onCloudFileSelectedHandler = FileTypeToOpen == FileTypeFamilies.Part
            ? OnCloudPartFileSelected
            : OnCloudLabelFileSelected;

        try
        {
            // The spinner is shown only on Android, yet HideLoadingSpinner is called on every path
            // on any platform.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                await Common.CustomNavigation.ShowLoadingSpinner(
                    "Spinner_Loading".Localize());
            }

            _isAuthenticating = true;
            switch (await AuthenticationManager.Instance.AuthenticateForProviderAsync(storageProviderType))
            {
                case AuthenticationManager.AuthenticationResult.Successful:
                    {
                        _isAuthenticating = false;
                        var cloudFileService = Common.GetInstance<ICloudFileService>();
                        cloudFileService.StorageProvider = storageProviderType;
                        // Last picks the most recently stored token for this provider; if none
                        // matches it throws, which the general catch turns into an error popup and
                        // removes the stored token.
                        cloudFileService.Token = CloudProviderTokenManager.CloudProviderTokens.Last(cp => cp.StorageProvider == storageProviderType).AccessToken;
                        // New empty lists make the browser start without any folder path the
                        // service instance held before.
                        cloudFileService.RootFolderPath = new List<string>();
                        cloudFileService.DefaultFolderPath = new List<string>();

                        await Common.CustomNavigation.HideLoadingSpinner();

                        await Common.NavigateToCloudFileBrowser(FileTypeToOpen, onCloudFileSelectedHandler, cloudFileService);
                        break;
                    }
                // A cancel is only logged: no popup, and the stored token is kept.
                case AuthenticationManager.AuthenticationResult.Cancelled:
                    _isAuthenticating = false;
                    ProxyLogger.Instance.Warn(GetType(), $"Cancelled authentication with cloud provider {storageProviderType}.");
                    await Common.CustomNavigation.HideLoadingSpinner();
                    break;
                // Any other result shows an error and removes this provider's stored token.
                default:
                    _isAuthenticating = false;
                    ProxyLogger.Instance.Warn(GetType(), $"Failed to authenticate with cloud provider {storageProviderType}.");
                    await Common.CustomNavigation.HideLoadingSpinner();
                    await Common.CustomNavigation.OpenPopupMessage(
                        "Error".Localize(),
                        "CloudAuthPage_ErrorAuthenticating".Localize());
                    CloudProviderTokenManager.RemoveStoredProviderToken(storageProviderType);
                    break;
            }
        }
        catch (TaskCanceledException e)
        {
            // Handled like a cancel result: no popup and no token removal; this catch must come
            // before the general one because TaskCanceledException derives from Exception.
            _isAuthenticating = false;
            ProxyLogger.Instance.Error(GetType(), e, $"Authentication with cloud provider {storageProviderType} was cancelled.");
            await Common.CustomNavigation.HideLoadingSpinner();
        }
        catch (Exception e)
        {
            _isAuthenticating = false;
            ProxyLogger.Instance.Error(GetType(), e, $"Failed to authenticate with cloud provider {storageProviderType}.");
            await Common.CustomNavigation.HideLoadingSpinner();
            await Common.CustomNavigation.OpenPopupMessage(
                "Error".Localize(),
                "CloudAuthPage_ErrorAuthenticating".Localize());
            CloudProviderTokenManager.RemoveStoredProviderToken(storageProviderType);
        }
    }

    async Task OnCloudLabelFileSelected(FileModel fileModel)
    {
        // The spinner covers the whole callback, which may download and open the file.
        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
        await FileSelectedAction(fileModel);
        await Common.CustomNavigation.HideLoadingSpinner();
    }

    async Task OnCloudPartFileSelected(FileModel fileModel)
    {
        await FileSelectedAction(fileModel);
    }

    async Task OnOpenFlukeCloudFile()
    {
        if (!await Common.ConnectedToInternet())
        {
            await Common.CustomNavigation.ShowNoInternetMessage();
            return;
        }

        // The auth page calls UserAuthenticatedAction with an id and a remember token once the
        // user signs in.
        FlukeLinkWareAuthPage page = new FlukeLinkWareAuthPage(
            viewModel: new FlukeLinkWareAuthViewModel(_flukeLinkWareHttpClient)
            {
                StorageProviderName = "Fluke LinkWare Live",
                StorageProviderType = StorageProviderType.FlukeLinkWareLive,
                UserAuthenticatedAction = (id, rememberToken) =>
                {
                    // The action is synchronous, so navigation is started without awaiting and its
                    // errors are only logged.
                    NavigateToLinkWareLiveProjectBrowser(id, rememberToken).SafeFireAndForget(ex =>
                    {
                        ProxyLogger.Instance.Error(ex);
                    });
                }
            });

        await Common.CustomNavigation.PushAsync(page);
    }

    async Task NavigateToLinkWareLiveProjectBrowser(string id, string rememberToken)
    {
        var projectBrowserViewModel = new FlukeLinkWareProjectBrowserViewModel(
            client: _flukeLinkWareHttpClient,
            onLabelSelected: OnLabelSetSelectedFromLinkWareLive,
            cDataId: id,
            rememberToken: rememberToken);

        var fileBrowserPage = new FlukeLinkWareProjectBrowserPage(projectBrowserViewModel);

        // The auth page is popped before the project browser is pushed, so going back returns to
        // this page.
        await Common.CustomNavigation.PopAsync();

        await Common.CustomNavigation.PushAsync(fileBrowserPage);
    }

    /// <summary>
    /// async void because the project browser calls it as a callback; the finally block hides the
    /// spinner on success and on failure.
    /// </summary>
    async void OnLabelSetSelectedFromLinkWareLive(LinkWareLabels labels)
    {
        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Downloading");

        try
        {
            var fileLocationPageModel = new FileModel();

            using (Stream fileStream = new MemoryStream())
            using (var writer = new StreamWriter(fileStream))
            {
                // Each label is written on its own line into an in-memory stream.
                foreach (var line in labels.Labels)
                {
                    writer.WriteLine(line);
                }

                // Flush moves the writer's buffer into the MemoryStream, and rewinding lets
                // SaveFileAsync read from the first byte.
                writer.Flush();
                fileStream.Position = 0; // reset stream position

                // The path nests as project name, then test setup description, then file name; for
                // example "ProjA", "Setup1", "labels.csv" gives ProjA/Setup1/labels.csv.
                var relativeFilePath = System.IO.Path.Combine(
                    labels.LabelSet.TestSetup.Project.Name,
                    labels.LabelSet.TestSetup.Description,
                    labels.LabelSet.FileName);

                // Throws if these segments resolve outside the user files folder, which sends the
                // exception to the catch below.
                var localFilePath = CombineWithinFolder(AppSettings.ApplicationUserFilesDirectoryPath, relativeFilePath);

                await Common.GetInstance<ILocalFileService>().SaveFileAsync(localFilePath, fileStream);

                fileLocationPageModel.Path = localFilePath;
            }

            AnalyticsHelper.TryLogAnalytics(() =>
            {
                string eventTitle = $"File_Extension_{System.IO.Path.GetExtension(fileLocationPageModel.Path).TrimStart('.').ToLower()}_Source_LinkWareLive";
                Common.Analytics?.LogEvent(eventTitle, "Opened", null);
            });

            // popPage is false, so the project browser stays on the stack when the callback runs.
            await OnFileSelected(fileLocationPageModel, false);
        }
        catch (Exception ex)
        {
            // The exception is not shown here; it is broadcast as a ValueChangedMessage to
            // whatever recipient is registered.
            WeakReferenceMessenger.Default.Send(new ValueChangedMessage<Exception>(ex));
        }
        finally
        {
            await Common.CustomNavigation.HideLoadingSpinner();
        }
    }

    /// <summary>
    /// Joins relativePath onto baseFolder and throws unless the resolved path lies inside it. With
    /// base "/data/user", "ProjA/x.csv" resolves to "/data/user/ProjA/x.csv" and passes, while
    /// "../etc/x" resolves to "/data/etc/x" and throws. An empty base means the current directory.
    /// A rooted relativePath replaces the base in Path.Combine, so it passes only if it already
    /// lies inside the base.
    /// </summary>
    private static string CombineWithinFolder(string baseFolder, string relativePath)
    {
        string combined = Path.Combine(baseFolder, relativePath);
        string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
        string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
        // The trailing separator keeps a sibling such as "/data/user2" from matching the prefix
        // "/data/user"; the ordinal compare is case-sensitive.
        string basePrefix = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;

        if (!fullPath.StartsWith(basePrefix, StringComparison.Ordinal))
        {
            throw new InvalidOperationException("The file path lies outside the user files folder.");
        }

        // Returns the unresolved combination, so ".." segments that stay within the folder remain
        // in the returned string.
        return combined;
    }

    async Task OnFileSelected(FileModel fileModel, bool popPage)
    {
        // Pops this page first only when asked; the LinkWare route passes false.
        if(popPage)
            await Common.CustomNavigation.PopAsync();

        await FileSelectedAction(fileModel);
    }

    /// <summary>
    /// The callback's Task is not awaited, so its completion and exceptions are not observed here.
    /// </summary>
    void OnCloudFontSelected(FileModel fileModel)
    {
        FileSelectedAction(fileModel);
    }

    void OnCloudImageFileSelected(FileModel fileModel)
    {
        // As with fonts, the returned Task is discarded.
        FileSelectedAction(fileModel);
    }
}
