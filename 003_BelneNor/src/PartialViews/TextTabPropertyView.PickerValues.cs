/*
 * Defines fixed option lists, held in static read-only fields so every view instance shares them,
 * for the text tab's value choices. Each list is in ascending order.
 */
using AsyncAwaitBestPractices.MVVM;
using BelneNor.ViewModels;
using CymeNia.Logging;

namespace BelneNor.PartialViews;

// ReSharper disable once RedundantExtendsListEntry
public partial class TextTabPropertyView : ContentView, IRefreshableView
{
    private static readonly List<int> _textBoxPickerList = new() { 1, 2, 3 };

    /// <summary>
    /// Font sizes are stored as strings, rising from 4 to 150 with widening gaps: step 1 up to 12,
    /// then 2 up to 28, and larger after that.
    /// </summary>
    private static readonly List<string> _fontSizeStrings = new()
    {
        "4", "5", "6", "7", "8", "9", "10", "11", "12", "14",
        "16", "18", "20", "22", "24", "26", "28", "32", "36", "40", "48", "60", "72",
        "84", "96", "100", "110", "120", "130", "140", "150"
    };

    /// <summary>
    /// Runs from -10 to 10 in steps of 1, so negative spacing is possible here, unlike the
    /// line-mode list, which starts at 0.
    /// </summary>
    private static readonly List<double> _lineSpacingValuesGraphicMode = new()
    {
        -10, -9, -8, -7, -6, -5, -4, -3, -2, -1, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10
    };

    private static readonly List<double> _lineSpacingValuesLineMode = new()
    {
        0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10
    };

    /// <summary>
    /// Percentages from 50 to 200 in steps of 25, including 100.
    /// </summary>
    private static readonly List<double> _expandCondenseValues = new()
    {
        50, 75, 100, 125, 150, 175, 200
    };
}
