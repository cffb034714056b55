/*
 * Hosts a file browser control on a page: it configures the control from the view model's file
 * service, keeps a tappable breadcrumb bar in step with the control's current path, and routes
 * file selections and browser errors to opening, analytics and popups. The constructor wires the
 * view-toggle command and the control's events. OnAppearing sets up the control and navigates to
 * the default folder only while the control has no path yet; remote services first get a spinner
 * and a connectivity check. For local services the root folder segments are stripped from the
 * displayed breadcrumbs and prepended again when a breadcrumb is tapped, so both methods must
 * agree on that prefix.
 */
using CloudFileProvider.ServiceProxy;
using BelneNor.ExtensionMethods;
using BelneNor.Messages;
using BelneNor.ViewModels;
using CloudFileProvider.UI.Mobile;
using CloudFileProvider.UI.Mobile.Views;
using CymeNia.Logging;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Helpers;
using BelneNor.Controls;

namespace BelneNor.Pages;

public partial class FileBrowserPage : BaseClasses.BaseContentPage
{
    /// <summary>
    /// Text of the root breadcrumb; BreadcrumbSelected compares label text against it to tell the
    /// root crumb apart from folder crumbs.
    /// </summary>
    private readonly string _rootPathSegment = Translator.Localize("FileBrowserPage_Root").ToUpper();

    /// <summary>
    /// Separator text; BreadcrumbSelected also uses it to filter separator crumbs out when
    /// rebuilding a path.
    /// </summary>
    private const string _pathSegmentSeparator = ">";

    public FileBrowserViewModel ViewModel { get; }

    public FileBrowserPage(FileBrowserViewModel viewModel)
    {
        // Set on the incoming view model before it is exposed and bound, so the toggle command
        // already exists when bindings first read it.
        viewModel.ToggleViewCommand = new Command(ToggleView);

        InitializeComponent();
        ViewModel = viewModel;

        // The page itself is the binding context, so XAML bindings reach the view model through
        // the ViewModel property.
        BindingContext = this;

        FileBrowserControl.FileSelected += OpenFile;
        FileBrowserControl.FileBrowserErrorEncountered += DisplayFileBrowserError;
    }

    protected void FileBrowserControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
    {
        // Only CurrentPath changes rebuild the breadcrumbs; other property changes on the control
        // are ignored.
        if(propertyChangedEventArgs.PropertyName == nameof(FileBrowser.CurrentPath))
        {
            BuildBreadcrumbs();
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Local storage needs no network, so it skips the spinner and the connectivity check.
        if (ViewModel.FileService is ILocalFileService)
        {
            await InitializeFileBrowserControl(isLocalFileBrowser: true);
        }
        else
        {
            await Common.CustomNavigation.ShowLoadingSpinner("Spinner_LoadingFiles");
            {
                // check connection first before trying to get files
                if(await Common.ConnectedToInternet())
                {
                    // When offline the control is left uninitialised and no message is shown here;
                    // the spinner is still hidden below.
                    await InitializeFileBrowserControl(isLocalFileBrowser: false);
                }
            }
            await Common.CustomNavigation.HideLoadingSpinner();
        }
    }

    private async Task InitializeFileBrowserControl(bool isLocalFileBrowser)
    {
        FileBrowserControl.FileService = ViewModel.FileService;
        FileBrowserControl.FileExtensions = ViewModel.FileExtensions;
        FileBrowserControl.LoadingString = Translator.Localize("Spinner_LoadingFiles");
        FileBrowserControl.Loading = false;

        // Runs only while the control has no path, so a later appearance of the page keeps the
        // folder the user was in instead of jumping back to the default.
        if (FileBrowserControl.CurrentPath == null || !FileBrowserControl.CurrentPath.Any())
        {
            var startPath = FileBrowserControl.FileService.DefaultFolderPath;

            // Local browsing on iOS uses a fixed page size of 1000; on idioms other than phone or
            // tablet PageSize is left as it was.
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS && isLocalFileBrowser)
            {
                FileBrowserControl.PageSize = 1000;
            }
            else if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                FileBrowserControl.PageSize = AppConstants.FileBrowserPageSizePhone;
            }
            else if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                FileBrowserControl.PageSize = AppConstants.FileBrowserPageSizeTablet;
            }

