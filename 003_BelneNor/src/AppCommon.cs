using System;
using System.Linq;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using CloudFileProvider.UI.Mobile.Services;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;
using PE.Ble;
using PE.LabelEditor.Mobile.Renderers;
using PE.PrinterServices;
using PE.Renderers;
using static CymeNia.Common.DI;
using CymeNia.Logging;
using CymeNia.LabelPartsDB;
using System.Net.Http;
using BelneNor.BaseClasses;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Helpers.FirstTimeSetup;
using BelneNor.Models.BreakerBox;
using BelneNor.Models.PatchPanel;
using BelneNor.Models.TerminalBlock;
using BelneNor.Navigation;
using BelneNor.PlatformDependencies;
using BelneNor.ViewModels;
using CymeNia.UDF;
using CymeNia.UDF.DataValidation;
using BelneNor.Pages;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using System.IO;

namespace BelneNor
{
    public class AppCommon
    {
        /// <summary>
        /// Process-wide singleton; the private constructor runs once, on first access, so the
        /// factory registrations and renderer colors below are set before any label is loaded or
        /// drawn.
        /// </summary>
        public static AppCommon Instance { get; } = new AppCommon();

        public HomePage HomePage => _homePage;

        readonly object _checkBtPermissionsLock = new object();

        CustomNavigation _customNavigation;

        bool _alreadyPerformedStartBluetoothCheck;
        bool _isCheckingBtPermissions;

        HomePage _homePage;
        SpinnerService _spinnerService;

        /// <summary>
        /// Factory registration has to happen before any saved label data is deserialized, or data
        /// of these model types cannot be rebuilt.
        /// </summary>
        AppCommon()
        {
            VersionTracking.Track();

            // Register the DataValidationApplicationData application data factory
            ApplicationData.RegisterApplicationDataFactory(new DataValidationApplicationDataFactory());
            ApplicationData.RegisterApplicationDataFactory(new BreakerBoxModelAppDataFactory());
            ApplicationData.RegisterApplicationDataFactory(new TerminalBlockModelAppDataFactory());
            ApplicationData.RegisterApplicationDataFactory(new PatchPanelModelAppDataFactory());

            // The three editor guide colors are set to the same light gray (204, 204, 204) so that
            // they look the same on screen.
            StackedTextRenderer.OverrideWiremarkRichtextColor = System.Drawing.Color.FromArgb(204, 204, 204);
            StackedTextRenderer.DashedLineColor = System.Drawing.Color.FromArgb(204, 204, 204);
            LabelRenderer.UnprintableHashLineColor = System.Drawing.Color.FromArgb(204, 204, 204);
        }

        /// <summary>
        /// Order matters: the printer data and self-lam lookups are wired before anything renders,
        /// the culture is set before Common.Startup, and the parts database loads in the background
        /// so startup does not wait on it.
        /// </summary>
        public async Task FinishInitialization(SpinnerService spinnerService)
        {
            // Returns null when no printer in the list has a driver name equal to driverName
            // (case-sensitive ordinal match).
            PrinterInformation.GetPrinterData = driverName => ExpressLabelsPrinterData.ExpressLabelsPrinterDataList
                .FirstOrDefault(pd => pd.PrinterData.DriverName.Equals(driverName, StringComparison.Ordinal))?.PrinterData;

            LabelRenderer.IsSelfLamWrapPart = partInfo => partInfo.IsSelfLamWrapPart();

            _spinnerService = spinnerService;

            Common.LogInstalledPrinters();
            SetupAppCulture();
            Common.Startup();

            // Fire-and-forget, so a failure here is only logged and never stops startup.
            Task.Run(Common.GetPartsDb).SafeFireAndForget(ex =>
                ProxyLogger.Instance.Error(GetType(), ex, "Error loading the parts database."));

            // On Android the home page is shown only once all permissions are granted; otherwise
            // PermissionsPage becomes the main page and calls SetMainPageToHome itself when the
            // user allows access.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var permissionPage = new PermissionsPage(Instance.SetMainPageToHome);
                var permissionStatus = await PermissionsPage.CheckIfAppHasAllPermissions();
                if (permissionStatus)
                {
                    await SetMainPageToHome();
                }
                else
                {
                    //Set the permission page as the main page if the permissions are not granted for storage
                    // Make sure we use MAIN PAGE as perm setup page and re-route if permissions are allowed
                    Application.Current.MainPage = permissionPage;
                }
            }
            else
            {
                await SetMainPageToHome();
            }

