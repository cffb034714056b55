/*
 * Lets the user type a custom delimiter for the spreadsheet data passed into the constructor.
 * Tapping the command turns off delimiter auto-detection and opens an entry popup whose callback
 * stores the typed text as the new delimiter. A lone double quote is rejected with a message,
 * after which the prompt opens again. The view is its own binding context, and the back tap hands
 * control to the parent view.
 */
using System;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.ExtensionMethods;
using BelneNor.ViewModels;
using Microsoft.Maui.ApplicationModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BelneNor.PartialViews;

public partial class DelimiterView : PropertyViewChildView
{
    private ICommand _setDelimiterCommand;

    /// <summary>
    /// Created on first access and reused afterwards; exceptions from the tap handler are logged
    /// instead of propagating.
    /// </summary>
    public ICommand SetDelimiterCommand => _setDelimiterCommand ??= new AsyncCommand(OnSetDelimiterTapped,
        onException: ex => CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to set delimiter."));

    public DelimiterView(SpreadsheetData spreadsheetData)
    {
        SpreadsheetDataViewModel = spreadsheetData;

        InitializeComponent();

        // XAML bindings resolve against the view itself, which exposes both the command and the
        // data.
        BindingContext = this;
    }

    private async Task OnSetDelimiterTapped()
    {
        // Auto-detection is switched off as soon as the prompt opens, before any text is
        // submitted.
        SpreadsheetDataViewModel.AutoDetectDelimiter = false;
        var vm = new EntryInputViewModel("DelimiterView_Delimiter".Localize(), SpreadsheetDataViewModel.Delimiter,
            async entryText =>
            {
                var currentDelimiter = SpreadsheetDataViewModel.Delimiter;
                try
                {
                    if (entryText == "\"")
                    {
                        await Common.CustomNavigation.OpenPopupMessage("DelimiterView_CantUseQuoteForDelimiterErrorTitle".Localize(),
                            "DelimiterView_CantUseQuoteForDelimiterErrorMessage".Localize(), "OK".Localize());
                        // Reopens the prompt after the message; the delimiter stays unchanged.
                        await OnSetDelimiterTapped();
                        return;
                    }

                    SpreadsheetDataViewModel.AutoDetectDelimiter = false;
                    SpreadsheetDataViewModel.Delimiter = entryText;
                }
                catch (Exception e)
                {
                    CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), e, "Error when setting a custom delimiter.");
                    // Puts back the delimiter captured before this attempt.
                    SpreadsheetDataViewModel.Delimiter = currentDelimiter;
                }
            })
        {
            RequireInput = true
        };

        var popup = new EntryInputPopup(vm);
        if (Width > Height)
        {
            // we need to resize the card if the width is bigger than the height
            await Common.CustomNavigation.OpenPopup(popup, new Thickness(25,0));
        }
        else
        {
            await Common.CustomNavigation.OpenPopup(popup);
        }
        // Focus is requested on the main thread once the open call has completed.
        await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
    }

    private void BackToNew_OnTapped(object sender, EventArgs e)
    {
        InvokeReturnToParentView();
    }

    public SpreadsheetData SpreadsheetDataViewModel { get; }
}
