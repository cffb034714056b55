/*
 * Decides whether printer setup still has to run and, if it does, shows the printer setup page
 * until a printer is added or the page is closed. The result is cached in
 * AppSettings.IsFirstTimePrinterSetupComplete: a saved BLE printer or a bonded Bluetooth device
 * sets it to true, while BLE printers found by scanning set it to false so the page is shown.
 * Closing the page counts as complete, just like adding a printer.
 */
using BelneNor.Pages;
using System.Threading.Tasks;
using PE.PrinterServices;
using CymeNia.Logging;

namespace BelneNor.Helpers.FirstTimeSetup
{
	internal class PrinterSetupTask : IFirstTimeSetupTask
	{
		public bool IsTaskComplete
		{
			get
			{
				if (AppSettings.IsFirstTimePrinterSetupComplete)
				{
					return true;
				}

				if (AppSettings.PrinterInformationList.Any(p => BleGenericPrinterInformationHelper.IsBlePrinter(p)))
				{
					AppSettings.IsFirstTimePrinterSetupComplete = true;
				}
				else
				{
					//Check for BLE printers discovered
					var anyBlePrintersDiscovered = false;
					// Blocks the calling thread: up to four checks, with a 500 ms sleep after each
					// one even when a printer was found, so the getter takes between 0.5 and 2
					// seconds.
					for (int i = 0; (i < 4) && !anyBlePrintersDiscovered; ++i)
					{
						anyBlePrintersDiscovered = BlePrinterDiscoveryHelper.Printers.Any();

						Thread.Sleep(500);
					}

					ProxyLogger.Instance.Info(typeof(PrinterSetupTask), $"Printer setup task IsTaskComplete discovered BLE printers: {anyBlePrintersDiscovered}.");

					// Discovery is read again instead of using the loop result, so a printer found
					// after the last check still counts.
					if (BlePrinterDiscoveryHelper.Printers.Any())
					{
						//Printer found via Scanning
						AppSettings.IsFirstTimePrinterSetupComplete = false;
					}
					else if (Common.BluetoothPrinterServices != null)
					{
						if (Common.BluetoothPrinterServices.BondedDevices.Any())
						{
							AppSettings.IsFirstTimePrinterSetupComplete = true;
						}
					}
				}

				return (AppSettings.IsFirstTimePrinterSetupComplete);
			}
		}

		public async Task RunTask()
		{
			var printerSetupPage = new PrinterSetupPage();
			var tcs = new TaskCompletionSource<object>();

			EventHandler printerSetupFinishedHandler = null;
			// Both events share this handler, which unsubscribes from both so SetResult runs only
			// once.
			printerSetupFinishedHandler = (_, _) =>
			{
				AppSettings.IsFirstTimePrinterSetupComplete = true;

				printerSetupPage.PrinterAddedEvent -= printerSetupFinishedHandler;

				printerSetupPage.PrinterSetupClosedEvent -= printerSetupFinishedHandler;

				tcs.SetResult(true);
			};

			printerSetupPage.PrinterAddedEvent += printerSetupFinishedHandler;

			printerSetupPage.PrinterSetupClosedEvent += printerSetupFinishedHandler;

			var anyBlePrintersDiscovered = false;
			// Unlike the getter, this waits without blocking: up to four checks 250 ms apart,
			// stopping as soon as a printer appears.
			for (int i = 0; (i < 4) && !anyBlePrintersDiscovered; ++i)
			{
				anyBlePrintersDiscovered = BlePrinterDiscoveryHelper.Printers.Any();
				if (anyBlePrintersDiscovered)
				{
					break;
				}

				await Task.Delay(250);
			}

			await Common.CustomNavigation.PushAsync(printerSetupPage);
			
			if (anyBlePrintersDiscovered)
			{
				await printerSetupPage.AdvanceScreenForPrinterType(null);
			}

			await tcs.Task;
		}

        public Task CleanupTask()
        {
            // Pops to the root rather than one page, so every page the setup flow pushed above the
            // root is removed.
            return Common.CustomNavigation.PopToRootAsync();
        }
    }
}
