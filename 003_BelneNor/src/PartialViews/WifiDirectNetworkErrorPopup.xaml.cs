/*
 * Shows a Wi-Fi Direct network error popup, giving its view model the selected printer's network
 * name before binding.
 */
using CommunityToolkit.Maui.Views;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using PE.PrinterServices;
using System;

namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WifiDirectNetworkErrorPopup : Popup
{
    public WifiDirectNetworkErrorPopup(WifiDirectNetworkErrorViewModel vm)
    {
        // The cast throws unless the selected printer is a WifiPrinterInformation; every double
        // quote is stripped from its SSID.
        vm.WifiDirectNetworkName = ((WifiPrinterInformation)AppSettings.SelectedPrinterInformation).Ssid.Replace("\"", string.Empty);
        InitializeComponent();
        this.BindingContext = vm;
    }
}
