using BelneNor.Services;
using BelneNor.ViewModels;
using PE.Ble;
using PE.PrinterServices;
using BelneNor.EventArgs;
using BelneNor.BaseClasses;
using BelneNor.Behaviors;
using BelneNor.Converters;
using BelneNor.ExtensionMethods;
using SkiaSharp.Extended.UI.Controls;

#if ANDROID
using Android.Content;
#endif

namespace BelneNor.Pages
{
    public partial class PrinterSetupPrinterDiscoveryPage : BaseContentPage
    {
        private readonly IBluetoothService _blueToothService;
        private readonly IDispatcher _dispatcher;
        private readonly ToastNotificationService _toastNotificationService;
        private readonly PrinterSetupPageViewModel _printerSetPrinterSetupPageViewModel;

        public PrinterSetupPrinterDiscoveryPage(PrinterSetupPageViewModel printerSetupPageViewModel)
        {
            SetValue(Shell.TabBarIsVisibleProperty, true);

            BindingContext = printerSetupPageViewModel;
            _blueToothService = ServiceInitServices.GetBluetoothService
                ?? throw ServiceInitServices.Exception;
            _toastNotificationService = ServiceInitServices.GetToastNotificationServiceService();
            _dispatcher = ServiceInitServices.GetDispatcher()
                ?? throw new InvalidOperationException("no dispatchers registered.");


            _printerSetPrinterSetupPageViewModel = printerSetupPageViewModel;

            InitializeComponent();

        }

        void PrinterListItemSelectedCommandClicked(System.Object sender, BelneNor.EventArgs.NavigatingBackDataPackage e)
        {           
            _printerSetPrinterSetupPageViewModel.PrinterListItemSelectedCommandAsync((PrinterInformation)e.ItemSelected);
           
        }

        private void InitializeComponent()
        {
            var inverseBoolConverter = new InverseBoolConverter();
            var selectedItemConverter = new SelectedItemEventArgsToSelectedItemConverter();

            Resources = new ResourceDictionary();
            Resources.Add("InverseBoolConverter", inverseBoolConverter);
            Resources.Add("SelectedItemEventArgsToSelectedItemConverter", selectedItemConverter);

            SetBinding(BackgroundColorProperty, "PrinterSetupBackgroundColor");

            var rootLayout = new VerticalStackLayout();

            var appBar = new HorizontalStackLayout
            {
                Spacing = 0,
                HeightRequest = 48,
                BackgroundColor = (Color)FindStaticResource("AppBarColor")
            };

            var backButton = new Button
            {
                HorizontalOptions = LayoutOptions.Start,
                ImageSource = ImageSource.FromFile("ic_arrow_back_white_24dp.png"),
                WidthRequest = 48,
                HeightRequest = 48,
                Style = (Style)FindStaticResource("LightButtonDefaultStyle"),
                AutomationId = "NavigateBackButton"
            };
            backButton.SetBinding(Button.CommandProperty, "NavBackCommand");
            appBar.Children.Add(backButton);

            var headerLabel = new Label
            {
                BackgroundColor = Colors.Transparent,
                Style = (Style)FindStaticResource("WhiteTextLabelFontSizeStyle"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            SetTranslatedText(headerLabel, "PrinterSetup_ConnectPrinter");
            appBar.Children.Add(headerLabel);

            rootLayout.Children.Add(appBar);

            var scrollView = new ScrollView
            {
                Padding = new Thickness(10, 0, 10, 20),
                VerticalOptions = LayoutOptions.Fill
            };

            var contentGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(48) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(300) },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(20) },
                    new RowDefinition { Height = new GridLength(52) }
                }
            };

            var refreshButton = new ImageButton
            {
                HeightRequest = 48,
                WidthRequest = 48,
                Source = ImageSource.FromFile("ic_refresh_white_24dp.png"),
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = (Color)FindStaticResource("PrinterSetupBackgroundColor"),
                Aspect = Aspect.Center
            };
            refreshButton.SetBinding(ImageButton.CommandProperty, "RefreshWifiPrintersListTappedCommand");
            refreshButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBluetoothProtocol", converter: inverseBoolConverter));
            contentGrid.Add(refreshButton, 0, 0);

            var filterButton = new ImageButton
            {
                HeightRequest = 48,
                WidthRequest = 48,
                Source = ImageSource.FromFile("ic_search_24px.png"),
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = (Color)FindStaticResource("PrinterSetupBackgroundColor"),
                Aspect = Aspect.Center
            };
            filterButton.SetBinding(ImageButton.CommandProperty, new Binding("FilterBluetoothPrintersListTappedCommand", BindingMode.OneTime));
            filterButton.SetBinding(VisualElement.IsVisibleProperty, "ShowBluetoothPrinterNameFilterButton");
            contentGrid.Add(filterButton, 0, 0);

