/*
 * Shows an options panel for one printer, bound to itself, whose commands rename the printer
 * through an input popup, forget it after a confirmation alert, or open the registration link in a
 * browser. Rename and forget act on the printer held by the preview control and then hide the
 * page's slide views; rename also reloads the printer list so the new name appears.
 */
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Pages;
using BelneNor.ViewModels;
using CymeNia.Logging;

namespace BelneNor.PartialViews;

public partial class PrinterOptionsView : ContentView
{
    private ICommand? _renameCommand;
    private ICommand? _forgetCommand;
    private readonly PrinterPreviewControl _previewControl;
    private readonly PrintersPage _printersPage;

    /// <summary>
    /// Each async command is built once, on first access, and then reused; exceptions from the
    /// wrapped method are logged rather than rethrown.
    /// </summary>
    public ICommand RenameTapped => _renameCommand ??= new AsyncCommand(EditName,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when editing name in printer options view."));

    public ICommand ForgetTapped => _forgetCommand ??= new AsyncCommand(ForgetPrinter,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to forget printer."));

    /// <summary>
    /// Unlike the cached commands, a new Command is created on every read of this property.
    /// </summary>
    public Command RegistrationTapped => new(OnRegistrationTapped);

    public string PrinterName => _previewControl.Name;

    public PrinterOptionsView(PrinterPreviewControl previewControl, PrintersPage printersPage)
    {
        _previewControl = previewControl;
        _printersPage = printersPage;
        InitializeComponent();
        // Binding to itself lets the XAML reach the commands and PrinterName directly.
        BindingContext = this;
    }
        
    private async Task EditName()
    {
        var inputPage = new EntryInputPopup(new EntryInputViewModel("PrinterSetup_RenamePrinter".Localize(),
            _previewControl.Printer.Name, ChangeName)
        {
            RequireInput = true
        });

        // In landscape (width greater than height) the popup opens with 25 units of horizontal
        // padding.
        if (Width > Height)
        {
            await Common.CustomNavigation.OpenPopup(inputPage, new Thickness(25,0));
        }
        else
        {
            await Common.CustomNavigation.OpenPopup(inputPage);
        }
    }

    /// <summary>
    /// Runs as the popup's callback with the entered text; the list reloads only after the rename
    /// and the hiding of slide views complete.
    /// </summary>
    private async void ChangeName(string input)
    {
        await PrinterConnectionHelper.ChangePrinterName(_previewControl.Printer, input);
        await _printersPage.HideAllSlideViews();
        _printersPage.LoadPrinters();
    }
        
    private async Task ForgetPrinter()
    {
        // The alert is shown on the first page in the navigation stack; Cancel returns false and
        // leaves the printer untouched.
        if (await Navigation.NavigationStack.First().DisplayAlert("PrinterOptions_ForgetTitle".Localize(),
                string.Format("PrinterOptions_ForgetPrompt".Localize(), _previewControl.Printer.Name),
                "FORGET".Localize(), "CANCEL".Localize()))
        {
            await _printersPage.HideAllSlideViews();
            await PrinterConnectionHelper.ForgetPrinter(_previewControl.Printer, true);
        }
    }
        
    private void OnRegistrationTapped()
    {
        // The launch is not awaited, so analytics logging below proceeds immediately; a launch
        // failure is only logged.
        Launcher.OpenAsync(new Uri(AppConstants.RegistrationLink))
                .SafeFireAndForget(ex =>
                    ProxyLogger.Instance.Error(GetType(), ex, "Error launching privacy policy in browser."));
            
        AnalyticsHelper.TryLogAnalytics(() =>
        {
            var eventLabel = $"{AppSettings.SelectedPrinterInformation.DriverName} Registration from printer options menu";
            // When Analytics is null no event is sent.
            Common.Analytics?.LogEvent("Environment", "Register printer", eventLabel, null);
        });
    }
}
