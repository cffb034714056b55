/*
 * Runs one label-creation launch at a time: a static semaphore queues callers, and the static
 * IsLaunchingApp flag makes a call return at once while another launcher is mid-launch.
 * LaunchAppAsync reads the part and ribbon from a connected printer when it can, otherwise from
 * stored settings. It then builds the default settings for ApplicationType and lets a subclass
 * adjust them through HandleModelBeforeCreatingNewLabel. Last, it opens an EditorPage and logs an
 * analytics event. Most subclasses supply only ApplicationType.
 */
using CloudFileProvider.ServiceProxy;
using CommunityToolkit.Mvvm.ComponentModel;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Models.AppDefaults;
using BelneNor.Pages;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.PrinterServices;
using CymeNia.LabelPartsDB;
using static BelneNor.Helpers.PrinterConnectionHelper;

namespace BelneNor.Models.AppLaunchers
{
    public abstract class BaseAppLauncher : IAppLauncher
    {
        /// <summary>
        /// Static, so every launcher that keeps this LaunchAppAsync shares one lock; a second
        /// caller waits here and runs once the first has finished.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreSlim = new(initialCount: 1, maxCount: 1);

        protected abstract AppType ApplicationType { get; }
        /// <summary>
        /// Static and shared by every launcher, including those with their own semaphore, so this
        /// flag is the only thing stopping launches through different locks from overlapping.
        /// </summary>
        public static bool IsLaunchingApp { get; protected set; } = false;

