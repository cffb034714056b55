/*
 * Starts a Safety label in a SafetyEditorPage instead of the base EditorPage. It still uses the
 * shared IsLaunchingApp flag, but locks on its own semaphore. With a live printer it reads the
 * loaded part, swaps an incompatible part for the driver's default Safety part and takes that
 * part's Y number. It also reads the ribbon colour. Otherwise it uses the last saved ribbon and no
 * Y number. A template is then chosen from the driver name and Y number. The new label is created
 * and the page is pushed.
 */
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models.AppDefaults;
using BelneNor.Pages;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.PrinterServices;
using CymeNia.LabelPartsDB;
using static BelneNor.Helpers.PrinterConnectionHelper;

namespace BelneNor.Models.AppLaunchers
{
    internal class SafetyAppLauncher : BaseAppLauncher
    {
        /// <summary>
        /// Separate from the base class's semaphore, so Safety launches queue only against each
        /// other; overlap with other launchers is blocked by the shared IsLaunchingApp flag alone.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreSlim = new(initialCount: 1, maxCount: 1);

        protected override AppType ApplicationType => AppType.Safety;

        public override async Task LaunchAppAsync(bool forceGraphicsMode = false)
        {
            await _semaphoreSlim.WaitAsync();
            if (IsLaunchingApp)
            {
                _semaphoreSlim.Release();
                return;
            }
            try
            {
                IsLaunchingApp = true;
                string yNumberToUse = null;
                LabelPartInfo part = null;
                bool showIncompatiblePartMessage = false;
                var selectedPrinterInfo = AppSettings.SelectedPrinterInformation;
                System.Drawing.Color? ribbonColorToUse;

                // Uses the same printer-availability test as the base launch.
                if (selectedPrinterInfo != null &&
                    (((selectedPrinterInfo.IsPiclEnabled || selectedPrinterInfo.IsBmpProtocol) && PiclBmpServiceInstance.ServiceState == PE.MonitoringEngine.SessionState.FullyConnected) || PiclBmpServiceInstance.ServiceState == PE.MonitoringEngine.SessionState.Connected)
                    || selectedPrinterInfo.IsBlePrinter())
                {
                    part = await GetPartLoadedInPrinter();

                    if (part != null)
                    {
                        // Unlike the base launch, there is no custom-part popup and no last-used
                        // lookup; an incompatible part goes straight to the driver's default part
                        // for Safety.
                        if (AppDefaultsPartsFilter.GetAppDefaultsParts(ApplicationType).All(p => p.Name != part.Name))
                        {
                            showIncompatiblePartMessage = true;
                            Common.Analytics?.LogEvent("Error", "Incompatible Supply", $"Launching {ApplicationType} and Part: {part.Name}", null);
                            var partName = ExpressLabelsPrinterData.GetDefaultPart(AppSettings.SelectedPrinterInformation?.DriverName, ApplicationType);
                            part = Common.GetPartsDb().GetLabelPartByName(partName);

                            // When the default part's own default Y number is not among its
                            // related parts, the first related part's Y number is written back
                            // onto the part object returned by the database.
                            if(part != null && !part.RelatedParts.Any(p => p.YNumber == part.DefaultYNumber))
                            {
                                part.DefaultYNumber = part.RelatedParts.First().YNumber;
                            }
                        }
                        // Stays null when the printer reports no part or no default part is found,
                        // and the template lookup then gets a null Y number.
                        yNumberToUse = part?.DefaultYNumber;
                    }

                    // The ribbon is read after the part, and only on the live-printer path.
                    ribbonColorToUse = await GetRibbonColorLoadedInPrinter();
                }
                else
                {
                    ribbonColorToUse = (LastUsedRibbonPerPrinterAppSettingsManager.GetLastUsedRibbonColorForPrinter(selectedPrinterInfo?.Name)).ToCymeNiaColor();
                }

                // The spinner covers only the page construction and template lookup; it is hidden
                // before the label is created.
                await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

                var safetyEditorPage = new SafetyEditorPage();
                var template = safetyEditorPage.GetTemplateBasedOnPrinterAndPart(selectedPrinterInfo?.DriverName, yNumberToUse);
                await Common.CustomNavigation.HideLoadingSpinner();

                await safetyEditorPage.CreateNewSafetyLabel(template, ribbonColorToUse, yNumberToUse, promptToChooseAnotherPart: showIncompatiblePartMessage);
                await Common.CustomNavigation.PushAsync(safetyEditorPage);

                BelneNor.Helpers.AnalyticsHelper.TryLogAnalytics(() =>
                {
                    string category = $"Created with {ApplicationType} App";
                    Common.Analytics?.LogEvent("Files", "New File Created", category);
                });
            }
            finally
            {
                // Only a call that got past the flag check reaches this, because the early return
                // sits before the try.
                IsLaunchingApp = false;
                _semaphoreSlim.Release();
            }
        }
    }
}
