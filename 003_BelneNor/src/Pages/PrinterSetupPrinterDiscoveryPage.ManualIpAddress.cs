/*
 * Adds a printer from a manually typed IP address and a chosen model. The input is validated, then
 * a printer record is built from the model's data and handed to the printer factory. A connection
 * attempt follows. If every step succeeds, the record gets a unique name, becomes the selected
 * printer, is appended to the stored printer list, and the connected page is opened. Any failure
 * hides the loading spinner and shows the same error popup.
 */
using BelneNor.BaseClasses;
using BelneNor.Helpers;
using PE.PrinterServices;
using CymeNia.Common;
using CymeNia.Logging;
using System;
using System.ComponentModel;
using System.Linq;
using BelneNor.ExtensionMethods;
using BelneNor.Data;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;

namespace BelneNor.Pages
{
    public partial class PrinterSetupPrinterDiscoveryPage : BaseContentPage
    {
        private async void AddIpAddress(string ipAddressInput, string selectedPrinterModel)
        {
            // Invalid input returns silently, before the spinner is shown, so no spinner is left
            // to hide.
            if (!ipAddressInput.IsValidIpAddress())
            {
                return;
            }

            await Common.CustomNavigation.ShowLoadingSpinner("WifiSetup_CheckingConnection");

            // The model is matched by exact, case-sensitive driver name. No match leaves printer
            // null.
            var printer = ExpressLabelsPrinterData.ExpressLabelsPrinterDataList.FirstOrDefault(pd => pd.PrinterData.DriverName.Equals(selectedPrinterModel));

            WifiPrinterInformation printerInfo;
            try
            {
                var printerFactory = DI.Container.GetInstance<IPrinterFactory>();
                if (printer != null)
                {
                    // AEPP models open their connection context on port 9102 and all others on
                    // 9100. The record's Port field below is 9100 in both cases.
                    var connectionContext = new PE.MonitoringEngine.TcpConnectionContext(ipAddressInput.Trim(), printer.PrinterData.IsAepp ? 9102 : 9100);
                    printerInfo = new WifiPrinterInformation
                    {
                        Id = Guid.NewGuid(),
                        Name = ipAddressInput,
                        InitialPrinterName = ipAddressInput,
                        DriverName = printer.PrinterData.DriverName,
                        IpAddress = ipAddressInput.Trim(),
                        Ssid = null,
                        Port = 9100,
                        IsPiclEnabled = printer.PrinterData.IsAepp,
                        IsBmpProtocol = !printer.PrinterData.IsAepp,
                        PiclConnectionContext = connectionContext
                    };
                }
                else
                {
                    // Thrown so that an unknown model goes through the catch below and gets the
                    // same log entry, spinner hide and popup as a factory failure.
                    throw new Exception("Unknown printer model: " + selectedPrinterModel);
                }
                printerFactory.CreatePrinter(printerInfo);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, $"Failed to connect to printer via manual IP {ipAddressInput.Trim()}.");
                await Common.CustomNavigation.HideLoadingSpinner();
                await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "WifiSetup_ManualIPFailed".Localize());
                return;
            }


            // printerInfo is definitely assigned here, because every path through the catch
            // returns.
            if (!await PrinterConnectionHelper.ConnectToPrinter(printerInfo, false, false, false, false, false))
            {
                ProxyLogger.Instance.Warn(GetType(), $"Failed to connect to printer.");
                await Common.CustomNavigation.HideLoadingSpinner();
                await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "WifiSetup_ManualIPFailed".Localize());
                return;
            }

            AnalyticsHelper.TryLogAnalytics(() =>
            {
                Common.Analytics?.LogEvent("Printing", "Wifi printer added mode", "Bonjour");
            });

            // Captured before the new printer replaces the selection, so the connected page
            // receives the old default.
            var previousDefaultPrinter = AppSettings.SelectedPrinterInformation;
            while (AppSettings.PrinterInformationList.Any(p => p.Name == printerInfo.Name))
            {
                printerInfo.Name = "*" + printerInfo.Name;
            }

            AppSettings.SelectedPrinterInformation = printerInfo;

            var printerList = AppSettings.PrinterInformationList;
            printerList.Add(printerInfo);
            // Writes the list back through the setter, so storing the change does not depend on
            // whether the getter returns a shared list or a copy.
            AppSettings.PrinterInformationList = printerList;

            await Common.CustomNavigation.HideLoadingSpinner();
            var connectedPage = new PrinterSetupPrinterConnectedPage(printerInfo, previousDefaultPrinter, AppSettings.PrinterInformationList.Count > 0, _printerAddedDelegate);
            await Common.CustomNavigation.PushAsync(connectedPage);
        }
    }
}