            // Runs last and is not awaited, so a slow or failing IP lookup never delays the first
            // page.
            CaptureStartupAnalytics().SafeFireAndForget(ex => ProxyLogger.Instance.Warn(ex));
        }

        /// <summary>
        /// Picks the UI language in this order: the saved setting, an exact device culture match, a
        /// match on the first two letters, then en-US. Any exception falls back to en-US so the app
        /// always has a culture.
        /// </summary>
        static void SetupAppCulture()
        {
            try
            {
                var cultureService = Common.GetInstance<ICultureService>();

                var currentCulture = cultureService.GetNativeCulture();
                ProxyLogger.Instance.Info(typeof(Common), "Device culture: " + currentCulture);

                var selectedLanguage = AppSettings.SelectedLanguage;
                // Only one entry is listed. It maps the legacy Hebrew code "iw-il" to he-IL names
                // and parts data.
                var languages = new LanguageData
                {
                    new LanguageViewModel
                    {
                        CultureCode = "iw-il",
                        Name = CultureHelper.GetName("he-IL"),
                        PartsDatabaseCultureCode = "he-IL"
                    }
                };

                // A saved language is kept as is; the device culture is matched only on first run
                // or when nothing is saved.
                if (selectedLanguage == null)
                {
                    //may not have it set for some reason if first time running, so we find current language and set it to 
                    //that in app settings.
                    selectedLanguage = languages.FirstOrDefault(l=>
                        string.Compare(currentCulture, l.CultureCode, StringComparison.OrdinalIgnoreCase) == 0);

                    //this is for edge cases where we can't match the CultureCode perfectly. we still need to retrieve parts from the DB, so
                    //resort to matching the first 2 letters of the culture names to find a match, to get the parts database
                    if (selectedLanguage == null && currentCulture.Length >= 2)
                    {
                        //try finding it from a different direction
                        selectedLanguage = languages.FirstOrDefault(l =>
                            string.Compare(currentCulture.Substring(0, 2), l.CultureCode.Substring(0, 2), StringComparison.OrdinalIgnoreCase) == 0);
                    }
                    
                    // Legacy "iw-il" is swapped for an "he-IL" entry; with the list above this
                    // lookup finds nothing, so the en-US default below applies.
                    if (selectedLanguage != null && selectedLanguage.CultureCode == "iw-il")
                    {
                        selectedLanguage = languages.FirstOrDefault(l => l.CultureCode == "he-IL");
                    }

                    if (selectedLanguage == null)
                    {
                        //default to en-US
                        selectedLanguage = new LanguageViewModel
                        {
                            Name = new System.Globalization.CultureInfo("en-US").NativeName,
                            CultureCode = "en-US"
                        };
                    }
                }

                // A device culture that .NET does not recognize is replaced by a listed culture
                // with the same region part (characters 3-4, e.g. "IL" in "he-IL"), or by null.
                var cultrues = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures).ToList();
                var deviceCulture = cultureService.GetNativeCulture();
                if (cultrues.All(c => c.Name != deviceCulture))
                {
                    //if the device culture is unknown, fall back to a supported culture of the same region
                    deviceCulture = languages.FirstOrDefault(
                            l => l.CultureCode.Length >= 5 &&
                            string.Compare(deviceCulture.Substring(3, 2), l.CultureCode.Substring(3, 2),
                                         StringComparison.OrdinalIgnoreCase) == 0)?.CultureCode;
                }
                // A recognized device culture wins over the selected language for formatting; the
                // selected language is used only when deviceCulture is null.
                cultureService.SetCulture(deviceCulture ?? selectedLanguage.CultureCode);

                AppSettings.SelectedLanguage = selectedLanguage;
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(typeof(Common), e, "Error finding and/or setting culture.");
                Common.GetInstance<ICultureService>().SetCulture("en-US");
            }
        }

        /// <summary>
        /// The IP lookup is best effort: on failure or a non-success status the IP event is skipped
        /// and the other events are still logged.
        /// </summary>
        static async Task CaptureStartupAnalytics()
        {
            string externalIpAddress = null;
            try
            {
                var client = Container.GetInstance<IHttpClientFactory>()
                    .CreateClient("GetIpAddress");
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, new Uri("https://api64.ipify.org/?format=json"));

                var response = await client.SendAsync(requestMessage).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var content = JObject.Parse(await response.Content.ReadAsStringAsync());
                    externalIpAddress = content["ip"]?.ToString();
                }
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Debug("Failed to get external IP for analytics.", e);
            }

            AnalyticsHelper.TryLogAnalytics(() =>
            {
                Common.Analytics?.LogEvent("Environment", "App Language", AppSettings.SelectedLanguage.ToString());
                if (Common.IsBaidu)
                {
                    Common.Analytics?.LogEvent("Chinese_app_is_launched",
                        "Chinese_app_is_launched");
                }
                else
                {
                    Common.Analytics?.LogEvent("Regular_app_is_launched",
                        "Regular app is launched");
                }

                if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                {
                    Common.Analytics?.LogEvent("Device_is_tablet", "Device_is_tablet");
                }

                if (!string.IsNullOrWhiteSpace(externalIpAddress))
                {
                    Common.Analytics?.LogEvent("Environment", "IP Address", externalIpAddress);
                }
            });
        }

        /// <summary>
        /// Sends the sign-up form only when a country is set. Email and country are cleared only
        /// after a success response, so a failed send is tried again later with the same data.
        /// </summary>
        public static async Task SendToEloqua()
        {
            try
            {
                //we *DO NOT* want to include ClientIP or delete AppSettings.Email or AppSettings.Country if Eloqua call
                //fails since this is a doubleOptIn in Eloqua and we don't want to
                //repeat sending data for the same user
                var email = AppSettings.Email;
                var country = AppSettings.Country;

                if (string.IsNullOrWhiteSpace(country)) //we dont want to send on startup
                {
                    return;
                }

                var clientId = AppSettings.ClientId.ToString();
                // An anonymous user who still has an email stored is sent with an empty user ID,
                // so the email is not tied to the client ID.
                if (!AppSettings.UsePersonalData && !string.IsNullOrWhiteSpace(AppSettings.Email)) //we clear that .Email out when we send it to Eloqua when user is anonymous (ui is not displaying simplesignupscreen or disagreed to terms)
                {
                    clientId = string.Empty;
                }

                var client = Container.GetInstance<IHttpClientFactory>()
                    .CreateClient("GetTracking");

                var url = $"https://tracking.labelmaker.example/e/f2.aspx?elqFormName=SoftwareSignup&elqSiteID=ELOQUA_SITE_ID&EmailAddress={Uri.EscapeDataString(email ?? string.Empty)}&ExpressLabelsUserID={Uri.EscapeDataString(clientId ?? string.Empty)}&Region={Uri.EscapeDataString(country)}&SoftwareName=elm";
                var requestMessage = new HttpRequestMessage(HttpMethod.Get,new Uri(url));

                var response = await client.SendAsync(requestMessage).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    // Clearing both fields stops a repeat send for this user.
                    AppSettings.Email = AppSettings.Country = string.Empty;
                }
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(typeof(AppCommon), e, "Error sending data to Eloqua.");
            }
        }

        /// <summary>
        /// Builds the flyout shell and home page, then restores cloud sessions and, on Android,
        /// starts BLE. Navigation has to exist before the sessions are restored.
        /// </summary>
        public async Task SetMainPageToHome()
        {
            // Setup 'out' folder (Parts.xml, etc..)
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var scopedStorageService = Container.GetInstance<IScopedStorageService>();
                // The Android file copy runs in the background; a failure is only logged as a
                // warning.
                Task.Run(() => scopedStorageService.CopyFiles()).SafeFireAndForget(ex =>
                    ProxyLogger.Instance.Warn(ex));
            }

            await Common.InitializeAppWithPermissions();

            var hamburgerMenu = new HamburgerViewModel
            {
                SelectedLanguage = AppSettings.SelectedLanguage
            };

            var hamburgerMenuPage = new HamburgerMenuPage(hamburgerMenu);

            var flyoutPage = new FlyoutPage
            {
                IconImageSource = "ic_menu_white_24dp",
                AutomationId = "HamburgerImage",
                Flyout = hamburgerMenuPage,
                FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover,
                IsPresented = false,
                IsGestureEnabled = DeviceInfo.Platform == DevicePlatform.Android,
                Title = hamburgerMenu.TitleText
            };

            _customNavigation = new CustomNavigation(flyoutPage, _spinnerService);
            // OnResume compares against this stored instance to put it back if
            // Common.CustomNavigation was replaced.
            Common.CustomNavigation = _customNavigation;

            _homePage = new HomePage();
            Common.CustomNavigation.SetAppMainPage(_homePage);

            // restores all sessions that had a refresh token saved
            await CloudProviderTokenManager.RestoreCloudProviderSessionTokens();

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                try
                {
                    await CheckForPermissionAndStartBleProcesses();
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(GetType(), e, "Error starting BLE processes at startup.");
                }
            }
        }

        //-------------------------------------------------------------------------------------
        //-------- Callback from App.xaml (called when the app starts or resumes) -----------

        public async Task OnStart()
        {
            ProxyLogger.Instance.Info(GetType(), "Entering OnStart()");

            // This message handles the case where a 3rd party app (e.g. a PDF reader) triggers AppCommon.Instance.OnStart,
            // and because of that BelneNor comes back to the foreground.
            WeakReferenceMessenger.Default.Send(this, "MainActivity_BeginInit");

            try
            {
                PrinterConnectionHelper.BlePrinterConnectionStatusChangedEvent += async (o, e) =>
                {
                    // Waits 1000 ms after the monitor is ready before uploading the analytics
                    // file.
                    if (e == MonitoringEngineState.Connected)
                    {
                        //wait 1sec before uploading analytics
                        await Task.Delay(1000);
                        try
                        {
                            PrinterConnectionHelper.UploadAnalyticsFile(AppSettings.SelectedPrinterInformation);
                        }
                        catch (Exception ex)
                        {
                            ProxyLogger.Instance.Error(GetType(), ex, "Error Uploading Analytics file.");
                        }
                    }
                };
                // On iOS BLE starts only when Bluetooth turns on. The startup check below is
                // skipped because the early return leaves it out.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    Common.BluetoothPrinterServices.BluetoothStateChanged += async (o, e) =>
                    {
                        if (Common.BluetoothPrinterServices.IsBluetoothEnabled)
                        {
                            await CheckForPermissionAndStartBleProcesses();
                        }
                    };
                    return;
                }

                Common.BluetoothPrinterServices.BluetoothStateChanged += async (o, e) =>
                {
                    if (!Common.BluetoothPrinterServices.IsBluetoothEnabled)
                    {
                        // The flag is shared with CheckForPermissionAndStartBleProcesses, so only
                        // one Bluetooth prompt or start sequence runs at a time; without it the
                        // state-change events could loop.
                        lock (_checkBtPermissionsLock)
                        {
                            //already trying to turn on, stop listening to BT state change, or else we end up in a loop
                            if (_isCheckingBtPermissions)
                            {
                                return;
                            }

                            _isCheckingBtPermissions = true;
                        }

                        if (await Common.VerifyAndPromptForBluetoothAccess(true, true))
                        {
                            lock (_checkBtPermissionsLock)
                            {
                                _isCheckingBtPermissions = false;
                            }
                        }
                        else
                        {
                            // When the user says no, the flag is cleared, so later state changes
                            // and permission checks can run again.
                            ProxyLogger.Instance.Warn(GetType(), "User denied turning Bluetooth back on.");
                            lock (_checkBtPermissionsLock)
                            {
                                _isCheckingBtPermissions = false;
                            }
                        }
                    }
                };
                await CheckForPermissionAndStartBleProcesses();
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "Error starting BLE processes at startup.");
            }
        }

        /// <summary>
        /// Stops scanning and, unless a print job is running, stops monitoring the printer, so a
        /// print in progress is not cut off. Page sleep hooks run in their own try block, so they
        /// still run if the BLE shutdown fails.
        /// </summary>
        public async Task OnSleep()
        {
            try
            {
                ProxyLogger.Instance.Info(GetType(), "Entering OnSleep()");
                Common.IsSleeping = true;
                // Reset so the next BLE start after resume runs the permission and Bluetooth
                // checks again.
                _alreadyPerformedStartBluetoothCheck = false;

                //Stop listening for printers since we are going to sleep
                await BlePrinterDiscoveryHelper.StopBleScanner();

                if (!Common.IsPrinting)
                {
                    //also stop monitoring the printer since we are going to sleep
                    var selectedPrinter = AppSettings.SelectedPrinterInformation;
                    if (selectedPrinter != null)
                    {
                        await PrinterConnectionHelper.StopMonitoringPrinter(selectedPrinter);
                    }
                }
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "Error stopping BLE processes at sleep.");
            }

            try
            {
                if (Common.CustomNavigation?.NavigationStack != null)
                {
                    foreach (var contentPage in Common.CustomNavigation.NavigationStack.OfType<BaseContentPage>())
                    {
                        await contentPage.OnAppSleep();
                    }
                }
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "Error calling OnAppSleep in OnSleep.");
            }

            ProxyLogger.Instance.Info(GetType(), "Exiting OnSleep()");
        }

        public async Task OnResume()
        {
            ProxyLogger.Instance.Info(GetType(), "Entering OnResume()");
            Common.IsSleeping = false;
            
            // Puts back the navigation created in SetMainPageToHome; it is null while startup has
            // not finished, and the method then returns.
            if (Common.CustomNavigation != _customNavigation)
            {
                Common.CustomNavigation = _customNavigation;
            }

            if (Common.CustomNavigation == null)
            {
                return; //app isn't loaded yet
            }

            //need to dismiss the menu otherwise it can get hung and then not be able to open again
            //doesnt hurt anything to close the menu if it is not open already
            if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                Common.CustomNavigation?.DismissMenu();
            }

            var selectedPrinter = AppSettings.SelectedPrinterInformation;

            // Paired printers are checked only once first-time setup has finished and is not
            // running.
            if (!FirstTimeSetupHelper.Instance.IsRunningFirstTimeSetup && FirstTimeSetupHelper.Instance.IsFirstTimeSetupComplete)
            {
                Common.CheckForPairedPrinters();
            }

            //check if this printer information is null (default app start) or if this is a ble printer
            if (selectedPrinter == null || BleGenericPrinterInformationHelper.IsBlePrinter(selectedPrinter))
            {
                //this works for iOS, too, since the permission is NA
                try
                {
                    await CheckForPermissionAndStartBleProcesses();
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(GetType(), e, "Error starting BLE processes at startup.");
                }
            }
            else
            {
                //if it is a nonble printer, then also Monitor the printer here
                if (Common.CustomNavigation.NavigationStack.Last() is PrintOptionsPage && (selectedPrinter.IsPiclEnabled || selectedPrinter.IsBmpProtocol))
                {
                    PrinterConnectionHelper.ConnectToPrinterBackground(null, false, true, false, false);
                }
                else
                {
                    //this will handle the case when the app comes back from sleep with the printer powered down
                    //it checks the current page, and if it is a printer discovery page, then it will try to connect
                    //to that printer if there is one selected. if they dont have one selected, then it just dosnt exec the path
                    //(Connect to selected printer) and the app will start, with them still having to go pick their printer
                    // the way they had it before.

                    //when we come out of sleep, use the existing page instance and update the UI.
                    var topPage = Common.CustomNavigation.NavigationStack.LastOrDefault();
                    var discoveryPage = topPage as PrinterSetupPage;
                    if (discoveryPage != null)
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () => await discoveryPage.RefreshDiscoveredPrinters());
                        PrinterConnectionHelper.ConnectToPrinterBackground(null, false, false, false, false);
                    }
                    else
                    {
                        PrinterConnectionHelper.ConnectToPrinterBackground(null, false, false, false, false);
                    }
                }
            }

            foreach (var contentPage in Common.CustomNavigation.NavigationStack.OfType<BaseContentPage>())
            {
                await contentPage.OnAppResume();
            }
        }

        /// <summary>
        /// Returns the first free name of the form name_N.ext, starting at N = 1 (e.g. logo.png
        /// gives logo_1.png, then logo_2.png). The directory depends on whether the extension is a
        /// font; the loop ends only when a free name is found.
        /// </summary>
        static async Task<string> GetUniqueNewFilename(string fileToCopy)
        {
            //first figure out the file type using extension to determine the directory we're copying to
            var directoryPath = Path.GetExtension(fileToCopy).FileExtensionToFileTypeFamily() == FileTypeFamilies.Font
                ? AppSettings.ApplicationFontDirectoryPath : AppSettings.ApplicationUserFilesDirectoryPath;

            var fileService = Common.GetInstance<ILocalFileService>();
            var filename = Path.GetFileNameWithoutExtension(fileToCopy) + "_1" + Path.GetExtension(fileToCopy);
            if (!await fileService.FileExists(new PathRequest { Path = Path.Combine(directoryPath, filename) }))
            {
                return filename;
            }

            //if something is already named this file name, start adding numbers incrementally
            var filenameNumber = 2;
            while (true)
            {
                filename = $"{Path.GetFileNameWithoutExtension(fileToCopy)}_{filenameNumber}{Path.GetExtension(fileToCopy)}";
                if (!await fileService.FileExists(new PathRequest { Path = Path.Combine(directoryPath, filename) }))
                {
                    return filename;
                }

                filenameNumber++;
            }
        }

        /// <summary>
        /// Returns right away if another check is running. Starts scanning only for a BLE printer
        /// or no printer, only once per wake, and only with permission; the flag is cleared at the
        /// end, even when an exception is thrown.
        /// </summary>
        async Task CheckForPermissionAndStartBleProcesses()
        {
            lock (_checkBtPermissionsLock)
            {
                //already trying to turn on, stop listening to BT state change, or else we end up in a loop
                if (_isCheckingBtPermissions)
                {
                    return;
                }

                _isCheckingBtPermissions = true;
            }

            try
            {
            //we should only turn on bluetooth if a ble printer is selected or no printer is selected yet
            var selectedPrinter = AppSettings.SelectedPrinterInformation;
            if ( selectedPrinter == null || BleGenericPrinterInformationHelper.IsBlePrinter(selectedPrinter) )
            {
                //Don't start BLE unless the Bluetooth permission is granted.
                if (!_alreadyPerformedStartBluetoothCheck && await PermissionHelper.IsBluetoothPermissionGranted())
                {
                    // Set before the prompt, so a denied prompt is not shown again until the next
                    // sleep resets the flag.
                    _alreadyPerformedStartBluetoothCheck = true;

                    if (await Common.VerifyAndPromptForBluetoothAccess(true, true))
                    {
                        BlePrinterDiscoveryHelper.RestartBleScanner();

                        //if there is a selected BLE printer, then we should monitor it here. this will also "discover" it so
                        //we can connect to it once they go to the print options page
                        if (selectedPrinter != null)
                        {
                            // This blocks the calling thread for up to 1000 ms while monitoring
                            // starts, and then goes on whether or not it has finished.
                            PrinterConnectionHelper.StartMonitoringBlePrinter(selectedPrinter, true).Wait(1000);
                        }
                    }
                }
            }

            }
            finally
            {
                lock (_checkBtPermissionsLock)
                {
                    _isCheckingBtPermissions = false;
                }
            }
        }
    }
}