            var titleLabel = new Label
            {
                Style = (Style)FindStaticResource("PrinterSetupHeaderFontSizeStyle"),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 52, 0, 0)
            };
            titleLabel.SetBinding(Label.TextProperty, "TitleText");
            titleLabel.SetBinding(Label.TextColorProperty, "TextColor");
            contentGrid.Add(titleLabel, 0, 1);

            var subTitleLabel = new Label
            {
                Style = (Style)FindStaticResource("PrinterSetupSubHeaderFontSizeStyle"),
                HorizontalOptions = LayoutOptions.Center
            };
            subTitleLabel.SetBinding(Label.TextProperty, "SubTitleText");
            subTitleLabel.SetBinding(Label.TextColorProperty, "TextColor");
            contentGrid.Add(subTitleLabel, 0, 2);

            PrinterItemsList = new ListView
            {
                SeparatorColor = (Color)FindStaticResource("WhiteTextColor"),
                Margin = new Thickness(0, 40, 0, 40)
            };
            PrinterItemsList.SetBinding(ListView.ItemsSourceProperty, "PrinterItems");
            PrinterItemsList.SetBinding(VisualElement.BackgroundColorProperty, "PrinterSetupBackgroundColor");

            var itemSelectedBehavior = new EventToCommandBehavior();
            itemSelectedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemSelected");
            itemSelectedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("PrinterListItemSelectedCommand", BindingMode.OneTime));
            itemSelectedBehavior.Converter = selectedItemConverter;
            PrinterItemsList.Behaviors.Add(itemSelectedBehavior);

            PrinterItemsList.ItemTemplate = new DataTemplate(LoadPrinterItemTemplate);
            contentGrid.Add(PrinterItemsList, 0, 3);

            var progressAnimation = new SKLottieView
            {
                Source = new SKFileLottieImageSource { File = "indeterminate_progress_indicator.json" },
                RepeatCount = -1,
                HorizontalOptions = LayoutOptions.Fill,
                IsVisible = true,
                IsAnimationEnabled = true
            };
            contentGrid.Add(progressAnimation, 0, 5);

            var pairDeviceFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 4,
                Padding = new Thickness(2),
                BackgroundColor = Color.FromArgb("#84B2FE"),
                WidthRequest = 250,
                HorizontalOptions = LayoutOptions.Center
            };
            pairDeviceFrame.SetBinding(VisualElement.IsVisibleProperty, "IsBluetoothProtocol");
            var pairDeviceTap = new TapGestureRecognizer();
            pairDeviceTap.SetBinding(TapGestureRecognizer.CommandProperty, "StartDiscoveryTappedCommand");
            pairDeviceFrame.GestureRecognizers.Add(pairDeviceTap);

            var pairDeviceLabel = new Label
            {
                FontSize = 16,
                InputTransparent = true,
                HeightRequest = 48,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            pairDeviceLabel.SetBinding(Label.TextColorProperty, "TextColor");
            SetTranslatedText(pairDeviceLabel, "BluetoothSetup_PairDevice");
            pairDeviceFrame.Content = pairDeviceLabel;
            contentGrid.Add(pairDeviceFrame, 0, 6);

            var manualAddressFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 4,
                Padding = new Thickness(2),
                BackgroundColor = Color.FromArgb("#84B2FE"),
                WidthRequest = 250,
                HorizontalOptions = LayoutOptions.Center
            };
            manualAddressFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBluetoothProtocol", converter: inverseBoolConverter));
            var manualAddressTap = new TapGestureRecognizer();
            manualAddressTap.SetBinding(TapGestureRecognizer.CommandProperty, "ManualIpTappedCommand");
            manualAddressFrame.GestureRecognizers.Add(manualAddressTap);

            var manualAddressLabel = new Label
            {
                FontSize = 16,
                InputTransparent = true,
                HeightRequest = 48,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            manualAddressLabel.SetBinding(Label.TextColorProperty, "TextColor");
            SetTranslatedText(manualAddressLabel, "WifiSetup_AddressManually");
            manualAddressFrame.Content = manualAddressLabel;
            contentGrid.Add(manualAddressFrame, 0, 6);

            scrollView.Content = contentGrid;
            rootLayout.Children.Add(scrollView);

            Content = rootLayout;
        }

        private object FindStaticResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;

            return Microsoft.Maui.Controls.Application.Current!.Resources[key];
        }

        private static void SetTranslatedText(Label label, string key)
        {
            object value = ((Microsoft.Maui.Controls.Xaml.IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null!);
            if (value is BindingBase binding)
                label.SetBinding(Label.TextProperty, binding);
            else
                label.Text = value as string;
        }

    }
}
