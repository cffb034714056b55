/*
 * A .NET MAUI layout that lists folder contents fetched through IFileService one page at a time,
 * filtered by extension and sorted with folders first. NavigateToPath starts at page one and calls
 * LoadFiles. FileItemVisible asks for the next page when the last shown row appears. LoadFiles
 * chains itself when filtering leaves a page empty. The Loading flag blocks overlapping loads and
 * shows or hides a spinner on the dispatcher. SetFilebrowserView builds the ListView. Tapping a
 * folder navigates into it, tapping a file raises FileSelected, and failures raise
 * FileBrowserErrorEncountered.
 */
using System.Collections.ObjectModel;
using System.Net;
using SyranexWebAPI.Models;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using CloudFileProvider.UI.Mobile.Converters;
using CloudFileProvider.UI.Mobile.Services;

namespace CloudFileProvider.UI.Mobile.Views;

public partial class FileBrowser : VerticalStackLayout
{
	private static readonly BindableProperty _filesProperty = BindableProperty.Create(nameof(Files), typeof(ObservableCollection<FileModel>), typeof(FileBrowser), null, BindingMode.OneWay);

	public static readonly BindableProperty CurrentPathProperty = BindableProperty.Create(nameof(CurrentPath), typeof(ObservableCollection<string>), typeof(FileBrowser), null, BindingMode.OneWay);
	public static readonly BindableProperty IsAtRootProperty = BindableProperty.Create(nameof(IsAtRoot), typeof(bool), typeof(FileBrowser), false, BindingMode.OneWay);

    /// <summary>
    /// LoadFiles calls Any() on this, so it must be assigned, even to an empty sequence, before the
    /// first load.
    /// </summary>
    private IEnumerable<string> _fileExtensions;
	/// <summary>
	/// One-based number of the last page requested; callers advance it before asking LoadFiles for
	/// a follow-up page.
	/// </summary>
	private int _currentPage;
    private bool _loading;
    /// <summary>
    /// Remembers the row that last triggered a next-page load, so repeated appearance events for
    /// that same row do not request the page again.
    /// </summary>
    private FileModel _lastItemAppeared;
    private readonly SpinnerService? _spinnerService;

    private ListView? _fileItemListView;

	public IFileService FileService { get; set; }

	public IEnumerable<string> FileExtensions
	{
		get
		{
			return _fileExtensions;
		}
		set
		{
			// Select is deferred, so the stored query lower-cases the extensions again on every
			// enumeration; a null value throws ArgumentNullException here.
			_fileExtensions = value.Select(f => f.ToLower());
		}
	}

	public ObservableCollection<FileModel>? Files
	{
		get => GetValue(_filesProperty) as ObservableCollection<FileModel>;
		set => SetValue(_filesProperty, value);
	}

	public ObservableCollection<string>? CurrentPath
    {
        get => GetValue(CurrentPathProperty) as ObservableCollection<string>;
		set => SetValue(CurrentPathProperty, value);
	}

	/// <summary>
	/// Sent with every request and used as the divisor in LoadFiles' CanLoadMore test, so it must
	/// be non-zero once any files have arrived.
	/// </summary>
	public int PageSize { get; set; }
	public bool CanLoadMore { get; set; }
	/// <summary>
	/// Running totals of items fetched before and after extension filtering; a new folder or view
	/// change resets them, and later pages add to them.
	/// </summary>
	public int FileCountBeforeFilter { get; private set; }
	public int FileCountAfterFilter { get; private set; }

	public EventHandler<FileSelectedEventArgs> FileSelected;
	public EventHandler<FileBrowserErrorEventArgs> FileBrowserErrorEncountered;

	public bool IsAtRoot
    {
		// Compares CurrentPath segment by segment with the service's root path; CurrentPath must
		// already be set, or SequenceEqual throws.
		get => CurrentPath.SequenceEqual(FileService.RootFolderPath);
		set => SetValue(IsAtRootProperty, value);
    }

	public bool Loading
	{
		get => _loading;
		set
		{
			// Only a real change dispatches work, so the repeated false assignments in LoadFiles'
			// catch and finally blocks do not queue extra hide calls.
			if (_loading != value)
			{
				_loading = value;

				// Ensure the spinner is shown or hidden on the main thread
				Dispatcher.Dispatch(() =>
				{
					// Uses the captured setter argument, not the field, so each dispatched
					// callback acts on the value it was queued with.
					if (value)
					{
                        _spinnerService.ShowSpinner(LoadingString);
                    }
					else
					{
                        _spinnerService.HideSpinner();
                    }
				});
			}
		}
	}

	public string LoadingString { get; set; }

    public FileBrowser()
	{
        InitializeComponent();
        _spinnerService = Application.Current?.Handler?.MauiContext?.Services.GetService<SpinnerService>();
    }

