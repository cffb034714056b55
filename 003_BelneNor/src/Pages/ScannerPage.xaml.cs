/*
 * Shows a camera view that reads a code for one entity and hands the decoded text back to whoever
 * opened the page. A result arrives either through the view's detection event or through
 * ScanResultCommand. Both paths share the _scanInProgress flag so that only the first usable
 * result is taken, reject formats in the unsupported mask with a retry prompt, and adjust the
 * text. They then pop the page and send a ResultScannedMessage. CloseCommand pops the page and
 * sends that message with null. OnSizeAllocated rebuilds dark mask boxes around a square
 * viewfinder whenever the orientation flips.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Messages;
using Microsoft.Maui.Layouts;
using CymeNia.Logging;
using CymeNia.UDF;
using ZXing.Net.Maui;
using CommunityToolkit.Mvvm.Messaging;
using static BelneNor.Common;

namespace BelneNor.Pages;

public partial class ScannerPage : BaseContentPage
{
    public const string ResultsScannedMessage = "Results Scanned";
    /// <summary>
    /// Set when a result starts being handled. It is cleared only when the format is rejected, so
    /// after an accepted result the page ignores further detections.
    /// </summary>
    private bool _scanInProgress;
    /// <summary>
    /// Flag set of formats the page refuses for barcode entities. A result is rejected when every
    /// bit of its format lies inside this mask.
    /// </summary>
    private const BarcodeFormat _unsupportedBarcodeTypes = BarcodeFormat.MaxiCode | BarcodeFormat.Rss14 |
                                                           BarcodeFormat.RssExpanded | BarcodeFormat.Msi |
                                                           BarcodeFormat.PlesseyCode | BarcodeFormat.Imb;

    /// <summary>
    /// Built lazily once. Exceptions from ScanResult are logged rather than rethrown.
    /// </summary>
    public ICommand ScanResultCommand => _scanResultCommand ??=
        new AsyncCommand<BarcodeResult>(ScanResult,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when getting scan result.",
                nameof(ScanResultCommand)));

    private ICommand _scanResultCommand;

    /// <summary>
    /// Cancels scanning. The page is popped first, then a message with null text tells listeners
    /// that no value was read.
    /// </summary>
    public ICommand CloseCommand => _closeCommand ??=
        new AsyncCommand(async () =>
            {
                await CustomNavigation.PopAsync();
                WeakReferenceMessenger.Default.Send(new ResultScannedMessage(null));
            },
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when closing scan page.",
                nameof(CloseCommand)));

    private ICommand _closeCommand;

    /// <summary>
    /// Raises PropertyChanged so bindings pick up a new options object. The constructor configures
    /// the view directly, not through this property.
    /// </summary>
    public BarcodeReaderOptions MobileBarcodeScanningOptions
    {
        get => _mobileBarcodeScanningOptions;
        set
        {
            _mobileBarcodeScanningOptions = value;
            OnPropertyChanged();
        }
    }

    private BarcodeReaderOptions _mobileBarcodeScanningOptions;

    public string TextLabel
    {
        get
        {
            // A non-empty prompt from the entity's template wins. The as cast yields null for
            // entities that are not EntityWithDynamicProperties.
            string label = TemplateObjectHelper.GetTemplatePrompt(Entity as EntityWithDynamicProperties);
            if (!string.IsNullOrEmpty(label))
            {
                return label;
            }

            // Without a prompt, the label falls back by entity type, and any other entity gets an
            // empty label.
            return Entity switch
            {
                RichTextEntity => "ScannerPage_TextValue".Localize(),
                BarcodeEntity => "ScannerPage_BarcodeValue".Localize(),
                _ => string.Empty
            };
        }
    }

    public EntityBase Entity { get; protected set; }

    public string InstructionText
    {
        get => _instructionText;
        set
        {
            // Skips the notification when the text is unchanged, for example when the
            // unsupported-barcode prompt is set a second time.
            if (_instructionText.Equals(value))
            {
                return;
            }

            _instructionText = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Both start at 1 so the first real size allocation is recognised as needing the mask layout
    /// (see layoutRequired).
    /// </summary>
    private double _width = 1;
    private double _height = 1;
    private string _instructionText = "ScannerPage_HoldDeviceSteady".Localize();

    /// <summary>
    /// Entity is set before InitializeComponent, and the page binds to itself so bindings such as
    /// TextLabel resolve against it. ZXing's TryHarder makes each decode attempt more thorough.
    /// </summary>
    public ScannerPage(EntityBase entityToOperateOn)
    {
        Entity = entityToOperateOn;
        InitializeComponent();
        BindingContext = this;
        NavigationPage.SetHasNavigationBar(this, false);
        TransparentScannerView.Options = new BarcodeReaderOptions
        {
            AutoRotate = true,
            TryHarder = true
        };
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Detection runs only while the page is visible. OnDisappearing turns it off before the
        // base call.
        TransparentScannerView.IsDetecting = true;
    }

    protected override void OnDisappearing()
    {
        TransparentScannerView.IsDetecting = false;
        base.OnDisappearing();
    }

    /// <summary>
    /// Handles frames from the camera view. The flag is set before the switch to the main thread,
    /// so frames arriving while that work is queued are dropped by the first check. An empty result
    /// set leaves the flag untouched.
    /// </summary>
    private async void OnBarcodeDetected(object sender, BarcodeDetectionEventArgs e)
    {
        if (_scanInProgress)
        {
            return;
        }

        if (e.Results.Length == 0)
        {
            return;
        }

        _scanInProgress = true;
        // Runs on the main thread because it changes a bound property, stops the view and
        // navigates.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            string resultText = e.Results.First().Value;

            if (Entity is BarcodeEntity)
            {
                // A MaxiCode result gives mask & format == format, so the prompt changes and the
                // flag is cleared to let a later frame try again. A format outside the mask gives
                // a smaller value and passes.
                if ((((int)_unsupportedBarcodeTypes) & ((int)e.Results[0].Format)) == ((int)e.Results[0].Format))
                {
                    InstructionText = "ScannerPage_UnsupportedBarcode".Localize();
                    _scanInProgress = false;
                    return;
                }

                // For UPC and EAN results, the last digit is replaced by any extension value.
                resultText = RemoveCheckDigit(e.Results[0]);
                // Type 1003 keeps its line breaks (the font-type barcodes that also kept them are no
                // barcode types here). All other types get them flattened to spaces.
                if (((BarcodeEntity)Entity).BarcodeType != BarcodeType.Aztec)
                {
                    resultText = ReplaceCarriageReturnsWithSpace(resultText);
                }
            }

            // Bound entities get DataSchemeId reset to Guid.Empty before the text is handed back.
            if (Entity is IDataBoundEntity iEntity)
            {
                iEntity.DataSchemeId = Guid.Empty;
            }

            // Detection stops before the pop. The message is sent only after the page has been
            // popped.
            TransparentScannerView.IsDetecting = false;
            await CustomNavigation.PopAsync();
            WeakReferenceMessenger.Default.Send(new ResultScannedMessage(resultText));
        });
    }

    /// <summary>
    /// Applies the same processing as OnBarcodeDetected to a result passed in through
    /// ScanResultCommand, guarded by the same flag.
    /// </summary>
    private async Task ScanResult(BarcodeResult result)
    {
        if (_scanInProgress)
        {
            return;
        }

        _scanInProgress = true;
        // The raw value is returned unchanged unless the entity is a BarcodeEntity.
        string resultText = result.Value;

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            if (Entity is BarcodeEntity)
            {
                if ((((int)_unsupportedBarcodeTypes) & ((int)result.Format)) == ((int)result.Format))
                {
                    InstructionText = "ScannerPage_UnsupportedBarcode".Localize();
                    _scanInProgress = false;
                    return;
                }

                resultText = RemoveCheckDigit(result);
                if (((BarcodeEntity)Entity).BarcodeType != BarcodeType.Aztec)
                {
                    resultText = ReplaceCarriageReturnsWithSpace(resultText);
                }
            }

            if (Entity is IDataBoundEntity iEntity)
            {
                iEntity.DataSchemeId = Guid.Empty;
            }

            await CustomNavigation.PopAsync();
            WeakReferenceMessenger.Default.Send(new ResultScannedMessage(resultText));
        });
    }

    /// <summary>
    /// Only \n is replaced, so a \r from a \r\n pair stays in the text.
    /// </summary>
    private string ReplaceCarriageReturnsWithSpace(string resultText)
    {
        return resultText.Replace("\n", " ");
    }

    private string RemoveCheckDigit(BarcodeResult result)
    {
        // Only UPC-A, UPC-E, EAN-8 and EAN-13 are changed. Every other format returns Value as is.
        if (result.Format.Equals(BarcodeFormat.UpcA) ||
            result.Format.Equals(BarcodeFormat.UpcE) ||
            result.Format.Equals(BarcodeFormat.Ean8) ||
            result.Format.Equals(BarcodeFormat.Ean13))
        {
            object checkdigit = null;
            if (result.Metadata.ContainsKey(ZXing.Net.Maui.MetadataType.UpcEanExtension))
            {
                result.Metadata.TryGetValue(ZXing.Net.Maui.MetadataType.UpcEanExtension, out checkdigit);
            }

            // An EAN-8 value of 96385074 becomes 9638507. With an extension of 12 in the metadata,
            // it becomes 963850712. A null check digit adds nothing to the string.
            return result.Value.Remove(result.Value.Length - 1) + (checkdigit != null ? checkdigit.ToString() : null);
        }

        return result.Value;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Repeated allocations of the same size do nothing.
        if (_width == width && _height == height)
        {
            return;
        }

        // A relayout is needed only when the height-to-width ratio crosses 1 between the stored
        // and new size, or on the first allocation. Going from 400x800 (ratio 2) to 800x400 (ratio
        // 0.5) gives true. Going from 400x800 to 400x700 stays portrait and gives false.
        bool layoutRequired =
            (height > 0 && width > 0 &&
             ((height / width > 1 && _height / _width < 1) || (height / width < 1 && _height / _width > 1))) ||
            (_height == 1 && _width == 1);

        // Stored before the early return, so the next call compares against this size even when no
        // relayout happened.
        _width = width;
        _height = height;

        if (!layoutRequired)
        {
            return;
        }

        // This is the newly allocated height less the header's row above the scanner layout.
        // Every mask below is sized from it.
        double currentHeightOfScannerView = height - BlueHeader.HeightRequest;

        // Landscape: the square's side is the view height less two 48-unit bands. Width 800,
        // height 400 and a header of 50 give a view height of 350, a square of 254 and side masks
        // 273 wide, the right one starting at x 527. A square size matches neither branch and
        // keeps the old layout.
        if (width > height)
        {
            // Clearing drops the previous masks. The camera view is added back first so the masks
            // and label added after it are drawn on top.
            ScannerViewAbsLayout.Children.Clear();
            ScannerViewAbsLayout.Children.Add(TransparentScannerView);

            double sizeOfScannerView = currentHeightOfScannerView - (2 * 48);

            BoxView topBoxView = new()
            {
                Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"]
            };
            // Proportional x, y and width with an absolute height of 48 give a full-width band at
            // the top.
            AbsoluteLayout.SetLayoutBounds(topBoxView, new Rect(0, 0, 1, 48));
            AbsoluteLayout.SetLayoutFlags(topBoxView,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
            ScannerViewAbsLayout.Children.Add(topBoxView);

            BoxView bottomBoxView = new()
            {
                Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"]
            };
            // Only x and width are proportional, so y is the absolute offset 48 above the bottom
            // of the scanner area.
            AbsoluteLayout.SetLayoutBounds(bottomBoxView,
                new Rect(0, currentHeightOfScannerView - 48, 1, 48));
            AbsoluteLayout.SetLayoutFlags(bottomBoxView, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);
            ScannerViewAbsLayout.Children.Add(bottomBoxView);

            BoxView topSide = new()
            {
                Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"]
            };
            // The left mask fills the gap between the bands, from the left edge to the square.
            AbsoluteLayout.SetLayoutBounds(topSide,
                new Rect(0, 48, (width - sizeOfScannerView) / 2, sizeOfScannerView));
            AbsoluteLayout.SetLayoutFlags(topSide, AbsoluteLayoutFlags.XProportional);
            ScannerViewAbsLayout.Children.Add(topSide);

            BoxView bottomSide = new()
            {
                Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"]
            };
            // The right mask starts where the square ends, with all values absolute.
            AbsoluteLayout.SetLayoutBounds(bottomSide,
                new Rect(((width - sizeOfScannerView) / 2) + sizeOfScannerView, 48, (width - sizeOfScannerView) / 2,
                    sizeOfScannerView));
            AbsoluteLayout.SetLayoutFlags(bottomSide, AbsoluteLayoutFlags.None);
            ScannerViewAbsLayout.Children.Add(bottomSide);

            // The label is centred at full width with automatic height, its y read from the bottom
            // band's current Y. It is added last so it sits above the masks.
            AbsoluteLayout.SetLayoutBounds(ScannerLabel,
                new Rect(0.5, bottomBoxView.Y, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(ScannerLabel, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);
            ScannerViewAbsLayout.Children.Add(ScannerLabel);
        }
        else if (width < height)
        {
            ScannerViewAbsLayout.Children.Clear();
            ScannerViewAbsLayout.Children.Add(TransparentScannerView);

            // Portrait: the square's side is the width less two 48-unit side bands. Width 400,
            // height 800 and a header of 50 give a view height of 750, a square of 304 and top and
            // bottom masks 223 high, the bottom one starting at y 527.
            double sizeOfScannerView = width - 96;

            BoxView leftBoxView = new()
            {
                Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"]
            };
            // A full-height band 48 wide on the left. The right band below uses an absolute x of
            // width minus 48.
            AbsoluteLayout.SetLayoutBounds(leftBoxView, new Rect(0, 0, 48, 1));
            AbsoluteLayout.SetLayoutFlags(leftBoxView,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
            ScannerViewAbsLayout.Children.Add(leftBoxView);

            BoxView rightBoxView = new()
            {
                Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"]
            };
            AbsoluteLayout.SetLayoutBounds(rightBoxView, new Rect(width - 48, 0, 48, 1));
            AbsoluteLayout.SetLayoutFlags(rightBoxView,
                AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
            ScannerViewAbsLayout.Children.Add(rightBoxView);

            BoxView topSide = new()
            {
                Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"]
            };
            // The top and bottom masks sit between the side bands, each taking half of the height
            // left over around the square.
            AbsoluteLayout.SetLayoutBounds(topSide,
                new Rect(48, 0, sizeOfScannerView, (currentHeightOfScannerView - sizeOfScannerView) / 2));
            AbsoluteLayout.SetLayoutFlags(topSide, AbsoluteLayoutFlags.YProportional);
            ScannerViewAbsLayout.Children.Add(topSide);

            BoxView bottomSide = new()
            {
                Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"]
            };
            AbsoluteLayout.SetLayoutBounds(bottomSide, new Rect(48,
                ((currentHeightOfScannerView - sizeOfScannerView) / 2) + sizeOfScannerView, sizeOfScannerView,
                (currentHeightOfScannerView - sizeOfScannerView) / 2));
            AbsoluteLayout.SetLayoutFlags(bottomSide, AbsoluteLayoutFlags.None);
            ScannerViewAbsLayout.Children.Add(bottomSide);

            AbsoluteLayout.SetLayoutBounds(ScannerLabel,
                new Rect(0.5, bottomSide.Y, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(ScannerLabel, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);
            ScannerViewAbsLayout.Children.Add(ScannerLabel);
        }
    }
}
