using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;

using CloudFileProvider.ServiceProxy;

using CloudFileProvider.UI.Mobile;

using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Helpers.FirstTimeSetup;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.AppLaunchers;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;

using PE.Ble;
using PE.PrinterServices;

using CymeNia.Logging;

using SimpleInjector;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BelneNor.Pages;

/// <summary>
/// The page that is the home page of the app.
/// </summary>
public partial class HomePage : BaseContentPage
{
    private ICommand _popupMenuBackgroundTappedCommand;
    private ICommand _openLabelCommand;
    private ICommand _startVoiceCommand;
    private ICommand _duplicateCommand;
    private ICommand _deleteCommand;
    private ICommand _renameCommand;
    private ICommand _shareCommand;
    private ThumbnailData _selectedThumbnail;
    private bool _insufficientPermissionsMessageShown;
    private bool _connectToPrinterOnAppearing = true;
    private const int _numberOfMillisecondsToDelayBeforePromptingUserToReviewApp = 3000;

    private readonly object _checkStateDueToBlePrinterDiscoveryChangeLock = new object();
    private readonly Dictionary<double, double> _appPresetWidthMeasuresForiOS = new Dictionary<double, double>();

    /// <summary>
    /// Phones use smaller gallery items than other idioms; the image sizes in AddGalleryItem follow
    /// the same split.
    /// </summary>
    private readonly double _galleryItemHeight = DeviceInfo.Idiom == DeviceIdiom.Phone ? 120 : 180;
    private bool _shouldHideVoiceBubble = true;
    private double _width;
    private double _height;

    private const string _analyticsLabelDuplicate = "Duplicate";
    private const string _analyticsLabelDelete = "Delete";

    private bool _hasHomePageAppeared;

    private bool _isUpdatingStateDueToBlePrinterDiscoveryChange;
    private bool _alreadyCheckedForMissingParts;
    private BoxView _firstTimeBubbleScrim;
    private bool? _previousOrientationWasPortrait;
    private Timer _carouselTimer;

    private Uri _nordicUri;
    private readonly List<AppData> labelGalleryItems = new List<AppData>();
    private bool _isTemplate;
    private bool _isTemplateOrLabelMark;
    /// <summary>
    /// The command to execute when any popups are tapped.
    /// </summary>
    public ICommand PopupMenuBackgroundTappedCommand =>
        _popupMenuBackgroundTappedCommand ??= new Command(OnHideMenu);

