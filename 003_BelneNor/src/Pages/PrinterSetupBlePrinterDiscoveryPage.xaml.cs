using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using PE.PrinterServices;
using CymeNia.Logging;

namespace BelneNor.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PrinterSetupBlePrinterDiscoveryPage : BaseContentPage
{
    #region Fields

    private readonly Func<Task> _abortSetupDelegate;
    private readonly Func<Task> _ignoreSetupDelegate;
    private ICommand? _navBackCommand;
    private ICommand? _ignoreTappedCommand;
    private bool _ignoreWasTapped;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the navigation back command.
    /// </summary>
    /// <value>The nav back command.</value>
    public ICommand NavBackCommand =>
        _navBackCommand ?? (_navBackCommand = new AsyncCommand(_abortSetupDelegate,
            onException: ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error attempting to navigate back from the printer setup printer discovery page.");
            },
            continueOnCapturedContext: true));
            
    /// <summary>
    /// Gets the tapped command for the ignore button.
    /// </summary>
    /// <value>The ignore tapped command.</value>
    public ICommand IgnoreTappedCommand =>
        _ignoreTappedCommand ?? (_ignoreTappedCommand = new AsyncCommand(OnIgnore,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to ignore discovered BLE printers.")));
            
    /// <summary>
    /// Gets a value indicating whether the ignore button is shown.
    /// The button is shown when ELM Lite is not running, and when there is a way
    /// for the user to ignore the discovery.
    /// </summary>
    /// <value><c>true</c> if show ignore button; otherwise, <c>false</c>.</value>
    public bool ShowIgnoreButton => !Common.IsELMLite && _ignoreSetupDelegate is not null;

    /// <summary>
    /// Gets the color of the ignore button text.
    /// </summary>
    /// <value>The color of the ignore button text.</value>
    public Color IgnoreButtonTextColor => (Color)Application.Current!.Resources["WhiteTextColor"];

    /// <summary>
    /// Gets the color of the printer setup background.
    /// </summary>
    /// <value>The color of the printer setup background.</value>
    public Color PrinterSetupBackgroundColor => Common.IsELMLite
        ? (Color)Application.Current!.Resources["ELMLiteEditorBackgroundColor"]
        : (Color)Application.Current!.Resources["PrinterSetupBackgroundColor"];

    /// <summary>
    /// Gets the color of the page app bar.
    /// </summary>
    /// <value>The color of the page app bar.</value>
    public Color AppBarColor => Common.IsELMLite
        ? (Color)Application.Current!.Resources["ELMLiteAppBarColor"]
        : (Color)Application.Current!.Resources["AppBarColor"];

    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="PrinterSetupBlePrinterDiscoveryPage"/> class.
    /// </summary>
    /// <param name="driverName">Name of the driver.</param>
    /// <param name="abortSetupDelegate">The abort setup delegate.</param>
    /// <param name="ignoreSetupDelegate">The ignore setup delegate.</param>
    /// <param name="printerAddedDelegate">The printer added delegate.</param>
    public PrinterSetupBlePrinterDiscoveryPage(
        string driverName, 
        Func<Task> abortSetupDelegate,
        Func<Task> ignoreSetupDelegate,
        Func<Task> printerAddedDelegate)
    {
        InitializeComponent();

        // Customize the Printer Preview control so we display Printer Name text,
        // and do not round the corners
        PrinterPreviewControl.ShowWhatsMyPrintersNameText = true;
        // The preview control calls this delegate itself once a printer is added, so this page
        // never completes setup on its own.
        PrinterPreviewControl.PrinterAddedDelegate = printerAddedDelegate;
        PrinterPreviewControl.DriverName = driverName;
        PrinterPreviewControl.CornerRadiusForFrame = 0;
        
        _abortSetupDelegate = abortSetupDelegate;
        // A null ignore delegate hides the ignore button through ShowIgnoreButton.
        _ignoreSetupDelegate = ignoreSetupDelegate;

        IsBusy = true;

        // The initial load is fire-and-forget because a constructor cannot await. Errors are
        // logged rather than thrown.
        PrinterPreviewControl.LoadPrinters(BlePrinterDiscoveryHelper.Printers)
            .SafeFireAndForget(ex
                => ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting to load printers in the constructor."));

        IsBusy = false;
        
        // Set last so the bindings read ShowIgnoreButton and the colors only after the delegates
        // are stored. ShowIgnoreButton depends on _ignoreSetupDelegate being assigned.
        BindingContext = this;
    }

    #endregion

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Subscribed only while the page is visible, so list changes refresh only the page on
        // screen. Every add here needs the matching removal in OnDisappearing, or the helper's
        // event keeps a reference to this page.
        BlePrinterDiscoveryHelper.PrintersListChangedEvent += OnBlePrintersListChanged;
    }

    protected override void OnDisappearing()
    {
        BlePrinterDiscoveryHelper.PrintersListChangedEvent -= OnBlePrintersListChanged;
        
        base.OnDisappearing();
    }

    protected override bool OnBackButtonPressed()
    {
        // Back only triggers the abort when ignore has not been tapped, so leaving after an ignore
        // never also aborts setup. The base handler still runs either way.
        if (!_ignoreWasTapped && NavBackCommand.CanExecute(null))
        {
            NavBackCommand.Execute(null);
        }

        return base.OnBackButtonPressed();
    }

    #region Event Handlers

    private void OnBlePrintersListChanged(object? sender, IEnumerable<BleGenericPrinterInformation> printers)
    {
        // Reloads from the helper's full Printers list rather than the event argument, so the
        // preview always shows the helper's current set. The load is not awaited, and its failures
        // are only logged.
        PrinterPreviewControl.LoadPrinters(BlePrinterDiscoveryHelper.Printers)
            .SafeFireAndForget(ex
                => ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting to load printers in the constructor."));
    }

    #endregion

    #region Task Methods

    /// <summary>
    /// Bound to the ignore label's tap through IgnoreTappedCommand. Exceptions from the delegate
    /// are logged by that command.
    /// </summary>
    private Task OnIgnore()
    {
        // The flag is set before the ignore delegate runs, so a back press during or after that
        // call skips the abort.
        _ignoreWasTapped = true;
        
        return _ignoreSetupDelegate();
    }

    #endregion
}