        public virtual async Task LaunchAppAsync(bool forceGraphicsMode = false)
        {
            await _semaphoreSlim.WaitAsync();
            // The early return sits before the try, so the semaphore must be released by hand
            // here; the finally below would not run for it.
            if (IsLaunchingApp)
            {
                _semaphoreSlim.Release();
                return;
            }
            try
            {
                IsLaunchingApp = true;
                bool showIncompatiblePartMessage = false;
                bool showDoubleSidedPartMessage = false;
                var selectedPrinterInfo = AppSettings.SelectedPrinterInformation;
                System.Drawing.Color? ribbonColorToUse;

                LabelPartInfo part;
                DefaultSettingsBaseModel settings;

                // The printer is queried when the selected printer uses PICL or BMP and the
                // service is FullyConnected, when the service is Connected, or when the printer is
                // BLE; otherwise stored settings are used.
                if (selectedPrinterInfo != null &&
                    (((selectedPrinterInfo.IsPiclEnabled || selectedPrinterInfo.IsBmpProtocol) && BelneNor.Helpers.PrinterConnectionHelper.PiclBmpServiceInstance.ServiceState == PE.MonitoringEngine.SessionState.FullyConnected) || BelneNor.Helpers.PrinterConnectionHelper.PiclBmpServiceInstance.ServiceState == PE.MonitoringEngine.SessionState.Connected)
                    || selectedPrinterInfo.IsBlePrinter())
                {
                    part = await BelneNor.Helpers.PrinterConnectionHelper.GetPartLoadedInPrinter();

                    ribbonColorToUse = await BelneNor.Helpers.PrinterConnectionHelper.GetRibbonColorLoadedInPrinter();

                    // A custom part the printer reports but the custom parts database lacks stops
                    // the launch. The launch waits on a zero-count semaphore that only the popup's
                    // CONTINUE callback releases, after it adds the part.
                    if (part != null && part.IsCustom && Common.GetCustomPartsDb().Parts.All(p => p.Name != part.Name))
                    {
                        SemaphoreSlim semaphore = new(0);
                        await Common.CustomNavigation.OpenPopupMessage(
                            "CustomSupplyDetectedMessageCaption".Localize(),
                            string.Format("CustomSupplyDetectedMessageText".Localize(), part.Name), "CONTINUE".Localize(), null, false, () =>
                            {
                                Common.AddUnknownPartAsCustom(part);
                                semaphore.Release();
                            }, null);
                        await semaphore.WaitAsync();
                    }

                    if (part != null)
                    {
                        // The loaded part is not among this app's allowed parts, so the editor is
                        // told to prompt for another one. The fallback is the Y number last used
                        // for this printer driver and app, and then the default part name for the
                        // driver and app. Either lookup can leave part null.
                        if (AppDefaultsPartsFilter.GetAppDefaultsParts(ApplicationType).All(p => p.Name != part.Name))
                        {
                            showIncompatiblePartMessage = true;
                            Common.Analytics?.LogEvent("Error", "Incompatible Supply", $"Launching {ApplicationType} and Part: {part.Name}", null);
                            part = null;
                            if (AppSettings.AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance.ContainsKey(selectedPrinterInfo.DriverName)
                            && AppSettings.AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance[selectedPrinterInfo.DriverName].ContainsKey(ApplicationType))
                            {
                                var ynumber = AppSettings.AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance[selectedPrinterInfo.DriverName][ApplicationType];
                                part = Common.GetPartsDb().GetLabelPartByYNumber(ynumber);
                            }
                            if (part == null)
                            {
                                var partName = ExpressLabelsPrinterData.GetDefaultPart(AppSettings.SelectedPrinterInformation?.DriverName, ApplicationType);
                                part = Common.GetPartsDb().GetLabelPartByName(partName);
                            }
                        }
                        else
                        {
                            // The double-sided warning is only raised for a compatible part, and
                            // only while the user has not turned the warning off.
                            showDoubleSidedPartMessage = part.IsDoubleSided && AppSettings.ShowDoubleSidedPartWarning;
                        }
                    }

                    // A null part passes a null Y number, so the settings then depend on the app
                    // type alone.
                    settings = AppSettings.GetAppDefaultSettings(ApplicationType, part?.DefaultYNumber);
                }
                else
                {
                    // With no live printer, no part is chosen; the ribbon comes from the colour
                    // last saved for this printer name, if any.
                    settings = AppSettings.GetAppDefaultSettings(ApplicationType);
                    ribbonColorToUse = (LastUsedRibbonPerPrinterAppSettingsManager.GetLastUsedRibbonColorForPrinter(selectedPrinterInfo?.Name)).ToCymeNiaColor();
                }

                // Applied after the settings are built, so it overrides whatever mode the stored
                // defaults hold.
                if (forceGraphicsMode)
                {
                    settings.IsGraphicMode = true;
                }
                
                // The settings keep their own ribbon colour when neither the printer nor the saved
                // history gave one.
                if (ribbonColorToUse.HasValue)
                    settings.RibbonColor = ribbonColorToUse.Value;

                // The returned model is ignored, so an override takes effect only by changing the
                // object passed in.
                await HandleModelBeforeCreatingNewLabel(settings);

                var lfs = Common.GetInstance<ILocalFileService>();
                var editorPage = new EditorPage(lfs);
                // The saved font name and size are put on the editor surface's default properties
                // before the label is created.
                editorPage.EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties().FontProperties.FontFamily = AppSettings.SavedFontName;
                editorPage.EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties().FontProperties.FontSize = Convert.ToDouble(AppSettings.SavedFontSize);

                // The page is pushed only after the label exists. The two flags carry the
                // incompatible-part and double-sided decisions made above.
                await editorPage.CreateNewLabel(settings, promptToChooseAnotherPart: showIncompatiblePartMessage, promptDoubleSidedPart: showDoubleSidedPartMessage);
                await Common.CustomNavigation.PushAsync(editorPage);

                // Example: the Custom app in graphic mode logs "Created with Custom App in Free
                // Form", and a BreakerBox launch logs "Created with BreakerBox App".
                BelneNor.Helpers.AnalyticsHelper.TryLogAnalytics(() =>
                {
                    string category;
                    if (ApplicationType == AppType.Custom)
                    {
                        if (settings.IsGraphicMode)
                        {
                            category = $"Created with {ApplicationType} App in Free Form";
                        }
                        else
                        {
                            category = $"Created with {ApplicationType} App with Text Rows";
                        }
                    }
                    else
                    {
                        category = $"Created with {ApplicationType} App";

                    }
                    Common.Analytics?.LogEvent("Files", "New File Created", category);
                });
            }
            finally
            {
                // Reached only by a call that set the flag, so a rejected caller never clears a
                // launch still running elsewhere; it also frees the lock if any step throws.
                IsLaunchingApp = false;
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// The default hook leaves the settings unchanged.
        /// </summary>
        public virtual Task<DefaultSettingsBaseModel> HandleModelBeforeCreatingNewLabel(DefaultSettingsBaseModel model)
        {
            return Task.FromResult(model);
        }
    }
}
