/*
 * Drives a printer status page for the selected Bluetooth printer. The constructor builds the
 * page's commands, sets a PrinterStatusViewModel as binding context, then starts a loop that
 * refreshes the battery level once a minute. The commands open the about page, save and send an
 * auto shut-off time, pick a settings category, or forget and disconnect the printer. Printer
 * settings and forget both set the app's StartupPageHelper flag, which the back button reads and
 * resets.
 */
namespace BelneNor.Pages;

using BradyWebAPI.Models;
using CommunityToolkit.Maui.Core.Extensions;
using BelneNor.BaseClasses;
using SoltaLin.NurApi;
using PE;
using PE.Common;
using PE.Common.Interfaces;
using PE.PrinterServices;
using PE.PrinterServices.Enums;
using PE.PrinterServices.Meta;
using PrinterServices;
using System.Threading.Tasks;
using System.Windows.Input;
using BelneNor.ViewModels;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.Input;
using System.Text.Json.Serialization;
using System.Globalization;
using PrinterInfoMetaData = BradyWebAPI.Models.PrinterInfoMetaData;

public partial class PrinterStatusPage : BaseContentPage
{
    public ICommand AboutTapped { get; }
    public ICommand SetAutoShutoffCommand { get; }
    public ICommand RenameTapped { get; }
    public ICommand PrinterSettingsTapped { get; }
    public ICommand ForgetTapped { get; }
    public PrinterStatusViewModel ViewModel => this.BindingContext as PrinterStatusViewModel;
    /// <summary>
    /// Falls back to false while the binding context is not a PrinterStatusViewModel.
    /// </summary>
    public bool ShowPrinterSettings => this.ViewModel?.ShowPrinterSettings ?? false;

    /// <summary>
    /// Runs until the binding context stops being a PrinterStatusViewModel. Being async void, it
    /// returns to its caller at the first await and keeps polling in the background.
    /// </summary>
    private async void StartPrinterInfoIo(object sender, int intervalInMinutes)
    {
        while (this.BindingContext is PrinterStatusViewModel viewModel) // Use pattern matching to check if it's not null
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.BatteryLevelPercentage = await DependencyService.Get<IBluetoothManager>().GetBatteryLevelPercentageAsync();
                await Task.Delay(TimeSpan.FromMinutes(intervalInMinutes));
            }
        }
    }

    public PrinterStatusPage()
    {
        this.InitializeComponent();

        this.AboutTapped = new Command(async () =>
        {
            await Shell.Current.GoToAsync(Routes.AboutPage);
        });

        this.SetAutoShutoffCommand = new Command(async () =>
        {
            var ids = DependencyService.Get<IBluetoothManager>().GetSelectedPrinterIdentityInfo();
            var connected = DependencyService.Get<IBluetoothManager>().IsConnected;
            // Takes the first stored metadata record for the selected printer's peripheral
            // identifier, or null when none is found.
            var printerInfoMetaData = (await DependencyService.Get<ISDBContext>().GetPrinterInfoMetaDataByPeripheralIdentifierAsync(ids?.PeripheralIdentifier))?.FirstOrDefault();
            // With no stored BLE address on a connected printer, a new record holding only the
            // peripheral identifier replaces the lookup result. It is written to the database only
            // when the adapter reports a nonzero LEMaxFilterPatterns.
            if (string.IsNullOrWhiteSpace(printerInfoMetaData?.BleAddress) && connected)
            {
                printerInfoMetaData = new PrinterInfoMetaData();
                printerInfoMetaData.PeripheralIdentifier = ids.PeripheralIdentifier;
                var data = DependencyService.Get<IBluetoothManager>().GetSelectedPrinterIdentityInfo();

                AdapterInfo ai = data.Adapter;
                if (ai.LEMaxFilterPatterns != 0)
                {
                    var result = await DependencyService.Get<ISDBContext>().InsertOrUpdatePrinterInfoMetaDataAsync(printerInfoMetaData);
                }
            }

            // With an entry of "15", the record is saved with 15 minutes and the printer is then
            // sent 15.
            if (printerInfoMetaData != null)
            {
                // Invariant culture means the entry must hold plain ASCII digits, e.g. "15". A
                // blank or non-numeric entry ends the command before anything is saved or sent.
                if (!int.TryParse(this.autoShutOffEntry.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
                {
                    return;
                }

                printerInfoMetaData.AutoShutOffAfterMinutes = i;
                await DependencyService.Get<ISDBContext>().InsertOrUpdatePrinterInfoMetaDataAsync(printerInfoMetaData);
            }

            // The entry is parsed a second time because a null record skips the block above, yet
            // the value is still sent. The send is not awaited.
            if (int.TryParse(this.autoShutOffEntry.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var minutes))
            {
                _ = DependencyService.Get<IBluetoothManager>().SetAutoShutoffIntervalInMinutesAsync(minutes);
            }
        });

        this.BindingContext = new PrinterStatusViewModel(this)
        {
            ShowPrinterSettings = true
        };

        // Runs after the binding context is set, since the loop's condition would fail at once on
        // an unset context.
        StartPrinterInfoIo(this, 1);

        this.RenameTapped = new Command(async () =>
        {
            await Application.Current.MainPage.DisplayAlert(
                AppResource.Message_NotImplemented,
                AppResource.Message_PrinterRenameNotImplemented,
                AppResource.Message_Close);
        });

        this.PrinterSettingsTapped = new Command((param) =>
        {
            // A null parameter leaves the category and settings view unchanged.
            if (param != null)
            {
                this.ViewModel.SelectedPrinterSettingsCategory = param;

                var app = Application.Current as App;
                if (app != null)
                {
                    // Clearing this flag makes the back button return to the main page instead of
                    // leaving the page normally.
                    app.StartupPageHelper.ShouldGoBackToStartAfterDisconnect = false;
                }

                this.ViewModel.ShowPrinterSettings = true;
            }
        });

        this.ForgetTapped = new Command(() =>
        {
            var ids = DependencyService.Get<IBluetoothManager>().GetSelectedPrinterIdentityInfo();
            if (ids != null)
            {
                DependencyService.Get<IBluetoothManager>().ForgetPrinter(ids);
            }

            // Clears the remembered printer name, then sets the flag so a disconnect returns to
            // the start, before disconnecting and disposing the connection in that order.
            Preferences.Set(ApplicationDataConstants.LastConnectedPrinterName, string.Empty);

            var app = Application.Current as App;
            if (app != null)
            {
                app.StartupPageHelper.ShouldGoBackToStartAfterDisconnect = true;
            }

            DependencyService.Get<IBluetoothManager>().CallDisconnect();
            DependencyService.Get<IBluetoothManager>().CallDispose();
        });
    }

    protected override bool OnBackButtonPressed()
    {
        var app = Application.Current as App;
        // A null app makes this comparison false, so the platform's default back handling runs.
        if (app?.StartupPageHelper.ShouldGoBackToStartAfterDisconnect == false)
        {
            app.StartupPageHelper.ShouldGoBackToStartAfterDisconnect = true;
            app.StartupPageHelper.SetMainPageBack();
            // Returning true consumes the back press after the flag is reset and the main page is
            // restored.
            return true;
        }

        return false;
    }

}
