/*
 * Part of HomePage that logs errors, opens the options for a tapped recent-file thumbnail, and
 * turns the printer setup page's events into an awaitable task.
 */
using BelneNor.BaseClasses;

using CymeNia.Logging;

namespace BelneNor.Pages;

public partial class HomePage : BaseContentPage
{
    private void OnFileOptionsFailed(Exception ex)
    {
        ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping for more options on a thumbnail.", nameof(LoadRecentFiles));
    }

    private static void LogError(Exception ex)
    {
        ProxyLogger.Instance.Error(ex);
    }

    private async Task OnFileOptionButtonTappedAsync(ThumbnailData thumbnailData)
    {
        await ShowRecentFileOptions(thumbnailData);
    }

    private static Task<object> WaitForPrinterSetupAsync(PrinterSetupPage printerSetupPage)
    {
        var tcs = new TaskCompletionSource<object>();

        // Whichever event fires first, printer added or setup closed, marks first-time setup
        // complete and ends the wait.
        void OnPrinterSetupFinished(object? s, EventArgs a)
        {
            AppSettings.IsFirstTimePrinterSetupComplete = true;
            // Detaching both handlers stops a later event from calling SetResult again, which
            // would throw on an already completed source.
            printerSetupPage.PrinterAddedEvent -= OnPrinterSetupFinished;
            printerSetupPage.PrinterSetupClosedEvent -= OnPrinterSetupFinished;
            tcs.SetResult(true);
        }

        printerSetupPage.PrinterAddedEvent += OnPrinterSetupFinished;
        printerSetupPage.PrinterSetupClosedEvent += OnPrinterSetupFinished;

        // Stays pending if neither event is raised.
        return tcs.Task;
    }
}
