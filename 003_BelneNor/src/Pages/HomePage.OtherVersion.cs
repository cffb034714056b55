using CommunityToolkit.Maui.Storage;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Converters;
using Microsoft.Maui.Storage;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Windows.Input;
using BelneNor.Views;
using static BelneNor.Controls.ConfirmationDialog;
using BradyWebAPI.Models;
using Newtonsoft.Json;
using CymeNia.Common;
using System.Net.Http.Headers;
using BelneNor.Classes;
using BelneNor.Enums;
using System.Diagnostics;
using BelneNor.Printing;
using Label = CymeNia.Common.Label;
using MauiLabel = Microsoft.Maui.Controls.Label;
using System.IO.Compression;

#if IOS
using Foundation;
#endif

namespace BelneNor.Pages;

public partial class HomePage : BaseContentPage
{
    bool _isLabelMarked = false;
    bool _isLabelSaved = true;
    string _labelMarkFileName = null;

    public string WelcomeString => LanguageManager.Instance["WelcomeString"];
    public string ClickPlusString => LanguageManager.Instance["ClickPlusString"];
    public string PageTitleString => LanguageManager.Instance["PageTitleString"];
    public string CreateANewLabelString => LanguageManager.Instance["CreateANewLabelString"];
    public string ShareString => LanguageManager.Instance["ShareString"];
    public string TemplateShareReadyString => LanguageManager.Instance["TemplateShareReadyString"];
    public string CantBePrintedOrShared => LanguageManager.Instance["CantBePrintedOrShared"];
    public string PDF => LanguageManager.Instance["PDF"];
    public string LM => LanguageManager.Instance["LM"];
    public string BMP => LanguageManager.Instance["BMP"];
    public string PNG => LanguageManager.Instance["PNG"];
    public string JPG => LanguageManager.Instance["JPG"];
    public string ProvideFileName => LanguageManager.Instance["ProvideFileName"];
    public string Rename => LanguageManager.Instance["Rename"];
    public string OK => LanguageManager.Instance["OK"];
    public string RecentFilesEmptyTextString => LanguageManager.Instance["RecentFilesEmptyTextString"];
    public string FileOptionsRenameString => LanguageManager.Instance["FileOptionsRenameString"];
    public string FileOptionsDuplicateString => LanguageManager.Instance["FileOptionsDuplicateString"];
    public string FileOptionsDeleteString => LanguageManager.Instance["FileOptionsDeleteString"];
    public string HomeNoMarkString => LanguageManager.Instance["HomeNoMarkString"];
    public string TemplateDescriptionString => LanguageManager.Instance["TemplateDescriptionString"];
    public string TemplateShareReadyDescriptionString => LanguageManager.Instance["TemplateShareReadyDescriptionString"];
    public string SaveFileString => LanguageManager.Instance["SaveFileString"];
    public string AddNameForFile => LanguageManager.Instance["AddNameForFile"];
    public string LabelFormatChoice => LanguageManager.Instance["LabelFormatChoice"];
    public string FileOptionsShareString => LanguageManager.Instance["FileOptionsShareString"];
    public string ShareString_lower => LanguageManager.Instance["ShareString_lower"];
    public string SaveString => LanguageManager.Instance["SaveString"];
    public string HowDoYouWantToShare => LanguageManager.Instance["HowDoYouWantToShare"];
    public string HomePageShareButtonString => LanguageManager.Instance["HomePageShareButtonString"];
    public string HomePageSecondShareButtonString => LanguageManager.Instance["HomePageSecondShareButtonString"];
    public string FileNameInUse => LanguageManager.Instance["FileNameInUse"];
    public string NoFileProvidedString => LanguageManager.Instance["NoFileProvidedString"];
    public string DuplicatedFileName => LanguageManager.Instance["DuplicatedFileName"];
    public string StartVoiceString => LanguageManager.Instance["StartVoiceString"];
    public string VoiceMessageString => LanguageManager.Instance["VoiceMessageString"];

    LabelsDatabase _database;
    public LabelsDatabase Database => _database ?? (_database = new LabelsDatabase());

    public HomePage() : base()
    {
        InitializeComponent();
        //remember to refresh page info
        _isLabelSaved = true;
        _isLabelMarked = false;
        CarouselContentsList = new ObservableCollection<CarouselContents>();
        Thumbnails = new ObservableCollection<ThumbnailData>();
        BindingContext = this;

        IsVoiceVisible = false;

        //we could add preview of templates here
        CarouselContentsList.Add(new CarouselContents()
        {
            Label = cache_label_ptouch_ideas,
            Description = NiceWordFromFileName(
                cache_label_ptouch_ideas.Path),
            IsTemplate = cache_label_ptouch_ideas.IsTemplate
        });

        CarouselContentsList.Add(new CarouselContents()
        {
            Label = cache_label_medical,
            Description = NiceWordFromFileName(
                cache_label_medical.Path),
            IsTemplate = cache_label_medical.IsTemplate
        });

        if (DeviceDisplay.MainDisplayInfo.Width > 400)
            LabelGallery.MaximumWidthRequest = 420;
        ThumbnailsListView.ItemTemplate = RowTemplate;

        _iCarouselViewController = carouselView;

        MessagingCenter.Unsubscribe<Shell, AppShellViewModel.FileReceivedMessage>(this, "FileReceivedMessage");
        MessagingCenter.Subscribe<Shell, AppShellViewModel.FileReceivedMessage>(this, "FileReceivedMessage", (s, a) =>
        {
            Debug.WriteLine("Todo: If it's this page, we'll open the page");
            OpenLabel(a.filePath);
        });

        MessagingCenter.Unsubscribe<Shell, AppShellViewModel.AppNavigationRequest>(this, "AppShellViewModel.AppNavigationRequest");
        MessagingCenter.Subscribe<Shell, AppShellViewModel.AppNavigationRequest>(this, "AppShellViewModel.AppNavigationRequest", (s, a) =>
        {
            OnNavigationReceived(a);
        });
    }

    #region Page layout
    AbsoluteLayout MainLayout;
    Border carouselBorder;
    CarouselView carouselView;
    IndicatorView indicatorView;
    RowDefinition LabelGalleryGridRow;
    WrapLayout LabelGallery;
    Border ThumbnailsContainer;
    ListView ThumbnailsListView;
    Grid BottomToolbar;
    ImageButton VoiceButton;
    BoxView PopupMenuBackground;
    Frame FileOptionsMenu;
    MauiLabel ShareLabel;
    ContentView VoicePrompt;
    ContentView FirstTimeVoice;

    static object AppResource(string key) => Application.Current.Resources[key];

    /// <summary>
    /// Builds a shadow that only appears on iOS and Android, with a radius per platform.
    /// </summary>
    static Shadow PlatformShadow(float iosRadius, float androidRadius)
    {
        if (DeviceInfo.Platform == DevicePlatform.iOS)
            return new Shadow { Brush = Brush.Black, Radius = iosRadius, Opacity = 0.2f, Offset = new Point(2, 2) };

        if (DeviceInfo.Platform == DevicePlatform.Android)
            return new Shadow { Brush = Brush.Black, Radius = androidRadius, Opacity = 0.2f, Offset = new Point(2, 2) };

        return null;
    }

    MauiLabel FileOptionLabel(string textPath, string automationId, string commandPath, bool passSelfAsParameter = false)
    {
        var option = new MauiLabel
        {
            Style = AppResource("BlackTextLabelFontSizeStyle") as Style,
            HeightRequest = 48,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.Center,
            AutomationId = automationId
        };
        option.SetBinding(MauiLabel.TextProperty, textPath);

        var tapped = new TapGestureRecognizer();
        tapped.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
        if (passSelfAsParameter)
            tapped.CommandParameter = option;
        option.GestureRecognizers.Add(tapped);

        return option;
    }

    void InitializeComponent()
    {
        Resources = new ResourceDictionary();
        Resources.Add("InverseBoolConverter", new InverseBoolConverter());
        var inverseBoolConverter = (IValueConverter)Resources["InverseBoolConverter"];

        SetBinding(TitleProperty, nameof(PageTitleString));
        Padding = new Thickness(0);

        var folderToolbarItem = new ToolbarItem
        {
            Order = ToolbarItemOrder.Primary,
            IconImageSource = ImageSource.FromFile("ic_folder_white_24dp.png"),
            AutomationId = "HomeFolderImage"
        };
        folderToolbarItem.SetBinding(MenuItem.CommandProperty, "OpenLabelCommand");
        ToolbarItems.Add(folderToolbarItem);

        //template carousel
        carouselView = new CarouselView();
        carouselView.SetBinding(ItemsView.ItemsSourceProperty, nameof(CarouselContentsList));

        indicatorView = new IndicatorView
        {
            IndicatorColor = Colors.DarkGray,
            SelectedIndicatorColor = Color.FromRgb(4, 63, 141),
            Margin = new Thickness(0, 5, 0, 0),
            HorizontalOptions = LayoutOptions.Center,
            HideSingle = true
        };
        carouselView.IndicatorView = indicatorView;

        carouselBorder = new Border
        {
            BackgroundColor = Colors.White,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 },
            Shadow = PlatformShadow(3, 15),
            Content = carouselView
        };

