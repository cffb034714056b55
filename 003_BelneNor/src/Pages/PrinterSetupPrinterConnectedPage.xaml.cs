using CommunityToolkit.Mvvm.ComponentModel;
using BelneNor.BaseClasses;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Graphics.Text;
using Newtonsoft.Json.Linq;
using PE.Common;
using PE.PrinterServices;
using CymeNia.Logging;
using System;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BelneNor.Pages;

/// <summary>
/// Shows when a bluetooth printer is connected. Allows the user to click a done button to then store that printer off for usage.
/// </summary>
public partial class PrinterSetupPrinterConnectedPage : BaseContentPage
{
    readonly NewPrinterView _newPrinterView;
    readonly PrinterInformation _previousDefaultPrinterInfo;
    readonly Func<Task>? _printerAddedDelegate;

    /// <summary>
    /// Gets the color bar
    /// </summary>
    public Color AppBarColor
    {
        get
        {
            // ELM Lite builds read a different resource key for the same slot.
            if (!Common.IsELMLite)
                return (Color)Application.Current!.Resources["AppBarColor"];

            return (Color)Application.Current!.Resources["ELMLiteAppBarColor"];
        }

    }

    /// <summary>
    /// Gets the main background color
    /// </summary>
    public Color PrintersViewColor
    {
        get
        {
            if (!Common.IsELMLite)
                return (Color)Application.Current!.Resources["PrintersViewColor"];

            return (Color)Application.Current!.Resources["EditorBackgroundColor"];
        }
    }

    ICommand? _doneTappedCommand;
    /// <summary>
    /// Command used to finish off printer setup and save printer
    /// </summary>
    public ICommand DoneTappedCommand
    {
        // The command is created once and reused. Exceptions from the done handler are logged, not
        // thrown, so a failed reconnect or popup leaves the user on this page.
        get => _doneTappedCommand ??= new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnDoneTapped, onException: ((Exception ex) =>
        {
            ProxyLogger.Instance.Error(this.GetType(), ex,"Error tapping done on the printer setup printer connected page.");
        }), continueOnCapturedContext: true);
    }

    /// <summary>
    /// .Ctor for a normal phone
    /// </summary>
    /// <param name="printerInfo">The printer we want to add</param>
    /// <param name="showDefaultPrinterSwitch">Should we show the default printer swith</param>
    public PrinterSetupPrinterConnectedPage(PrinterInformation printerInfo, PrinterInformation previousDefaultPrinterInfo, bool showDefaultPrinterSwitch, Func<Task>? printerAddedDelegate)
    // printerAddedDelegate is invoked only in the lock level popup callback.
    // Otherwise it is passed to the next window
    {
        NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();

        _previousDefaultPrinterInfo = previousDefaultPrinterInfo;
        _printerAddedDelegate = printerAddedDelegate;

        // The view owns the printer info and the default switch, and the done handler reads both
        // back from it.
        _newPrinterView = new NewPrinterView(printerInfo, showDefaultPrinterSwitch, true);
        NewPrinterViewContainer.Content = _newPrinterView;

        BindingContext = this;
    }

    private async Task OnDoneTapped()
    {
        if (_newPrinterView.IsDefaultPrinter)
        {  //change the default printer
            AppSettings.SelectedPrinterInformation = _newPrinterView.PrinterInfo;
        }
        else if (_previousDefaultPrinterInfo != null)
        {  // restore the previous default coice for persistent bluetooth
            // Unticking the default switch puts the earlier default back in settings. If there was
            // no earlier default, settings are left as they were.
            AppSettings.SelectedPrinterInformation = _previousDefaultPrinterInfo;

            // This only handles the persistent bluetooth printers. We still need to restablish the connection
            Helpers.PrinterConnectionHelper.PiclBmpServiceInstance?.StopServiceAndClearCachedConnection();
            // Restoring the setting alone does not reconnect, so the cached connection is dropped
            // first and the earlier default is then reconnected in the background.
            Helpers.PrinterConnectionHelper.ConnectToPrinterBackground(_previousDefaultPrinterInfo, false, false, false);
        }

        // Only these two driver names get the lock-lever prompt; any other model goes straight to
        // the added callback. For these two models the callback is deferred until the popup
        // closes, so the caller never continues while the prompt is still showing.
        if(_newPrinterView.PrinterInfo.DriverName == "M211" || _newPrinterView.PrinterInfo.DriverName == "MM100BT")
        {  
            //show the popup that tells the user to lock the levers
            LockLeverPopupViewModel viewModel = new LockLeverPopupViewModel();
            // The handler closes the popup before invoking the callback, so any navigation the
            // callback does starts from this page rather than from above the popup.
            viewModel.CloseEvent += async (sender, e) =>
            {
                await Common.CustomNavigation.ClosePopupAsync();

                // whenever the add printer task is done, invoke the printerAddedDelegate passed in the constructor.
                if (_printerAddedDelegate != null)
                {
                    await _printerAddedDelegate?.Invoke();
                }
            };
            var popup = new PartialViews.LockLeverPopup(viewModel);
            await Common.CustomNavigation.OpenPopup(popup);
        }
        else if (_printerAddedDelegate != null)
        {
            await _printerAddedDelegate?.Invoke();
        }
    }

    /// <summary>
    /// Handles pressing the hardware back button on Android which we want to disable since this page must be done to continue
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the hardware back press, so the only way off this page is the
        // done button.
        base.OnBackButtonPressed();

        return true;
    }
}
