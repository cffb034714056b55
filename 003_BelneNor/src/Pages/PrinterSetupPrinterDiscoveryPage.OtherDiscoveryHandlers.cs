/*
 * Handlers that keep the printer discovery page in step with the discovery services, and the logic
 * for connecting to a tapped printer. Collection-changed and status events refresh the subtitle
 * and printer list bindings. The Bluetooth filter hands the names of printers flagged for the
 * filtered display list to an accessory picker. A tapped printer is connected, given a unique
 * name, stored as the selected and saved printer, then shown on the connected page, while
 * _connecting blocks overlapping taps.
 */
using System.Collections.Specialized;
using Common = BelneNor.Classes.Common;
using PE.PrinterServices;
using BelneNor.BaseClasses;
using NordicBle.Shared;
using BelneNor.Helpers;
using AppSettings = BelneNor.Classes.AppSettings;

namespace BelneNor.Pages;

public partial class PrinterSetupPrinterDiscoveryPage : BaseContentPage
{
	void PrintersDiscovered_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		// Property notifications are sent on the main thread so that a change raised on another
		// thread still updates the bindings.
		MainThread.BeginInvokeOnMainThread(() =>
		{
			OnPropertyChanged(nameof(SubTitleText));
			OnPropertyChanged(nameof(PrinterItems));
		});
	}

	void DiscoveryStatusChanged(object sender, bool isBusy)
	{
		if (IsBusy != isBusy)
        {
            IsBusy = isBusy;
        }

        OnPropertyChanged(nameof(SubTitleText));
		OnPropertyChanged(nameof(PrinterItems));
	}

	void FilterBluetoothPrinterResultsList()
	{
		var devicesToFilter = new List<string>();
		foreach (var p in _bluetoothPrinterServices.PrintersDiscovered)
		{
			if (p.IncludedInFilteredDisplayList)
                devicesToFilter.Add(p.Name);
        }

		// The picker call is started on the thread pool and not awaited, so its exceptions are not
		// seen here.
		_ = Task.Run(() => 
		{
			_bluetoothPrinterServices.ShowAccessoryPicker(devicesToFilter);
		});
	}

	async Task Tapped(object? selectedItem)
	{
		// Taps are ignored while a connection is in progress, and the finally block clears the
		// flag even if connecting throws.
		if (_connecting)
			return;

		try
		{
			_connecting = true;
			IsBusy = false;
			OnPropertyChanged(nameof(SubTitleText));
			var selectedPrinterInformation = selectedItem as PrinterInformation;

			if (selectedPrinterInformation is not null)
			{
				PrinterItemsList.SelectedItem = null;
				if (await Task.Run(async () => await PrinterConnectionHelper.ConnectToPrinter(selectedPrinterInformation, true, true, true, false, false)))
				{
					AnalyticsHelper.TryLogAnalytics(() =>
					{
						// Analytics
						if (Protocol == DeviceConnectionType.Wifi)
						{
							Common.Analytics?.LogEvent("Printing", "Wifi printer added mode", "Bonjour", null);
						}
						else if (Protocol == DeviceConnectionType.WifiDirect)
						{
							Common.Analytics?.LogEvent("Printing", "Wifi printer added mode", "WiFi Direct", null);
						}
					});

					var oldSelectedPrinterInformation = AppSettings.SelectedPrinterInformation;

					// The tapped item's own Name is prefixed with "*" until no saved printer has
					// it. For example, "Office", when "Office" and "*Office" are already saved,
					// becomes "**Office".
					while (AppSettings.PrinterInformationList.Any(p => p.Name == selectedPrinterInformation.Name))
						selectedPrinterInformation.Name = "*" + selectedPrinterInformation.Name;

					AppSettings.SelectedPrinterInformation = selectedPrinterInformation;

					// The list is appended to and then assigned back through the setter rather
					// than only being changed in place.
					var currentPrinterInformation = AppSettings.PrinterInformationList;
					currentPrinterInformation.Add(selectedPrinterInformation);

					AppSettings.PrinterInformationList = currentPrinterInformation;

					var printerConnectedPage = new PrinterSetupPrinterConnectedPage(selectedPrinterInformation, oldSelectedPrinterInformation, AppSettings.PrinterInformationList.Count > 0, _printerAddedDelegate);

					await Common.CustomNavigation.PushAsync(printerConnectedPage, null, true);
				}
			}
		}
		finally
		{
			_connecting = false;
		}
	}
}