        var carouselGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
            Padding = new Thickness(16, 16, 16, 0)
        };
        carouselGrid.Add(carouselBorder, 0, 0);
        carouselGrid.Add(indicatorView, 0, 1);

        //new label gallery
        var createNewLabelText = new MauiLabel
        {
            Style = AppResource("BlackTextHeaderDescriptionFontSizeStyle") as Style,
            VerticalTextAlignment = TextAlignment.Center,
            AutomationId = "StartANewLabelStaticLabel",
            Margin = new Thickness(6)
        };
        createNewLabelText.SetBinding(MauiLabel.TextProperty, nameof(CreateANewLabelString));

        var createNewLabelHeader = new ContentView
        {
            BackgroundColor = AppResource("AppBackgroundColor") as Color,
            Padding = new Thickness(-6, -14, 0, 14),
            Content = createNewLabelText
        };

        LabelGallery = new WrapLayout { HorizontalOptions = LayoutOptions.Center };

        var newLabelsGallery = new Border
        {
            AutomationId = "NewLabelsGallery",
            BackgroundColor = Colors.White,
            Padding = new Thickness(0, 22, 0, -5),
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 },
            Shadow = PlatformShadow(3, 10),
            Content = LabelGallery
        };

        LabelGalleryGridRow = new RowDefinition();

        var galleryGrid = new Grid
        {
            RowSpacing = 0,
            VerticalOptions = LayoutOptions.Fill,
            Padding = new Thickness(16),
            RowDefinitions = { new RowDefinition(GridLength.Auto), LabelGalleryGridRow }
        };
        galleryGrid.Add(createNewLabelHeader, 0, 0);
        galleryGrid.Add(newLabelsGallery, 0, 1);

        //recent files
        var recentFilesText = new MauiLabel
        {
            Style = AppResource("BlackTextHeaderDescriptionFontSizeStyle") as Style,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.Fill,
            Margin = new Thickness(5)
        };
        recentFilesText.SetBinding(MauiLabel.TextProperty, "RecentFileString");

        var recentFilesHeader = new ContentView
        {
            BackgroundColor = AppResource("AppBackgroundColor") as Color,
            Padding = new Thickness(-6, 0, 0, 14),
            Content = recentFilesText
        };

        ThumbnailsListView = new ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate)
        {
            BackgroundColor = Colors.White,
            AutomationId = "RecentFilesListView"
        };
        Grid.SetRow(ThumbnailsListView, 1);
        ThumbnailsListView.SetBinding(ListView.ItemsSourceProperty, nameof(Thumbnails));
        ThumbnailsListView.ItemSelected += ThumbnailsList_ItemSelected;
        ThumbnailsListView.ItemTapped += ThumbnailsList_ItemTapped;

        ThumbnailsContainer = new Border
        {
            BackgroundColor = Colors.White,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 },
            Shadow = PlatformShadow(3, 15),
            Content = ThumbnailsListView
        };

        var recentFilesGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
            Padding = new Thickness(16, 0, 16, 16)
        };
        recentFilesGrid.SetBinding(IsVisibleProperty, nameof(HasRecentFiles));
        recentFilesGrid.Add(recentFilesHeader, 0, 0);
        recentFilesGrid.Add(ThumbnailsContainer, 0, 1);

        //shown while there are no recent files
        var emptyStateStack = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            Padding = new Thickness(0, 0, 0, 96),
            BackgroundColor = AppResource("AppBackgroundColor") as Color
        };
        emptyStateStack.SetBinding(IsVisibleProperty, nameof(HasRecentFiles), converter: inverseBoolConverter);

        emptyStateStack.Add(new Image
        {
            Source = ImageSource.FromFile("welcome_logo.png"),
            HeightRequest = 120,
            WidthRequest = 120,
            HorizontalOptions = LayoutOptions.Center
        });

        var welcomeText = new MauiLabel
        {
            Margin = new Thickness(0, 16, 0, 0),
            HorizontalTextAlignment = TextAlignment.Center,
            FontAttributes = FontAttributes.Bold,
            FontSize = 16,
            TextColor = AppResource("DarkGrayTextColor") as Color,
            HorizontalOptions = LayoutOptions.Center
        };
        welcomeText.SetBinding(MauiLabel.TextProperty, nameof(WelcomeString));
        emptyStateStack.Add(welcomeText);

        var emptyRecentFilesText = new MauiLabel
        {
            Margin = new Thickness(0, 16, 0, 0),
            HorizontalTextAlignment = TextAlignment.Center,
            Style = AppResource("GalleryTitleTextFontSizeStyle") as Style,
            HorizontalOptions = LayoutOptions.Center
        };
        emptyRecentFilesText.SetBinding(MauiLabel.TextProperty, nameof(RecentFilesEmptyTextString));
        emptyStateStack.Add(emptyRecentFilesText);

        var clickPlusText = new MauiLabel
        {
            HorizontalTextAlignment = TextAlignment.Center,
            Style = AppResource("GalleryTitleTextFontSizeStyle") as Style,
            HorizontalOptions = LayoutOptions.Center
        };
        clickPlusText.SetBinding(MauiLabel.TextProperty, nameof(ClickPlusString));
        emptyStateStack.Add(clickPlusText);

        var emptyState = new ContentView
        {
            VerticalOptions = LayoutOptions.Center,
            Content = emptyStateStack
        };
        emptyState.SetBinding(IsVisibleProperty, nameof(HasRecentFiles), converter: inverseBoolConverter);

        var contentGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        };
        contentGrid.Add(carouselGrid, 0, 0);
        contentGrid.Add(galleryGrid, 0, 1);
        contentGrid.Add(recentFilesGrid, 0, 2);
        contentGrid.Add(emptyState, 0, 2);

        var scrollView = new ScrollView
        {
            Padding = new Thickness(0),
            Content = contentGrid
        };

        //bottom toolbar
        VoiceButton = new ImageButton
        {
            BackgroundColor = Colors.Transparent,
            WidthRequest = 48,
            HeightRequest = 48,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Padding = new Thickness(5),
            Aspect = Aspect.AspectFit,
            Source = ImageSource.FromFile("ic_mic_black.png")
        };
        VoiceButton.SetBinding(ImageButton.CommandProperty, "StartVoiceCommand", BindingMode.OneTime);

        BottomToolbar = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(new GridLength(60)), new ColumnDefinition(GridLength.Star) },
            RowDefinitions = { new RowDefinition(new GridLength(60)) },
            BackgroundColor = AppResource("BottomBarBackgroundColor") as Color,
            HorizontalOptions = LayoutOptions.Fill
        };
        BottomToolbar.SetBinding(IsVisibleProperty, "IsVoiceVisible");
        BottomToolbar.Add(VoiceButton, 0, 0);

        var pageGrid = new Grid
        {
            RowSpacing = 0,
            Padding = new Thickness(0),
            RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(new GridLength(60)) }
        };
        pageGrid.Add(scrollView, 0, 0);
        pageGrid.Add(BottomToolbar, 0, 1);

        //popup menu background
        PopupMenuBackground = new BoxView { IsVisible = false };
        var backgroundTapped = new TapGestureRecognizer();
        backgroundTapped.SetBinding(TapGestureRecognizer.CommandProperty, "PopupMenuBackgroundTappedCommand");
        PopupMenuBackground.GestureRecognizers.Add(backgroundTapped);

        //file options menu
        var fileOptions = new VerticalStackLayout
        {
            BackgroundColor = AppResource("WhiteTextColor") as Color,
            Padding = new Thickness(16, 8),
            Spacing = 0
        };

        var renameOption = FileOptionLabel(nameof(FileOptionsRenameString), "RenameFileButton", nameof(RenameCommand));
        renameOption.SetBinding(IsVisibleProperty, "IsTemplateOrLabelMark", converter: inverseBoolConverter);
        fileOptions.Add(renameOption);

        var duplicateOption = FileOptionLabel(nameof(FileOptionsDuplicateString), "DuplicateFileButton", nameof(DuplicateCommand));
        duplicateOption.SetBinding(IsVisibleProperty, "IsTemplate", converter: inverseBoolConverter);
        fileOptions.Add(duplicateOption);

        fileOptions.Add(FileOptionLabel(nameof(FileOptionsDeleteString), "DeleteFileButton", nameof(DeleteCommand)));

        ShareLabel = FileOptionLabel(nameof(FileOptionsShareString), "ShareFileButton", nameof(ShareCommand), passSelfAsParameter: true);
        fileOptions.Add(ShareLabel);

        FileOptionsMenu = new Frame
        {
            HasShadow = true,
            IsVisible = false,
            Padding = new Thickness(0),
            Content = fileOptions
        };

        VoicePrompt = new ContentView { IsVisible = false };

        FirstTimeVoice = new ContentView
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            IsVisible = false
        };

        MainLayout = new AbsoluteLayout
        {
            Padding = new Thickness(0),
            BackgroundColor = AppResource("AppBackgroundColor") as Color
        };

        MainLayout.Add(pageGrid);
        AbsoluteLayout.SetLayoutBounds(pageGrid, new Rect(1, 1, 1, 1));
        AbsoluteLayout.SetLayoutFlags(pageGrid, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);

        MainLayout.Add(PopupMenuBackground);
        AbsoluteLayout.SetLayoutBounds(PopupMenuBackground, new Rect(1, 1, 1, 1));
        AbsoluteLayout.SetLayoutFlags(PopupMenuBackground, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);

        MainLayout.Add(FileOptionsMenu);
        AbsoluteLayout.SetLayoutBounds(FileOptionsMenu, new Rect(0, 1, 1, -1));
        AbsoluteLayout.SetLayoutFlags(FileOptionsMenu,
            Microsoft.Maui.Layouts.AbsoluteLayoutFlags.XProportional
            | Microsoft.Maui.Layouts.AbsoluteLayoutFlags.YProportional
            | Microsoft.Maui.Layouts.AbsoluteLayoutFlags.WidthProportional);

        MainLayout.Add(VoicePrompt);
        AbsoluteLayout.SetLayoutFlags(VoicePrompt, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.PositionProportional);

        MainLayout.Add(FirstTimeVoice);
        AbsoluteLayout.SetLayoutBounds(FirstTimeVoice, new Rect(0.5, 0.5, 334, 420));
        AbsoluteLayout.SetLayoutFlags(FirstTimeVoice, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.PositionProportional);

        Content = MainLayout;
    }
    #endregion

    /// <summary>
    /// Handles switching visual modes when switching between pages
    /// </summary>
    /// <param name="request"></param>
    private async void OnNavigationReceived(AppShellViewModel.AppNavigationRequest request)
    {
        if (request.DestinationPage == this)
        {
            if (request.TransitionMode == AppShellViewModel.AppNavigationRequest.PageTransitionMode.TransitionToAbsentPage)
            {
                //called when this page is the one navigating away.
                //disable this page
                this.FileOptionsMenu.IsVisible = false;

                await Task.Delay(500);
                BottomToolbar.IsEnabled = false;
                LabelGallery.IsEnabled = false;
                ThumbnailsListView.IsEnabled = false;
                carouselView.IsEnabled = false;
            }

            //if we arrived at this page
            else if (request.TransitionMode == AppShellViewModel.AppNavigationRequest.PageTransitionMode.TransitionToThisPage)
            {
                BottomToolbar.IsEnabled = true;
                LabelGallery.IsEnabled = true;
                ThumbnailsListView.IsEnabled = true;
                carouselView.IsEnabled = true;

                await Task.Delay(500);

                await this.ShowBottomToolBar();
            }
        }
    }

    #region Thumbnails
    public ObservableCollection<ThumbnailData> Thumbnails { get; set; }
    #endregion

    #region Bind the CarouselView to this viewmodel
    public ObservableCollection<CarouselContents> CarouselContentsList { get; set; }
    #endregion

    #region recent files list

    #region Binding properties
    public bool HasRecentFiles { get { return MainPreferenceData.RecentFilesCacheHistory.Count > 0; } }
    public bool NoRecentFiles { get { return !HasRecentFiles; } }
    #endregion

    #region Recent File Template Builder

    DataTemplate rowtemplate;
    bool _canCheckForExpired = false;

    DataTemplate RowTemplate
    {
        get
        {

            rowtemplate = new DataTemplate(() =>
            {

                Border b = new Border
                {
                    VerticalOptions = LayoutOptions.Fill,
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                    {
                        CornerRadius = 10
                    },
                    BackgroundColor = Colors.White,
                    StrokeThickness = 0,
                    Shadow = new Shadow
                    {
                        Brush = Colors.Black,
                        Radius = 3,
                        Opacity = 0.2f,
                        Offset = DeviceInfo.Platform == DevicePlatform.Android ? new Point(2, 2) : new Point(1, 1),
                    },
                };

                Grid grid = new Grid();
                ImageButton image = new ImageButton();
                image.Aspect = Aspect.AspectFill;
                image.BackgroundColor = Colors.White;
                image.SetBinding(ImageButton.SourceProperty, "Source");
                image.WidthRequest = 88;
                image.HeightRequest = 88;
                image.SetBinding(ImageButton.IsEnabledProperty, new Binding("IsTemplate", converter: (Application.Current.Resources["InverseBoolConverter"] as IValueConverter)));

                grid.Children.Add(image);

                BoxView gesture = new BoxView();
                gesture.BackgroundColor = Colors.Transparent;

                grid.Children.Add(gesture);

                //file options
                Grid grid2 = new Grid();
                grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });

                ImageButton imagebutton = new ImageButton()
                {
                    BackgroundColor = Colors.Transparent,
                    BorderColor = Colors.Transparent,
                    WidthRequest = 48,
                    HeightRequest = 48,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(5),
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromFile("ic_menu_white.png")
                };

                imagebutton.SetBinding(ImageButton.CommandProperty, new Binding(nameof(MenuCommand), source: this));

                grid2.Children.Add(imagebutton);

                VerticalStackLayout vsl = new VerticalStackLayout()
                {
                    BackgroundColor = Colors.White,
                    Padding = new Thickness(16, 8),
                    Spacing = 0
                };

                MauiLabel renameLabel = new MauiLabel()
                {
                    HeightRequest = 48,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Application.Current.Resources["BlackTextLabelFontSizeStyle"] as Style),
                };

                renameLabel.SetBinding(IsVisibleProperty, new Binding("IsTemplateOrLabelMark", converter: (Application.Current.Resources["InverseBoolConverter"] as IValueConverter)));
                renameLabel.SetBinding(MauiLabel.TextProperty, "FileOptionsRenameString");

                TapGestureRecognizer tapped = new TapGestureRecognizer();
                tapped.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("RenameCommand"));
                renameLabel.GestureRecognizers.Add(tapped);
                renameLabel.SetValue(Element.AutomationIdProperty, "RenameFileButton");

                vsl.Children.Add(renameLabel);

                MauiLabel duplicateLabel = new MauiLabel()
                {
                    HeightRequest = 48,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Application.Current.Resources["BlackTextLabelFontSizeStyle"] as Style),
                };

                duplicateLabel.SetBinding(IsVisibleProperty, new Binding("IsTemplate", converter: (Application.Current.Resources["InverseBoolConverter"] as IValueConverter)));
                duplicateLabel.SetBinding(MauiLabel.TextProperty, "FileOptionsDuplicateString");

                duplicateLabel.SetValue(Element.AutomationIdProperty, "DuplicateFileButton");
                TapGestureRecognizer tapped2 = new TapGestureRecognizer();
                tapped2.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DuplicateCommand"));

                duplicateLabel.GestureRecognizers.Add(tapped2);
                vsl.Children.Add(duplicateLabel);

                MauiLabel deleteLabel = new MauiLabel()
                {
                    HeightRequest = 48,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Application.Current.Resources["BlackTextLabelFontSizeStyle"] as Style),
                };

                deleteLabel.SetBinding(IsVisibleProperty, new Binding("IsTemplate", converter: (Application.Current.Resources["InverseBoolConverter"] as IValueConverter)));
                deleteLabel.SetBinding(MauiLabel.TextProperty, "FileOptionsDeleteString");
                deleteLabel.SetValue(Element.AutomationIdProperty, "DeleteFileButton");
                TapGestureRecognizer tapped3 = new TapGestureRecognizer();
                tapped3.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteCommand"));

                deleteLabel.GestureRecognizers.Add(tapped3);
                vsl.Children.Add(deleteLabel);

                MauiLabel shareLabel = new MauiLabel()
                {
                    HeightRequest = 48,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Application.Current.Resources["BlackTextLabelFontSizeStyle"] as Style),
                };

                shareLabel.SetBinding(MauiLabel.TextProperty, "FileOptionsShareString");
                TapGestureRecognizer tapped4 = new TapGestureRecognizer();
                tapped4.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ShareCommand"));

                tapped4.CommandParameter = shareLabel;

                shareLabel.GestureRecognizers.Add(tapped4);
                shareLabel.SetValue(Element.AutomationIdProperty, "ShareFileButton");
                vsl.Children.Add(shareLabel);

                Frame iombframe = new Frame
                {
                    HasShadow = true,
                    Content = vsl,
                    IsVisible = false,
                    Padding = new Thickness(0),
                };

                imagebutton.CommandParameter = iombframe;
                grid2.Children.Add(iombframe);
                grid.Children.Add(grid2);
                b.Content = grid;

                return new ViewCell { View = b };
            });

            return rowtemplate;
        }
    }
    #endregion
    #endregion

    #region recent file image getter
    /// <summary>
    /// If the file has a jpg version, it gets it. If not, it creates one and places it in an image source.
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    private async Task<ImageSource> GetRecentImage(string fileName)
    {
        if (String.IsNullOrEmpty(fileName))
            return null;

        var image = await MainPreferenceData.GetThumbnailFromDisk(Path.GetFileNameWithoutExtension(fileName));
        if (image != null)
            return image;

        var label = OpenLabel(fileName, skipNavigation: true);
        if (label == null)
            return null;

        await CreateJpgThumbnail(label);


        ImageSource thumbnailImageSource = null;

        if (DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS)
        {
            var readableText = label.Print(PrintResolution.med, labelPreviewMode: true);
            ReadableText = readableText;
            thumbnailImageSource = ImageSource.FromStream(() =>
            {
                MemoryStream stream = new MemoryStream();
                readableText.Save(stream, 75);
                stream.Position = 0;
                return stream;
            });
        }

        MainPreferenceData.RecentFilesImageCache.AddItem(thumbnailImageSource, Path.GetFileName(fileName));

        return thumbnailImageSource;
    }
    #endregion

    #region string getters
    /// <summary>
    /// Generates a nice name for a given file.
    /// </summary>
    /// <returns>A nice name for a given file.</returns>
    public String NiceWordFromFileName(string filePath)
    {
        return System.IO.Path.GetFileName(System.IO.Path.GetFileNameWithoutExtension(filePath));
    }

    /// <summary>
    /// Generates a nice date for a given file.
    /// </summary>
    /// <returns>A nice date noting when a file was last modified.</returns>
    public String NiceDateFromFilePath(string filepath)
    {
        var d = File.GetLastWriteTimeUtc(filepath);
        return d.Date.ToShortDateString();
    }
    #endregion

    #region binding context propagation

    /// <summary>
    /// This is called whenever the page gains or loses focus. Common behaviors such as saving recent files, creating new recent files, updating binding resources and setting up a timer to enable voice input fields for manually launching voice input is set up here.
    /// </summary>
    /// <param name="isFocused">indicates the focus is gained or lost</param>
    protected async override void OnFocusChanged(bool isFocused)
    {
        if (isFocused)
        {
#if IOS || ANDROID
            if (Utils.BackgroundLabel != null)
            {
                _isLabelMarked = false;
                OpenLabel(Utils.BackgroundLabel.Path);
                Utils.BackgroundLabel = null;
            }
#endif
            IsVoiceVisible = false;
            _firstClickCount = 0;
            _canCheckForExpired = false;

            //fix voice anomaly
            await Task.Delay(500);

            if (Microsoft.Maui.Storage.Preferences.Default.ContainsKey("FirstTimeVoice"))
            {
                if (Microsoft.Maui.Storage.Preferences.Default.Get("FirstTimeVoice", true))
                {
                    SemanticScreenReader.Announce(LanguageManager.Instance["FirstTimeVoiceString"]);
                    await Dispatcher.DispatchAsync(new Action(() =>
                    {
                        this.FirstTimeVoice.IsVisible = true;

                    }));
                }

                Microsoft.Maui.Storage.Preferences.Default.Set("FirstTimeVoice", false);
            }

            else
            {
                Microsoft.Maui.Storage.Preferences.Default.Set("FirstTimeVoice", false);
                SemanticScreenReader.Announce(LanguageManager.Instance["StartVoiceString"]);
            }
        }
        else
            IsVoiceVisible = false;

        base.OnFocusChanged(isFocused);
    }

    protected override void OnBindingContextChanged()
    {
        BindingContext = this;
        base.OnBindingContextChanged();
    }
    #endregion
    #region thumbnail logic
    #region Thumbnails Handling

    private async void ThumbnailsList_ItemSelected(System.Object sender, Microsoft.Maui.Controls.SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem == null)
            return;
        OpenLabel(((ThumbnailData)e.SelectedItem).ThumbnailPath);
    }

    private async void ThumbnailsList_ItemTapped(System.Object sender, ItemTappedEventArgs e)
    {
        if (sender is ListView list && list.SelectedItem == e.Item)
        {
            list.SelectedItem = null;
            return;
        }
        OpenLabel(((ThumbnailData)e.Item).ThumbnailPath);
    }
    #endregion

    #region Placeholder Thumbnails

    async void GenerateThumbnails()
    {
        Thumbnails.Clear();

        foreach (var label in MainPreferenceData.RecentFilesCacheHistory)
        {
            var path = String.Join(Path.DirectorySeparatorChar, Destinations.Local, label);
            ThumbnailsListView.ItemTemplate = RowTemplate;

            if (path.Contains(".ecp"))
                continue;

            var source = await GetRecentImage(path);

            if (source == null)
                continue;

            Thumbnails.Add(new ThumbnailData
            {
                Source = source,
                ThumbnailPath = path,
                ID = Path.GetFileNameWithoutExtension(label.ToLower())
            });
        }
    }

    public class WebPath
    {
        public string SearchString { get; set; }
        public string URI { get; set; }

        public ImageSource Source { get; set; }
    };

    #endregion
    #endregion
    #region Label Saving

    Label NotSavedTemplate(string filePath)
    {
        Label label = new Label()
        {
            Title = "Sample_Logo_2020",
            Path = "SampleLabels/Brady_Logo_2020.blab"
        };

        var s = MainPreferenceData.FormatArrayWithSemicolons(filePath.Split(';').ToList());

        var rolls = Database.Rolls;

        var matchingRoll = rolls.Where(m => m.PartNumber.Equals(filePath));

        if (!matchingRoll.Any())
        {
            label.SelectedRoll = MainPreferenceData.SelectedRoll;
            return label;
        }

        label.SelectedRoll = matchingRoll.FirstOrDefault();

        return label;
    }

    Label OpenLabel(String filePath, bool skipNavigation = false)
    {

        var label = MainPreferenceData.OpenLabel(filePath);
        if (label == null)
        {
            this.DisplayToastAsync("Visitors are not permitted to open this file.");
            return null;
        }

        label.Id = Guid.NewGuid();
        label.IsTemplate = false;
        label.HasChanges = false;

        if (Path.GetExtension(filePath).Contains(".sll"))
        {
            label = NotSavedTemplate(filePath);
            _isLabelSaved = false;
        }

        if (!skipNavigation)
            NavigateToLabelGallery(label);

        return label;
    }


    #endregion




    bool _isEditCancelled = false;
    int _selectedFormatCancelledCount = 0;
    public String ShareFileType { get; set; }
    String FullSharePath = "";
    bool _canUpdate = false;


    public IIndicatorView IndicatorView { get; set; }
    /// <summary>
    /// Called when this page is in focus
    /// </summary>
    public override async void OnPageVisited()
    {
        CarouselContentsList[0].Label = cache_label_ptouch_ideas;
        CarouselContentsList[0].Description = NiceWordFromFileName(
            cache_label_ptouch_ideas.Path);
        CarouselContentsList[0].IsTemplate = cache_label_ptouch_ideas.IsTemplate;

        CarouselContentsList[1].Label = cache_label_medical;
        CarouselContentsList[1].Description = NiceWordFromFileName(
            cache_label_medical.Path);
        CarouselContentsList[1].IsTemplate = cache_label_medical.IsTemplate;

        var hasJpgFile = false;
        var path = String.Join(Path.DirectorySeparatorChar, Destinations.Local, Utils.NiceWordFromFileName(Path.GetFileName(filePath)) + ".jpg");

        if (File.Exists(path))
            hasJpgFile = true;

        //if there is a jpg file, a label current exists, and is currently in focus based on user interface model
        //if this is detected, then it will proceed to updating the thumbnail
        if (hasJpgFile && currentlabel != null && currentlabel.IsInFocus)
        {
            await UpdateFileImage(currentlabel);
        }

        if (_isEditCancelled && !EditCancelled)
        {
            _isEditCancelled = false;
        }
        else if (EditCancelled)
        {
            _isEditCancelled = true;
        }
        else
        {
            //save active label when leaving editor
            if (currentlabel != null && currentlabel.OnEditFinish != null)
            {
                var newlabel = await currentlabel.OnEditFinish(currentlabel);
                if (newlabel != null)
                {
                    MainPreferenceData.OpenLabel(newlabel.Path);
                    MainPreferenceData.SaveLabel(newlabel);
                }
            }
        }

        MakeCarouselVisible = true;

        if (_selectedFormatCancelledCount > 0)
        {
            _selectedFormatCancelledCount--;
            return;
        }

#if ANDROID || IOS
        if (_isFirstLoad)
        {
            _isFirstLoad = false;
            var labelRoll_SizeMatch = LabelCache.Instance.SelectedRoll != null && Utils.CheckCartridgeForSize(
               LabelCache.Instance.SelectedRoll.RollID.ToString());

            if ((labelRoll_SizeMatch == false
                && LabelCache.Instance.SelectedRoll != null)
                && !MainPreferenceData.DoNotShowRollSizeMismatch)
            {
                MessagingCenter.Unsubscribe<generic_messenger, view_control_args_location>
                    (Utils.GetTopPage(),
                    ConfirmDialogControl.ArgsLocation.OnRequestPopupSingle.ToString());

                MessagingCenter.Subscribe<generic_messenger, view_control_args_location>
                    (Utils.GetTopPage(),
                    ConfirmDialogControl.ArgsLocation.OnRequestPopupSingle.ToString(),
                    (s, a) =>
                    {
                        ConfirmationDialog.GetResponseString(((view_control_launch_args)a.ExtraArgs).ResponseString);

                        if (ConfirmationDialog.Args.ReturningInt == 1)
                        {
                            MainPreferenceData.DoNotShowRollSizeMismatch = true;
                        }
                    });

                this.DisplayConfirmationDialog(new ConfirmationDialog()
                {
                    titleString = LanguageManager.Instance["TapeSizeString"],
                    descriptionString = String.Format(LanguageManager.Instance["DifferentTapeSizeString"], LabelCache.Instance.SelectedRoll.RollDescription),
                    yesButtonString = LanguageManager.Instance["OK"],
                    noButtonString = LanguageManager.Instance["DoNotShowThisAgainString"],
                }, negative: true);
            }

            await Task.Delay(1000);

            if (VisitorMode == true)
            {
                if (MainPreferenceData.HasReadPermissions == false)
                {
                    this.DisplayToastAsync("Visitors are not permitted to access your File System.");
                }

                else
                {
                    this.DisplayBasicAlert(LanguageManager.Instance["GeneralAlertString"], LanguageManager.Instance["VisitorModeBadRollString"]);
                }
            }
        }
#endif
        currentlabel = null;

        refreshPage();

        if (_cancelSaving)
        {
            if (IsAppropriateForReviewPrompt)
            {
                _canCheckForExpired = true;
            }

            _cancelSaving = false;
            return;
        }

        if (_isLabelSaved)
        {
            _isLabelSaved = false;
            var result = await this.DisplayPromptAsync(SaveFileString, AddNameForFile, SaveString, LanguageManager.Instance["CancelString"], "Label", 25, Keyboard.Text, Utils.NiceWordFromFileName(filePath));

            if (result != null && result.Length > 0)
            {
                _cancelSaving = false;
                string fullpath = MainPreferenceData.SaveLabel(
                Utils.GetLabelForSaveOrExport(), result + (MainPreferenceData.LabelExportMode == LabelExportModes.bmp ? ".bmp" : ".lm"));

                if (!String.IsNullOrEmpty(fullpath))
                    _labelMarkFileName = Utils.NiceWordFromFileName(Path.GetFileName(fullpath));

                if (_canCheckForExpired)
                {
                    Microsoft.Maui.Storage.Preferences.Default.Set("ReviewPromptExpirationTimeTicks", DateTime.UtcNow.AddDays(30 * 6).Ticks);
                    this.DisplayConfirmationDialog(new ConfirmationDialog()
                    {
                        titleString = LanguageManager.Instance["LoveTheAppTitleString"],
                        descriptionString = LanguageManager.Instance["LoveTheAppString"],
                        yesButtonString = LanguageManager.Instance["Yes"],
                        noButtonString = LanguageManager.Instance["No"],
                        cancelButtonString = LanguageManager.Instance["LoveTheAppNeverShowAgainString"],
                    }, yesButtonAction: () =>
                    {
                        Launcher.OpenAsync("https://apps.apple.com/us/app/label-app/idYOUR_APP_STORE_ID");
                    }, cancelButtonAction: () =>
                    {
                        Microsoft.Maui.Storage.Preferences.Default.Set("ReviewPromptExpirationTimeTicks", DateTime.UtcNow.AddDays(30 * 6).Ticks);
                    });

                    _canCheckForExpired = false;
                }
            }

            else
            {
                _cancelSaving = true;
                _isLabelSaved = true;

                OpenLabel(filePath);
            }
        }

        base.OnPageVisited();

        _destinationPagePassedByReference = null;
    }

    #region Top Left Branding Gestures
    async void ImageButton_Clicked(System.Object sender, System.EventArgs e)
    {
        MessagingCenter.Unsubscribe<generic_messenger, view_control_args_location>(this, ConfirmDialogControl.ArgsLocation.OnRequestPopupSingle.ToString());
        MessagingCenter.Subscribe<generic_messenger, view_control_args_location>(this, ConfirmDialogControl.ArgsLocation.OnRequestPopupSingle.ToString(), async (s, a) =>
        {
            ConfirmationDialog.GetResponseString(((view_control_launch_args)a.ExtraArgs).ResponseString);

            if (ConfirmationDialog.Args.ReturningInt == 1)
            {
                await Launcher.TryOpenAsync("https://www.labelmaker.example/about");
            }

        });

        this.DisplayConfirmationDialog(new ConfirmationDialog()
        {
            titleString = LanguageManager.Instance["LeavingEdisonString"],
            descriptionString = LanguageManager.Instance["WeCanOpenBradyWebSiteString"],
            yesButtonString = LanguageManager.Instance["Yes"],
            noButtonString = LanguageManager.Instance["No"],
        });
    }
    #endregion



    object PlaceHolderPlaceHolder = null;

    #region Label Creation
    async Task<Label> StartNewLabelAsync_real(bool cancelPopups = false)
    {
        var l = new Label() { LabelSize = LabelSize.Default, LabelMargin = LabelMargin.Small };

        if (Utils.DownloadLabelMetadataOnCreation)
        {
            var load = this.LoadPopup(new CommunityToolkit.Maui.Views.Popup() { CanBeDismissedByTappingOutsideOfPopup = false }, LanguageManager.Instance["GeneratingLabelsString"], LanguageManager.Instance["LoadingWebContentString"]);

            if (DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS)
                await Task.Delay(500); 

            var result = await GrabHttpResponse(Utils.ConformatString(Utils.LabelGenerationURL, MainPreferenceData.GetSafeProductLine));
            if (result == null || result.ResponseContent == null || result.ResponseContent.Count == 0)
            {
                await this.ClosePopup();
                if (!(PlaceHolderPlaceHolder is CommunityToolkit.Maui.Views.Popup))
                {
                    if (result == null || result.AnchorPoints == null || result.MarkDesign == null)
                    {
                        await Utils.GetTopPage().DisplayAlert(LanguageManager.Instance["GeneralAlertString"], String.Format(LanguageManager.Instance["FailedConnectionDescriptionString"], $"{Utils.LabelGenerationURL}/{MainPreferenceData.GetSafeProductLine.ToLower()}"), LanguageManager.Instance["AllowString"], LanguageManager.Instance["CancelString"]);
                        return null;
                    }
                }
            }


            else
            {
                BradyWebUiElement element = result.ResponseContent.Count >= 3 ? (result.ResponseContent.Count >= 5 ? result.ResponseContent[1] : result.ResponseContent[2]) : result.ResponseContent[0];

                l.ProductLine = element.Ui.Rows.Where(m => m.Id == "Product_Family" || m.Id == "OL_Product_Tape").FirstOrDefault().SelectedItem.Value;
                var rollGroup = l.CurrentProductLine.RollIds[element.Ui.Rows.Where(m => m.Id == "Material").FirstOrDefault().SelectedItem.Value];

                foreach (var roll in rollGroup)
                {
                    if (Utils.GetRollWithID(roll, out Roll r))
                    {
                        if (r.ColorCategory == element.Ui.Rows.Where(m => m.Id == "Color").FirstOrDefault().SelectedItem.Value)
                        {
                            l.SelectedRoll = r;
                            break;
                        }
                    }

                }

                l.SelectedPrintHead = (element.Ui.Rows.Where(m => m.Id == "OL_Product_PTHead").FirstOrDefault() ?? element.Ui.Rows.Where(m => m.Id == "OL_GHS_ViewHead").FirstOrDefault()).SelectedItem.Value;
                l.LanguageSet = "";

                bool defaultLanguagePass = false;

                if (element.Ui.Rows.Any(m => m.Id == "OL_GHS_LanguageAll"))
                {
                    if (element.Ui.Rows.Where(m => m.Id == "OL_GHS_LanguageAll").FirstOrDefault() != null)
                    {
                        l.LanguageSet = element.Ui.Rows.Where(m => m.Id == "OL_GHS_LanguageAll").FirstOrDefault().SelectedItem.Value;
                        defaultLanguagePass = true;
                    }
                }

                PlaceHolderPlaceHolder = new object();

                var jsonobject = JsonConvert.SerializeObject(new
                {
                    Mode = "LabelGeneration",
                    ProductLine = l.ProductLine + (l.IsMockup ? "" : l.CartridgeSizeInMmString),
                    Color = l.CurrentRoll.ColorRequiredString,
                    Material = l.UsesCategory,
                    Button_Choice = $"{(l.CurrentRoll.CanBePrinted ? "Printable" : "Durable")}|{(l.CurrentRoll.IsMaterialLabelable ? "HandPrint" : "DirectPrint")}",
                    OL_Head = l.SelectedPrintHead,
                    UL_LabelSet = l.LanguageSet
                });

                var declared = result.Build;
                declared = declared.Replace("!~anchorpoints", JsonConvert.SerializeObject(result.AnchorPoints));
                declared = declared.Replace("!~design", result.MarkDesign);

                var index = 1;
                foreach (var node in result.ResponseContent)
                {
                    if (node.Ui.Name.ToLower().Equals("text_input_catalog_number."))
                        break;
                    declared = declared.Replace("!~refid" + (index == 1 ? "" : index.ToString()), node.RuleObjects.FirstOrDefault().Id);
                    index++;
                }

                declared = declared.Replace("!~json", jsonobject.Replace("\"", "\\\""));

                declared = declared.Insert(declared.IndexOf("!~Label"), $"    public!           " +
                     $"        Root.default_setting();\n!" +
                        $"        Root.menu_prep();\n   " +
                    (defaultLanguagePass ? "         Root.GHS_Quick_Click(!);" :
                    String.Copy(
            @"
            Root.menu_open_GHS();
            {
                Root.Language_Selection();
                Root.menu_pop();

                Root.menu_open_Product_Selection();
                {
                    Root.Product();
                    Root.menu_pop();
                    Root.Product_Apply();
                }
                Root.menu_pop();
                Root.Material();
                "
                    + (l.IsMockup ? "" :
                        @"
                        Root.menu_open_Print_Head_Warning();
                        Root.menu_pop();
                        Root.menu_open_Print_Head();
                        "
                        )

                    + @"
                {
                Root.menu_pop();
                Root.Print_Head();
                };
                Root.Transfer();
            };"
                ))
                    + "\n"
                    + "%"
                    + "!~LabelEnd"
                );

                for (int i = 1; i <= 3; i++)
                {
                    declared = declared.Replace("!" + i, "{");
                    declared = declared.Replace("%" + i, "}");
                }

                var root = LPLibrary.LPConvert.Execute(declared, false);

                //to make root visible to all files
                l.RootContext = new MutableTuple<dynamic, dynamic, dynamic, dynamic>(root, root.Root, root.Root.This, root.Root);
                l.HasChanges = false;

                SemanticScreenReader.Announce(LanguageManager.Instance["APlusMarkGenerationString"]);
            }

            await this.ClosePopup();
        }

        l.Initialize();

        MainPreferenceData.OpenLabel(null);

        if (Resources.TryGetValue("ResetUILanguageMessageControl", out var resetUILanguageMessageControl))
        {
            Utils.Unsubscribe(resetUILanguageMessageControl as ResetUILanguageMessageControl, ConfirmDialogControl.ArgsLocation.OnResponse.ToString());
            Utils.Subscribe(resetUILanguageMessageControl as ResetUILanguageMessageControl, ConfirmDialogControl.ArgsLocation.OnResponse.ToString(), (s, a) =>
            {
                l.SetUsesCategory(MainPreferenceData.IsCategorizedMode ? MainPreferenceData.UsesCategory : LabelTemplateSelectionCategory.None);
                refreshPage();
            });
        }

        _cancelSaving = true;

        do { currentlabel = MainPreferenceData.OpenLabel(null); } while (currentlabel == null);

        if (currentlabel != null)
        {
            if (currentlabel.GraphicWorkspace != null)
            {
                currentlabel.GraphicWorkspace.ClearWorkspace();
            }

            currentlabel.SetUsesCategory(MainPreferenceData.IsCategorizedMode ? MainPreferenceData.UsesCategory : LabelTemplateSelectionCategory.None);
            currentlabel.LabelOverlays.Clear();

            if (Utils.DownloadLabelMetadataOnCreation)
            {
                if (l.RootContext != null)
                    currentlabel.RootContext = l.RootContext;
            }

        #region NSStringTests
            var EditWeek = "fbe5dd8a-c789-4b79-b24c-cc9e82a5ca96";
            var EditWeek1 = "a8f71c3d-1d91-4e48-90b5-178f993ffc53";
            var EditWeek2 = "3312b589-6d5e-4c8a-b34d-112d38700003";

            var EditDate = "a4e436cf-db70-4e3f-bc72-fa7a01411c3a";
            var EditDate1 = "222fac79-5f2c-44de-8b31-47136b753483";
            var EditDate2 = "12359a3c-b326-4a3e-9eda-07f6d78017c6";

            var _currentlabel = currentlabel;

            int count = 0;
            if (_currentlabel.GraphicWorkspace != null)
            foreach (var item in _currentlabel.GraphicWorkspace.Select(graphic_view_mode.Objects))
            {
                //if we've changed the product family, we'll update the graphics.
                if (item.Id.ToString() == EditWeek)
                {
                    Utils.UpdateWeekDateString("EditWeek", Database.GetWeek().lastUsedWeek,
                        _currentlabel.GetKeySpan(item));
                }

                else if (item.Id.ToString() == EditDate)
                {
                    Utils.UpdateWeekDateString("EditDate", Database.GetDate().lastUsedDate,
                        _currentlabel.GetKeySpan(item));
                }

                else if (item.Id.ToString() == EditWeek1)
                {
                    Utils.UpdateWeekDateString("EditWeek1", Database.GetWeek().lastUsedWeek,
                        _currentlabel.GetKeySpan(item));
                }

                else if (item.Id.ToString() == EditDate1)
                {
                    Utils.UpdateWeekDateString("EditDate1", Database.GetDate().lastUsedDate,
                        _currentlabel.GetKeySpan(item));
                }

                else if (item.Id.ToString() == EditWeek2)
                {
                    Utils.UpdateWeekDateString("EditWeek2", Database.GetWeek().lastUsedWeek,
                        _currentlabel.GetKeySpan(item));
                }

                else if (item.Id.ToString() == EditDate2)
                {
                    Utils.UpdateWeekDateString("EditDate2", Database.GetDate().lastUsedDate,
                        _currentlabel.GetKeySpan(item));
                }

                if (item.IsText)
                {
                    Database.IterateAndUpdateInstances((tagPairs) =>
                    {
                        if (tagPairs.FirstOrDefault(m => m.Share == $"text_input{count}") != null)
                            _currentlabel.GetKeySpan(item).Text = (String)tagPairs.FirstOrDefault(m => m.Share == $"text_input{count}").Resolve();
                        return null;
                    });

                    count++;
                    if (count == 3)
                        break;
                }
            }
        #endregion

            OpenLabel(_labelMarkFileName != null ? MainPreferenceData.LocalRootDirectory + Path.DirectorySeparatorChar + _labelMarkFileName : "HomeScreenMark", skipNavigation: false);
        }
        return currentlabel;
    }
    #endregion

    #region Recent File Commands
    ICommand _DeleteCommand;
    public ICommand DeleteCommand
    {
        get
        {
            if (_DeleteCommand == null)
            {
                _DeleteCommand = new Command(async (s) =>
                {
                    var path = String.Join(Path.DirectorySeparatorChar,
                                                Destinations.Local,
                                                s.ToString());
                    var jpgpath = String.Join(Path.DirectorySeparatorChar,
                                            Destinations.Local,
                                            Utils.NiceWordFromFileName(s.ToString()) + ".jpg");
#if ANDROID || IOS
                    MessagingCenter.Unsubscribe<generic_messenger, view_control_args_location>(this, ConfirmDialogControl.ArgsLocation.OnRequestPopupSingle.ToString());
                    MessagingCenter.Subscribe<generic_messenger, view_control_args_location>(this, ConfirmDialogControl.ArgsLocation.OnRequestPopupSingle.ToString(), async (s1, a) =>
                    {
                        ConfirmationDialog.GetResponseString(((view_control_launch_args)a.ExtraArgs).ResponseString);

                        if (ConfirmationDialog.Args.ReturningInt == 1)
                        {
                            if (File.Exists(path))
                            {
                                File.Delete(path);
                                if (File.Exists(jpgpath))
                                    File.Delete(jpgpath);

                                if (MainPreferenceData.RecentFilesCacheHistory.FirstOrDefault(m => m == s) != null)
                                {
                                    MainPreferenceData.RecentFilesCacheHistory.Remove(MainPreferenceData.RecentFilesCacheHistory.FirstOrDefault(m => m == s));
                                }

                                if (MainPreferenceData.RecentFilesImageCache.Cache.ContainsKey(System.IO.Path.GetFileNameWithoutExtension(s as string)))
                                {
                                    MainPreferenceData.RecentFilesImageCache.Cache.Remove(System.IO.Path.GetFileNameWithoutExtension(s as string));
                                    MainPreferenceData.RecentFilesImageCache.Dispose();
                                }

                                MainPreferenceData.RecentFilesImageCache.AddItems();

                                _canUpdate = true;

                                this.refreshPage();
                            }
                            this.refreshPage();

                        }
                    });

                    this.DisplayConfirmationDialog(new ConfirmationDialog()
                    {
                        titleString = LanguageManager.Instance["GeneralAlertString"],
                        descriptionString = $"{String.Format(LanguageManager.Instance["AreYouSureYouWantToRemoveString"], s)}",
                        yesButtonString = LanguageManager.Instance["Yes"],
                        noButtonString = LanguageManager.Instance["No"],
                    });
#endif
                });
            }
            return _DeleteCommand;
        }
    }

    ICommand _DuplicateCommand;
    public ICommand DuplicateCommand
    {
        get
        {
            if (_DuplicateCommand == null)
            {
                _DuplicateCommand = new Command(async (s) =>
                {
                    var path = String.Join(Path.DirectorySeparatorChar,
                                                Destinations.Local,
                                                s.ToString());
                    var jpgpath = String.Join(Path.DirectorySeparatorChar,
                                            Destinations.Local,
                                            Utils.NiceWordFromFileName(s.ToString())
                                            + ".jpg");

                    if (File.Exists(path))
                    {
                        var duplicateName = MainPreferenceData.DuplicateName(Path.GetFileName(path));
                        File.Copy(path, duplicateName);

                        if (File.Exists(jpgpath))
                            File.Copy(jpgpath,
                                MainPreferenceData.LocalRootDirectory + Path.DirectorySeparatorChar
                             + Utils.NiceWordFromFileName(Path.GetFileName(duplicateName)) + ".jpg");


                        MainPreferenceData.AddRecentFile(duplicateName);
                        this.refreshPage();
                    }

                })
                {
                }

                ;
            }
            return _DuplicateCommand;
        }
    }

    ICommand _RenameCommand;
    public ICommand RenameCommand
    {
        get
        {
            if (_RenameCommand == null)
            {
                _RenameCommand = new Command(async (s) =>
                {
                    var path = String.Join(Path.DirectorySeparatorChar,
                                                Destinations.Local,
                                                s.ToString());
#if ANDROID || IOS
                    var result = await this.DisplayPromptAsync(LanguageManager.Instance["Rename"], LanguageManager.Instance["ProvideFileName"], LanguageManager.Instance["OK"], LanguageManager.Instance["CancelString"], "Label", 25, Keyboard.Text);
                    if (result != null)
                    {
                        if (String.IsNullOrEmpty(result))
                        {
                            this.DisplayToastAsync(LanguageManager.Instance["NoFileProvidedString"]);
                            return;
                        }

                        var newName = Path.Combine(Destinations.Local, result + Path.GetExtension(path));
                        if (File.Exists(path))
                        {
                            if (!File.Exists(newName))
                            {
                                File.Move(path, newName);

                                if (MainPreferenceData.RecentFilesImageCache.Cache.ContainsKey(System.IO.Path.GetFileNameWithoutExtension(s as string)))
                                {
                                    MainPreferenceData.RecentFilesImageCache.Cache.Remove(
                                        System.IO.Path.GetFileNameWithoutExtension(s as string));
                                    MainPreferenceData.RecentFilesImageCache.Dispose();
                                }


                                MainPreferenceData.RemoveRecentItem(Utils.NiceWordFromFileName(s.ToString()));
                                MainPreferenceData.AddRecentFile(newName);
                                MainPreferenceData.RecentFilesImageCache.AddItems();

                                _canUpdate = true;

                                this.refreshPage();
                                this.DisplayToastAsync(Utils.InjectString(LanguageManager.Instance["RenameToAsString"], s.ToString(), result));

                                var jpgpath = String.Join(Path.DirectorySeparatorChar,
                                            Destinations.Local,
                                            Utils.NiceWordFromFileName(s.ToString())
                                            + ".jpg");

                                var newJpgPath = String.Join(Path.DirectorySeparatorChar,
                                            Destinations.Local,
                                            Utils.NiceWordFromFileName(Path.GetFileName(newName)) + ".jpg");

                                if (File.Exists(jpgpath))
                                    File.Move(jpgpath,
                                     MainPreferenceData.LocalRootDirectory + Path.DirectorySeparatorChar
                                    + Utils.NiceWordFromFileName(Path.GetFileName(newJpgPath)) + ".jpg");
                            }
                            else
                            {
                                this.DisplayToastAsync(Utils.InjectString(FileNameInUse, result));
                            }
                        }
                    }
#endif
                });
            }
            return _RenameCommand;
        }
    }

    ICommand _MenuCommand;
    public ICommand MenuCommand
    {
        get
        {
            if (_MenuCommand == null)
            {
                _MenuCommand = new Command(async (s) =>
                {
                    var tappedData = s as Frame;
                    var result = tappedData.IsVisible = !tappedData.IsVisible;
                });
            }
            return _MenuCommand;
        }
    }

    ICommand _ShareCommand;
    public ICommand ShareCommand
    {
        get
        {
            if (_ShareCommand == null)
            {
                _ShareCommand = new Command(async (s) =>
                {
#if ANDROID || IOS
                    var label = s as MauiLabel;

                    var selectLabelFormat_action_value = await this.DisplayAlert(LanguageManager.Instance["LabelShareFormatString"],
                           LanguageManager.Instance["HowDoYouWantToShare"],
                           LM
                           , BMP
                           , PDF
                           , ProvideFileName
                           );

#if ANDROID || IOS
                    MessagingCenter.Unsubscribe<generic_messenger, view_control_args_location>(this, ConfirmDialogControl.ArgsLocation.OnRequestPopupMulti.ToString());
                    MessagingCenter.Subscribe<generic_messenger, view_control_args_location>(this, ConfirmDialogControl.ArgsLocation.OnRequestPopupMulti.ToString(), async (s1, a) =>
                    {
                        ConfirmationDialog.GetResponseString(((view_control_launch_args)a.ExtraArgs).ResponseString);

                        if (ConfirmationDialog.Args.ReturningInt == 1)
                        {
                            var jpgpath = String.Join(Path.DirectorySeparatorChar,
                                                Destinations.Local,
                                                label.Text + ".jpg");

                            if (File.Exists(jpgpath))
                            {
                                var toExport = MainPreferenceData.ReadFile(label.Text + ".jpg");
#if ANDROID
                                await SaveToFolderAsync(label.Text + ".jpg", toExport);
                                MainPreferenceData.RecentFilesExportedFileCache.Push(label.Text + ".jpg");
#endif
                            }
                        }
                    });

                    MessagingCenter.Unsubscribe<generic_messenger, view_control_args_location>(this, ConfirmDialogControl.ArgsLocation.OnRequestPopupSingle.ToString());
                    MessagingCenter.Subscribe<generic_messenger, view_control_args_location>(this, ConfirmDialogControl.ArgsLocation.OnRequestPopupSingle.ToString(), async (s1, a) =>
                    {
                        ConfirmationDialog.GetResponseString(((view_control_launch_args)a.ExtraArgs).ResponseString);

                        if (ConfirmationDialog.Args.ReturningInt == 1)
                        {
                            var jpgpath = String.Join(Path.DirectorySeparatorChar,
                                                Destinations.Local,
                                                label.Text + ".jpg");

                            if (File.Exists(jpgpath))
                            {
                                var toExport = MainPreferenceData.ReadFile(label.Text + ".jpg");

                                await SaveToBrowserAsync(label.Text + ".jpg", toExport);
                                MainPreferenceData.RecentFilesExportedFileCache.Push(label.Text + ".jpg");
                            }
                        }
                    });
#endif

                    if (selectLabelFormat_action_value == 1)
                    {
                        _currentlabel = OpenLabel(label.Text);
                        using (var img = _currentlabel.getFullLabelImage())
                        {
                            var ms = new MemoryStream();
                            img.Save(ms, 100);

                            ShareFileType = ".bmp";

                            EndSharing();
#if ANDROID
                            MainPreferenceData.RecentFilesExportedFileCache.Push(label.Text + ((MainPreferenceData.LabelExportMode == LabelExportModes.bmp) ? ".bmp" : ".png"));
                            await SaveToFolderAsync(label.Text + ((MainPreferenceData.LabelExportMode == LabelExportModes.bmp) ? ".bmp" : ".png"), ms);
#endif
                            ms.Close();

                            return;
                        }
                    }

                    ShareFileType = String.Concat(".", selectLabelFormat_action_value == 0 ? "lm" : (selectLabelFormat_action_value == 1 ? ((MainPreferenceData.LabelExportMode == LabelExportModes.bmp) ? "bmp" : "png") : (selectLabelFormat_action_value == 2 ? "pdf" : ".lm")));
                    List<string> indexList;
                    switch (selectLabelFormat_action_value)
                    {
                        case 0:
                            indexList = ConfirmationDialog.GetResponseString(LanguageManager.Instance["DoNotShare9SliceMarkString"], LanguageManager.Instance["Yes"], LanguageManager.Instance["No"], LanguageManager.Instance["CancelString"]);
                            break;

                        default:
                            indexList = ConfirmationDialog.GetResponseString(LanguageManager.Instance["ConfittmailGeneralString"], LanguageManager.Instance["Yes"], LanguageManager.Instance["No"], LanguageManager.Instance["CancelString"]);
                            break;

                    }

                    this.DisplayConfirmationDialog(new ConfirmationDialog()
                    {
                        titleString = LanguageManager.Instance["GeneralAlertString"],
                        descriptionString = Utils.InjectString(LanguageManager.Instance["YourLabelReadyString"], ConfirmationDialog.Args.ReturningInt == 1 ? LanguageManager.Instance["HomePageShareButtonString"] : LanguageManager.Instance["HomePageSecondShareButtonString"]),
                        yesButtonString = LanguageManager.Instance["Yes"],
                        noButtonString = LanguageManager.Instance["No"],
                    });

                    _currentlabel = OpenLabel(label.Text);
                    _currentlabel.LabelOverlays.Clear();
                    SemanticScreenReader.Announce(Utils.InjectString(LanguageManager.Instance["LabelExportedAsString"], ShareFileType));
                    if (selectLabelFormat_action_value == 0)
                    {
#if ANDROID
                        MainPreferenceData.RecentFilesExportedFileCache.Push(label.Text + ".lm");
                        await SaveToFolderAsync(label.Text + ".lm", MainPreferenceData.ReadFile(
                            MainPreferenceData.RecentFilesImageCache
                            .Cache[label.Text].Item1));
#else
                        await Utils.GetTopPage().DisplayAlert(LanguageManager.Instance["GeneralAlertString"], LanguageManager.Instance["CantBePrintedOrShared"], LanguageManager.Instance["OK"], LanguageManager.Instance["CancelString"]);
#endif

                    }


                    else
                    {
                        FullSharePath = String.Join(Path.DirectorySeparatorChar, Destinations.Local, label.Text + ShareFileType);
                        if (ShareFileType.Equals(".pdf"))
                        {
                            var pdf = PdfUtilities.ConvertBitmapToPdf(FullSharePath);

                            if (ConfirmationDialog.Args.ReturningInt == 1)
                            {
#if ANDROID
                                MainPreferenceData.RecentFilesExportedFileCache.Push(label.Text + ".pdf");
                                await SaveToFolderAsync(label.Text + $"_{MainPreferenceData.Random.Next(1, 10)}.pdf", pdf);
#endif
                            }

                            if (ConfirmationDialog.Args.ReturningInt == 2)
                                await SaveToBrowserAsync(label.Text + $"_{MainPreferenceData.Random.Next(1, 10)}.pdf", pdf);
                                
                        }
                    }
#endif
                });
            }
            return _ShareCommand;
        }
    }

    ICommand _SaveCommand;
    public ICommand SaveCommand
    {
        get
        {
            if (_SaveCommand == null)
            {
                _SaveCommand = new Command(async s =>
                {
                var setaslabel = s as MauiLabel;

                var FullLabelMarkPathWithExtension = String.Join(Path.DirectorySeparatorChar,
                    Destinations.Local, setaslabel.Text) + ".lm";

                var FullJpgFileNameWithExtension = String.Join(Path.DirectorySeparatorChar,
                Destinations.Local, setaslabel.Text) + ".jpg";

                    var result = await this.DisplayPromptAsync(Rename, ProvideFileName, OK, LanguageManager.Instance["CancelString"], "Label", 25, Keyboard.Text);
                    if (result != null)
                    {
                        if (String.IsNullOrEmpty(result))
                        {
                            this.DisplayToastAsync(NoFileProvidedString);
                            return;
                        }

                        var newName = Path.Combine(Destinations.Local, result + Path.GetExtension(FullLabelMarkPathWithExtension));
                        if (File.Exists(FullLabelMarkPathWithExtension))
                        {
                            if (!File.Exists(newName))
                            {
                                File.Move(FullLabelMarkPathWithExtension, newName);
                            if (File.Exists(FullJpgFileNameWithExtension))
                                File.Move(FullJpgFileNameWithExtension, Path.Combine(Destinations.Local, result + ".jpg"));
                            //make sure to update fullpath.

                            if (MainPreferenceData.RecentFilesImageCache.Cache.ContainsKey(System.IO.Path.GetFileNameWithoutExtension(setaslabel.Text)))
                                    {
                                        MainPreferenceData.RecentFilesImageCache.Cache.Remove(
                                            System.IO.Path.GetFileNameWithoutExtension(setaslabel.Text));
                                        MainPreferenceData.RecentFilesImageCache.Dispose();
                                    }


                                    MainPreferenceData.RemoveRecentItem(Utils.NiceWordFromFileName(setaslabel.Text));
                                    MainPreferenceData.AddRecentFile(newName);
                                    MainPreferenceData.RecentFilesImageCache.AddItems();

                                    _canUpdate = true;

                                this.refreshPage();
                                this.DisplayToastAsync(Utils.InjectString(LanguageManager.Instance["RenameToAsString"], setaslabel.Text, result));

                                StartNewLabelAsync_real(true);
                            }
                            else
                            {
                                this.DisplayToastAsync(Utils.InjectString(FileNameInUse, result));
                            }
                        }
                    }
                });
            }
            return _SaveCommand;
        }
    }
    #endregion

    /// <summary>
    /// Updates existing label thumbnails.
    /// </summary>
    void refreshPage()
    {
        OnPropertyChanged(nameof(HasRecentFiles));
        OnPropertyChanged(nameof(NoRecentFiles));

        GenerateThumbnails();
    }

    bool _cancelSaving = false;


    public Label SelectedLabel { get; private set; }

    #region Prepare carousel
    CarouselView _iCarouselViewController;

    #endregion

    async Task ShowBottomToolBar()
    {
        await Dispatcher.DispatchAsync(() =>
        {
            BottomToolbar.TranslationY = 100;
            BottomToolbar.IsEnabled = true;
        });

        if (Thumbnails.Count != 0)
        {
            foreach (View v in ThumbnailsListView.GetVisualTreeDescendants().OfType<View>())
            {
                v.TranslationY = -48;
                await Task.Delay(100);
            }
        }
    }


    int _firstClickCount = 0;


