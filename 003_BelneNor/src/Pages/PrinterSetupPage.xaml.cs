/*
 * Runs a multi-step printer setup wizard inside one page by swapping the view held in MainContent.
 * The first view lists printer models. Tapping one resolves its ExpressLabelsPrinterData and then
 * takes one of three routes: it pushes a Bluetooth discovery page, pushes a protocol-selection
 * page, or, for BNC printers, starts the in-page steps through AdvanceScreen. AdvanceScreen and
 * GoBackOneScreen share _pageNumber and _originalViews as a back stack: each forward step saves
 * the outgoing view and increments the page number, and going back restores and removes it.
 * ConnectionType and UseConnectionSetupWithTabs decide which step sequence runs and how the step
 * buttons, Next, Back and Done are shown. The last step saves the printer to AppSettings and
 * navigates away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.PartialViews;
using BelneNor.PlatformDependencies;
using BelneNor.Resources.Translations;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using PE.PrinterServices;
using CymeNia.Logging;
using static BelneNor.PartialViews.ConnectionTypeButtonsView;
using static BelneNor.PartialViews.NewPrinterView;

namespace BelneNor.Pages;

public partial class PrinterSetupPage : BaseContentPage
{
    /// <summary>
    /// Back stack of replaced views. A forward step appends the outgoing view at the index equal to
    /// the page it belonged to, so Count stays equal to _pageNumber.
    /// </summary>
    private readonly List<View> _originalViews = new();
    /// <summary>
    /// Set only when the discovery view reports a printer added by IP. The Wifi save step uses it
    /// to decide whether to look for a saved entry with the same IP address. Selecting a discovered
    /// printer clears it.
    /// </summary>
    private WifiPrinterInformation _printerAddedManually;
    /// <summary>
    /// Zero while the model list is shown. Each forward step increments it and GoBackOneScreen
    /// decrements it, never below zero.
    /// </summary>
    private int _pageNumber;
    /// <summary>
    /// Blocks re-entry into AdvanceScreen while a step change is running, so repeat taps return at
    /// once.
    /// </summary>
    private bool _transitioningScreen;
    /// <summary>
    /// Model chosen on the first screen. It is null when the tapped name had no match, which sends
    /// OnPrinterDataItemTapped down the BLE route.
    /// </summary>
    private ExpressLabelsPrinterData _printerData;
    /// <summary>
    /// Optional page to pop back to after a printer is added. When it is null, the wizard pops to
    /// the page before itself, or to HomePage during first-time setup.
    /// </summary>
    private readonly Page _pageToReturnToAfterAddingPrinter;
    private DeviceConnectionType _connectionType;
    private IWifiPrinterServices _wifiPrinterServices;
    private bool _showBack;
    private bool _showNext = true;
    private string _printerSetupTitle;
    private ICommand _advanceSetupCommand;
    private ICommand _goBackCommand;
    private ICommand _closeCommand;

    public event EventHandler PrinterAddedEvent;
    public event EventHandler PrinterSetupClosedEvent;

    /// <summary>
    /// For a non-AEPP printer, a change shows or hides the extra step buttons, because the Wifi
    /// flow has one more step than WifiDirect. With tabs, Button5 appears only for Wifi. Without
    /// tabs, Button5 is always shown and Button6 only for Wifi. Setting the same value raises no
    /// change notification.
    /// </summary>
    public DeviceConnectionType ConnectionType
    {
        get => _connectionType;
        private set
        {
            if (_connectionType == value)
            {
                return;
            }
            _connectionType = value;
            if (_printerData is not null && !_printerData.PrinterData.IsAepp)
            {
                if (UseConnectionSetupWithTabs)
                {
                    Button5.IsVisible = _connectionType == DeviceConnectionType.Wifi;
                }
                else
                {
                    Button5.IsVisible = true;
                    Button6.IsVisible = _connectionType == DeviceConnectionType.Wifi;
                }
            }
            OnPropertyChanged(nameof(ConnectionType));
        }
    }

    /// <summary>
    /// Both colors come from application resources, using the ELMLite keys when Common.IsELMLite is
    /// set.
    /// </summary>
    public Color PrinterSetupBackgroundColor => !Common.IsELMLite ? (Color)Application.Current.Resources["PrintersViewColor"] : (Color)Application.Current.Resources["ELMLiteBlackTextColor"];
    public Color AppBackgroundColor => !Common.IsELMLite ? (Color)Application.Current.Resources["AppBarColor"] : (Color)Application.Current.Resources["ELMLiteEditorBackgroundColor"];
    /// <summary>
    /// True only when Connectivity reports Internet access. The Wifi and WifiDirect flows read it
    /// before they start printer discovery.
    /// </summary>
    public bool IsWifiEnabled => Connectivity.NetworkAccess == NetworkAccess.Internet;
    /// <summary>
    /// Takes the shared service from Common on first access and subscribes to WifiStateChanged
    /// once, so bindings on IsWifiEnabled refresh. GetWifiDirectName reads the backing field
    /// directly and relies on this getter having run first.
    /// </summary>
    public IWifiPrinterServices WifiPrinterServices
    {
        get
        {
            if (_wifiPrinterServices is null)
            {
                _wifiPrinterServices = Common.WifiPrinterServices;
                _wifiPrinterServices.WifiStateChanged += (o, e) => OnPropertyChanged(nameof(IsWifiEnabled));
            }
            return _wifiPrinterServices;
        }
    }
    public bool ShowBack
    {
        get => _showBack;
        private set
        {
            if (_showBack == value)
            {
                return;
            }
            _showBack = value;
            OnPropertyChanged(nameof(ShowBack));
        }
    }
    public bool ShowNext
    {
        get => _showNext;
        private set
        {
            if (_showNext == value)
            {
                return;
            }
            _showNext = value;
            OnPropertyChanged(nameof(ShowNext));
        }
    }
    public string PrinterSetupTitle
    {
        get => _printerSetupTitle;
        set
        {
            if (_printerSetupTitle == value)
            {
                return;
            }
            _printerSetupTitle = value;
            OnPropertyChanged(nameof(PrinterSetupTitle));
        }
    }
    /// <summary>
    /// Built once on first read. An exception from AdvanceScreen is logged rather than rethrown. No
    /// printer is passed, so steps that need one do nothing when reached from the Next button.
    /// </summary>
    public ICommand AdvanceSetupCommand => _advanceSetupCommand ??= new AsyncCommand(async () => await AdvanceScreen(), onException: ex =>
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to advance screen."));

    public ICommand GoBackCommand => _goBackCommand ??= new Command(GoBackOneScreen);

    /// <summary>
    /// Created lazily and logged like AdvanceSetupCommand. OnClose chooses between leaving directly
    /// and the confirm-to-skip prompt.
    /// </summary>
    public ICommand CloseCommand => _closeCommand ??= new AsyncCommand(OnClose, onException: ex =>
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to close the printer setup page."));

    /// <summary>
    /// Hides the navigation bar before InitializeComponent and binds the page to itself so the XAML
    /// reads the properties above. The wizard opens on the model list with Next, Done and the
    /// progress dots hidden.
    /// </summary>
    public PrinterSetupPage(Page pageToReturnToAfterAddingPrinter = null)
    {
        NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();
        BindingContext = this;
        _pageToReturnToAfterAddingPrinter = pageToReturnToAfterAddingPrinter;
        ShowNext = false;
        DoneText.IsVisible = false;
        PrinterSetupTitle = "PrinterSetup_SelectPrinterModel".Localize();
        LoadPrinterDataFlexLayout();
        ProgressDotBar.IsVisible = false;
    }

    /// <summary>
    /// Lets other code pick a model without a tap. The string is matched against each model's
    /// FriendlyName, and an unmatched string takes the BLE route.
    /// </summary>
    public async Task AdvanceScreenForPrinterType(string printerDriverName)
    {
        await OnPrinterDataItemTapped(printerDriverName);
    }
    /// <summary>
    /// Does nothing unless the Wifi printers discovery view is the current content.
    /// </summary>
    public async Task RefreshDiscoveredPrinters()
    {
        if (MainContent?.Content is WifiSetupPageThree_WifiPrintersView wifiSetupPageThree_WifiPrintersView)
        {
            await wifiSetupPageThree_WifiPrintersView.RefreshDiscoveredPrinters();
        }
    }

    /// <summary>
    /// Clears the grid before filling it, so repeated calls do not duplicate tiles. Models not
    /// marked IsReadyForShipping are skipped.
    /// </summary>
    private void LoadPrinterDataFlexLayout()
    {
        PrinterDataFlexLayout.Children.Clear();
        var printers = ExpressLabelsPrinterData.ExpressLabelsPrinterDataList;

        foreach (var printer in printers)
        {
            if (!printer.IsReadyForShipping)
            {
                continue;
            }
            AddPrinterDataItem(printer);
        }
    }

    /// <summary>
    /// Each tile's command captures the model's FriendlyName, which OnPrinterDataItemTapped looks
    /// up again in the same list.
    /// </summary>
    private void AddPrinterDataItem(ExpressLabelsPrinterData printer)
    {
        var printerModelView = new PrinterDataItem
        {
            PrinterModelImage = printer.ImageFile,
            PrinterModelName = printer.FriendlyName,
            TappedCommand = new Command(async () => await OnPrinterDataItemTapped(printer.FriendlyName)),
            AutomationId = printer.PrinterAutomationId
        };

        PrinterDataFlexLayout.Children.Add(printerModelView);
    }
    /// <summary>
    /// On screens 320 units wide or narrower, the Next, Back and Done texts drop to size 14.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (width <= 320)
        {
            NextText.FontSize = 14;
            BackText.FontSize = 14;
            DoneText.FontSize = 14;
        }
    }
    /// <summary>
    /// Once first-time setup is done, or in ELMLite, closing just leaves. Otherwise the user must
    /// confirm using the app without a printer.
    /// </summary>
    private async Task OnClose()
    {
        if (Common.IsELMLite || AppSettings.IsFirstTimePrinterSetupComplete)
        {
            await Close();
        }
        else
        {
            await OnIgnore();
        }
    }
    /// <summary>
    /// Pops this page first, then stops Wifi discovery (except in ELMLite), then raises
    /// PrinterSetupClosedEvent.
    /// </summary>
    private async Task Close()
    {
        await Common.CustomNavigation.PopAsync().ConfigureAwait(true);
        if (!Common.IsELMLite)
        {
            WifiPrinterServices.StopPrinterDiscovery();
        }
        PrinterSetupClosedEvent?.Invoke(this, EventArgs.Empty);
    }
    /// <summary>
    /// Shows the confirmation from the root page of the custom navigation stack. Only OK sets
    /// IgnoreBLEDiscovery, pops the page and raises PrinterSetupClosedEvent; Cancel leaves the
    /// wizard open.
    /// </summary>
    private async Task OnIgnore()
    {
        if (await Common.CustomNavigation.NavigationStack.First()
                .DisplayAlert("PrinterSetupPage_UseWithoutPrinterTitle".Localize(), "PrinterSetupPage_UseWithoutPrinterText".Localize(),
                    "OK".Localize(), "CANCEL".Localize()))
        {
            Common.IgnoreBLEDiscovery = true;
            await Common.CustomNavigation.PopAsync();
            PrinterSetupClosedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
    /// <summary>
    /// Undoes one AdvanceScreen step. After the decrement, the view to restore sits at
    /// _originalViews[_pageNumber], and removing it keeps Count equal to _pageNumber. Example: on
    /// page 3 with three saved views, the page becomes 2, the view at index 2 is shown and removed,
    /// and two saved views remain.
    /// </summary>
    private void GoBackOneScreen()
    {
        _pageNumber--;

        // On the model list there is nothing to go back to, so the counter is clamped and nothing
        // else changes.
        if (_pageNumber < 0)
        {
            _pageNumber = 0;
            return;
        }

        // Leaving any Wifi or WifiDirect step stops discovery, even if the step being left was not
        // the discovery view.
        if (ConnectionType == DeviceConnectionType.Wifi || ConnectionType == DeviceConnectionType.WifiDirect)
        {
            WifiPrinterServices.StopPrinterDiscovery();
        }
        // Returning onto the discovery view restarts its printer list. The refresh is started
        // without awaiting, so the content swap below happens at once.
        if (_originalViews[_pageNumber] is WifiSetupPageThree_WifiPrintersView view)
        {
            view.RefreshDiscoveredPrinters();
        }
        MainContent.Content = _originalViews[_pageNumber];
        _originalViews.RemoveAt(_pageNumber);
        // The branches below restore the button state AdvanceScreen set on first reaching each
        // page. With tabs, each page number maps to the setup step one later, so equal page
        // numbers show different views in the two layouts.
        if (UseConnectionSetupWithTabs)
        {
            // Back on the model list: restore the model-selection title and hide Next, Back and
            // the progress dots.
            if (_pageNumber == 0)
            {
                PrinterSetupTitle = AppResource.PrinterSetup_PrinterModel;
                ProgressDotBar.IsVisible = false;
                Button1.Opacity = 1;
                Button2.Opacity = 0.5;
                ShowNext = false;
                ShowBack = false;
            }
            else if (_pageNumber == 1)
            {
                Button1.Opacity = 1;
                Button2.Opacity = 0.5;
                ShowNext = true;
                ShowBack = false;
            }
            else if (_pageNumber == 2)
            {
                Button2.Opacity = 1;
                Button3.Opacity = 0.5;
                ShowNext = true;
            }
            else if (_pageNumber == 3)
            {
                Button3.Opacity = 1;
                Button4.Opacity = 0.5;
                // With tabs, page 3 is the phone setup view for Wifi but the discovery view for
                // WifiDirect. Discovery waits for a printer tap, so Next stays only for Wifi.
                ShowNext = ConnectionType == DeviceConnectionType.Wifi;
                DoneText.IsVisible = false;
                NextText.IsVisible = true;
            }
            else if (_pageNumber == 4)
            {
                // With tabs, page 4 is the Wifi discovery view, where Next stays hidden until a
                // printer is picked. For WifiDirect it is the naming form.
                if (ConnectionType == DeviceConnectionType.Wifi)
                {
                    ShowNext = false;
                }

                Button4.Opacity = 1;
                Button5.Opacity = 0.5;

                NextText.IsVisible = true;
                DoneText.IsVisible = false;
            }
        }
        else
        {
            // Button layout, where the Wifi pages run: connection buttons, work online, configure
            // printer, configure phone, discovery, naming form.
            if (_pageNumber == 0)
            {
                PrinterSetupTitle = AppResource.PrinterSetup_PrinterModel;
                ProgressDotBar.IsVisible = false;
                Button1.Opacity = 1;
                Button2.Opacity = 0.5;
                ShowNext = false;
                ShowBack = false;
            }
            else if (_pageNumber == 1)
            {
                Button1.Opacity = 1;
                Button2.Opacity = 0.5;
                ProgressDotBar.IsVisible = false;
                ShowNext = true;
                ShowBack = false;
            }
            else if (_pageNumber == 2)
            {
                Button2.Opacity = 1;
                Button3.Opacity = 0.5;
                ProgressDotBar.IsVisible = !UseConnectionSetupWithTabs;
                ShowNext = true;
                ShowBack = true;
            }
            else if (_pageNumber == 3)
            {
                Button3.Opacity = 1;
                Button4.Opacity = 0.5;
                ProgressDotBar.IsVisible = !UseConnectionSetupWithTabs;
                ShowNext = true;
            }
            else if (_pageNumber == 4)
            {
                Button4.Opacity = 1;
                Button5.Opacity = 0.5;
                // Without tabs, page 4 is Wifi's phone setup view but WifiDirect's discovery view,
                // so Next is shown only for Wifi.
                ShowNext = ConnectionType == DeviceConnectionType.Wifi;
                DoneText.IsVisible = false;
                NextText.IsVisible = true;
            }
            else if (_pageNumber == 5)
            {
                // Page 5 is the Wifi discovery view, which advances only through a printer
                // selection.
                if (ConnectionType == DeviceConnectionType.Wifi)
                {
                    ShowNext = false;
                }

                ShowBack = false;
                Button5.Opacity = _pageNumber == 4 ? 1 : .5;
                Button6.Opacity = 0.5;

                NextText.IsVisible = true;
                DoneText.IsVisible = false;
            }
        }
    }
    /// <summary>
    /// Set by OnPrinterDataItemTapped before the first AdvanceScreen call. It is true unless the
    /// device is Android and the model supports Bluetooth. It picks the tabbed connection view and
    /// skips the first instruction step of each flow.
    /// </summary>
    private bool UseConnectionSetupWithTabs { get; set; }
    /// <summary>
    /// Moves the wizard forward one step for the current ConnectionType. setupStep is the page
    /// number, plus one in the tabbed layout. Example: tabbed Wifi on page 1 maps to step 2, so the
    /// printer configuration view appears and _pageNumber becomes 2. Only OnPrinterSelected passes
    /// printerInfo; steps that need it return without changing page when it is null.
    /// </summary>
    private async Task AdvanceScreen(PrinterInformation printerInfo = null)
    {
        if (_transitioningScreen)
        {
            return;
        }
        // Set before any await, so a second tap during alerts or navigation is ignored.
        _transitioningScreen = true;
        PrinterSetupTitle = AppResource.PrinterSetup_ConnectPrinter;
        // With tabs the progress dots always show. Without tabs they show only for types other
        // than Bluetooth, whose steps run on a pushed page.
        if (UseConnectionSetupWithTabs)
        {
            ProgressDotBar.IsVisible = true;
        }
        else
        {
            if (ConnectionType != DeviceConnectionType.Bluetooth)
            {
                ProgressDotBar.IsVisible = true;
                ShowNext = true;
            }
        }
        if (_printerData is null)
        {
            return;
        }
        // Only the tabbed ConnectionTypeView matches here, and its current selection is read when
        // leaving page 1. The button view sets ConnectionType through its callback instead.
        if (_pageNumber == 1 && MainContent.Content is ConnectionTypeView currentConnectionTypeView)
        {
            ConnectionType = currentConnectionTypeView.ConnectionType;
        }

        // Non-AEPP Wifi flow. The opacities first highlight the button that matches the current
        // page, and some cases then move the highlight to the new page.
        if (ConnectionType == DeviceConnectionType.Wifi && _pageNumber > 0 && !_printerData.PrinterData.IsAepp)
        {
            Button1.Opacity = _pageNumber == 0 ? 1 : 0.5;
            Button2.Opacity = _pageNumber == 1 ? 1 : 0.5;
            Button3.Opacity = _pageNumber == 2 ? 1 : 0.5;
            Button4.Opacity = _pageNumber == 3 ? 1 : 0.5;
            Button5.Opacity = _pageNumber == 4 ? 1 : 0.5;
            Button6.Opacity = _pageNumber == 5 ? 1 : 0.5;
            var setupStep = UseConnectionSetupWithTabs ? _pageNumber + 1 : _pageNumber;
            switch (setupStep)
            {
                case 1:
                    // Saves the outgoing view before replacing it, so GoBackOneScreen can restore
                    // it.
                    _originalViews.Add(MainContent.Content);
                    _pageNumber++;
                    var currentView = new NonAEPPWifiSetupPageOne_WorkOnlineView();
                    ShowBack = true;
                    MainContent.Content = currentView;
                    Button2.Opacity = 1;
                    Button1.Opacity = 0.5;
                    break;
                case 2:
                    _originalViews.Add(MainContent.Content);
                    _pageNumber++;
                    var nonAEPPWifiSetupPageTwo = new NonAEPPWifiSetupPageTwo_ConfigPrinterView(_printerData);
                    MainContent.Content = nonAEPPWifiSetupPageTwo;
                    ShowBack = true;
                    break;
                case 3:
                    _originalViews.Add(MainContent.Content);
                    _pageNumber++;
                    var nonAEPPWifiSetupPageThree = new NonAEPPWifiSetupPageThree_ConfigurePhoneView();
                    MainContent.Content = nonAEPPWifiSetupPageThree;
                    ShowBack = true;
                    break;
                case 4:
                    // Discovery needs Internet access and, on Android, location services. Failing
                    // either check breaks out with the page unchanged; without a connection,
                    // Android 10 or newer also opens the Wi-Fi settings.
                    var locationEnabled = true;
                    if (!IsWifiEnabled)
                    {
                        await DisplayAlert("WifiNotConnected".Localize(), "WifiInstructions".Localize(),
                            "OK".Localize());
                        if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 10)
                        {
                            Common.GetInstance<IExternalApplicationUtil>().LaunchWifiSettings();
                        }

                        break;
                    }

                    if (DeviceInfo.Platform == DevicePlatform.Android &&
                        !WifiPrinterServices.IsLocationServiceEnabled())
                    {
                        locationEnabled = await WifiPrinterServices.VerifyLocationServicesOn();
                    }

                    if (!locationEnabled)
                    {
                        break;
                    }

                    _originalViews.Add(MainContent.Content);
                    _pageNumber++;
                    var wifiSetupPageThree = new WifiSetupPageThree_WifiPrintersView(_printerData.PrinterData.DriverName);
                    // Picking a discovered or IP-added printer raises PrinterSelectedEvent.
                    // OnPrinterSelected then re-enters AdvanceScreen with that printer for the
                    // next step.
                    wifiSetupPageThree.PrinterSelectedEvent += OnPrinterSelected;
                    MainContent.Content = wifiSetupPageThree;
                    ShowNext = false; // Don't display Next button on this page
                    break;
                case 5:
                    // From the Next button printerInfo is null, so only a selection in discovery
                    // can move past this step.
                    if (printerInfo == null)
                    {
                        break;
                    }

                    _originalViews.Add(MainContent.Content);
                    _pageNumber++;
                    // The second NewPrinterView argument is false only when no printers are saved
                    // yet.
                    var newPrinterView = AppSettings.PrinterInformationList.Count == 0
                        ? new NewPrinterView(printerInfo, false, true)
                        : new NewPrinterView(printerInfo, true, true);
                    ShowNext = true;
                    if (!UseConnectionSetupWithTabs)
                    {
                        ShowBack = false;
                    }
                    // Next now shows the Done text, since the following step saves the printer and
                    // leaves.
                    NextText.IsVisible = false;
                    DoneText.IsVisible = true;
                    AddNewPrinterViewToMainContent(newPrinterView);
                    break;
                case 6:
                    // Saves the printer from the form. If MainContent does not hold a
                    // NewPrinterView inside a ScrollView, nothing is saved, but the added event
                    // and navigation below still run.
                    if (MainContent.Content is ScrollView scrollView && scrollView.Content is NewPrinterView printerLookupView)
                    {
                        // A name already used by a saved printer stops the save. After the alert
                        // the form stays open, so the user can enter another name.
                        if (AppSettings.PrinterInformationList.Any(p => p.Name == printerLookupView.PrinterNameText))
                        {
                            await Navigation.NavigationStack.First().DisplayAlert("AppName".Localize(), string.Format("SaveLabelView_Overwrite".Localize(), printerLookupView.PrinterNameText), "OK".Localize());
                            break;
                        }
                        var printerInformationList = AppSettings.PrinterInformationList;
                        var printerInformationIsNew = true;
                        WifiPrinterInformation newPrinterInfo;
                        // A discovered printer comes from the form. An IP-added printer uses
                        // _printerAddedManually, and its address is matched against saved Wifi
                        // printers, so adding a known IP again updates that entry instead of
                        // duplicating it.
                        if (_printerAddedManually is null)
                        {
                            newPrinterInfo = (WifiPrinterInformation)printerLookupView.PrinterInfo;
                        }
                        else
                        {
                            newPrinterInfo = _printerAddedManually;
                            // since the printer name is on the form, update the printer information name with what the user selected
                            newPrinterInfo.Name = printerLookupView.PrinterNameText;

                            foreach (var printer in printerInformationList.OfType<WifiPrinterInformation>())
                            {
                                if (newPrinterInfo.IpAddress != printer.IpAddress)
                                {
                                    continue;
                                }

                                printerInformationIsNew = false;
                                break;
                            }
                        }

                        // A non-default printer stops PiclBmpServiceInstance, if there is one, and
                        // clears its cached connection.
                        if (printerLookupView.IsDefaultPrinter)
                        {
                            AppSettings.SelectedPrinterInformation = newPrinterInfo;
                        }
                        else
                        {
                            PrinterConnectionHelper.PiclBmpServiceInstance?.StopServiceAndClearCachedConnection(false);
                        }

                        // if printerInformationIsNew is true, the ip address is unique so create a new printer information,
                        // if false, the ip address is not unique, so update the current printer information with the same ip address
                        if (printerInformationIsNew)
                        {
                            printerInformationList.Add(newPrinterInfo);
                        }
                        else
                        {
                            foreach (var printer in printerInformationList.OfType<WifiPrinterInformation>())
                            {
                                if (newPrinterInfo.IpAddress != printer.IpAddress)
                                {
                                    continue;
                                }
                                
                                // For a known IP, the stored entry replaces the selection set
                                // above, so the selected printer is the object kept in the list.
                                if (printerLookupView.IsDefaultPrinter)
                                {
                                    AppSettings.SelectedPrinterInformation = printer;
                                }
                                
                                printer.Name = printerLookupView.PrinterNameText;
                                
                                break;
                            }
                        }
                        
                        // Writes the changed list back through the AppSettings setter.
                        AppSettings.PrinterInformationList = printerInformationList;
                    }

                    // Raised before navigating, with null event args.
                    PrinterAddedEvent?.Invoke(this, null);
                    // After the first setup, return to the given page or the page before this
                    // wizard, and do a single pop if that throws. During first setup, mark it
                    // complete and return to HomePage unless a return page was given.
                    if (AppSettings.IsFirstTimePrinterSetupComplete)
                    {
                        try
                        {
                            if (_pageToReturnToAfterAddingPrinter == null)
                            {
                                await Common.CustomNavigation.PopToPageBeforeThisPage(this);
                            }
                            else
                            {
                                await Common.CustomNavigation.PopToPageAsync(_pageToReturnToAfterAddingPrinter);
                            }
                        }
                        catch (Exception ex)
                        {
                            ProxyLogger.Instance.Error(GetType(), ex, $"Error when trying to pop to page before this page ({GetType()}).");
                            await Common.CustomNavigation.PopAsync();
                        }
                    }
                    else
                    {
                        AppSettings.IsFirstTimePrinterSetupComplete = true;
                        if (_pageToReturnToAfterAddingPrinter is null)
                        {
                            await Common.CustomNavigation.PopToPageAsync(typeof(HomePage));
                        }
                        else
                        {
                            await Common.CustomNavigation.PopToPageAsync(_pageToReturnToAfterAddingPrinter);
                        }
                    }
                    break;
            }
        }
        else if (ConnectionType == DeviceConnectionType.Bluetooth && _pageNumber > 0)
        {
            if (!Common.BluetoothPrinterServices.IsBluetoothEnabled)
            {
                // The flag is cleared before the alert, so Next works again once Bluetooth is on.
                _transitioningScreen = false;
                await DisplayAlert("BluetoothSetup_TurnOnBTTitle".Localize(), "BluetoothSetup_TurnOnBTText".Localize(), "OK".Localize());
                return;
            }
            _pageNumber++;
            // A null placeholder keeps _originalViews.Count equal to _pageNumber even though no
            // view was replaced.
            _originalViews.Add(null);
            ShowNext = false;
            // The callback runs when the discovery page reports an added printer. It raises
            // PrinterAddedEvent before navigating and follows the same first-setup rules as the
            // Wifi save step, without the exception fallback.
            var pageToAdd = new PrinterSetupPrinterDiscoveryPage(_printerData.PrinterData.DriverName,
                DeviceConnectionType.Bluetooth, async () =>
                {
                    PrinterAddedEvent?.Invoke(this, EventArgs.Empty);
                    if (AppSettings.IsFirstTimePrinterSetupComplete)
                    {
                        if (_pageToReturnToAfterAddingPrinter == null)
                        {
                            await Common.CustomNavigation.PopToPageBeforeThisPage(this);
                        }
                        else
                        {
                            await Common.CustomNavigation.PopToPageAsync(_pageToReturnToAfterAddingPrinter);
                        }
                    }
                    else
                    {
                        AppSettings.IsFirstTimePrinterSetupComplete = true;
                        if (_pageToReturnToAfterAddingPrinter is null)
                        {
                            await Common.CustomNavigation.PopToPageAsync(typeof(HomePage));
                        }
                        else
                        {
                            await Common.CustomNavigation.PopToPageAsync(_pageToReturnToAfterAddingPrinter);
                        }
                    }
                });
            await Common.CustomNavigation.PushAsync(pageToAdd);
        }
        else if (ConnectionType == DeviceConnectionType.WifiDirect && _pageNumber > 0)
        {
            // WifiDirect flow: printer instructions (skipped with tabs), phone instructions,
            // discovery, naming form, save.
            var setupStep = UseConnectionSetupWithTabs ? _pageNumber + 1 : _pageNumber;
            switch (setupStep)
            {
                case 1:
                    _originalViews.Add(MainContent.Content);
                    _pageNumber++;
                    var currentView = new WifiDirectSetupPageOne_PrinterInstructionsView();
                    ShowBack = true;
                    MainContent.Content = currentView;
                    Button2.Opacity = 1;
                    Button1.Opacity = 0.5;
                    break;
                case 2:
                    _originalViews.Add(MainContent.Content);
                    _pageNumber++;

                    var wifiDirectSetupPageTwo = new WifiDirectSetupPageTwo_PhoneInstructionsView();
                    MainContent.Content = wifiDirectSetupPageTwo;
                    ShowBack = true;
                    if (UseConnectionSetupWithTabs)
                    {
                        Button2.Opacity = 1;
                        Button1.Opacity = 0.5;
                    }
                    else
                    {
                        Button3.Opacity = 1;
                        Button2.Opacity = 0.5;
                    }
                    break;
                case 3:
                    // iOS skips the Internet-access check for WifiDirect discovery. Other
                    // platforms get the same alert and Android 10+ settings jump as the Wifi flow.
                    if (IsWifiEnabled || DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        _originalViews.Add(MainContent.Content);
                        _pageNumber++;
                        var wifiSetupPageThree = new WifiSetupPageThree_WifiPrintersView(_printerData.PrinterData.DriverName, true);
                        wifiSetupPageThree.PrinterSelectedEvent += OnPrinterSelected;
                        MainContent.Content = wifiSetupPageThree;

                        // don't allow Next until printer icon is tapped
                        if (UseConnectionSetupWithTabs)
                        {
                            Button2.Opacity = 0.5;
                            Button3.Opacity = 1;
                        }
                        else
                        {
                            Button3.Opacity = 0.5;
                            Button4.Opacity = 1;
                        }
                        ShowNext = false;
                    }
                    else
                    {
                        await DisplayAlert("WifiNotConnected".Localize(), "WifiInstructions".Localize(),
                            "OK".Localize());
                        if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 10)
                        {
                            Common.GetInstance<IExternalApplicationUtil>().LaunchWifiSettings();
                        }
                    }

                    break;
                case 4:
                    _originalViews.Add(MainContent.Content);
                    _pageNumber++;
                    // The third NewPrinterView argument is false here and true in the Wifi flow.
                    var newPrinterView = AppSettings.PrinterInformationList.Count == 0
                        ? new NewPrinterView(printerInfo, false, false)
                        : new NewPrinterView(printerInfo, true, false);
                    NextText.IsVisible = false;
                    DoneText.IsVisible = true;
                    if (UseConnectionSetupWithTabs)
                    {
                        Button2.Opacity = 0.5;
                        Button3.Opacity = 0.5;
                        Button4.Opacity = 1;
                    }
                    else
                    {
                        Button3.Opacity = 0.5;
                        Button4.Opacity = 0.5;
                        Button5.Opacity = 1;
                    }

                    ShowNext = true;
                    if (!UseConnectionSetupWithTabs)
                    {
                        ShowBack = false;
                    }

                    AddNewPrinterViewToMainContent(newPrinterView);
                    break;

                case 5:
                    // Unlike the Wifi save step there is no IP match here: any printer with an
                    // unused name is appended.
                    if (MainContent.Content is ScrollView mainView && mainView.Content is NewPrinterView printerLookupView)
                    {
                        if (AppSettings.PrinterInformationList.Any(p => p.Name == printerLookupView.PrinterNameText))
                        {
                            await Navigation.NavigationStack.First().DisplayAlert("AppName".Localize(), string.Format("SaveLabelView_Overwrite".Localize(), printerLookupView.PrinterNameText), "OK".Localize());
                            break;
                        }
                        var printerInformationList = AppSettings.PrinterInformationList;
                        var printerWifiDirect = (WifiPrinterInformation)printerLookupView.PrinterInfo;
                        // Need to mark this as wifiDirect, because when it gets returned by ipp discovery it won't be wifiDirect.
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            GetWifiDirectName(printerWifiDirect);
                        }
                        printerWifiDirect.IsWifiDirect = true;
                        if (printerLookupView.IsDefaultPrinter)
                        {
                            AppSettings.SelectedPrinterInformation = printerWifiDirect;
                        }
                        printerInformationList.Add(printerWifiDirect);
                        AppSettings.PrinterInformationList = printerInformationList;
                    }

                    PrinterAddedEvent?.Invoke(this, null);
                    if (AppSettings.IsFirstTimePrinterSetupComplete)
                    {
                        try
                        {
                            if (_pageToReturnToAfterAddingPrinter == null)
                            {
                                await Common.CustomNavigation.PopToPageBeforeThisPage(this);
                            }
                            else
                            {
                                await Common.CustomNavigation.PopToPageAsync(_pageToReturnToAfterAddingPrinter);
                            }
                        }
                        catch (Exception ex)
                        {
                            ProxyLogger.Instance.Error(GetType(), ex, $"Error when trying to pop to page before this page ({GetType()}).");
                            await Common.CustomNavigation.PopAsync();
                        }
                    }
                    else
                    {
                        AppSettings.IsFirstTimePrinterSetupComplete = true;
                        if (_pageToReturnToAfterAddingPrinter is null)
                        {
                            await Common.CustomNavigation.PopToPageAsync(typeof(HomePage));
                        }
                        else
                        {
                            await Common.CustomNavigation.PopToPageAsync(_pageToReturnToAfterAddingPrinter);
                        }
                    }
                    break;
            }
        }

        // First step from the model list. Every branch above requires _pageNumber > 0, so this
        // block runs only on page 0, and a branch that advanced has already left page 0.
        if (_pageNumber == 0)
        {
            ShowNext = true; // turn this on in case it was turned off when returning from the first screen
            _originalViews.Add(MainContent.Content); // always add this first view just in case
            _pageNumber++; // now on the second page (connect the printer)
            if (UseConnectionSetupWithTabs)
            {
                var connectionTypeView = new ConnectionTypeView(_printerData.PrinterData.DriverName);
                // In the tabbed layout, each tab change updates ConnectionType and with it the
                // step button visibility.
                connectionTypeView.ConnectionTypeChangedEvent += (sender, connectionType) => ConnectionType = connectionType;
                MainContent.Content = connectionTypeView;
            }
            else
            {
                ProgressDotBar.IsVisible = false;
                var connectionTypeView = new ConnectionTypeButtonsView(AppSettings.IsFirstTimePrinterSetupComplete);
                // The button layout advances as soon as a type is picked, by calling AdvanceScreen
                // again. For types other than Bluetooth on Android, location services must be on;
                // if they stay off, the wizard remains on this view.
                connectionTypeView.OnConnectionTypeSelected = async connectionType =>
                    {
                        ConnectionType = connectionType;
                        var locationEnabled = true;
                        if (connectionType != DeviceConnectionType.Bluetooth)
                        {
                            if (DeviceInfo.Platform == DevicePlatform.Android && !Common.WifiPrinterServices.IsLocationServiceEnabled())
                            {
                                locationEnabled = await Common.WifiPrinterServices.VerifyLocationServicesOn();
                            }
                            if (locationEnabled)
                            {
                                ProgressDotBar.IsVisible = true;
                            }
                        }
                        if (locationEnabled)
                        {
                            await AdvanceScreen();
                        }
                    }
                ;
                // Cancelling the type choice closes the whole page.
                connectionTypeView.OnConnectionTypeSelectionCancelled = async () => await Close();
                MainContent.Content = connectionTypeView;
            }
            ShowBack = false;
        }
        // Reached after the switch cases, including those that break without advancing.
        _transitioningScreen = false;
    }
    /// <summary>
    /// Skipped on iOS and when location services are off. Otherwise the current network name from
    /// the Wi-Fi services becomes the printer's Ssid.
    /// </summary>
    private void GetWifiDirectName(WifiPrinterInformation addedPrinter)
    {
        if (DeviceInfo.Platform == DevicePlatform.iOS || !WifiPrinterServices.IsLocationServiceEnabled())
        {
            return;
        }
        addedPrinter.Ssid = _wifiPrinterServices.CurrentNetworkName;
    }
    /// <summary>
    /// Handles PrinterSelectedEvent from the discovery view. SelectedItemChangedEventArgs carry a
    /// discovered printer, which must connect before the wizard advances. Any other args mean the
    /// view added a printer by IP, read from AddedPrinterByIP.
    /// </summary>
    private async void OnPrinterSelected(object sender, EventArgs e)
    {
        if (e is SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is PrinterInformation printer)
            {
                // Clearing the IP-added printer makes the Wifi save step use the form's printer
                // and skip the IP match.
                _printerAddedManually = null;
                // The connection runs on a thread-pool thread. The wizard advances only when it
                // succeeds; otherwise it stays on discovery.
                var connected = await Task.Run(async () =>
                    await PrinterConnectionHelper.ConnectToPrinter(printer, true, true, true));
                if (connected)
                {
                    
                        AnalyticsHelper.TryLogAnalytics(() =>
                        {
                            if (ConnectionType == DeviceConnectionType.Wifi)
                            {
                                Common.Analytics?.LogEvent("Printing", "Wifi printer added mode", "Bonjour");
                            }
                            else if (ConnectionType == DeviceConnectionType.WifiDirect)
                            {
                                Common.Analytics?.LogEvent("Printing", "Wifi printer added mode", "WiFi Direct");
                            }
                        });
                    

                    await AdvanceScreen(printer);
                }
            }
        }
        else
        {
            if (MainContent.Content is WifiSetupPageThree_WifiPrintersView view)
            {
                _printerAddedManually = view.AddedPrinterByIP;
                // When the view has no IP-added printer, nothing happens.
                if (_printerAddedManually is not null)
                {
                    AnalyticsHelper.TryLogAnalytics(() =>
                    {
                        if (sender is WifiSetupPageThree_WifiPrintersView)
                        {
                            Common.Analytics?.LogEvent("Printing", "Wifi printer added mode", "IP");
                        }
                    });

                    await AdvanceScreen(_printerAddedManually);
                }
            }
        }
    }

    /// <summary>
    /// Resolves the tapped model and picks a route. First throws when no FriendlyName matches, and
    /// the catch turns that into null, so unknown names take the same BLE route as a null name.
    /// </summary>
    private async Task OnPrinterDataItemTapped(string printerName)
    {
        if (printerName == null)
        {
            _printerData = null;
        }
        else
        {
            try
            {
                _printerData = ExpressLabelsPrinterData.ExpressLabelsPrinterDataList.First(
                    pd => pd.FriendlyName.Equals(printerName));
            }
            catch (Exception)
            {
                _printerData = null;
            }
        }

        // Shared after-add navigation for the pushed discovery pages. If popping to the return
        // page fails, a single pop follows. Listeners are told once the pages have left the stack
        // (the first-run setup marks its printer step done when told, which the branch below reads).
        Func<Task> printerAddedDelegate = async () =>
        {
            if (AppSettings.IsFirstTimePrinterSetupComplete)
            {
                if (_pageToReturnToAfterAddingPrinter == null)
                {
                    try
                    {
                        await Common.CustomNavigation.PopToPageBeforeThisPage(this);
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, $"Error when trying to pop to page before this page ({GetType()}).");
                        await Common.CustomNavigation.PopAsync();
                    }
                }
                else
                {
                    var didGoBack = await Common.CustomNavigation.PopToPageAsync(_pageToReturnToAfterAddingPrinter);
                    if (!didGoBack)
                    {
                        await Common.CustomNavigation.PopAsync();
                    }
                }
            }
            else
            {
                AppSettings.IsFirstTimePrinterSetupComplete = true;
                if (_pageToReturnToAfterAddingPrinter is null)
                {
                    await Common.CustomNavigation.PopToPageAsync(typeof(HomePage));
                }
                else
                {
                    var didGoBack = await Common.CustomNavigation.PopToPageAsync(_pageToReturnToAfterAddingPrinter);
                    if (!didGoBack)
                    {
                        await Common.CustomNavigation.PopAsync();
                    }
                }
            }
            PrinterAddedEvent?.Invoke(this, EventArgs.Empty);
        };

        // Unknown and BLE-only models need Bluetooth access; if access is refused, nothing
        // happens. The BLE page gets an empty driver name when no model matched.
        if (_printerData == null || _printerData.PrinterData.IsOnlyBle)
        {
            var accessible = await Common.VerifyAndPromptForBluetoothAccess(true);
            if (!accessible)
            {
                return;
            }
            BlePrinterDiscoveryHelper.RestartBleScanner();
            var bleDiscoveryPage = new PrinterSetupBlePrinterDiscoveryPage(_printerData == null ? "" : _printerData.PrinterData.DriverName,
                            Close, OnIgnore, printerAddedDelegate);
            await Common.CustomNavigation.PushAsync(bleDiscoveryPage);
        }
        else if (_printerData.PrinterData.IsBncPrinter)
        {
            // BNC printers use the in-page steps. Example: on Android with a Bluetooth-capable
            // model the button layout is used; on iOS, or for a model without Bluetooth, the tabs.
            // The flag must be set before AdvanceScreen, which reads it.
            var displayBluetoothToggle = DeviceInfo.Platform == DevicePlatform.Android && _printerData.PrinterData.IsBluetooth;
            UseConnectionSetupWithTabs = !displayBluetoothToggle;
            await AdvanceScreen();
        }
        else
        {
            // Other models choose a protocol on a pushed page, which gets Close and the same
            // after-add delegate.
            var printerProtocolSelectionPage = new PrinterSetupProtocolSelectionPage(_printerData.PrinterData.DriverName,
                            Close, printerAddedDelegate);
            await Common.CustomNavigation.PushAsync(printerProtocolSelectionPage);
        }
    }

    /// <summary>
    /// Wraps the form in a full-size ScrollView. Both save steps look for exactly this ScrollView
    /// around a NewPrinterView in MainContent.
    /// </summary>
    private void AddNewPrinterViewToMainContent(NewPrinterView newPrinterView)
    {
        var newPrinterScrollView = new ScrollView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = (Color)Application.Current.Resources["PrintersViewColor"],
            Content = newPrinterView
        };

        MainContent.Content = newPrinterScrollView;
    }
}
