/*
 * Shows a list of barcode types, optionally headed by a text-box entry, and adds a new barcode or
 * text shape to the editor's selected label when an entry is tapped. The constructor picks the
 * full or reduced list from Common.IsELMLite, inserts the text entry if asked, and preselects the
 * entry whose display name matches AppSettings.DefaultScanListItem. A tap, guarded by a flag and
 * EditorPage's shared lock, writes the chosen name back to that setting and then either runs the
 * text callback or creates a barcode. Barcode creation reuses saved dimension settings when the
 * type is unchanged and grows density or shrinks scale in 0.001 steps so the barcode fits the
 * default bounds. It can mirror the shape for cable flags and reports the new shape through the
 * added-shape callback.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Nager.Country;
using PE.BarcodeLibrary;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelProperties.PropertyHolders;
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using CymeNia.UDF;
using BelneNor.ExtensionMethods;
using System;
using Microsoft.Maui.Controls;
using BelneNor.ViewModels;
using BelneNor.Helpers;
using System.Drawing;
using System.Threading.Tasks;
using BelneNor.Models.AppDefaults;
using BelneNor.Pages;
using PE.LabelEditor.Mobile.ExtensionMethods;
using SizeF = System.Drawing.SizeF;
using System.Diagnostics;
using System.Linq;

namespace BelneNor.PartialViews;

public partial class NewTextOrBarcodeView : ContentView
{
    /// <summary>
    /// Content given to every new barcode and used when measuring it, so the measured size matches
    /// what is actually drawn.
    /// </summary>
    private const string _defaultBarcodeValue = "123";
    /// <summary>
    /// Used instead of "123" only when the barcode type's integer value is 1004.
    /// </summary>
    private const string _defaultCodabarBarcodeValue = "A123A";

    /// <summary>
    /// Each call picks one of two per-instance collections, so the text entry inserted by the
    /// constructor lives only in the list that was active at that time.
    /// </summary>
    public ObservableCollection<ImageWithTextListItemViewModel> ItemList
    {
        get
        {
            if (Common.IsELMLite)
                return ELMLiteItemList;
            return ELMItemList;
        }
    }

    public string Title { get; }
    /// <summary>
    /// Built on first access and cached, so later reads return the same Command wrapping the back
    /// action.
    /// </summary>
    public ICommand BackToNewCommand => _backToNewCommand ?? (_backToNewCommand = new Command(_backAction));

    /// <summary>
    /// Lists 26 barcode types in the order they are displayed.
    /// </summary>
    public ObservableCollection<ImageWithTextListItemViewModel> ELMItemList { get; } =
        new ObservableCollection<ImageWithTextListItemViewModel>
        {
            new BarcodeListItemViewModel(BarcodeType.Aztec),
            new BarcodeListItemViewModel(BarcodeType.Codabar),
            new BarcodeListItemViewModel(BarcodeType.Code39),
            new BarcodeListItemViewModel(BarcodeType.Code39FullASCII),
            new BarcodeListItemViewModel(BarcodeType.Code93),
            new BarcodeListItemViewModel(BarcodeType.Code93FullASCII),
            new BarcodeListItemViewModel(BarcodeType.Code128),
            new BarcodeListItemViewModel(BarcodeType.Code128A),
            new BarcodeListItemViewModel(BarcodeType.Code128B),
            new BarcodeListItemViewModel(BarcodeType.Code128C),
            new BarcodeListItemViewModel(BarcodeType.DataMatrix),
            new BarcodeListItemViewModel(BarcodeType.EAN8),
            new BarcodeListItemViewModel(BarcodeType.EAN8Ext2),
            new BarcodeListItemViewModel(BarcodeType.EAN8Ext5),
            new BarcodeListItemViewModel(BarcodeType.EAN13),
            new BarcodeListItemViewModel(BarcodeType.EAN13Ext2),
            new BarcodeListItemViewModel(BarcodeType.EAN13Ext5),
            new BarcodeListItemViewModel(BarcodeType.GS1128),
            new BarcodeListItemViewModel(BarcodeType.GS1DataMatrix),
            new BarcodeListItemViewModel(BarcodeType.HIBC),
            new BarcodeListItemViewModel(BarcodeType.Interleaved2of5),
            new BarcodeListItemViewModel(BarcodeType.ITF14),
            new BarcodeListItemViewModel(BarcodeType.PDF417),
            new BarcodeListItemViewModel(BarcodeType.MicroPDF417),
            new BarcodeListItemViewModel(BarcodeType.QR),
            new BarcodeListItemViewModel(BarcodeType.GS1Databar)
        };

    /// <summary>
    /// Reduced list of three types, shown when Common.IsELMLite is set.
    /// </summary>
    public ObservableCollection<ImageWithTextListItemViewModel> ELMLiteItemList { get; } = new ()
    {
        new BarcodeListItemViewModel(BarcodeType.QR),
        new BarcodeListItemViewModel(BarcodeType.Code39),
        new BarcodeListItemViewModel(BarcodeType.Code128),
    };
    private readonly Action _backAction;
    private readonly EditorSurface _editorSurface;
    private readonly Func<Task> _hideMenu;
    private readonly Action<ShapeBase> _shapeAddedAction;
    private readonly Func<Task> _addTextFunc;
    private readonly EditorPage _editorPage;
    private ICommand? _backToNewCommand;
    /// <summary>
    /// Set while a tap is being processed. Monitor is re-entrant on the same thread, so a second
    /// tap arriving on the UI thread during an await would pass TryEnter; this flag drops that tap
    /// instead.
    /// </summary>
    private bool _isHandlingTap;

    public NewTextOrBarcodeView(
        Action backAction,
        EditorPage editorPage,
        EditorSurface editorSurface,
        string title,
        Func<Task> hideMenu,
        Action<ShapeBase>? shapeAddedAction,
        bool includeTextOption = false,
        Func<Task>? addTextFunc = null)
    {
        _editorPage = editorPage;
        _backAction = backAction;
        _editorSurface = editorSurface;
        _shapeAddedAction = shapeAddedAction;
        _hideMenu = hideMenu;
        _addTextFunc = addTextFunc;
        Title = title;

        var savedBarcodeType = AppSettings.SavedBarcodeType;
        ProxyLogger.Instance.Debug(GetType(), $"Saved barcode type: {savedBarcodeType}.");

        ImageWithTextListItemViewModel? defaultListItem;

        if(includeTextOption)
        {
            var textListItem = new ImageWithTextListItemViewModel
            {
                Image = ImageSource.FromFile("ic_format_shapes_black_24dp.png"),
                DisplayName = "NewObjectView_TextBox".Localize(),
            };
            // Inserting at index 0 puts the text entry first, ahead of every barcode type.
            ItemList.Insert(0, textListItem);
        }

        var defaultListItemDisplayName = AppSettings.DefaultScanListItem;
        // Matches by display name; SingleOrDefault throws if two entries share the stored name.
        defaultListItem = ItemList.SingleOrDefault(i => i.DisplayName == defaultListItemDisplayName);

        // The null check prevents an entry whose DisplayName is null from being flagged as default
        // when no default has been saved.
        if (defaultListItemDisplayName != null && defaultListItem != null)
        {
            defaultListItem.IsDefault = true;
        }
        
        // ItemListView only exists after InitializeComponent, so the selection below must come
        // after this call.
        InitializeComponent();
        BindingContext = this;

        if (defaultListItem != null)
        {
            ItemListView.SelectedItem = defaultListItem;
        }

        // Scrolls the preselected entry to the top without animation so it is visible when the
        // view opens.
        ItemListView.ScrollTo(ItemListView.SelectedItem, ScrollToPosition.Start, false);
    }

    private async void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
    {
        if (sender is not ListView listView)
            return;
        
        // If another UI operation holds the shared lock, the tap is dropped rather than queued.
        // Short-circuiting means the lock is not taken when the flag is already set.
        if (_isHandlingTap || !System.Threading.Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
            return;

        _isHandlingTap = true;
        try
        {
            var selectedItem = listView.SelectedItem;

            if (selectedItem is BarcodeListItemViewModel selectedBarcodeListItem)
            {
                // The menu is hidden before the shape is created, and the choice is stored so this
                // entry is preselected next time.
                await _hideMenu();
                
                AppSettings.DefaultScanListItem = selectedBarcodeListItem.DisplayName;
                CreateAndAddBarcodeShape(selectedBarcodeListItem.BarcodeType);
                return;
            }

            //the default, so we want to add text!
            AppSettings.DefaultScanListItem = ((ImageWithTextListItemViewModel)listView.SelectedItem).DisplayName;
            // Any entry that is not a barcode is the text entry; its name is stored as the default
            // just like a barcode's.
            await _addTextFunc();
        }
        finally
        {
            _isHandlingTap = false;
            // Runs after every path, including the early return and exceptions, so the shared lock
            // is always released.
            System.Threading.Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
        }
    }

    private void CreateAndAddBarcodeShape(BarcodeType barcodeType)
    {
        var applyBarcodeDims = true;

        // Clears the default marker on barcode entries only; the text entry is skipped by OfType.
        foreach (var barcodeListItemViewModel in ItemList.OfType<BarcodeListItemViewModel>())
        {
            barcodeListItemViewModel.IsDefault = false;
        }
        
        // Records the chosen type in the editor's default properties before the shape is created.
        _editorSurface.GetDefaultProperties().BarcodeProperties.BarcodeType = barcodeType;
            
        // Dim. don't apply saved barcode dimensions settings if 1D or 2D GS1 barcode are used
        if (barcodeType is BarcodeType.GS1Databar or BarcodeType.GS1128)
        {
            applyBarcodeDims = false;
        }
        else
        {
            // Saved dimensions belong to the previously used type. Picking a different type clears
            // them (a ratio of 0 means unset, matching the > 0 test below), records the new type
            // and skips applying. For example, after Code39 then QR, QR starts clean, and the next
            // QR reuses whatever was saved since.
            if (barcodeType != AppSettings.SavedBarcodeType)
            {
                AppSettings.SavedBarcodeDensity = null;
                AppSettings.SavedBarcodeHRTextLocation = null;
                AppSettings.SavedBarcodeRatio = 0;
                AppSettings.SavedBarcodeHeight = null;
                    
                AppSettings.SavedBarcodeType = barcodeType;
                applyBarcodeDims = false;
            }
        }

        ShapeBase newShape;

        using (_editorSurface.DeclareChangeBlock())
        {
            // Same content choice as in the up-sizing helper, so creation and measurement agree.
            var defaultValue = (int)barcodeType == 1004 ? _defaultCodabarBarcodeValue : _defaultBarcodeValue;

            // Default bounds in dots, used both as the fit target and as the location for the
            // final bounds.
            var sizeInDots = _editorPage.GetDefaultBoundsForNewShape().InchesToDots();
        
            newShape = _editorSurface.CreateNewShapeAndAddToSelectedLabel("9CA4BBBE-7CF5-441B-984D-BF378F122262", sizeInDots.DotsToInches(), defaultValue); 
            
            if (applyBarcodeDims)
            {
                // The shape is selected first because the saved values are written through the
                // selection properties and then committed by ApplyChanges.
                _editorSurface.CurrentSelectedLabel.SelectShape(newShape);
                var barcodeHolder = _editorSurface.SelectionPropertiesInstance.BarcodeProperties;

                if (AppSettings.SavedBarcodeDensity.HasValue)
                {
                    barcodeHolder.Density = AppSettings.SavedBarcodeDensity.Value;
                }

                if (AppSettings.SavedBarcodeHRTextLocation.HasValue &&
                    BarcodeTypeInfo.GetInfo(barcodeType).HRLocationProperty.IsVisible)
                {
                    barcodeHolder.HumanReadableLocation = AppSettings.SavedBarcodeHRTextLocation.Value;
                }

                if (AppSettings.SavedBarcodeHeight.HasValue)
                {
                    barcodeHolder.Height = AppSettings.SavedBarcodeHeight.Value;
                }

                if (AppSettings.SavedBarcodeRatio > 0)
                {
                    barcodeHolder.Ratio = AppSettings.SavedBarcodeRatio;
                }

                _editorSurface.SelectionPropertiesInstance.ApplyChanges();
            }

            // Later density and bound changes also go through the selection properties, so the
            // shape must be selected even when saved dimensions were not applied.
            if (!newShape.IsSelected)
            {
                _editorSurface.CurrentSelectedLabel.SelectShape(newShape);
            }

            // Adjust barcode size if required
            var renderer = RendererFactory.GetRenderer("9CA4BBBE-7CF5-441B-984D-BF378F122262") as BarcodeRenderer;
            // Stays null when no resizing branch runs, and the shape then keeps the bounds it was
            // created with.
            var calculatedPixelsSize = default(SizeF?); // In pixels

            // Get current barcode size
            var measuredBarcodeSize = renderer.Measure(newShape.LabelEntity, defaultValue);

            // Save current barcode settings
            var barcode = newShape.LabelEntity.Clone() as BarcodeEntity;
            // The clone is measured and altered by the helpers, while these locals carry the
            // resulting font size and density back to the real shape.
            var currentFontSize = barcode.Font.Size;
            var currentDensity = barcode.Density;

            // Only the shrinking path changes this value; after growing it stays 1.0.
            var scaleFactor = 1.0;

            // Growing needs both sides strictly smaller, and shrinking needs either side strictly
            // larger. A barcode that matches one side exactly and is smaller on the other triggers
            // neither branch.
            if (measuredBarcodeSize.Width < sizeInDots.Width && measuredBarcodeSize.Height < sizeInDots.Height)
            {
                // Barcode size is smaller than selected size. 
                // Try to increase barcode size if possible
                calculatedPixelsSize = SizeBarcodeUpUntilFits(barcode, renderer, sizeInDots, ref currentDensity);
            }
            else if (measuredBarcodeSize.Width > sizeInDots.Width ||
                     measuredBarcodeSize.Height > sizeInDots.Height)
            {
                // It barcode size is bigger than selected size
                calculatedPixelsSize = SizeBarcodeDownUntilFits(barcode, 
                                                                sizeInDots, 
                                                                ref currentDensity, 
                                                                ref currentFontSize, 
                                                                ref scaleFactor);
            }

            if (calculatedPixelsSize != null)
            {
                // 2D codes are resized through density, truncated to three decimals (2.3457
                // becomes 2.345). Other types are scaled by scaleFactor, which is 1.0 after
                // growing, so only their bounds change.
                if (BarcodeTypesInfo.Is2DBarcode(barcodeType))
                {
                    _editorSurface.SelectionPropertiesInstance.BarcodeProperties.Density = Math.Floor(currentDensity * 1000) / 1000;
                }
                else
                {
                    (newShape.LabelEntity as BarcodeEntity).Resize(scaleFactor, scaleFactor);
                }

                (newShape.LabelEntity as BarcodeEntity).Font.Size = currentFontSize;
                
                // Both location and size go from dots to inches to screen dots, because shape
                // bounds are in screen units.
                var barcodeShapeLocationInDots = sizeInDots.Location.DotsToInches().InchesToScreenDots().ToMauiPoint();
                var barcodeShapeSizeInDots = calculatedPixelsSize.Value.DotsToInches().InchesToScreenDots().ToMauiSize();
                newShape.SetShapeBounds(new Rect(barcodeShapeLocationInDots, barcodeShapeSizeInDots));
                _editorSurface.SelectionPropertiesInstance.ApplyChanges();
            }

            // Only a cable-flag settings model with DoDuplicateEnds set adds a linked mirrored
            // copy, rotated 180 degrees when DoRotateEnds is also set.
            if (_editorPage.CurrentSettingsModel is DefaultSettingsCableFlagModel
                {
                    DoDuplicateEnds: true
                } cableFlagSettings)
            {
                var angle = cableFlagSettings.DoRotateEnds ? 180 : 0;
                _editorSurface.CreateMirroredLinkedShape(newShape, _editorSurface.CurrentSelectedLabel,
                    angle, false);
            }
            // Deselection happens inside the change block, and the callback runs only after the
            // block is closed.
            _editorSurface.CurrentSelectedLabel.DeselectAllShapes();
        }

        _shapeAddedAction?.Invoke(newShape);
    }

    // This method 'sizes up the barcode' by raising its density until it no longer fits the bounding box.
    private static SizeF SizeBarcodeUpUntilFits(BarcodeEntity barcodeEntity,
                                               IRenderer barcodeRenderer,
                                               RectangleF boundingRectInDots, ref double density)
    {
        // Works on a clone and raises density in 0.001 steps while the measured size still fits,
        // returning the last fitting size. The ref density holds the last fitting value. For
        // example, starting at 2.0, if 2.346 overflows then density ends at 2.345.
        var savedDensity = density;

        var defaultValue = (int)barcodeEntity.BarcodeType == 1004 ? _defaultCodabarBarcodeValue : _defaultBarcodeValue;

        // If the first measurement already overflows or fails, this initial bounds size is
        // returned and density is left unchanged.
        var currentSize = barcodeEntity.GetBoundsInDots().Size;

        // The cap of 10 bounds the loop even when the barcode never outgrows the box.
        while (savedDensity < 10)
        {
            barcodeEntity.Density = savedDensity;

            try
            {
                var newBarcodeSize = barcodeRenderer.Measure(barcodeEntity, defaultValue);

                if (newBarcodeSize.Width > boundingRectInDots.Width ||
                     newBarcodeSize.Height > boundingRectInDots.Height)
                {
                    break;
                }

                density = savedDensity;
                currentSize = newBarcodeSize;
                savedDensity += 0.001;
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(typeof(NewTextOrBarcodeView), e,"Could not measure barcode while changing density.");
                // A measurement failure stops growing but keeps the last fitting density and size.
                break;
            }
        }

        return currentSize;
    }

    // This method 'sizes down the barcode' until it fits the bounding box.
    private static SizeF SizeBarcodeDownUntilFits(BarcodeEntity barcodeEntity,
                                                  RectangleF boundingRectInDots, ref double density, ref double fontSize, ref double scaleFactor)
    {
        // Starts from the unscaled size and a scale equal to the smaller of the height and width
        // ratios. For example, a 400×120 barcode in a 200×100 box gives min(0.833, 0.5) = 0.5.
        var newBarcodeSize = barcodeEntity.GetBoundsInDots().Size;
        scaleFactor = 1;
        
        try
        {
            var heightRatio = boundingRectInDots.Height / newBarcodeSize.Height;
            var widthRatio = boundingRectInDots.Width / newBarcodeSize.Width;

            scaleFactor = Math.Min(heightRatio, widthRatio);

            // Each pass scales a fresh clone of the unscaled entity, so the factors do not
            // compound, then lowers the factor by 0.001 until the scaled size fits.
            while (newBarcodeSize.Width > boundingRectInDots.Width || newBarcodeSize.Height > boundingRectInDots.Height)
            {
                var scaledBarcodeEntity = barcodeEntity.Clone() as BarcodeEntity;
                scaledBarcodeEntity.Resize(scaleFactor, scaleFactor);
                scaledBarcodeEntity.Font.Size = fontSize * scaleFactor;

                newBarcodeSize = scaledBarcodeEntity.GetBoundsInDots().Size;
                scaleFactor -= 0.001;
            }
        }
        catch (Exception e)
        {
            // After an exception the outputs below are still computed from whatever scaleFactor
            // was reached.
            ProxyLogger.Instance.Error(typeof(NewTextOrBarcodeView), e, "Could not measure barcode while changing density.");
        }
        
        // Barcode is bigger than bounding box
        // Scale size down until it's comfortably small and not hitting the bounding box edges
        fontSize = barcodeEntity.Font.Size * scaleFactor;
        density = barcodeEntity.Density * scaleFactor;
        return newBarcodeSize;
    }
}