    public async Task NavigateToPath(IEnumerable<string> path)
	{
        // Path.Combine joins the segments with the platform separator, and any rooted segment
        // discards everything before it.
        string pathString = Path.Combine(path.ToArray());

        _currentPage = 1;
        FolderRequest request = new FolderRequest()
        {
            Page = _currentPage,
            PageSize = PageSize,
            Path = pathString,
            GetContents = true
        };

        await LoadFiles(request);
    }

	/// <summary>
	/// Fetches one page. It replaces Files when the breadcrumb differs from CurrentPath or
	/// viewChanged is set, and appends otherwise. For the same folder it fetches only while
	/// CanLoadMore holds.
	/// </summary>
	private async Task LoadFiles(FolderRequest request, bool viewChanged = false)
	{
		bool loadMoreNow = false;
		// A call made while another load runs returns at once and is not queued, so that request
		// is dropped.
		if (Loading)
		{
			return;
		}

		Loading = true;
		if (string.IsNullOrWhiteSpace(request.Path))
		{
			request.Path = "/";
		}

		try
		{
			ObservableCollection<string> requestPath = FileService.GetBreadcrumbPath(request.Path);
			// A null CurrentPath counts as a different folder, so the first load always fetches.
			bool navigateToDifferentFolder = CurrentPath == null || !requestPath.SequenceEqual(CurrentPath);

			if (navigateToDifferentFolder || CanLoadMore || viewChanged)
			{
				FileModel response = await FileService.GetFolder(request);
				// A null response or null Contents leaves Files and both counters unchanged.
				if (response?.Contents != null)
				{
					var files = response.Contents.ToList();
					if (navigateToDifferentFolder || viewChanged)
					{
                        FileCountBeforeFilter = files.Count;
					}
					else
					{
                        FileCountBeforeFilter += files.Count;
                    }

                    if (FileExtensions.Any())
					{
						// Folders always pass. File extensions are lower-cased before comparison,
						// so "PDF" matches a configured "pdf".
						files = files.Where(f => f.IsFolder || FileExtensions.Contains(f.FileExtension.ToLower())).ToList();
                    }

                    if (navigateToDifferentFolder || viewChanged)
                    {
                        FileCountAfterFilter = files.Count;
                    }
                    else
                    {
                        FileCountAfterFilter += files.Count;
                    }

					// False sorts before true, so folders come first, then items by Path; each
					// page is sorted on its own before it is appended.
					files = files.OrderBy(f => !f.IsFolder).ThenBy(f => f.Path).ToList();
					if (Files == null)
					{
						// The first load assigns a new collection through the bindable property;
						// later loads change it in place, so the list gets Clear and Add
						// notifications.
						Files = new ObservableCollection<FileModel>(files);
					}
					else
					{
						if (navigateToDifferentFolder || viewChanged)
						{
							Files.Clear();
						}

						foreach (var file in files)
						{
							Files.Add(file);
						}
					}

                    if (navigateToDifferentFolder)
                    {
                        // Set only after a successful fetch, so a failed navigation keeps the
                        // previous breadcrumb.
                        CurrentPath = requestPath;
                    }

                    // Uses the pre-filter total so filtering cannot end paging early. With
                    // PageSize 20: after two full pages, 40 % 20 == 0 gives true; a third page of
                    // 7 makes 47 and gives false. If the last page is exactly full, the next
                    // request returns no Contents, and Any() turns this false.
                    CanLoadMore = (FileCountBeforeFilter > 0) && (FileCountBeforeFilter % PageSize == 0) && response.Contents.Any();

					// If this view page has no displayed contents, but there are additional contents...
					// This only happens when there is a filter applied and all of the files on this page get filtered out
					// The sum of FileCountBeforeFilter/FileCountAfterFilter will still be cleanly divisible by PageSize, but
					// none of the files from this page should show. We need to keep loading the next page until we get to
					// one that has something to display - so load the next page here
					if (!files.Any() && CanLoadMore)
					{
						loadMoreNow = true;
					}
				}
			}
		}
		catch (FileServiceApiException ex)
		{
			Loading = false;
            CanLoadMore = false;
            
            // A 404 raises no error event; paging stops and the selection is cleared, as for other
            // service errors.
            if (ex.StatusCode == HttpStatusCode.NotFound)
            {
            }
            else
            {
                FileBrowserErrorEncountered?.Invoke(this, new FileBrowserErrorEventArgs(ex));
            }
            // Clears the ListView's selected row; this does nothing if the list has not been built
            // yet.
            ClearSelection();
		}
        catch (Exception ex)
        {
            Loading = false;
            CanLoadMore = false;
            
            FileBrowserErrorEncountered?.Invoke(this, new FileBrowserErrorEventArgs(ex));
            ClearSelection();
        }
        finally
        {
            // Also resets the flag on the success path; thanks to the setter's change check, this
            // is harmless after a catch block already did it.
            Loading = false;

        }

		// This has to happen after the finally block, so the current load operation can stop loading
		if (loadMoreNow)
		{
			// Each filtered-out page triggers the next one, until a page shows something or
			// CanLoadMore turns false; this request path joins CurrentPath with "/".
			_currentPage++;
            FolderRequest newRequest = new FolderRequest()
            {
                Page = _currentPage,
                PageSize = PageSize,
                Path = string.Join("/", CurrentPath),
                GetContents = true
            };

            await LoadFiles(newRequest);
		}
	}

