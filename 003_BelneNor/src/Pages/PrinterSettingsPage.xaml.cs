/*
 * Shows and changes the selected printer's settings through a PrinterStatusViewModel that the page
 * creates itself. The page is its own binding context, so the XAML reaches both the commands and
 * ViewModel. While the page is visible the view model is subscribed to events and reloads the
 * printer's information. Choosing an auto shut-off interval on the pushed picker writes the
 * interval to the printer and then returns here.
 */
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Helpers;
using BelneNor.ViewModels;
using CymeNia.Logging;

namespace BelneNor.Pages;

/// <summary>
/// The settings of the selected printer that the printer status shows as its settings area: power,
/// auto shut-off (changed through the auto shut-off picker), connection and about.
/// </summary>
public partial class PrinterSettingsPage : global::BelneNor.BaseClasses.BaseContentPage
{
    private ICommand _setAutoShutoffCommand;
    private ICommand _aboutCommand;

    public PrinterStatusViewModel ViewModel { get; }

    public ICommand SetAutoShutoffCommand => _setAutoShutoffCommand ??= new AsyncCommand(OnSetAutoShutoff,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to set auto shutoff for printer."));

    public ICommand AboutCommand => _aboutCommand ??= new AsyncCommand(
        async () => await Common.CustomNavigation.PushAsync(new PrinterStatusAboutPage(ViewModel)),
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping on About in printer settings."));

    public PrinterSettingsPage()
    {
        ViewModel = new PrinterStatusViewModel(AppSettings.SelectedPrinterInformation);
        InitializeComponent();
        BindingContext = this;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (AppSettings.SelectedPrinterInformation is null)
        {
            return;
        }

        ViewModel.SubscribeToEvents();
        // The load is not awaited, so the page shows at once; its errors are only logged.
        ViewModel.LoadPrinterInformation(AppSettings.SelectedPrinterInformation, false).SafeFireAndForget(ex =>
            ProxyLogger.Instance.Error(GetType(), ex, "Error when loading the printer's settings."));
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ViewModel.UnsubscribeFromEvents();
    }

    private async Task OnSetAutoShutoff()
    {
        // The picker starts on the current interval and offers 5 to 30 minutes in steps of 5.
        var page = new AutoShutoffTimePage(ViewModel.AutoShutoffTimeInMinutes, [5, 10, 15, 20, 25, 30]);
        page.ShutoffIntervalSelectedEvent += OnAutoShutoffIntervalSelected;
        await Common.CustomNavigation.PushAsync(page);
    }

    private async void OnAutoShutoffIntervalSelected(object sender, int intervalInMinutes)
    {
        if (sender is AutoShutoffTimePage page)
        {
            // The handler is detached first, so the page reacts only to the first selection it
            // gets from that picker. The picker is popped only after the printer has taken the
            // interval.
            page.ShutoffIntervalSelectedEvent -= OnAutoShutoffIntervalSelected;
            await ViewModel.SetAutoShutoffInterval(intervalInMinutes);
            await Common.CustomNavigation.PopAsync();
        }
    }
}
