/*
 * Backs the text-formatting tab of the label editor: a content view that is its own binding
 * context and exposes font style, size, autofit, spacing, text-box count and format linking as
 * bindable properties and commands. Most getters read the editor surface's current selection
 * properties live. Most setters write the same value to the selection and to the cached default
 * properties, apply the selection, and raise change notification, all under a non-blocking
 * try-lock on the editor page's shared UI property lock. Picker selections are held on the picker
 * controls, and RefreshView re-raises notification for every declared property so the bindings
 * re-read the selection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Windows.Input;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Pages;
using BelneNor.Templates;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using PE.LabelEditor.Mobile;
using PE.LabelProperties;
using PE.LabelProperties.PropertyHolders;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using BelneNor.ViewModels;
using CymeNia.Common.ExtensionMethods;

namespace BelneNor.PartialViews
{
    [XamlFilePath("PartialViews/TextTabPropertyView.xaml")]
    public partial class TextTabPropertyView : ContentView, IRefreshableView
    {
        private View _originalView;
        private Func<View, View> _drawerContentChangeFunc;
        /// <summary>
        /// Filled on first use by DefaultPropertiesInstance and reused after that; nothing here
        /// resets it, so the zone chosen on first access holds for the rest of the view's life.
        /// </summary>
        private DefaultProperties _defaultProperties;
        /// <summary>
        /// A public delegate field rather than an event, so outside code can assign or invoke it
        /// directly.
        /// </summary>
        public EventHandler<Tuple<string, string>> TextBoxesChangedEventHandler;
        /// <summary>
        /// Backing value for TextBoxes; the text-box picker index is derived from it whenever it
        /// changes.
        /// </summary>
        private int _textBoxes;

        #region COMMANDS
        /// <summary>
        /// Command backing fields; each public command property creates its command on first access
        /// and returns the same instance afterwards.
        /// </summary>
        private ICommand _fontSizeUpCommand;
        private ICommand _fontSizeDownCommand;
        private ICommand _fontSizePickerSelectedIndexChangedCommand;

        private ICommand _expandCondenseUpCommand;
        private ICommand _expandCondenseDownCommand;
        private ICommand _expandCondenseSelectedIndexChangedCommand;

        private ICommand _lineSpacingUpCommand;
        private ICommand _lineSpacingDownCommand;
        private ICommand _lineSpacingIndexChangedCommand;

        private ICommand _textBoxesUpCommand;
        private ICommand _textBoxesDownCommand;
        private ICommand _textBoxesIndexChangedCommand;

        private ICommand _boldCommand;
        private ICommand _italicCommand;
        private ICommand _underlineCommand;
        private ICommand _isLinkedCommand;
        private ICommand _sixNineCommand;

        private ICommand _fontFamilyTappedCommand;
        private ICommand _reverseColorsSwitch_OnSwitchedCommand;
        #endregion

        public SelectionProperties SelectionPropertiesInstance
        {
            get
            {
                return _editorSurface.SelectionPropertiesInstance;
            }
        }

        public DefaultProperties DefaultPropertiesInstance
        {
            get
            {
                // The zone id comes from the first selected ZoneContainerEntity, or is null when
                // the selection holds none; the defaults returned for it are cached in
                // _defaultProperties and used by every later setter.
                return _defaultProperties ??= _editorSurface.GetDefaultProperties(
                    _editorSurface.SelectionPropertiesInstance.GetAllSelectedEntities()
                        .OfType<ZoneContainerEntity>()
                        .FirstOrDefault()?.ZoneId);
            }
        }

        public bool Bold
        {
            // Compared with true, so any value other than true reads as not bold.
            get => SelectionPropertiesInstance.FontProperties.Bold == true;
            private set
            {
                // An unchanged value returns early, so a repeated assignment neither re-applies
                // nor re-notifies.
                if (Bold == value)
                {
                    return;
                }
                // TryEnter does not wait: if the shared lock is held elsewhere, this change is
                // dropped and no notification is raised.
                if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                {
                    try
                    {
                        // The value goes to both the selection and the cached defaults before
                        // ApplyChanges commits the selection.
                        SelectionPropertiesInstance.FontProperties.Bold = value;
                        DefaultPropertiesInstance.FontProperties.Bold = value;
                        SelectionPropertiesInstance.ApplyChanges();
                        OnPropertyChanged();
                    }
                    finally
                    {
                        // Released in finally, so an exception from ApplyChanges cannot leave the
                        // shared lock held.
                        Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                    }
                }

            }
        }

        public bool Italic
        {
            get => SelectionPropertiesInstance.FontProperties.Italic == true;
            private set
            {
                if (Italic == value)
                {
                    return;
                }

                // Same try-lock pattern as Bold; the change is skipped silently while the shared
                // lock is held elsewhere.
                if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                {
                    try
                    {
                        SelectionPropertiesInstance.FontProperties.Italic = value;
                        DefaultPropertiesInstance.FontProperties.Italic = value;
                        SelectionPropertiesInstance.ApplyChanges();
                        OnPropertyChanged();
                    }
                    finally
                    {
                        Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                    }
                }

            }
        }

        public bool Underline
        {
            get => SelectionPropertiesInstance.FontProperties.Underline == true;
            private set
            {
                if (Underline == value)
                {
                    return;
                }

                // Same try-lock pattern as Bold and Italic, applied to the underline flag.
                if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                {
                    try
                    {
                        SelectionPropertiesInstance.FontProperties.Underline = value;
                        DefaultPropertiesInstance.FontProperties.Underline = value;
                        SelectionPropertiesInstance.ApplyChanges();
                        OnPropertyChanged();
                    }
                    finally
                    {
                        Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                    }
                }

            }
        }


        public bool IsLinked
        {
            // Only the first selected entity is consulted, so a mixed selection reports that
            // entity's link state.
            get => SelectionPropertiesInstance.SelectedEntitiesCount > 0 &&
                   SelectionPropertiesInstance.GetAllSelectedEntities().First().IsFormatLinkedEntity();
            // Unlike the formatting setters, this one takes no lock and has no early return for an
            // unchanged value.
            set
            {
                if (SelectionPropertiesInstance.SelectedEntitiesCount > 0)
                {
                    var entity = SelectionPropertiesInstance.GetAllSelectedEntities().First();
                    // Entities without a format-linked key are left alone, but notification is
                    // still raised at the end so the bound toggle re-reads the real state.
                    if (entity.HasFormatLinkedEntityKey())
                    {
                        if (entity is RichTextEntity newlyLinkedEntity)
                        {
                            // On linking, the formatting is copied from the chain before the flag
                            // is stored. Unlinking only clears the flag and keeps the entity's
                            // current formatting.
                            if (value)
                            {
                                RelinkFormatForEntity(newlyLinkedEntity);
                            }

                            newlyLinkedEntity.SetProperty("FormatLinkedToEntitiesKey", value);
                        }

                    }
                }
                OnPropertyChanged();
            }
        }

        public void RelinkFormatForEntity(RichTextEntity newlyLinkedEntity)
        {
            // With fewer than two format-linked rich-text entities in the active region, the
            // method returns without changing anything.
            var formatLinkedEntities = _editorSurface.ActiveRegion.GetAllFormatLinkedEntities().OfType<RichTextEntity>()
                .ToList();
            if (formatLinkedEntities == null || formatLinkedEntities.Count() < 2)
            {
                return;
            }

            // The reference formatting comes from the first linked entity in the list that is not
            // the one being linked.
            var firstEntityInChain = formatLinkedEntities.FirstOrDefault(e => e != newlyLinkedEntity);
            // Vertical input is copied and applied on its own, before the remaining formatting is
            // read from the reference entity.
            SelectionPropertiesInstance.RichTextProperties.IsVerticalInputEnabled =
                firstEntityInChain.IsVerticalInputEnabled;

            SelectionPropertiesInstance.ApplyChanges();
            // The entity's own text is saved before ReadFrom and written back after it, so the
            // entity keeps its text whatever ReadFrom copies.
            string textForEntity = newlyLinkedEntity.Value.Text;
            SelectionPropertiesInstance.RichTextProperties.ReadFrom(firstEntityInChain);
            SelectionPropertiesInstance.FontProperties.ReadFrom(firstEntityInChain);
            SelectionPropertiesInstance.RichTextProperties.Value = textForEntity;
            // A picker is moved only when the copied value is one of its entries; otherwise it
            // keeps its current selection.
            if (SelectionPropertiesInstance.RichTextProperties.LineSpacing is { } lineSpacing &&
                LineSpacingPickerList.Contains(lineSpacing))
            {
                LineSpacingPickIndex = LineSpacingPickerList.IndexOf(lineSpacing);
            }

            // This goes through the IsAutofit setter. When the value changes and the lock is free,
            // that setter clears the font size picker, and the fixed size below then re-selects
            // it.
            IsAutofit = firstEntityInChain.AutoFit;
            if (firstEntityInChain.AutoFit == false)
            {
                // The entity stores size in dots; the picker lists points. The next picker size at
                // or above the converted size is chosen, so 11.3 pt selects 12 if 12 is the next
                // entry. If the size is above every entry the picker keeps its old selection.
                double fontSize = firstEntityInChain.Value.Font.Size.DotsToPoints();
                var largerSizes = FontsViewModel.FontSizePickerList.Where(x => x >= fontSize).ToList();
                if (largerSizes.Count > 0)
                {
                    string pickerStr = largerSizes.Min().ToString();
                    // IndexOf needs the double's ToString form to equal an entry in
                    // _fontSizeStrings exactly, for example 12.0 gives "12". With no match it
                    // returns -1, which clears the picker selection.
                    FontSizePickIndex = _fontSizeStrings.IndexOf(pickerStr);
                }
            }

            if (_expandCondenseValues.Contains(firstEntityInChain.ExpandCondensePercentage))
            {
                ExpandCondensePickIndex = _expandCondenseValues.IndexOf(firstEntityInChain.ExpandCondensePercentage);
            }

            // Applied again so the copied font, rich-text and text values reach the entity;
            // RefreshView then makes every binding re-read them.
            SelectionPropertiesInstance.ApplyChanges();
            RefreshView();
        }

        public bool SixNine
        {
            get => SelectionPropertiesInstance.RichTextProperties.Underline6And9 == true;
            private set
            {
                if (SixNine == value)
                {
                    return;
                }
                // Same try-lock pattern as Bold, acting on the rich-text Underline6And9 flag
                // rather than on the font properties.
                if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                {
                    try
                    {
                        SelectionPropertiesInstance.RichTextProperties.Underline6And9 = value;
                        DefaultPropertiesInstance.RichTextProperties.Underline6And9 = value;
                        SelectionPropertiesInstance.ApplyChanges();
                        OnPropertyChanged();
                    }
                    finally
                    {
                        Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                    }
                }

            }
        }

        public bool ReverseColor
        {
            get { return _reverseColor; }
            // Only stores the value and notifies; nothing in this setter writes it to the
            // selection or to the defaults.
            set
            {
                if (_reverseColor == value)
                {
                    return;
                }

                _reverseColor = value;
                OnPropertyChanged(nameof(ReverseColor));
            }
        }

        public string FontFamily
        {
            get
            {
                // The stored family is passed through GetMatchingFontFamily, so the bound value
                // can differ from the raw stored name.
                if (SelectionPropertiesInstance.FontProperties.FontFamily != null)
                {
                    return GetMatchingFontFamily(SelectionPropertiesInstance.FontProperties.FontFamily);
                }

                return null;
            }
            set
            {
                // Compares against the raw stored family, not the mapped value that the getter
                // returns.
                if (SelectionPropertiesInstance.FontProperties.FontFamily != value)
                {
                    if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                    {
                        try
                        {
                            SelectionPropertiesInstance.FontProperties.FontFamily = value;
                            DefaultPropertiesInstance.FontProperties.FontFamily = value;
                            SelectionPropertiesInstance.ApplyChanges();
                            OnPropertyChanged();
                        }
                        finally
                        {
                            Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                        }
                    }
                }
            }
        }

        public List<string> FontSizePickerList
        {
            get { return _fontSizeStrings; }
        }

        /// <summary>
        /// The index properties read and write the picker controls directly, so they work only
        /// after InitializeComponent has created the pickers.
        /// </summary>
        public int FontSizePickIndex
        {
            get { return FontSizePicker.PickerSelectedIndex; }
            set
            {
                FontSizePicker.PickerSelectedIndex = value;
            }
        }

        public string FontSize
        {
            get
            {
                // Under autofit the size reads as an empty string, so the picker shows no fixed
                // value.
                if (IsAutofit)
                {
                    return string.Empty;
                }

                return SelectionPropertiesInstance.FontProperties.FontSize.ToString() ?? "10";
            }
            set
            {
                if (FontSize != value)
                {
                    if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                    {
                        try
                        {
                            // An empty or null value changes nothing but re-raises notification,
                            // so the bound picker reads back the current size.
                            if (value == string.Empty || value == null)
                            {
                                OnPropertyChanged();
                                return;
                            }

                            double.TryParse(value, out double fontSize);
                            // The IsAutofit setter runs while this thread already holds the lock.
                            // Monitor is re-entrant for the same thread, so the nested TryEnter
                            // succeeds, and when autofit was on, that setter runs its own apply,
                            // optional preference save and picker reset.
                            IsAutofit = false;
                            SelectionPropertiesInstance.RichTextProperties.AutoFit = false;
                            SelectionPropertiesInstance.FontProperties.FontSize = fontSize;
                            DefaultPropertiesInstance.FontProperties.FontSize = fontSize;
                            SelectionPropertiesInstance.ApplyChanges();
                            OnPropertyChanged();
                            OnPropertyChanged(nameof(IsAutofit));
                        }
                        finally
                        {
                            Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                        }
                    }
                }
            }
        }

        public bool IsAutofit
        {
            get
            {
                // A null AutoFit reads as off, the same as false.
                if (SelectionPropertiesInstance.RichTextProperties.AutoFit.HasValue)
                {
                    if (SelectionPropertiesInstance.RichTextProperties.AutoFit.Value)
                    {
                        return true;
                    }
                }

                return false;
            }
            set
            {
                // A nullable value compared with a bool: a null AutoFit equals neither true nor
                // false, so it is always written.
                if (SelectionPropertiesInstance.RichTextProperties.AutoFit == value)
                {
                    return;
                }
                if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                {
                    try
                    {

                        // Turning autofit on also forces wrap text on. Turning it off leaves
                        // wrapping as it was.
                        if (value)
                        {
                            SelectionPropertiesInstance.RichTextProperties.AutoFit = true;
                            DefaultPropertiesInstance.RichTextProperties.AutoFit = true;
                            SelectionPropertiesInstance.RichTextProperties.IsWrapText = true;
                            OnPropertyChanged(nameof(FontSize));
                        }
                        else
                        {
                            SelectionPropertiesInstance.RichTextProperties.AutoFit = false;
                            DefaultPropertiesInstance.RichTextProperties.AutoFit = false;
                        }

                        SelectionPropertiesInstance.ApplyChanges();
                        // The choice is saved per app type only when UseSavedAutofitSetting allows
                        // it.
                        if (UseSavedAutofitSetting)
                        {
                            AppSettings.SetAutofitPreference(_appType, value);
                        }
                        OnPropertyChanged(nameof(IsAutofit));
                        // The fixed-size picker is cleared in both directions. FontSize is then
                        // re-raised, so it reads blank under autofit and the stored size
                        // otherwise.
                        FontSizePickIndex = -1;
                        OnPropertyChanged(nameof(FontSize));
                    }
                    finally
                    {
                        Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                    }
                }

            }
        }

        public bool CanAutosize => _canAutosize;

        /// <summary>
        /// The Underline6And9, expand/condense and line spacing controls are hidden for barcodes
        /// and for the Safety app type.
        /// </summary>
        public bool Show69Underline => !IsBarcode && _appType != AppType.Safety;
        public bool ShowExpandCondense => !IsBarcode && _appType != AppType.Safety;
        public bool ShowLineSpacing => !IsBarcode && _appType != AppType.Safety;
        /// <summary>
        /// The text-box count is shown only for Safety, the reverse of the three flags above.
        /// </summary>
        public bool ShowTextBoxes => _appType == AppType.Safety;

        /// <summary>
        /// Linked formatting is offered only for these three app types.
        /// </summary>
        public bool ShowLinkedFormatting => _appType == AppType.TerminalBlock || _appType == AppType.BreakerBox || _appType == AppType.PatchPanel;

        public List<double> ExpandCondensePickerList
        {
            get { return _expandCondenseValues; }
        }

        public double ExpandCondensePercentage
        {
            // A missing percentage reads as 100.
            get { return SelectionPropertiesInstance.RichTextProperties.ExpandCondensePercentage ?? 100; }
            set
            {
                if (ExpandCondensePercentage != value)
                {
                    if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                    {
                        try
                        {
                            SelectionPropertiesInstance.RichTextProperties.ExpandCondensePercentage = value;
                            DefaultPropertiesInstance.RichTextProperties.ExpandCondensePercentage = value;
                            SelectionPropertiesInstance.ApplyChanges();
                            OnPropertyChanged();
                        }
                        finally
                        {
                            Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                        }
                    }
                }
            }
        }

        public int ExpandCondensePickIndex
        {
            get { return ExpandCondensePicker.PickerSelectedIndex; }
            set
            {
                ExpandCondensePicker.PickerSelectedIndex = value;
            }
        }

        public List<int> TextBoxesPickerList
        {
            get { return _textBoxPickerList; }
        }

        public int TextBoxesPickIndex
        {
            get { return TextBoxesPicker.PickerSelectedIndex; }
            set
            {
                TextBoxesPicker.PickerSelectedIndex = value;
            }
        }

        public int TextBoxes
        {
            get => _textBoxes;
            set
            {
                // Changing the count also moves the picker to the matching entry; a count not in
                // _textBoxPickerList gives index -1 and clears the selection. It touches neither
                // the selection nor the default properties.
                if (_textBoxes != value)
                {
                    _textBoxes = value;
                    OnPropertyChanged();

                    TextBoxesPickIndex = TextBoxesPickerList.IndexOf(TextBoxes);
                }
            }
        }

        public List<double> LineSpacingPickerList
        {
            // Picked from the surface's current line mode on each read, while the constructor
            // picks its list from IsLineMode as it was at construction.
            get { return _editorSurface.IsLineMode ? _lineSpacingValuesLineMode : _lineSpacingValuesGraphicMode; }
        }

        public double LineSpacing
        {
            // A missing line spacing reads as 0.
            get { return SelectionPropertiesInstance.RichTextProperties.LineSpacing ?? 0; }
            set
            {
                if (LineSpacing != value)
                {
                    if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                    {
                        try
                        {
                            SelectionPropertiesInstance.RichTextProperties.LineSpacing = value;
                            DefaultPropertiesInstance.RichTextProperties.LineSpacing = value;
                            SelectionPropertiesInstance.ApplyChanges();
                            OnPropertyChanged();
                        }
                        finally
                        {
                            Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                        }
                    }
                }
            }
        }

        public int LineSpacingPickIndex
        {
            get { return LineSpacingPicker.PickerSelectedIndex; }
            set
            {
                LineSpacingPicker.PickerSelectedIndex = value;
            }
        }

        /// <summary>
        /// Set only in the constructor, before InitializeComponent. Get-only properties raise no
        /// change notification, so the bindings must see the final value on their first read.
        /// </summary>
        public bool IsBarcode { get; }

        /// <summary>
        /// A snapshot of the surface's line mode taken in the constructor; it does not follow later
        /// changes.
        /// </summary>
        public bool IsLineMode { get; }

        public bool AllowReverseTextColor
        {
            // Reverse colour is unavailable for barcodes, in line mode and for the Safety app
            // type.
            get { return !IsBarcode && !IsLineMode && !(_appType == AppType.Safety); }
        }

        public bool UseSavedAutofitSetting
        {
            get
            {
                // True only for these three app types in line mode, and only when the part isn't a
                // continuous landscape part that allows resizing. For example, continuous plus
                // landscape plus resize allowed gives false; changing any one of the three gives
                // true.
                bool isCable = _appType == AppType.CableWrapSleeve 
                               || _appType == AppType.CableWrap 
                               || _appType == AppType.Custom;

                if (isCable && _editorSurface.IsLineMode)
                {
                    return !_editorSurface.PartInfo.IsContinuous ||
                           _editorSurface.PartInfo.OutputOrientation != LabelOutputOrientation.Landscape ||
                           !_editorSurface.AllowResizeLabelOnAutoSize;
                }
                return false;
            }
        }

        /// <summary>
        /// The toggle commands flip the value through the properties, so the equality check and the
        /// try-lock still apply.
        /// </summary>
        public ICommand BoldCommand
        {
            get
            {
                return _boldCommand ??= new Command(() => Bold = !Bold);
            }
        }

        public ICommand ItalicCommand
        {
            get
            {
                return _italicCommand ??= new Command(() => Italic = !Italic);
            }
        }

        public ICommand UnderlineCommand
        {
            get
            {
                return _underlineCommand ??= new Command(() => Underline = !Underline);
            }
        }

        public ICommand LinkedCommand
        {
            get
            {
                return _isLinkedCommand ??= new Command(() => IsLinked = !IsLinked);
            }
        }

        public ICommand SixNineCommand
        {
            get
            {
                return _sixNineCommand ??= new Command(() => SixNine = !SixNine);
            }
        }

        public ICommand FontSizeUpCommand
        {
            get
            {
                return _fontSizeUpCommand ??= new Command(FontSizeUp);
            }
        }

        public ICommand FontSizeDownCommand
        {
            get { return _fontSizeDownCommand ??= new Command(FontSizeDown); }
        }

        public ICommand FontSizePickerSelectedIndexChangedCommand
        {
            get { return _fontSizePickerSelectedIndexChangedCommand ??= new Command(FontSizePickerIndexChanged); }
        }

        public ICommand ExpandCondenseUpCommand
        {
            get
            {
                return _expandCondenseUpCommand ??= new Command(ExpandCondenseUp);
            }
        }

        public ICommand ExpandCondenseDownCommand
        {
            get { return _expandCondenseDownCommand ??= new Command(ExpandCondenseDown); }
        }

        public ICommand ExpandCondensePickerSelectedIndexChangedCommand
        {
            get { return _expandCondenseSelectedIndexChangedCommand ??= new Command(ExpandCondensePickerIndexChanged); }
        }

        public ICommand LineSpacingUpCommand
        {
            get
            {
                return _lineSpacingUpCommand ??= new Command(LineSpacingUp);
            }
        }

        public ICommand LineSpacingDownCommand
        {
            get { return _lineSpacingDownCommand ??= new Command(LineSpacingDown); }
        }

        public ICommand LineSpacingPickerSelectedIndexChangedCommand
        {
            get { return _lineSpacingIndexChangedCommand ??= new Command(LineSpacingPickerIndexChanged); }
        }

        public ICommand TextBoxesUpCommand
        {
            get
            {
                return _textBoxesUpCommand ??= new Command(TextBoxesUp);
            }
        }

        public ICommand TextBoxesDownCommand
        {
            get { return _textBoxesDownCommand ??= new Command(TextBoxesDown); }
        }

        public ICommand TextBoxesPickerSelectedIndexChangedCommand
        {
            get { return _textBoxesIndexChangedCommand ??= new Command(TextBoxesPickerIndexChanged); }
        }


        public ICommand FontFamilyTappedCommand
        {
            get { return _fontFamilyTappedCommand ??= new Command(FontFamilyTapped); }
        }

        /// <summary>
        /// The surface whose selection, defaults, line mode and part info every property here reads
        /// or writes.
        /// </summary>
        private readonly EditorSurface _editorSurface;
        private bool _reverseColor;
        private bool _canAutosize;
        private AppType _appType;

        public ICommand ReverseColorsSwitch_OnSwitchedCommand
        {
            // Typed as Command<ToggledEventArgs>, so it expects the switch's toggled arguments as
            // its command parameter.
            get { return _reverseColorsSwitch_OnSwitchedCommand ??= new Command<ToggledEventArgs>(ReverseColorsSwitch_OnSwitched); }
        }
     
        /// <summary>
        /// Reads the selection once to seed the controls. Each picker is moved only when the
        /// current value is one of its entries.
        /// </summary>
        public TextTabPropertyView(EditorSurface editorSurface, bool canAutosize, AppType appType, Func<View, View> drawerContentChangeFunc
        )
        {
            _drawerContentChangeFunc = drawerContentChangeFunc;
            _editorSurface = editorSurface;
            IsLineMode = editorSurface.IsLineMode;

            _canAutosize = canAutosize;
            _appType = appType;

            // All seeding runs between BeginChange and EndChange, and ClearChanges is called last,
            // just before EndChange.
            _editorSurface.BeginChange(this);

            // IsBarcode has to be known before InitializeComponent, because it raises no change
            // notification.
            if (SelectionPropertiesInstance.SelectionType == typeof(BarcodeEntity))
            {
                IsBarcode = true;
            }

            InitializeComponent();

            // Seeded only when the selection holds a value; otherwise ReverseColor stays false.
            if (SelectionPropertiesInstance.RichTextProperties.IsReverseColor.HasValue)
            {
                ReverseColor = SelectionPropertiesInstance.RichTextProperties.IsReverseColor.Value;
            }


            // The view binds to itself. The picker index assignments that follow write straight to
            // the picker controls.
            BindingContext = this;

            // Matching is by string, so the size's ToString form must equal an entry. Under
            // autofit the size reads as an empty string.
            if (_fontSizeStrings.Contains(FontSize))
            {
                FontSizePickIndex = _fontSizeStrings.IndexOf(FontSize);
            }

            if (_expandCondenseValues.Contains(ExpandCondensePercentage))
            {
                ExpandCondensePickIndex = _expandCondenseValues.IndexOf(ExpandCondensePercentage);
            }

            // Line spacing is matched against the list for the mode captured in IsLineMode.
            if (IsLineMode)
            {
                if (_lineSpacingValuesLineMode.Contains(LineSpacing))
                {
                    LineSpacingPickIndex = _lineSpacingValuesLineMode.IndexOf(LineSpacing);
                }
            }
            else
            {
                if (_lineSpacingValuesGraphicMode.Contains(LineSpacing))
                {
                    LineSpacingPickIndex = _lineSpacingValuesGraphicMode.IndexOf(LineSpacing);
                }
            }

            // When autosizing is allowed, the toggle is seeded from a non-null AutoFit; when it is
            // not allowed, the toggle is hidden below.
            if (CanAutosize)
            {
                if (SelectionPropertiesInstance.RichTextProperties.AutoFit.HasValue)
                {
                    AutofitToggle.IsToggled = SelectionPropertiesInstance.RichTextProperties.AutoFit.Value;
                }
            }

            if (!CanAutosize)
            {
                AutofitToggle.IsVisible = false;

            }

            _editorSurface.ClearChanges();
            _editorSurface.EndChange(this);
        }

        public void RefreshView()
        {
            // GetType returns the runtime type, and DeclaredProperties lists only the properties
            // declared on that type, not those inherited from ContentView. Each of them is
            // re-raised, so bindings re-read the live selection.
            foreach (var propertyInfo in GetType().GetTypeInfo().DeclaredProperties)
            {
                OnPropertyChanged(propertyInfo.Name);
            }
        }
    }
}
