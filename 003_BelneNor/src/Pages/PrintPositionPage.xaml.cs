/*
 * Shows a sample label in print-preview mode and lets the user shift the print offset along X and
 * Y. The constructor builds a preview design from a named part in the parts database and displays
 * it. Size changes then redraw the design and start a timer that finishes the preview once the
 * control has a width. The step commands, the string setters and the popup callbacks all write
 * through XPosition and YPosition. These setters store the offset in inches on RenderOverride,
 * redraw the preview, send property notifications and raise PrintPositionChangedEvent.
 */
using Common = BelneNor.Common;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.ExtensionMethods;
using BelneNor.Messages;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using Microsoft.Maui.Dispatching;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.Renderers;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using CymeNia.UDF;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Color = Microsoft.Maui.Graphics.Color;
using PointF = System.Drawing.PointF;
using Region = CymeNia.UDF.Region;

namespace BelneNor.Pages;

public partial class PrintPositionPage
{
    /// <summary>
    /// Built once in the constructor and reused on every redisplay, so changes made to it persist
    /// for the page's lifetime.
    /// </summary>
    private readonly Design _dummyDesign;
    /// <summary>
    /// Found by exact name, ignoring case; First throws if the parts database has no such entry,
    /// which would stop the page from being constructed.
    /// </summary>
    private readonly CymeNia.LabelPartsDB.LabelPartInfo _dummyPart;