            // Navigation happens first so that the view, icon and breadcrumbs that follow reflect
            // the new path.
            await FileBrowserControl.NavigateToPath(startPath);
            FileBrowserControl.SetFilebrowserView();
            SetFileBrowserViewIcon();
            BuildBreadcrumbs();
        }
    }

    /// <summary>
    /// Bound to the view model's ToggleViewCommand; applies the control's view, then refreshes the
    /// icon to match.
    /// </summary>
    protected async void ToggleView()
    {
        FileBrowserControl.SetFilebrowserView();
        SetFileBrowserViewIcon();
    }

    private void SetFileBrowserViewIcon()
    {

    }

    /// <summary>
    /// Rebuilds the breadcrumb bar from scratch as ROOT &gt; A &gt; B, with every crumb except the
    /// current one at half opacity. For example, at path Docs/Work (not root) the children become
    /// ROOT, &gt;, DOCS, &gt;, WORK, with WORK at full opacity. A null path hides the bar.
    /// </summary>
    private void BuildBreadcrumbs()
    {
        BreadcrumbLayout.Children.Clear();
        if (FileBrowserControl.CurrentPath != null)
        {
            BreadcrumbLayout.IsVisible = true;
            var currentPaths = FileBrowserControl.CurrentPath.ToList();

            // On iOS a leading "private" segment (any case) is dropped from the displayed path;
            // this runs before the local root prefix is skipped.
            if (currentPaths.Count > 0 && DeviceInfo.Current.Platform == DevicePlatform.iOS && currentPaths[0].ToLower() == "private")
            {
                currentPaths.RemoveAt(0);
            }

            //If at default local Path, then the constructed breadcrumb should not include the Documents folder.
            if (FileBrowserControl.FileService is ILocalFileService)
            {
                // Hides the local root folders. For example, a root of 3 segments and a current
                // path of 5 shows only the last 2; BreadcrumbSelected prepends the root again.
                var numFoldersToSkip = FileBrowserControl.FileService.RootFolderPath.Count();
                currentPaths = currentPaths.Skip(numFoldersToSkip).ToList();
            }

            int pathCount = currentPaths.Count();

            for (var i = 0; i < pathCount; i++)
            {
                var path = currentPaths[i];

                // Text is upper-cased for display, so the original casing is kept in
                // CaseSensitiveFolderName for rebuilding the real path. InputTransparent lets taps
                // reach the container's recognizer.
                var label = new PathFolderLabel
                {
                    Text = path.ToUpper(),
                    Style = (Style)Application.Current.Resources["WhiteTextValueFontSizeStyle"],
                    Margin = new Microsoft.Maui.Thickness(20, 0),
                    InputTransparent = true,
                    VerticalTextAlignment = TextAlignment.Center,
                    CaseSensitiveFolderName = path
                };

                var container = new ContentView
                {
                    Content = label,
                    HeightRequest = 48,
                    BackgroundColor = Colors.Transparent
                };

                var recognizer = new TapGestureRecognizer();
                recognizer.Tapped += BreadcrumbSelected;

                container.GestureRecognizers.Add(recognizer);

                // Each earlier folder contributes a crumb plus a separator, so folder i goes at
                // index i*2; for example, the third folder (i=2) lands at index 4.
                BreadcrumbLayout.Children.Insert(i * 2, container);

                //Insert the > separator after this folder.
                if (i < pathCount - 1)
                {
                    var directoryLabel = new PathFolderLabel
                    {
                        Text = _pathSegmentSeparator, //>
                        Style = (Style)Application.Current.Resources["WhiteTextValueFontSizeStyle"],
                        Opacity = 0.5,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    // Every folder except the last is dimmed, leaving the current folder
                    // highlighted.
                    label.Opacity = 0.5;

                    var directoryContainer = new ContentView
                    {
                        Content = directoryLabel,
                        HeightRequest = 48,
                        BackgroundColor = Colors.Transparent
                    };

                    BreadcrumbLayout.Children.Insert(i * 2 + 1, directoryContainer);
                }
            }

            //If current page is not at root, then show root breadcrumb.
            if (!FileBrowserControl.IsAtRoot)
            {
                // This separator is inserted at 0 and is then pushed to index 1 when the root
                // crumb is inserted in front of it.
                var directoryLabel = new PathFolderLabel
                {
                    Text = _pathSegmentSeparator, //>
                    Style = (Style)Application.Current.Resources["WhiteTextValueFontSizeStyle"],
                    Opacity = 0.5,
                    VerticalTextAlignment = TextAlignment.Center
                };

                var directoryContainer = new ContentView
                {
                    Content = directoryLabel,
                    HeightRequest = 48,
                    BackgroundColor = Colors.Transparent
                };

                //Separator between the root breadcrumb and the first folder
                BreadcrumbLayout.Children.Insert(0, directoryContainer);
            }

            //Insert the 'root' breadcrumb at position 0
            var rootLabel = new Label
            {
                Text = _rootPathSegment,
                Style = (Style)Application.Current.Resources["WhiteTextValueFontSizeStyle"],
                Margin = new Microsoft.Maui.Thickness(20, 0),
                VerticalTextAlignment = TextAlignment.Center,
                InputTransparent = true
            };

            // The root crumb is dimmed unless it is the current location.
            if (!FileBrowserControl.IsAtRoot)
            {
                rootLabel.Opacity = 0.5;
            }

            var rootContainer = new ContentView
            {
                HeightRequest = 48,
                BackgroundColor = Colors.Transparent
            };

            var rootRecognizer = new TapGestureRecognizer();
            rootRecognizer.Tapped += BreadcrumbSelected;

            rootContainer.GestureRecognizers.Add(rootRecognizer);
            rootContainer.Content = rootLabel;

            // Inserted last at index 0, so the root ends up first, ahead of any separator added
            // above.
            BreadcrumbLayout.Children.Insert(0, rootContainer);
        }
        else
        {
            // With no path there is nothing to show, so the whole bar is hidden.
            BreadcrumbLayout.IsVisible = false;
        }

        // The scroll is dispatched to the main thread and not awaited, so the rebuild returns
        // before the bar has scrolled to its end.
        DeviceHelper.RunOnMainThreadAsync(() =>
        {
            //Attempt to scroll to last added breadcrumb
            PathScrollView.ScrollToAsync(BreadcrumbLayout, ScrollToPosition.End, true);
        });
    }

    /// <summary>
    /// The sender is the tapped crumb container; anything that is not a ContentView holding a Label
    /// is ignored.
    /// </summary>
    private async void BreadcrumbSelected(object sender, EventArgs e)
    {
        if(sender is not ContentView container || container.Content is not Label label)
        {
            return;
        }

        // Stays empty when the root crumb at index 0 is tapped, which navigates to the top of the
        // browsable tree.
        IList<string> newPath = new List<string>();

        // if root is pressed then target is empty
        // otherwise find all the labels that are paths before targetedLabel
        if (label.Text != _rootPathSegment || container != BreadcrumbLayout.Children[0])
        {
            // Walks the crumbs left to right, skipping separators and the root, and collects
            // folder names up to and including the tapped label. For example, with ROOT > DOCS >
            // WORK > 2024, tapping WORK yields Docs, Work in their original casing.
            foreach (var breadcrumbContainer in BreadcrumbLayout.Children.OfType<ContentView>()
                                               .Where(label => ((Label)label.Content).Text != _pathSegmentSeparator &&
                                                                ((Label)label.Content).Text != _rootPathSegment))
            {
                // Folder crumbs are PathFolderLabel and carry the original casing; a plain Label
                // falls back to its displayed, upper-cased text.
                if (breadcrumbContainer.Content is PathFolderLabel fileLabel)
                {
                    newPath.Add(fileLabel.CaseSensitiveFolderName);
                }
                else
                {
                    newPath.Add(((Label)breadcrumbContainer.Content).Text);
                }

                if (((Label)breadcrumbContainer.Content) == label)
                {
                    break;
                }
            }
        }

        //If at default local Path, then prefix the specified path with the RootPath here, otherwise the retrieval of the folder contents will fail.
        if (FileBrowserControl.FileService is ILocalFileService)
        {
            // Puts back the root segments that BuildBreadcrumbs skipped, so the service receives a
            // full path.
            newPath = FileBrowserControl.FileService.RootFolderPath.Concat(newPath).ToList();
        }

        await FileBrowserControl.NavigateToPath(newPath);
    }

    private async void OpenFile(object sender, FileSelectedEventArgs fileSelectedEventArgs)
    {
        // Marks the file as cloud-hosted according to the type of the view model's service, not
        // the control's.
        fileSelectedEventArgs.File.IsCloudFile = ViewModel.FileService is ICloudFileService;
        // Opening a cloud file needs a connection; when offline the no-internet message is shown
        // and FileSelectedAction is never invoked.
        if (fileSelectedEventArgs.File.IsCloudFile && !await Common.ConnectedToInternet())
        {
            await Common.CustomNavigation.ShowNoInternetMessage();

            return;
        }

        if (fileSelectedEventArgs.File.IsCloudFile)
        {
            // The event name takes the storage provider from a separately resolved cloud service.
            // For example, "report.PDF" gives File_Extension_pdf_Source_ followed by that
            // provider.
            var fileService = Common.GetInstance<ICloudFileService>();
            AnalyticsHelper.TryLogAnalytics(() =>
            {
                var eventName = $"File_Extension_{Path.GetExtension(fileSelectedEventArgs.File.Path)?.TrimStart('.').ToLower()}_Source_{fileService.StorageProvider.ToString()}";
                Common.Analytics?.LogEvent(eventName, "Opened");
            });
        }
        else
        {
            AnalyticsHelper.TryLogAnalytics(() =>
            {
                // Local files use a fixed Source_Local suffix, e.g.
                // File_Extension_pdf_Source_Local.
                var eventName = $"File_Extension_{Path.GetExtension(fileSelectedEventArgs.File.Path)?.TrimStart('.').ToLower()}_Source_Local";
                Common.Analytics?.LogEvent(eventName, "Opened");
            });
        }

        // Hands the selected file to the view model, which decides how it is opened.
        ViewModel.FileSelectedAction.Invoke(fileSelectedEventArgs.File);
    }

    private async void DisplayFileBrowserError(object sender, FileBrowserErrorEventArgs e)
    {
        //Display a different message if there is no connection available.
        if(!await Common.ConnectedToInternet())
        {
            await Common.CustomNavigation.ShowNoInternetMessage();
            return;
        }

        // File service API errors are logged with their reason phrase; both a 503 and any other
        // status show the same connection-error popup and differ only in the log text.
        if (e.Exception is FileServiceApiException fileServiceApiException)
        {
            if (fileServiceApiException.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
            {
                ProxyLogger.Instance.Error(GetType(), fileServiceApiException, $"Error occurred in {nameof(DisplayFileBrowserError)} with a file service api exception connection error. Reason: {fileServiceApiException.ReasonPhrase}. Message: {e.Exception?.Message}.");
                await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "FileBrowserPage_ConnectionError".Localize());
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogEvent("Error", "Error opening file browser");
                });
            }
            else
            {
                ProxyLogger.Instance.Error(GetType(), fileServiceApiException, $"Error occurred in {nameof(DisplayFileBrowserError)} with a file service api exception general error. Reason: {fileServiceApiException.ReasonPhrase}. Message: {e.Exception?.Message}.");
                await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "FileBrowserPage_ConnectionError".Localize());
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogEvent("Error", "Error opening file browser");
                });
            }
        }
        else
        {
            // Any other exception gets the general-error popup instead.
            ProxyLogger.Instance.Error(GetType(), e.Exception, $"Error occurred in {nameof(DisplayFileBrowserError)} due to a general error. Message: {e.Exception?.Message}.");
            await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "FileBrowserPage_GeneralError".Localize());
            AnalyticsHelper.TryLogAnalytics(() =>
            {
                Common.Analytics?.LogEvent("Error", "Error opening file browser");
            });
        }
    }

    /// <summary>
    /// Refreshes the view, icon and breadcrumbs from the control's current state, then clears the
    /// control's loading flag.
    /// </summary>
    public void StopLoading()
    {
        FileBrowserControl.SetFilebrowserView();
        SetFileBrowserViewIcon();
        BuildBreadcrumbs();
        FileBrowserControl.Loading = false;
    }
}
