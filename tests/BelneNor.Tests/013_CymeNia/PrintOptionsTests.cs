/*
 * Checks two values that PrintOptions derives: the UserPostPrintOperation string and
 * TotalPrintedLabelCount for print ranges. The count test uses a printer whose only working
 * members are its properties.
 */
using System.Drawing;
using CymeNia.Common;
using PE.PrinterServices;
using PE.Printing;
using Xunit;

namespace BelneNor.Tests.Printing;

/// <summary>
/// The rules of the print options that a job carries to the printer.
/// </summary>
public class PrintOptionsTests
{
    [Theory]
    [InlineData(true, EndOfJobCutOption.EndOfJob, "SetByPrinter")]
    [InlineData(false, EndOfJobCutOption.CutAfterSpecifiedRow, "Cut;4;3")]
    [InlineData(false, EndOfJobCutOption.EndOfLabel, "Cut;0")]
    public void The_post_print_operation_names_the_printers_settings_or_the_cut(bool usePrinterSettings, EndOfJobCutOption cut, string expected)
    {
        // The row value 3 appears only in the row cut (Cut;4;3). The EndOfLabel cut gives Cut;0,
        // and printer settings give SetByPrinter.
        var options = new PrintOptions { PostPrintUsePrinterSettings = usePrinterSettings, EndOfJobCutOption = cut, PostPrintCutAfterRowValue = 3 };

        Assert.Equal(expected, options.UserPostPrintOperation);
    }

    [Theory]
    [InlineData(false, 12)]
    [InlineData(true, 6)]
    public void Ranges_count_their_copies_unless_the_printer_makes_the_label_copies(bool printerMakesCopies, int expected)
    {
        var options = new PrintOptions
        {
            SelectedPrinter = new Printer { PrinterInfo = new PrinterInformation { SupportsCopiesAndCollating = printerMakesCopies } },
            LabelsToPrint = LabelsToPrint.Ranges,
            LabelCopies = 2,
        };
        // The range from 3 back to 1 covers three labels. With 2 copies and 2 label copies, that
        // is 3 × 2 × 2 = 12. When SupportsCopiesAndCollating is set, one factor of 2 drops out: 3
        // × 2 = 6.
        options.PrintRanges.Add(new PrintRange { StartLabel = 3, EndLabel = 1, Copies = 2, LabelCopies = 2 });

        Assert.Equal(expected, options.TotalPrintedLabelCount);
    }

    /// <summary>
    /// Every method throws NotSupportedException, so any call PrintOptions makes to one of them
    /// fails the test.
    /// </summary>
    sealed class Printer : IPrinter
    {
        public string Name { get; set; }
        public PrinterInformation PrinterInfo { get; set; }
        public Task<BiDiPartInfo> GetPartInfo() => throw new NotSupportedException();
        public Task<Color> GetRibbonColor() => throw new NotSupportedException();
        public Task<PrintToPrinterResult> PrintToPrinter(Stream printerDataStream, string documentName, string substratePart, int totalLabelCount, bool waitForResponse = false) => throw new NotSupportedException();
    }
}