    /// <summary>
    /// Command to execute when tapping on the icon to open a label file.
    /// </summary>
    public ICommand OpenLabelCommand => _openLabelCommand ??= new AsyncCommand(execute: OnOpenLabel,
        onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to open a file.");
        }, continueOnCapturedContext: false);

    /// <summary>
    /// Command to execute when tapping on the icon to start the voice service.
    /// </summary>
    public ICommand StartVoiceCommand =>
        _startVoiceCommand ??= new Command(StartVoice);

    /// <summary>
    /// Command to execute to duplicate a file
    /// </summary>
    public ICommand DuplicateCommand =>
        _duplicateCommand ??= new AsyncCommand(execute: OnDuplicate,
        onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to duplicate a file.");
        }, continueOnCapturedContext: false);

    /// <summary>
    /// Command to execute to delete a file
    /// </summary>
    public ICommand DeleteCommand =>
        _deleteCommand ??= new Command(OnDelete);

    /// <summary>
    /// Command to execute to rename a file
    /// </summary>
    public ICommand RenameCommand =>
        _renameCommand ??= new AsyncCommand(execute: OnRename,
        onException: ex =>
        {
            OnHideMenu();
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to rename a file.");
        }, continueOnCapturedContext: false);

    /// <summary>
    /// Command to execute to share a file
    /// </summary>
    public ICommand ShareCommand =>
        _shareCommand ??= new AsyncCommand<Microsoft.Maui.Controls.Label>(execute: OnShare,
        onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to share a file.");
        }, continueOnCapturedContext: false);

    /// <summary>
    /// The collection of recent files on the user's local device.
    /// </summary>
    public ObservableCollection<ThumbnailData> Thumbnails { get; } = new ObservableCollection<ThumbnailData>();

    /// <summary>
    /// The carousel that appears at the top of the page shown in the UI.
    /// </summary>
    public ObservableCollection<CarouselContents> CarouselContentsList { get; set; }

    /// <summary>
    /// Flag to determine if user's device has any recent files.
    /// </summary>
    public bool HasRecentFiles => Thumbnails.Count > 0;

    public bool IsTemplate
    {
        get => _isTemplate;
        set
        {
            if (_isTemplate == value)
            {
                return;
            }

            _isTemplate = value;
            OnPropertyChanged(nameof(IsTemplate));
        }
    }

    private static bool DeviceIsLandscape { get; set; }

    /// <summary>
    /// Flag to determine if the voice icon should be visible.
    /// </summary>
    public bool IsVoiceVisible => Common.ShouldVoiceIconBeVisible;

    public bool IsTemplateOrLabelMark
    {
        get => _isTemplateOrLabelMark;
        set
        {
            if (_isTemplateOrLabelMark == value)
            {
                return;
            }

            _isTemplateOrLabelMark = value;
            OnPropertyChanged(nameof(IsTemplateOrLabelMark));
        }
    }

    public bool IsInternetAvailable()
    {
        return Connectivity.NetworkAccess == NetworkAccess.Internet;
    }

    /// <summary>
    /// Get string to display on Home Page title.
    /// </summary>
    public string PageTitleString
    {
        get
        {
            if (Common.IsELMLite)
            {
                return "AppName_Lite".Localize();
            }
            else
            {
                return "AppName".Localize();
            }
        }
    }

    /// <summary>
    /// Get string to display on welcome text.
    /// </summary>
    public string WelcomeString
    {
        get
        {
            if (Common.IsELMLite)
            {
                return "Lite_HomePage_Welcome".Localize();
            }
            else
            {
                return "HomePage_Welcome".Localize();
            }
        }
    }

    /// <summary>
    /// Get string to display on create a new label text.
    /// </summary>
    public string CreateANewLabelString => "HomePage_CreateANewLabel".Localize();

    /// <summary>
    /// Get string to display on recent files text.
    /// </summary>
    public string RecentFileString => "HomePage_Today".Localize();

    /// <summary>
    /// Get string to display on recent files empty text.
    /// </summary>
    public string RecentFilesEmptyTextString => "HomePage_RecentFilesEmptyText".Localize();

    /// <summary>
    /// Get string to display on click plus text.
    /// </summary>
    public string ClickPlusString => "HomePage_ClickPlus".Localize();

    /// <summary>
    /// Get string to display on file options rename text.
    /// </summary>
    public string FileOptionsRenameString => "FileOptions_Rename".Localize();

    /// <summary>
    /// Get string to display on file options duplicate text.
    /// </summary>
    public string FileOptionsDuplicateString => "FileOptions_Duplicate".Localize();

    /// <summary>
    /// Get string to display on file options delete text.
    /// </summary>
    public string FileOptionsDeleteString => "FileOptions_Delete".Localize();

    /// <summary>
    /// Get string to display on file options share text.
    /// </summary>
    public string FileOptionsShareString => "FileOptions_Share".Localize();

    /// <summary>
    /// Creates an instance of the HomePage class. 
    /// </summary>
    public HomePage()
    {
        InitializeComponent();
        // The carousel is loaded before BindingContext is set, so CarouselContentsList is already
        // assigned when bindings are first evaluated.
        LoadCarouselView();
        BindingContext = this;

        // The gallery load only posts work to the main thread, so it runs after the constructor
        // returns.
        Task.Run(LoadLabelGallery).SafeFireAndForget(ex =>
        {
            ProxyLogger.Instance.Error(ex);
        });

        NavigationPage.SetBackButtonTitle(this, "Back".Localize());
        // These static events keep a reference to this page for as long as the handlers stay
        // subscribed.
        Translator.LanguageChangedEvent += OnCultureChanged;
        FirebaseDefaultValues.AdDataEvent += UpdateAdData;
    }

    public void LoadLabelGallery()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Both the view children and labelGalleryItems are cleared together so the ad filter
            // and the gallery stay in step on reload after a language change.
            LabelGallery.Children.Clear();
            labelGalleryItems.Clear();
            try
            {
                // Presets whose localized names match are collapsed to the first one, then ordered
                // by localized name, so the grouping and order both follow the current language.
                foreach (var appPresetData in Common.GetSelectedAppPresets().GroupBy(a => a.LocalizationKey.Localize()).Select(g => g.First()).OrderBy(a => a.LocalizationKey.Localize()))
                {
                    try
                    {
                        // Each item is added in its own try so one failing preset is logged and
                        // skipped without losing the rest of the gallery.
                        AddGalleryItem(appPresetData);
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, $"Error when loading app {appPresetData?.LocalizationKey} on homepage.");
                    }
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, $"Error when loading app gallery on homepage.");
            }

            UpdateLabelGalleryGridRowHeight();
            // Ads that target apps are filtered against labelGalleryItems, so they are refreshed
            // once the gallery has been filled.
            UpdateAdData(this, EventArgs.Empty);
        });
    }

    private void LoadRecentFiles()
    {
        try
        {
            var fileService = Common.GetInstance<ILocalFileService>();
            Thumbnails.Clear();
            // Only the first 10 entries of the file history are shown.
            foreach (var file in AppSettings.FileHistory.Take(10))
            {
                var thumbnailData = new ThumbnailData
                {
                    FilePath = fileService.GetPathRelativeToUserFilesDirectory(file)
                };

                //Populate More Options Command for each thumbnail
                thumbnailData.MoreOptionsCommand = new AsyncCommand(execute: async () =>
                {
                    await ShowRecentFileOptions(thumbnailData);
                },
                onException: ex =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, $"Error when tapping for more options on a thumbnail.");
                }, continueOnCapturedContext: false);

                Thumbnails.Add(thumbnailData);
            }

            // Each recent-file row is given 48 units of height, e.g. 10 files give a container of
            // 480.
            ThumbnailsContainer.HeightRequest = Thumbnails.Count * 48;
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, $"Error loading recent files.");
        }
        // Raised even after a failure so the empty-state text reflects whatever was added to
        // Thumbnails.
        OnPropertyChanged(nameof(HasRecentFiles));
    }

    private void LoadCarouselView()
    {
        List<CarouselContents> adList = new List<CarouselContents>(JsonSerializer.Deserialize<List<CarouselContents>>(FirebaseDefaultValues.AdvertisementDataJson));
        var carouselList = FilterFirebaseAds(adList);
        CarouselContentsList = new ObservableCollection<CarouselContents>(carouselList);
        // Swiping is disabled only when exactly one ad remains; with zero ads swiping stays
        // enabled but the view has zero height.
        carouselView.IsSwipeEnabled = CarouselContentsList.Count == 1 ? false : true;

        foreach (var item in CarouselContentsList)
        {
            if (item.OnClickUrl is not null)
            {
                item.TapCommand = new Command<CarouselContents>(OnCarouselItemTapped);
            }
        }

        // Due time and period are both CarouselSpeed, so the first rotation happens one interval
        // after load and then repeats at that interval.
        _carouselTimer = new Timer(OnTimerElapsed, null, FirebaseDefaultValues.CarouselSpeed, FirebaseDefaultValues.CarouselSpeed);
    }

    /// <summary>
    /// Runs on a thread-pool timer thread, so the carousel position must be changed on the main
    /// thread.
    /// </summary>
    private async void OnTimerElapsed(object state)
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // Guards the modulo below, which would divide by zero with an empty list.
            if (CarouselContentsList.Count == 0)
            {
                return;
            }

            // Wraps to the first item after the last, e.g. with 3 ads position 2 moves to (2 + 1)
            // % 3 = 0.
            int nextPosition = (carouselView.Position + 1) % CarouselContentsList.Count;
            carouselView.Position = nextPosition;
        });
    }

    private async void OnCarouselItemTapped(CarouselContents item)
    {
        try
        {
            // The ad is taken from the current carousel position rather than the tapped item
            // passed in, so the logged and opened ad is whichever is showing when the tap is
            // handled.
            var carouselItem = CarouselContentsList[carouselView.Position];

            AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent(
                category: "Advertisements",
                action: "Advertisement Selection",
                label: carouselItem.AdId
                ));

            // This ad name starts voice instead of opening a link.
            if (carouselItem.AdName.Equals("Syranex Voice"))
            {
                StartVoice(); //launch Voice         
                return;
            }

            //Error checking and launch browser or go to parts URI
            var clickUrl = carouselItem.OnClickUrl + "&app=" + AppSettings.ClientId.ToString(); //Add the app id to end of URI
            await Launcher.OpenAsync(new Uri(clickUrl));
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, $"Error when tapping on an in-app ad.");
        }
    }

    private void UpdateAdData(object sender, EventArgs e)
    {
        List<CarouselContents> adList = new List<CarouselContents>(JsonSerializer.Deserialize<List<CarouselContents>>(FirebaseDefaultValues.AdvertisementDataJson));
        var carouselList = FilterFirebaseAds(adList); // Only show ads that meet certain criteria listed below.

        CarouselContentsList = new ObservableCollection<CarouselContents>(carouselList);
        carouselView.IsSwipeEnabled = CarouselContentsList.Count == 1 ? false : true;

        foreach (var item in CarouselContentsList)
        {
            if (item.OnClickUrl is not null)
            {
                item.TapCommand = new Command<CarouselContents>(OnCarouselItemTapped);
            }
        }

        try
        {
            //INSTRUCTION: Set ItemsSource to NULL first and then give it Firebase data to restart carousel view.
            carouselView.ItemsSource = null; //Clear everything
            carouselView.ItemsSource = CarouselContentsList; //Load new data
            // Resets the timer so the first rotation after new ad data waits a full CarouselSpeed
            // interval.
            _carouselTimer.Change(FirebaseDefaultValues.CarouselSpeed, FirebaseDefaultValues.CarouselSpeed);
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "OnSleep was called before Carousel View could finish drawing.");
        }

    }

    #region FILTER CAROUSEL
    private List<CarouselContents> FilterFirebaseAds(List<CarouselContents> firebaseAdList)
    {
        List<PrinterInformation> userPrinters = AppSettings.PrinterInformationList;

        var filteredAdsList = firebaseAdList
            .Where(ad => ad.TargetPrinterModels == null || ad.TargetPrinterModels.Any(printerModel => userPrinters.Any(printerInfo => printerModel == printerInfo.DriverName)))
            .Where(ad => ad.TargetApps == null || ad.TargetApps.Any(targetApp => labelGalleryItems.Any(appInfo => targetApp == appInfo.AppTypeId)))
            .Where(ad => ad.TargetParts == null || ad.TargetParts.Any(partName => AppSettings.AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance.Any(parts => parts.Value.Values.Any(yNumber => Common.GetPartsDb().GetLabelPartByYNumber(yNumber, true).Name.Contains(partName)))));

        List<CarouselContents> finalListOfAds = filteredAdsList.ToList();

        if (finalListOfAds.Count > 1)
        {
            // When more than one ad passes the filters, the first one is dropped and the rest are
            // shown; with zero or one left the carousel collapses to zero height and shows no
            // items through this path only if the list is empty, so a single surviving ad stays in
            // the list but is hidden.
            finalListOfAds.RemoveAt(0);
            carouselView.HeightRequest = FirebaseDefaultValues.CarouselHeight;
            carouselBorder.BackgroundColor = (Color)Application.Current.Resources["WhiteTextColor"];
        }
        else
        {
            carouselView.HeightRequest = 0;
            carouselBorder.BackgroundColor = (Color)Application.Current.Resources["AppBackgroundColor"];
        }


        return finalListOfAds;
    }
    #endregion

    private void OnCultureChanged(object sender, EventArgs e)
    {
        OnPropertyChanged(nameof(IsVoiceVisible));
        RefreshLocalizationStrings();
        // The gallery is rebuilt because item texts and their order depend on the language.
        Task.Run(LoadLabelGallery).SafeFireAndForget(ex =>
        {
            ProxyLogger.Instance.Error(ex);
        });
    }

    private void RefreshLocalizationStrings()
    {
        OnPropertyChanged(nameof(PageTitleString));
        OnPropertyChanged(nameof(CreateANewLabelString));
        OnPropertyChanged(nameof(RecentFileString));
        OnPropertyChanged(nameof(WelcomeString));
        OnPropertyChanged(nameof(RecentFilesEmptyTextString));
        OnPropertyChanged(nameof(ClickPlusString));
        OnPropertyChanged(nameof(FileOptionsRenameString));
        OnPropertyChanged(nameof(FileOptionsDuplicateString));
        OnPropertyChanged(nameof(FileOptionsDeleteString));
        OnPropertyChanged(nameof(FileOptionsShareString));
    }

    private void AddGalleryItem(AppData appData)
    {
        var item = new LabelGalleryItem(tappedAction: _ =>
        {
            if (FirstTimeSetupHelper.Instance.IsFirstTimeSetupComplete && !BaseAppLauncher.IsLaunchingApp)
            {
                AppFactory.LaunchApp(appData).SafeFireAndForget(ex =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, $"Error when launching app.");
                });
            }
        })
        {
            GalleryImageWidth = DeviceInfo.Idiom == DeviceIdiom.Phone ? 96 : 144,
            GalleryImageHeight = DeviceInfo.Idiom == DeviceIdiom.Phone ? 72 : 108,
            GalleryTextHeight = 90,
            GalleryImage = appData.Image,
            GalleryText = appData.LocalizationKey.Localize(),
            AutomationId = appData.AutomationId,
            AppTypeId = appData.AppTypeId,
            SelectionImageIsVisible = false,
            HeightRequest = _galleryItemHeight
        };
        // The blank app is inserted at index 0 regardless of its alphabetical position; later
        // items are appended after it.
        if (appData.AppTypeId == "blank") //put the blank template app first
        {
            LabelGallery.Children.Insert(0, item);
        }
        else
        {
            LabelGallery.Children.Add(item);
        }

        labelGalleryItems.Add(appData);
    }
}
