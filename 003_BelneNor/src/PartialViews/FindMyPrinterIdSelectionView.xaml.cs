/*
 * Popup that wraps a FindMyPrinterIdSelectionViewModel built around its own PrinterDataFlexLayout
 * and exposes a done command that closes the popup through CustomNavigation.
 */
using static BelneNor.Common;
using System;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Maui.Views;
using BelneNor.ViewModels;
using Microsoft.Maui.Layouts;
using CymeNia.Common;
using CymeNia.Logging;

namespace BelneNor.PartialViews;

public partial class FindMyPrinterIdSelectionView : Popup
{
    #region internal variables
    
    private ICommand _onDoneCommand;

    #endregion

    #region public properties

    /// <summary>
    /// The command is created on first read and then reused; an exception thrown while closing goes
    /// to the error handler and is logged rather than rethrown.
    /// </summary>
    public ICommand OnDoneCommand => _onDoneCommand ??= new AsyncCommand(
        async () => 
        {
            await CustomNavigation.ClosePopupAsync();
        },
        null,
        ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to close this popup.");
        },
        false);

    #endregion

    public FindMyPrinterIdSelectionView()
    {
        InitializeComponent();

        // InitializeComponent has to run first, so that PrinterDataFlexLayout exists before it is
        // handed to the view model.
        BindingContext = new FindMyPrinterIdSelectionViewModel(PrinterDataFlexLayout);
    }
}