	private async void FileItemTapped(object? sender, ItemTappedEventArgs e)
	{
		if (e.Item is not FileModel file)
			return;

		if (file.IsFolder)
		{
			// Converts the folder's path to breadcrumb segments; NavigateToPath then restarts at
			// page one.
			IEnumerable<string> pathToNavigate = FileService.GetBreadcrumbPath(file.Path);
			await NavigateToPath(pathToNavigate);
		}
		else
		{
			FileSelected?.Invoke(this, new FileSelectedEventArgs(file));
		}
	}

	/// <summary>
	/// Infinite scrolling: loads only when Files holds exactly the counted filtered items and the
	/// appearing row is the last one. For example, with 40 items, Files[39] appearing requests the
	/// next page. Exceptions, including a null Files on Count, are swallowed.
	/// </summary>
	private async void FileItemVisible(object? sender, ItemVisibilityEventArgs e)
	{
		try
		{
			if (Files.Count == FileCountAfterFilter)
			{
				if (Files is { Count: > 0 } && CanLoadMore && e.Item == Files[FileCountAfterFilter - 1] && _lastItemAppeared != e.Item)
				{
					_lastItemAppeared = e.Item as FileModel;

					_currentPage++;
				    FolderRequest request = new FolderRequest()
				    {
				        Page = _currentPage,
				        PageSize = PageSize,
				        Path = string.Join("/", CurrentPath),
				        GetContents = true
				    };

					await LoadFiles(request);
				}
			}
		}
		catch (Exception)
		{ }
    }

    public void SetFilebrowserView()
	{
		try
		{
			Children.Clear();
			// Replaces any earlier list. ItemsSource takes whatever Files holds at this call, so
			// only in-place changes to that same collection reach the list. A missing
			// AppBackgroundColor resource throws, and the error is reported through the event.
			_fileItemListView = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				ItemsSource = Files,
				HasUnevenRows = false,
				RowHeight = 48,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				HeightRequest = Height,
				BackgroundColor = (Color)Application.Current.Resources["AppBackgroundColor"]
			};

			_fileItemListView.ItemTapped += FileItemTapped;
			_fileItemListView.ItemAppearing += FileItemVisible;
			_fileItemListView.ItemTemplate = new DataTemplate(ListViewItemDataTemplate);
			Children.Add(_fileItemListView);

			// Paging restarts from the first page; Files itself is not cleared.
			_currentPage = 1;
        }
		catch (Exception ex)
		{
            FileBrowserErrorEncountered?.Invoke(this, new FileBrowserErrorEventArgs(ex));
        }
    }

    /// <summary>
    /// Builds one fixed-height row with four columns: icon, name (which takes the remaining width),
    /// modified date and size. Converters turn the FileModel properties into display values.
    /// </summary>
    private static object ListViewItemDataTemplate()
    {
        var cell = new ViewCell();
        var layout = new Grid
        {
            Padding = new Thickness(5, 1),
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            ColumnDefinitions = [new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Auto }]
        };

        var image = new Image
        {
            WidthRequest = 24,
            HeightRequest = 24,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 0, 10, 0)
        };
        // The icon is chosen from the item's FileExtension through the converter.
        image.SetBinding(Image.SourceProperty, new Binding("FileExtension", BindingMode.OneWay, new FileExtensionToImageValueConverter()));
        layout.Add(image, 0, 0);

        var pathLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            LineBreakMode = LineBreakMode.TailTruncation,
            TextColor = Colors.Black
        };
        pathLabel.SetBinding(Label.TextProperty, new Binding("Path", BindingMode.OneWay, new PathToFilenameValueConverter()));
        layout.Add(pathLabel, 1, 0);

        var modifiedLabel = new Label
        {
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center,
            LineBreakMode = LineBreakMode.TailTruncation,
            TextColor = Colors.Black,
            Margin = new Thickness(0, 0, 10, 0)
        };
        modifiedLabel.SetBinding(Label.TextProperty, new Binding("ModifiedDate", BindingMode.OneWay, new DateTimeDisplayValueConverter()));
        layout.Add(modifiedLabel, 2, 0);

        var sizeLabel = new Label
        {
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 55,
            LineBreakMode = LineBreakMode.TailTruncation,
            TextColor = Colors.Black
        };
        sizeLabel.SetBinding(Label.TextProperty, new Binding("Size", BindingMode.OneWay, new FileSizeDisplayValueConverter()));
        layout.Add(sizeLabel, 3, 0);

        cell.View = layout;
        return cell;
    }

    /// <summary>
    /// Does nothing until SetFilebrowserView has created the list.
    /// </summary>
    private void ClearSelection()
    {
        if (_fileItemListView != null)
            _fileItemListView.SelectedItem = null;
    }

}