#if ANDROID || IOS
    bool _ButtonPressed = false;

    async void CreateANewLabelClicked(object sender, EventArgs e)
    {
        if (Preferences.ContainsKey(MainPreferenceData.PREF_LAST_ROLL_CHECK_LABEL))
        {
            var date = Preferences.Get(MainPreferenceData.PREF_LAST_ROLL_CHECK_LABEL, DateTime.UtcNow);

            if (DateTime.Now.Subtract(date).TotalMinutes < 10)
                return;
        }

        _ButtonPressed = true;
        Oriental = null;
        var load = this.LoadPopup(new CommunityToolkit.Maui.Views.Popup() { CanBeDismissedByTappingOutsideOfPopup = false }, LanguageManager.Instance["GeneratingLabelsString"], LanguageManager.Instance["GeneratingTemplateString"]);
        await StartNewLabelAsync_real();
        this.ClosePopup();
    }
#endif

    private async void Button_Clicked(object sender, EventArgs e)
    {
        SemanticScreenReader.Announce(LanguageManager.Instance["VoiceMessageString"]);
        IsVoiceVisible = MainPreferenceData.HasExpanded;
        await Dispatcher.DispatchAsync(() => this.FirstTimeVoice.IsVisible = false);
    }
}

#region Placeholder Thumbnails
public class ThumbnailData
{
    public String ThumbnailPath { get; set; }
    public String ID { get; set; }

    public ImageSource Source { get; set; }
};
#endregion