    /// <summary>
    /// Recomputed on every size allocation before it is read, so its initial value has no effect.
    /// </summary>
    private bool _needToFinishDisplay = true;
    /// <summary>
    /// -1 sentinels make the first real allocation count as a change in both dimensions.
    /// </summary>
    private double _previousWidth = -1;
    private double _previousHeight = -1;
    /// <summary>
    /// Raised after every offset change that takes effect; setting an equal value does not raise
    /// it.
    /// </summary>
    public event EventHandler? PrintPositionChangedEvent;
    private ICommand? _xUpCommand;
    public ICommand XUpCommand =>
        _xUpCommand ??= new Command(() =>
        {
            // The offset is held in inches, so one step is 0.01 inch in inch mode, or 1 mm
            // converted to inches (about 0.0394) in metric mode.
            XPosition += AppSettings.IsUnitOfMeasureInInches ? 0.01 : 1d.MMToInches();
        });
    private ICommand? _xDownCommand;
    public ICommand XDownCommand =>
        _xDownCommand ??= new Command(() =>
        {
            XPosition -= AppSettings.IsUnitOfMeasureInInches ? 0.01 : 1d.MMToInches();
        });
    private ICommand? _yUpCommand;
    public ICommand YUpCommand =>
        _yUpCommand ??= new Command(() =>
        {
            YPosition += AppSettings.IsUnitOfMeasureInInches ? 0.01 : 1d.MMToInches();
        });
    private ICommand? _yDownCommand;
    public ICommand YDownCommand =>
        _yDownCommand ??= new Command(() =>
        {
            YPosition -= AppSettings.IsUnitOfMeasureInInches ? 0.01 : 1d.MMToInches();
        });
    private ICommand? _xTappedCommand;
    /// <summary>
    /// Errors thrown while the popup is opened are logged instead of being propagated; the null
    /// argument leaves the command always executable.
    /// </summary>
    public ICommand XTappedCommand => _xTappedCommand ??=
        new AsyncCommand(XTapped, null, ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error tapping to change X offset");
        });
    private ICommand? _yTappedCommand;
    public ICommand YTappedCommand => _yTappedCommand ??=
        new AsyncCommand(YTapped, null, ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error tapping to change Y offset");
        });

    public double XPosition
    {
        get => RenderOverride.PreviewPrintOffsetX;
        set
        {
            // Exact double comparison; an unchanged value skips the redraw, the notifications and
            // the event.
            if (RenderOverride.PreviewPrintOffsetX == value)
                return;

            // The offset must be stored before the redraw so that the preview picks up the new
            // value.
            RenderOverride.PreviewPrintOffsetX = value;
            EditorControlInstance.EditorSurfaceInstance.ShowLabelsInPrintPreview();
            OnPropertyChanged(nameof(XPosition));
            // The display string depends on the numeric value, so both bindings are refreshed.
            OnPropertyChanged(nameof(XPositionString));
            PrintPositionChangedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
    public double YPosition
    {
        get => RenderOverride.PreviewPrintOffsetY;
        set
        {
            if (RenderOverride.PreviewPrintOffsetY == value)
                return;

            RenderOverride.PreviewPrintOffsetY = value;
            EditorControlInstance.EditorSurfaceInstance.ShowLabelsInPrintPreview();
            OnPropertyChanged(nameof(YPosition));
            OnPropertyChanged(nameof(YPositionString));
            PrintPositionChangedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
    /// <summary>
    /// Inches are shown to three decimals and millimetres as whole numbers; for example, an offset
    /// of 0.1 inch reads as 2.54 mm, which rounds to 3 mm.
    /// </summary>
    public string XPositionString
    {
        get
        {
            if (AppSettings.IsUnitOfMeasureInInches)
            {
                var roundedOffset = Math.Round(XPosition, 3);
                return $"{roundedOffset} {"Shared_Inch_Symbol".Localize()}";
            }

            var roundedOffsetInMM = Math.Round(XPosition.InchesToMM(), 0);
            return $"{roundedOffsetInMM} {"Shared_Millimeter_Symbol".Localize()}";
        }
        set
        {
            // Text that does not parse as a number in the current culture leaves the offset
            // unchanged; a parsed number is taken in the current unit.
            if (!double.TryParse(value, out var input)) return;
            XPosition = AppSettings.IsUnitOfMeasureInInches ? input : input.MMToInches();
        }
    }
    public string YPositionString
    {
        get
        {
            if (AppSettings.IsUnitOfMeasureInInches)
            {
                var roundedOffset = Math.Round(YPosition, 3);
                return $"{roundedOffset} {"Shared_Inch_Symbol".Localize()}";
            }

            var roundedOffsetInMM = Math.Round(YPosition.InchesToMM(), 0);
            return $"{roundedOffsetInMM} {"Shared_Millimeter_Symbol".Localize()}";
        }
        set
        {
            if (!double.TryParse(value, out var input)) return;
            YPosition = AppSettings.IsUnitOfMeasureInInches ? input : input.MMToInches();
        }
    }

    public PrintPositionPage()
    {
        InitializeComponent();
        // The page is its own binding source, so the XAML binds directly to these commands and
        // properties.
        BindingContext = this;

        EditorControlInstance.ZoomAllMargin = 0;

        // Preview mode is set before the first Display call, so the design is drawn as a print
        // preview from the start.
        EditorControlInstance.EditorSurfaceInstance.IsPrintPreview = true;

        _dummyPart = Common.GetPartsDb().Parts.First(p => p.Name.Equals("PTL-19", StringComparison.OrdinalIgnoreCase));
        _dummyPart.DefaultYNumber = "4136766";
        // CreatePreviewDesign reads the part's size, so it must run after _dummyPart is assigned.
        _dummyDesign = CreatePreviewDesign();

        // Hide border from template variables in regions
        foreach (var region in _dummyDesign.Regions)
        {
            EditorControlInstance.EditorSurfaceInstance.ToggleBorderForEditableTemplateObjects(region, false);
        }
        EditorControlInstance.EditorSurfaceInstance.Display(_dummyDesign, _dummyPart);
    }
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // A redisplay needs both dimensions to change. For example, 400x800 to 800x400 redraws,
        // but 400x800 to 400x600 does not.
        _needToFinishDisplay = width > -1 && height > -1 && _previousWidth != width && _previousHeight != height;
        _previousWidth = width;
        _previousHeight = height;

        if (!_needToFinishDisplay) return;

        _needToFinishDisplay = false;
        EditorControlInstance.DisplayLabel(_dummyDesign, _dummyPart);
        EditorControlInstance?.EditorSurfaceInstance?.Draw(true);
        // Runs every 70 ms until FinishDisplay returns false.
        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(70), FinishDisplay);
    }

    private bool FinishDisplay()
    {
        // Returning true keeps the timer running while the control has no width yet.
        if (EditorControlInstance.Width <= 0)
            return true;
        EditorControlInstance.EditorSurfaceInstance.ShowLabelsInPrintPreview();
        return false;
    }

    private async Task XTapped()
    {
        // The entry starts with the current offset in the current unit and calls XTappedDone with
        // the text the user enters.
        var vm = new EntryInputViewModel("PrintOptions_Xoffset".Localize(), XPosition.InchesToUnitOfMeasurementString(3, 0), XTappedDone, Keyboard.Numeric);
        Thickness? padding = null;
        // In landscape the popup gets extra top and side padding; in portrait the default is used.
        if (Width > Height)
        {
            padding = new Thickness(25, 30, 25, 0);
        }
        await Common.CustomNavigation.OpenPopup(new EntryInputPopup(vm), padding);
        // Focus is set after the popup has opened, on the main thread, so the numeric keyboard can
        // appear.
        await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
    }

    private async Task YTapped()
    {
        var vm = new EntryInputViewModel("PrintOptions_Yoffset".Localize(), YPosition.InchesToUnitOfMeasurementString(3, 0), YTappedDone, Keyboard.Numeric);
        Thickness? padding = null;
        if (Width > Height)
        {
            padding = new Thickness(25, 30, 25, 0);
        }
        await Common.CustomNavigation.OpenPopup(new EntryInputPopup(vm), padding);
        await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
    }

    private void XTappedDone(string newValue)
    {
        // Blank input cancels without changing the offset.
        if (string.IsNullOrWhiteSpace(newValue))
        {
            return;
        }

        // Replacing '.' with the culture's currency decimal separator lets a dot parse in comma
        // cultures; for example, "1.5" becomes "1,5" where ',' is the separator.
        var decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
        newValue = newValue.Replace(".", decimalSeparator);
        // NumberStyles.Float allows a sign, a decimal point and an exponent but no group
        // separators, so "1,000" fails in a dot culture and the offset is kept.
        if (!double.TryParse(newValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture.NumberFormat, out var offset))
        {
            return;
        }
        // The parsed number is in the current unit and is converted to inches for storage.
        XPosition = AppSettings.IsUnitOfMeasureInInches ? offset : offset.MMToInches();
    }
    private void YTappedDone(string newValue)
    {
        // Same rules as XTappedDone, applied to the Y offset.
        if (string.IsNullOrWhiteSpace(newValue))
        {
            return;
        }

        var decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
        newValue = newValue.Replace(".", decimalSeparator);
        if (!double.TryParse(newValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture.NumberFormat, out var offset))
        {
            return;
        }

        YPosition = AppSettings.IsUnitOfMeasureInInches ? offset : offset.MMToInches();
    }
    /// <summary>
    /// Builds a one-region design the size of the part: corner marks plus a centred "ABC" text,
    /// both non-selectable and in one blue.
    /// </summary>
    private Design CreatePreviewDesign()
    {
        var design = new Design();
        var region = new Region { OwnerDesign = design, GenerateEmptyLabelContents = false };
        design.Regions.Add(region);
        // The part's integer dimensions are divided by 10000 to give the label rectangle size.
        var width = _dummyPart.Width / 10000.0;
        var height = _dummyPart.Height / 10000.0;

        var labelY = 0.0d;
        var labelX = 0.0d;

        //using top left as the central anchor point
        var rect = new RectangleF((float)labelX, (float)labelY, (float)width, (float)height);
        var font = new UdfFont()
        {
            Size = 14,
            Color = Color.FromRgb(0, 0, 0).ToCymeNiaColor(),
            FontFamily = AppSettings.SavedFontName
        };

        var label = MakeCoreEntities.CreateWrapRichText(region, rect, font, "ABC");
        label.ForeColor = Color.FromArgb("#FF1565C0").ToCymeNiaColor();
        // Centring is set both on the text value and on its first paragraph.
        label.Value.TextAlignment = PE.UDF.Enumerations.TextAlignment.Center;

        label.Value.Paragraphs[0].TextAlignment = PE.UDF.Enumerations.TextAlignment.Center;
        label.CanSelect = false;

        var cornerLines = CreateCornerLines(width, height, region);
        cornerLines.ForeColor = Color.FromArgb("#FF1565C0").ToCymeNiaColor();

        region.AddLabelEntity(cornerLines, 0);
        region.AddLabelEntity(label, 0);

        return design;
    }

    /// <summary>
    /// Draws four open L-shaped marks inset 50/2400 from each corner, with arms 200/2400 long. For
    /// a width of 1.0, the top-right mark runs from x ≈ 0.8958 to 0.9792 at y ≈ 0.0208, then down
    /// to y ≈ 0.1042.
    /// </summary>
    private PolyPolyLineEntity CreateCornerLines(double width, double height, Region region)
    {
        var lines = new List<PolyLine>();

        var insetForX = 50 / 2400.0;
        var insetForY = 50 / 2400.0;
        var lengthOfLine = 200 / 2400.0;

        // Top left corner
        var points = new List<PointF>
        {
            new((float)insetForX, (float)(insetForY + lengthOfLine)), // bottom left
            new((float)insetForX, (float)insetForY), // top left
            new((float)(insetForX + lengthOfLine), (float)insetForY) // top right
        };

        var line = MakeCoreEntities.CreatePolyLine(points);
        // An open three-point line forms the L; a closed one would join its ends into a triangle.
        line.Closed = false;
        lines.Add(line);

        // Top right corner
        points = new List<PointF>
        {
            new((float)(width - insetForX - lengthOfLine), (float)insetForY), // top left
            new((float)(width - insetForX), (float)insetForY), // top right
            new((float)(width - insetForX), (float)(insetForY + lengthOfLine)) // bottom right
        };

        line = MakeCoreEntities.CreatePolyLine(points);
        line.Closed = false;
        lines.Add(line);

        // Bottom right corner
        points = new List<PointF>
        {
            new((float)(width - insetForX), (float)(height - insetForY - lengthOfLine)), // top right
            new((float)(width - insetForX), (float)(height - insetForY)), // bottom right
            new((float)(width - insetForX - lengthOfLine), (float)(height - insetForY)) // bottom left
        };

        line = MakeCoreEntities.CreatePolyLine(points);
        line.Closed = false;
        lines.Add(line);

        // Bottom left corner
        points = new List<PointF>
        {
            new((float)insetForX, (float)(height - insetForY - lengthOfLine)), // top left
            new((float)insetForX, (float)(height - insetForY)), // bottom left
            new((float)(insetForX + lengthOfLine), (float)(height - insetForY)) // bottom right
        };

        line = MakeCoreEntities.CreatePolyLine(points);
        line.Closed = false;
        lines.Add(line);

        // The four marks are merged into one entity so that one ForeColor and one CanSelect
        // setting apply to all of them.
        var cornerLine = MakeCoreEntities.CreatePolyPoly(region, lines);
        cornerLine.CanSelect = false;

        return cornerLine;
    }
}
