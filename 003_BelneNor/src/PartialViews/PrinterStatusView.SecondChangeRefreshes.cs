/*
 * Turns printer status events and cut/feed option events into property-change notifications, so
 * bindings on this view re-read their display flags and texts.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using BelneNor.Models;
using BelneNor.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BelneNor.PartialViews;

public partial class PrinterStatusView : ContentView
{
    /// <summary>
    /// The sender and status arguments go unused; each notification makes bindings re-read the
    /// named property's current value.
    /// </summary>
    private void OnPrintOptionsChanged(object s, PrinterStatusDetailsModel.PrinterStatus e)
    {
        OnPropertyChanged(nameof(IsConnectedToPrinter));
        OnPropertyChanged(nameof(DisplayPrintOptions));
        OnPropertyChanged(nameof(DisplayPrintOptionsSeparator));
        OnPropertyChanged(nameof(DisplayLabelRanges));
        OnPropertyChanged(nameof(DisplayCutOptions));
        OnPropertyChanged(nameof(DisplayCopiesOption));
        OnPropertyChanged(nameof(DisplayAdvancedOptions));
        OnPropertyChanged(nameof(DisplayPrintPreviewOption));
        OnPropertyChanged(nameof(CanPrint));
        OnPropertyChanged(nameof(DispalyAutoPrint));
    }

    /// <summary>
    /// Only the cut option text is re-announced here; the display flags are refreshed by the status
    /// handler above.
    /// </summary>
    private void OnCutFeedOptionsChanges(object sender, EventArgs args)
    {
        OnPropertyChanged(nameof(CutOptionText));
    }
}
