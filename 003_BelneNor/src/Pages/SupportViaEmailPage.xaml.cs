/*
 * A support page binds to itself, collects a name, address and error description, and offers a
 * picker of printers that are ready for shipping. On the email button it builds a plain-text body
 * from those fields and the app version, then hands it to the platform email launcher. If no email
 * app is configured it shows a platform-specific popup. If the email is sent it logs a diagnostics
 * analytics event. Exceptions from the send path and from closing are logged rather than
 * propagated.
 */
using CymeNia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using BelneNor.BaseClasses;
using BelneNor.Data;
using BelneNor.Helpers;
using BelneNor.ExtensionMethods;
using BelneNor.PlatformDependencies;
using Microsoft.Maui.Devices;
using PE.PrinterServices;

namespace BelneNor.Pages;

public partial class SupportViaEmailPage : BaseContentPage
{
    /// <summary>
    /// Keeps its entries across PrinterList reads; the getter only adds names to it, so later reads
    /// return the same list with any newly ready printers appended.
    /// </summary>
    private readonly List<string> _printerList = new List<string>();
    
    private System.Windows.Input.ICommand _closeCommand;

    /// <summary>
    /// Created lazily on first access. Any exception thrown by OnClose goes to the logger through
    /// the error handler instead of escaping the command.
    /// </summary>
    public System.Windows.Input.ICommand CloseCommand => _closeCommand ?? (_closeCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnClose, null, ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when closing support via email page")));
    
    public List<string> PrinterList
    {
        get
        {
            // The descending sort on a bool puts the printer whose FriendlyName matches the
            // selected printer's Name first, then sorts the rest alphabetically. For example, with
            // printers A, B and C and B selected, the order is B, A, C. With no selected printer,
            // no name matches, so the order is purely alphabetical.
            foreach (ExpressLabelsPrinterData printerData in ExpressLabelsPrinterData.ExpressLabelsPrinterDataList.OrderByDescending(p => p.FriendlyName.Equals(AppSettings.SelectedPrinterInformation?.Name)).ThenBy(p => p.FriendlyName).ToList())
            {
                // The Contains check stops repeated getter calls from adding duplicate names.
                if (!_printerList.Contains(printerData.FriendlyName))
                {
                    if(printerData.IsReadyForShipping)
                        _printerList.Add(printerData.FriendlyName);
                }
            }

            return _printerList;
        }
    }

    /// <summary>
    /// Each field setter raises a change for this property, so a binding on it is refreshed
    /// whenever any of the three fields changes.
    /// </summary>
    public bool AllFieldsHaveValue =>
        !string.IsNullOrWhiteSpace(NameEntry)
        && !string.IsNullOrWhiteSpace(AddressEntry)
        && !string.IsNullOrWhiteSpace(ErrorDescriptionEntry);

    private string _nameEntry;
    public string NameEntry
    {
        get => _nameEntry;
        set
        {
            // Returning on an unchanged value suppresses redundant change notifications for both
            // this property and AllFieldsHaveValue.
            if (value == _nameEntry)
                return;
            _nameEntry = value;
            OnPropertyChanged();
            OnPropertyChanged("AllFieldsHaveValue");
        }
    }
    
    private string _addressEntry;
    public string AddressEntry
    {
        get => _addressEntry;
        set
        {
            if (value == _addressEntry)
                return;
            _addressEntry = value;
            OnPropertyChanged();
            OnPropertyChanged("AllFieldsHaveValue");
        }
    }
    
    private string _errorDescriptionEntry;
    public string ErrorDescriptionEntry
    {
        get => _errorDescriptionEntry;
        set
        {
            if (value == _errorDescriptionEntry)
                return;
            _errorDescriptionEntry = value;
            OnPropertyChanged();
            OnPropertyChanged("AllFieldsHaveValue");
        }
    }

    public SupportViaEmailPage()
    {
        InitializeComponent();
        // The page is its own binding context, so the XAML binds directly to the properties and
        // command declared here.
        BindingContext = this;
    }

    void PrinterPicker_OnSelectedIndexChanged(object sender, EventArgs e)
    {
        // An index of -1 means nothing is selected, so the handler returns early.
        if (PrinterPicker.SelectedIndex == -1)
            return;
        
        var value = (sender as Picker)?.SelectedItem as string;
    }

    private async Task OnClose()
    {
        await Common.CustomNavigation.PopAsync();
    }

    async void EmailButton_OnClicked(object sender, EventArgs e)
    {
        try
        {
            // The printer line is included only when a picker item is selected. For example:
            // "Name=Ann\r\nAddress=a@b\r\nPrinter model=X\r\nError description=jam\r\n\r\nApp
            // version=…".
            var bodyText = $"Name={NameEntry}\r\nAddress={AddressEntry}\r\n" + (PrinterPicker.SelectedItem == null ? string.Empty : $"Printer model={PrinterPicker.SelectedItem}\r\n") + $"Error description={ErrorDescriptionEntry}\r\n\r\nApp version={AppSettings.AppVersion}\r\n";
            var externalApplicationUtil = Common.GetInstance<IExternalApplicationUtil>();
            var result = await externalApplicationUtil.StartEmail(bodyText);

            // Only NotConfigured and Sent are handled; any other result leaves the page without
            // feedback.
            if (result == StartEmailResult.NotConfigured)
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    await Common.CustomNavigation.OpenPopupMessage(
                        "MissingEmailAppTitleiOS".Localize(),
                        "MissingEmailAppTextiOS".Localize(), "OK".Localize());
                }
                else
                {
                    await Common.CustomNavigation.OpenPopupMessage(
                        "MissingEmailAppTitle".Localize(),
                        "MissingEmailAppText".Localize(), "OK".Localize());
                }
            }
            
            if (result == StartEmailResult.Sent)
            {
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    var displayCulture = Common.GetInstance<ICultureService>().GetNativeCulture();
                    var printerTransportType = string.Empty;
                    var printerName = string.Empty;
                    var printerInformation = AppSettings.SelectedPrinterInformation;
                    if (printerInformation != null)
                    {
                        printerName = printerInformation.DriverName;
                        // Checks run in order, so a direct printer is reported as WifiDirect even
                        // if it is also a Wi-Fi type. If none match, the transport stays empty,
                        // which yields "P:name_".
                        if (printerInformation.IsDirectPrinter)
                            printerTransportType = "WifiDirect";
                        else if (printerInformation is WifiPrinterInformation)
                            printerTransportType = "Wifi";
                        else if (printerInformation is BluetoothPrinterInformation)
                            printerTransportType = "Bluetooth";
                        else if (BleGenericPrinterInformationHelper.IsBlePrinter(printerInformation))
                            printerTransportType = "Ble";
                    }
                    else
                        printerName = "No Printer";

                    var detailedLogEvent_Printer = $"P:{printerName}_{printerTransportType}";
                    var detailedLogEvent_Info = $"R:{displayCulture},D:{DeviceInfo.Model}_{DeviceInfo.Platform}_{DeviceInfo.Version},V:{AppSettings.AppVersion}";
                    var detailedLogEvent = $"{detailedLogEvent_Printer},{detailedLogEvent_Info}";
                    // If no analytics instance is set, the event is skipped. The payload joins the
                    // printer part and the info part with a comma.
                    Common.Analytics?.LogEvent("Diagnostics", "Support via Email",
                        detailedLogEvent);
                });
            }
            
        }
        catch (Exception ex)
        {
            // The handler is async void, so this catch keeps failures from the email launcher or
            // the popups from escaping the event handler.
            ProxyLogger.Instance.Error(GetType(), ex,
                "Error when attempting to email log file.");
        }
    }
}
