/*
 * Opens sub-pages for choosing print options and applies their results to the view's shared
 * PrintOptions, and defines which option groups the view can show. The range and cut-option pages
 * are pushed on the custom navigation stack and report changes through events. The handlers for
 * those events update PrintOptions and raise property-change notifications so the displayed texts
 * refresh. The auto-shutoff handler applies the chosen interval through the view model and then
 * pops its page.
 */
using static BelneNor.Common;
using System;
using System.Linq;
using AsyncAwaitBestPractices;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Pages;
using BelneNor.ViewModels;
using PE.Printing;

namespace BelneNor.PartialViews;

public partial class PrinterStatusView
{
    /// <summary>
    /// Values are single bits, so they combine bitwise: for example, LabelRanges | Copies is 0b101,
    /// which is 5, and All sets all seven bits.
    /// </summary>
    [Flags]
    public enum PrintOptionsVisibility
    {
        None = 0,
        LabelRanges = 0b00000001,
        CutOptions = 0b00000010,
        Copies = 0b00000100,
        PrintPosition = 0b_0000_1000,
        Collated = 0b0001_0000,
        Mirror = 0b0010_0000,
        PrintPreview = 0b_0100_0000,
        All = 0b_0111_1111
    }

    private async Task PrintRangeAction()
    {
        PrintRangePage printRangePage = new PrintRangePage(PrintOptions, LabelDesignFile.Instance.UdfDesign.FirstSide.LabelContents.Count);
        printRangePage.RangeChangedEvent += (s, e) =>
        {
            // The list is rebuilt on every change, so ranges from earlier choices do not pile up.
            PrintOptions.PrintRanges.Clear();
            PrintRangePage printRangePageView = (PrintRangePage)s;
            if (printRangePageView.IsRange)
            {
                PrintOptions.PrintRanges.Add(new PrintRange
                {
                    StartLabel = printRangePageView.StartLabel,
                    EndLabel = printRangePageView.EndLabel
                    ,LabelCopies = PrintOptions.LabelCopies
                });
            }

            if (printRangePageView.IsSelection)
            {
                // Each selected range takes the current label copy count before it is added.
                foreach (PrintRange range in printRangePage.CustomPrintRanges)
                {
                    range.LabelCopies = PrintOptions.LabelCopies;
                    PrintOptions.PrintRanges.Add(range);
                }
            }

            // Range takes priority over selection, and any other choice means all labels.
            PrintOptions.LabelsToPrint = printRangePageView.IsRange ? LabelsToPrint.Ranges :
                printRangePageView.IsSelection ? LabelsToPrint.SelectedLabels : LabelsToPrint.AllLabels;
            if (printRangePageView.IsAll)
            {
                PrintOptions.PrintRangeString = "PrintOptions_AllLabelsText".Localize();
            }
            else if (printRangePageView.IsRange)
            {
                // First() has an element here because the IsRange branch above added one, giving
                // text such as "3 - 7".
                PrintOptions.PrintRangeString =
                    $"{PrintOptions.PrintRanges.First().StartLabel} - {PrintOptions.PrintRanges.First().EndLabel}";
            }
            else
            {
                PrintOptions.PrintRangeString = printRangePageView.SelectionString;
            }

            OnPropertyChanged(nameof(PrintRange));
            OnPropertyChanged(nameof(PreviewLabelsCountText));
        };

        await CustomNavigation.PushAsync(printRangePage);
    }

    private async Task CutOptionsAction()
    {
        PrintCutOptionPage cutOptionPage = new(PrintOptions, ViewModel, CheckIfTooSmallForEndOfLabelOrEndOfJobCutting());
        cutOptionPage.CutOptionChangedEvent += (sender, args) => { OnPropertyChanged(nameof(CutOptionText)); };
        await CustomNavigation.PushAsync(cutOptionPage);
    }

    private async void OnAutoShutoffIntervalSelected(object sender, int intervalInMinutes)
    {
        if (sender is not AutoShutoffTimePage autoShutoffTimePage)
        {
            return;
        }

        // Unsubscribing first keeps later events from this page from reaching this handler again.
        autoShutoffTimePage.ShutoffIntervalSelectedEvent -= OnAutoShutoffIntervalSelected;
        await ViewModel.SetAutoShutoffInterval(intervalInMinutes);
        // The pop is not awaited, and its failures are passed to SafeFireAndForget.
        CustomNavigation.PopAsync().SafeFireAndForget();
    }
}
