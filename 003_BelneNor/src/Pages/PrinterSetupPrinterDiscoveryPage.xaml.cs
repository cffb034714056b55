/*
 * Lists the printers of one driver found over Bluetooth or Wi-Fi, then connects to and saves the
 * one the user taps. OnAppearing subscribes to the shared discovery services and starts discovery,
 * and OnDisappearing stops discovery and unsubscribes with the same conditions. Every discovered
 * printer passes through OnPrinterDiscovered. It stores each unseen one in _printersCache and
 * rebuilds the bound PrinterItems from that cache on the main thread under _printerDiscoveredLock.
 * The Bluetooth name filter and the iOS accessory picker feed into the same list, and a selection
 * ends in AppSettings and a push to the connected page.
 */
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using PE.MonitoringEngine;
using PE.PrinterServices;
using CymeNia.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BelneNor.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PrinterSetupPrinterDiscoveryPage : BaseContentPage
{
	/// <summary>
	/// Gives discovery a 15-second window, after which SpinnerTimerExpired stops both services and
	/// clears the busy state.
	/// </summary>
	private readonly StoppableTimer _spinnerTimer;
	private readonly Func<Task> _printerAddedDelegate;
	private readonly string _printerDriverName;
	/// <summary>
	/// Set while a selection is being handled, so taps that arrive during a connection attempt are
	/// ignored; the finally block resets it.
	/// </summary>
	private bool _connecting;
	private ICommand _navBackCommand;
	private ICommand _startDiscoveryTappedCommand;
	private ICommand _printerListItemSelectedCommand;
	private ICommand _refreshWifiPrintersListTappedCommand;
	private ICommand _filterBluetoothPrintersListTappedCommand;
	private ICommand _manualIpTappedCommand;

	/// <summary>
	/// Errors from popping are logged and swallowed; the final true makes the command resume on the
	/// captured context.
	/// </summary>
	public ICommand NavBackCommand => _navBackCommand ??= new AsyncCommand(async () =>
	{
		await Common.CustomNavigation.PopAsync();
	},
	null,
	ex =>
	{
		ProxyLogger.Instance.Error(GetType(), ex, "Error attempting to navigate back from the printer setup printer discovery page.");
		return;
	}, true);
	/// <summary>
	/// Passes true so that, on iOS Bluetooth, the accessory picker opens even when printers are
	/// already listed.
	/// </summary>
	public ICommand StartDiscoveryTappedCommand => _startDiscoveryTappedCommand ??= new Command(() => StartPrinterDiscovery(true));

	public ICommand PrinterListItemSelectedCommand => _printerListItemSelectedCommand ??= new AsyncCommand<object>(
		OnPrinterListItemSelected,
		null,
		ex =>
		{
			ProxyLogger.Instance.Error(GetType(), ex, "Error selecting a printer to add.");
			return;
		}, true);

	/// <summary>
	/// Passes false, so on iOS the picker opens only if the list is still empty after the delay.
	/// </summary>
	public ICommand RefreshWifiPrintersListTappedCommand => _refreshWifiPrintersListTappedCommand ??= new Command(() => StartPrinterDiscovery(false));

	/// <summary>
	/// Opens the Bluetooth name filter popup; exceptions are logged, not rethrown.
	/// </summary>
	public ICommand FilterBluetoothPrintersListTappedCommand => _filterBluetoothPrintersListTappedCommand ??= new AsyncCommand(
		() => OnFilterBluetoothPrintersListTapped(),
		null,
		ex =>
		{
			ProxyLogger.Instance.Error(GetType(), ex, "Error tapping to manually enter IP address.");
			return;
		}, true);

	public ICommand ManualIpTappedCommand => _manualIpTappedCommand ??= new AsyncCommand(
		OnManualIpTapped,
		null,
		ex =>
		{
			ProxyLogger.Instance.Error(GetType(), ex, "Error tapping to manually enter IP address.");
			return;
		}, true);

	/// <summary>
	/// Bound list, always rebuilt as a filtered view of _printersCache rather than edited freely.
	/// </summary>
	public ObservableCollection<PrinterInformation> PrinterItems { get; }

	public Color TextColor
	{
		get
		{
			if (!Common.IsELMLite)
				return (Color)Application.Current.Resources["WhiteTextColor"];

			return (Color)Application.Current.Resources["ELMLiteBlackTextColor"];
		}
	}
	public Color PrinterSetupBackgroundColor
	{
		get
		{
			if (!Common.IsELMLite)
				return (Color)Application.Current.Resources["PrinterSetupBackgroundColor"];

			return (Color)Application.Current.Resources["ELMLiteBlackTextColor"];
		}
	}

	/// <summary>
	/// Only Bluetooth gets its own title; Wifi, WifiDirect and any other protocol share the Wi-Fi
	/// title.
	/// </summary>
	public string TitleText
	{
		get
		{
			switch (Protocol)
			{
				case DeviceConnectionType.Bluetooth:
					return "BluetoothSetup_Printers".Localize();

				default:
					return "WifiSetup_Printers".Localize();
			}
		}
	}
	/// <summary>
	/// The "none found" text shows only when the list is empty and the page is not busy; otherwise
	/// the user is asked to pick a printer.
	/// </summary>
	public string SubTitleText
	{
		get
		{
			if ((PrinterItems.Count == 0) && !IsBusy)
			{
				switch (Protocol)
				{
					case DeviceConnectionType.Bluetooth:
						return "PrinterSetup_NoPairedPrintersFound".Localize();

					default:
						return "WifiSetup_NoPrinters".Localize();
				}
			}

			return "PrinterSetup_SelectPrinter".Localize();
		}
	}

	/// <summary>
	/// Every printer accepted in the current discovery run, before name or driver filtering;
	/// StartPrinterDiscovery clears it.
	/// </summary>
	private readonly List<PrinterInformation> _printersCache;

	/// <summary>
	/// Snapshot of listed and saved printers taken just before the accessory picker opens, so
	/// AccessoryPickerSuccess can tell which bonded device is new.
	/// </summary>
	private readonly List<PrinterInformation> _printerListBeforeShowingAccessoryPicker;
	private readonly IBluetoothPrinterServices _bluetoothPrinterServices;
	private readonly IWifiPrinterServices _wifiPrinterServices;
	/// <summary>
	/// Serialises the cache-and-list rebuilds in OnPrinterDiscovered and
	/// RefreshDiscoveredBluetoothPrinters.
	/// </summary>
	private readonly object _printerDiscoveredLock;
	public DeviceConnectionType Protocol { get; }
	public bool IsBluetoothProtocol => Protocol == DeviceConnectionType.Bluetooth;
	/// <summary>
	/// True only on Android, over Bluetooth, for the "BMP51(53)" driver. It also decides whether
	/// unknown printers are subscribed to and whether the driver name is passed as a bonded-device
	/// name filter.
	/// </summary>
	public bool ShowBluetoothPrinterNameFilterButton { get; }
	/// <summary>
	/// While null or blank, unknown Bluetooth printers are kept out of the list.
	/// </summary>
	public string BluetoothPrinterNameFilter { get; private set; }

	/// <summary>
	/// Collections are created before InitializeComponent so XAML bindings find them.
	/// BindingContext is set last, after Protocol and the filter flag are known.
	/// </summary>
	public PrinterSetupPrinterDiscoveryPage(string driverName, DeviceConnectionType protocol, Func<Task> printerAddedDelegate)
	{
		_printersCache = [];
		_printerListBeforeShowingAccessoryPicker = [];
		_bluetoothPrinterServices = Common.BluetoothPrinterServices;
		_wifiPrinterServices = Common.WifiPrinterServices;
		_printerDiscoveredLock = new object();
		PrinterItems = [];
		NavigationPage.SetHasNavigationBar(this, false);
		InitializeComponent();

		_printerDriverName = driverName;

		_printerAddedDelegate = printerAddedDelegate;
		_spinnerTimer = new StoppableTimer(TimeSpan.FromSeconds(15), SpinnerTimerExpired);

		// Change notifications are marshalled to the main thread, because the collection is also
		// cleared outside the main-thread wrappers.
		PrinterItems.CollectionChanged += (s, e) =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				OnPropertyChanged(nameof(SubTitleText));
				OnPropertyChanged(nameof(PrinterItems));
			});
		};

		ShowBluetoothPrinterNameFilterButton = (DeviceInfo.Platform == DevicePlatform.Android) && (protocol == DeviceConnectionType.Bluetooth) && (_printerDriverName == "BMP51(53)");
		Protocol = protocol;
		BindingContext = this;
	}

	/// <summary>
	/// ShowPairedPrintersOnly is set to false so unpaired printers are reported too. Handlers are
	/// attached before StartPrinterDiscovery so early events reach the page, and OnDisappearing
	/// detaches them so repeated visits don't stack handlers.
	/// </summary>
	protected override void OnAppearing()
	{
		base.OnAppearing();
		if (Protocol == DeviceConnectionType.Bluetooth)
		{
			_bluetoothPrinterServices.ShowPairedPrintersOnly = false;

			_bluetoothPrinterServices.PrinterDiscovered += OnBluetoothPrinterDiscovered;

			if (ShowBluetoothPrinterNameFilterButton)
			{
				_bluetoothPrinterServices.UnknownPrinterDiscovered += OnUnknownBluetoothPrinterDiscovered;
			}

			_bluetoothPrinterServices.AccessoryPickerSuccess += AccessoryPickerSuccess;
			_bluetoothPrinterServices.AccessoryPickerFailure += _bluetoothPrinterServices_AccessoryPickerFailure;
		}
		else
		if (Protocol == DeviceConnectionType.Wifi)
		{
			_wifiPrinterServices.PrinterDiscovered += OnPrinterDiscovered;
		}

		StartPrinterDiscovery(false);
	}

	/// <summary>
	/// Both services are stopped regardless of Protocol before the protocol-specific handlers are
	/// removed.
	/// </summary>
	protected override void OnDisappearing()
	{
		_bluetoothPrinterServices.StopPrinterDiscovery();
		_wifiPrinterServices.StopPrinterDiscovery();

		if (Protocol == DeviceConnectionType.Bluetooth)
		{
			_bluetoothPrinterServices.PrinterDiscovered -= OnBluetoothPrinterDiscovered;
			if (ShowBluetoothPrinterNameFilterButton)
			{
				_bluetoothPrinterServices.UnknownPrinterDiscovered -= OnUnknownBluetoothPrinterDiscovered;
			}

			_bluetoothPrinterServices.AccessoryPickerSuccess -= AccessoryPickerSuccess;
			_bluetoothPrinterServices.AccessoryPickerFailure -= _bluetoothPrinterServices_AccessoryPickerFailure;
		}
		else
		if (Protocol == DeviceConnectionType.Wifi)
		{
			_wifiPrinterServices.PrinterDiscovered -= OnPrinterDiscovered;
		}

		base.OnDisappearing();
	}

	/// <summary>
	/// True when the driver name starts with the page's driver name, ignoring case; "BMP51(53)"
	/// matches "bmp51(53)X" but not "XBMP51(53)".
	/// </summary>
	private bool ThisBluetoothPrinterIsIncluded(PrinterInformation printerInformation)
		=> printerInformation.DriverName.IndexOf(_printerDriverName, 0, StringComparison.OrdinalIgnoreCase) == 0;

	/// <summary>
	/// Picks the first bonded device that passes the driver check and whose connection context is
	/// not in the pre-picker snapshot. It adds that device to the list and selects it. If no such
	/// device exists, null is passed on and the selection handler does nothing.
	/// </summary>
	private void AccessoryPickerSuccess(object sender, EventArgs eventArgs)
	{
		OnPropertyChanged(nameof(SubTitleText));

		PrinterInformation newlyAdded = null;
		foreach (PrinterInformation bondedPrinter in _bluetoothPrinterServices.BondedDevices)
		{
			if (ThisBluetoothPrinterIsIncluded(bondedPrinter))
			{
				if (!_printerListBeforeShowingAccessoryPicker.Any(pi => bondedPrinter.PiclConnectionContext.Equals(pi.PiclConnectionContext)))
				{
					newlyAdded = bondedPrinter;
					break;
				}
			}
		}

		if (newlyAdded != null)
		{
			// Equality here is PrinterInformation.Equals, so a discovery event may already have
			// added the same object.
			if (PrinterItems.IndexOf(newlyAdded) == -1) // Concurrency can mean we can find an existing printer here
			{
				PrinterItems.Add(newlyAdded);
			}
		}

		OnPrinterListItemSelected(newlyAdded);
		IsBusy = false;
	}

	/// <summary>
	/// A cancelled or failed picker only leaves the busy state and refreshes the subtitle.
	/// </summary>
	private void _bluetoothPrinterServices_AccessoryPickerFailure(object sender, EventArgs e)
	{
		IsBusy = false;

		OnPropertyChanged(nameof(SubTitleText));
	}

	/// <summary>
	/// Clears the cache and the list so every run starts empty. For Bluetooth, already-bonded
	/// devices are pushed through OnPrinterDiscovered before live scanning starts.
	/// </summary>
	private void StartPrinterDiscovery(bool forceShowAccessoryPicker)
	{
		IsBusy = true;

		OnPropertyChanged(nameof(SubTitleText));

		_printersCache.Clear();
		PrinterItems.Clear();

		if (Protocol == DeviceConnectionType.Bluetooth)
		{
			// Bonded devices are filtered by name only when the filter button is shown.
			string deviceNameFilter = ShowBluetoothPrinterNameFilterButton ? _printerDriverName : null;

			var showPairedPrintersOnly = false;
			foreach (PrinterInformation bondedPrinter in _bluetoothPrinterServices.GetBondedDevices(deviceNameFilter, showPairedPrintersOnly))
			{
				if (ThisBluetoothPrinterIsIncluded(bondedPrinter))
				{
					OnPrinterDiscovered(this, bondedPrinter);
				}
			}

			_bluetoothPrinterServices.StartPrinterDiscovery();

			if (DeviceInfo.Platform == DevicePlatform.iOS)
			{
				// The continuation runs on the UI synchronisation context after 500 ms, so reading
				// PrinterItems and opening the picker happen on the UI thread.
				Task.Delay(500).ContinueWith(t =>
				{
					if (forceShowAccessoryPicker || PrinterItems.Count == 0)
					{
						ShowAccessoryPicker(this, EventArgs.Empty);
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}
		}
		else
		{
			// This branch serves every protocol other than Bluetooth, including WifiDirect.
			_wifiPrinterServices.StopPrinterDiscovery();

			// Try again in a bit in case the scont scan is still running
			Task.Delay(500).ContinueWith(t =>
			{
				_wifiPrinterServices.StartPrinterDiscovery();
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		// Stopping first restarts the 15-second window on each new run. iOS Bluetooth doesn't use
		// the timer and relies on the picker callbacks instead.
		if ((DeviceInfo.Platform == DevicePlatform.Android) || !IsBluetoothProtocol)
		{
			_spinnerTimer.Stop();
			_spinnerTimer.Start(false);
		}

		IsBusy = false; // Do NOT wait for any discovery
	}

	/// <summary>
	/// Builds an entry for an unrecognised device under this page's driver name, then sends it
	/// through the same inclusion check as known printers.
	/// </summary>
	private void OnUnknownBluetoothPrinterDiscovered(object sender, Func<string, bool, PrinterInformation> createPrinterInformation)
	{
		PrinterInformation printerInformation = createPrinterInformation(_printerDriverName, false);
		OnBluetoothPrinterDiscovered(sender, printerInformation);
	}

	private void OnBluetoothPrinterDiscovered(object sender, PrinterInformation printerInformation)
	{
		if (!ThisBluetoothPrinterIsIncluded(printerInformation))
			return;

		OnPrinterDiscovered(sender, printerInformation);
	}

	/// <summary>
	/// Reapplies a new name filter to everything already cached. An unknown entry is kept only when
	/// the filter is not blank and the entry's name contains it, ignoring case in the current
	/// culture; for example, the filter "51" keeps "BMP51-A". Every kept entry also needs a driver
	/// name exactly equal to the page's, ignoring case.
	/// </summary>
	private void RefreshDiscoveredBluetoothPrinters(string bluetoothFilterName)
	{
		BluetoothPrinterNameFilter = bluetoothFilterName;
		DeviceHelper.RunOnMainThreadAsync(() =>
		{
			lock (_printerDiscoveredLock)
			{
				try
				{
					PrinterItems.Clear();

					foreach (PrinterInformation entry in _printersCache)
					{
						if (!(entry is BluetoothUnknownPrinterInformation)
							|| (!string.IsNullOrWhiteSpace(BluetoothPrinterNameFilter)
								&& (entry.Name.IndexOf(BluetoothPrinterNameFilter, StringComparison.CurrentCultureIgnoreCase) >= 0)))
						{
							if (entry.DriverName.Equals(_printerDriverName, StringComparison.OrdinalIgnoreCase))
							{
								PrinterItems.Add(entry);
							}
						}
					}
				}
				catch (Exception e)
				{
					ProxyLogger.Instance.Error(typeof(PrinterSetupPrinterDiscoveryPage), e, "Error in RefreshDiscoveredBluetoothPrinters.");
				}
			}
		});
	}

	/// <summary>
	/// A printer whose connection context matches a cached or saved printer is dropped without a
	/// rebuild. A new one is appended and the list is rebuilt. The rebuild hides unknown entries
	/// that miss the filter and BleGenericPrinterInformation entries, and it needs an exact
	/// driver-name match, so a prefix-only match is cached but not shown.
	/// </summary>
	private void OnPrinterDiscovered(object sender, PrinterInformation printerInformation)
	{
		DeviceHelper.RunOnMainThreadAsync(() =>
		{
			lock (_printerDiscoveredLock)
			{
				try
				{
					// Cached and saved entries with a null connection context never count as
					// duplicates.
					PrinterInformation previouslyDiscoveredPrinter = _printersCache.FirstOrDefault(x => (x.PiclConnectionContext != null) && x.PiclConnectionContext.Equals(printerInformation.PiclConnectionContext));
					PrinterInformation previouslyAddedPrinter = AppSettings.PrinterInformationList.FirstOrDefault(x => (x.PiclConnectionContext != null) && x.PiclConnectionContext.Equals(printerInformation.PiclConnectionContext));

					if ((previouslyDiscoveredPrinter == null) && (previouslyAddedPrinter == null))
					{
						_printersCache.Add(printerInformation);

						PrinterItems.Clear();

						foreach (PrinterInformation entry in _printersCache)
						{
							if (entry is BluetoothUnknownPrinterInformation)
							{
								if (string.IsNullOrWhiteSpace(BluetoothPrinterNameFilter))
								{
									continue;
								}
								if (!(entry.Name.IndexOf(BluetoothPrinterNameFilter, StringComparison.CurrentCultureIgnoreCase) >= 0))
								{
									continue;
								}
							}
							else
							if (entry is PE.PrinterServices.BleGenericPrinterInformation)
							{
								continue;
							}

							if (entry.DriverName.Equals(_printerDriverName, StringComparison.OrdinalIgnoreCase))
							{
								// Renames the entry in place when a friendly name was saved for
								// its initial name, so the cached object keeps that name in later
								// rebuilds.
								string realFriendlyPrinterName = AppSettings.GetPreviousFriendlyPrinterName(entry.InitialPrinterName.TrimEnd(".local."));
								if (realFriendlyPrinterName != null) // then this is a previously added printer...
								{
									// ... so use a it's proper friendly name, e.g. "MyPrinter"
									entry.Name = realFriendlyPrinterName;
								}

								PrinterItems.Add(entry);
							}
						}
					}
				}
				catch (Exception e)
				{
					ProxyLogger.Instance.Error(typeof(PrinterSetupPrinterDiscoveryPage), e, "Error in OnPrinterDiscovered.");
				}
			}
		});
	}

	/// <summary>
	/// Does nothing where the platform has no accessory picker. It snapshots the listed and saved
	/// printers for AccessoryPickerSuccess, then opens the picker with the initial names of saved
	/// iOS Bluetooth printers and of included bonded devices. IsBusy stays true until the success
	/// or failure handler clears it.
	/// </summary>
	private void ShowAccessoryPicker(object sender, EventArgs e)
	{
		if (!_bluetoothPrinterServices.SupportsAccessoryPicker)
			return;

		IsBusy = true;

		OnPropertyChanged(nameof(SubTitleText));

		var devicesToFilter = new List<string>();

		List<PrinterInformation> existingPrinters = AppSettings.PrinterInformationList;
		_printerListBeforeShowingAccessoryPicker.Clear();

		foreach (PrinterInformation printer in PrinterItems)
		{
			_printerListBeforeShowingAccessoryPicker.Add(printer);
		}

		foreach (PrinterInformation printer in existingPrinters)
		{
			_printerListBeforeShowingAccessoryPicker.Add(printer);
		}

		foreach (PrinterInformation printerInformation in existingPrinters)
		{
			if (printerInformation.PiclConnectionContext is iOSBluetoothConnectionContext connectionContext)
			{
				devicesToFilter.Add(connectionContext.InitialPrinterName);
			}
		}

		foreach (PrinterInformation printerInformation in _bluetoothPrinterServices.BondedDevices)
		{
			if (ThisBluetoothPrinterIsIncluded(printerInformation))
			{
				devicesToFilter.Add(printerInformation.InitialPrinterName);
			}
		}

		DeviceHelper.RunOnMainThreadAsync(() => _bluetoothPrinterServices.ShowAccessoryPicker(devicesToFilter));
	}

	/// <summary>
	/// Called when the 15-second discovery window ends; afterwards the subtitle can switch to the
	/// "none found" text.
	/// </summary>
	private void SpinnerTimerExpired()
	{
		_bluetoothPrinterServices.StopPrinterDiscovery();
		_wifiPrinterServices.StopPrinterDiscovery();

		IsBusy = false;
		OnPropertyChanged(nameof(SubTitleText));
	}

	/// <summary>
	/// Ignores null and anything that is not a PrinterInformation. The connection runs on the
	/// thread pool. On success, a "*" is prefixed until the name is unique among saved printers, so
	/// "Office" becomes "**Office" when "Office" and "*Office" exist. The printer is then selected,
	/// appended to the saved list, and the connected page is pushed with the previous selection.
	/// </summary>
	private async Task OnPrinterListItemSelected(object selectedItem)
	{
		if (_connecting)
			return;

		try
		{
			_connecting = true;

			// The busy state is cleared before connecting, so the subtitle goes back to the
			// selection prompt.
			IsBusy = false;

			OnPropertyChanged(nameof(SubTitleText));

			var selectedPrinterInformation = selectedItem as PrinterInformation;
			if (selectedPrinterInformation != null)
			{
				// null out selected item so don't have selected highlight of whatever user clicked on, subsequently
				// the for the same item clicked on agaian NO "OnPrinterListItemSelected" is performed so this dissallows clicking printers item more than once
				PrinterItemsList.SelectedItem = null;

				if (await Task.Run(async () => await PrinterConnectionHelper.ConnectToPrinter(selectedPrinterInformation, true, true, true, false, false)))
				{
					AnalyticsHelper.TryLogAnalytics(() =>
					{
						switch (Protocol)
						{
							// Analytics events are logged only for Wifi and WifiDirect additions.
							case DeviceConnectionType.Wifi:
								Common.Analytics?.LogEvent("Printing", "Wifi printer added mode", "Bonjour");
								break;
							case DeviceConnectionType.WifiDirect:
								Common.Analytics?.LogEvent("Printing", "Wifi printer added mode", "WiFi Direct");
								break;
						}
					});

					PrinterInformation oldSelected = AppSettings.SelectedPrinterInformation;

					// Ensure we don't create duplicated friendly names, as needed
					while (AppSettings.PrinterInformationList.Any(p => p.Name == selectedPrinterInformation.Name))
					{
						selectedPrinterInformation.Name = "*" + selectedPrinterInformation.Name;
					}

					AppSettings.SelectedPrinterInformation = selectedPrinterInformation;

					List<PrinterInformation> printerInformationList = AppSettings.PrinterInformationList;
					printerInformationList.Add(selectedPrinterInformation);
					// The list is read, changed and written back whole through the setter, so the
					// addition is saved.
					AppSettings.PrinterInformationList = printerInformationList; // Slow but necssary

					var printerSetupPrinterConnectedPage = new PrinterSetupPrinterConnectedPage(selectedPrinterInformation, oldSelected, AppSettings.PrinterInformationList.Count > 0, _printerAddedDelegate);
					await Common.CustomNavigation.PushAsync(printerSetupPrinterConnectedPage);
				}
			}
		}
		finally
		{
			_connecting = false;
		}
	}

	/// <summary>
	/// Wi-Fi discovery is stopped before the popup opens. The entry validates IP addresses and
	/// hands the result to AddIpAddress with this page's driver name, and the popup gets a 25-unit
	/// side margin in landscape.
	/// </summary>
	private async Task OnManualIpTapped()
	{
		_wifiPrinterServices.StopPrinterDiscovery();
		var popupPage = new EntryInputPopup(
			new EntryInputViewModel("WifiSetup_PrinterIPAddress".Localize(), string.Empty, (string ipString) =>
				AddIpAddress(ipString, _printerDriverName))
			{
				DoApplyIpAddressValidationBehavior = true
			});

		if (Width > Height)
			await Common.CustomNavigation.OpenPopup(popupPage, new Thickness(25, 0));
		else
			await Common.CustomNavigation.OpenPopup(popupPage);
	}

	/// <summary>
	/// The popup starts with the current filter, or empty if none is set, and its result is applied
	/// through RefreshDiscoveredBluetoothPrinters.
	/// </summary>
	private async Task OnFilterBluetoothPrintersListTapped()
	{
		var initialTextFilterValue = string.IsNullOrWhiteSpace(BluetoothPrinterNameFilter) ? string.Empty : BluetoothPrinterNameFilter;
		var popupPage = new EntryInputPopup(
			new EntryInputViewModel("BluetoothSetup_BluetoothPrinterName".Localize(), initialTextFilterValue, (string bluetoothPrinterNameFilter) =>
			// When the name is reset, the resultant name is an empty string
			RefreshDiscoveredBluetoothPrinters(bluetoothPrinterNameFilter)));

		if (Width > Height)
			await Common.CustomNavigation.OpenPopup(popupPage, new Thickness(25, 0));
		else
			await Common.CustomNavigation.OpenPopup(popupPage);
	}
}
