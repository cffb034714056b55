using BelneNor.Converters;
using BelneNor.Helpers;
using BelneNor.Models.AppDefaults;
using BelneNor.Pages;
using Microsoft.Maui.Controls;
using PE.LabelEditor.Mobile;
using CymeNia.UDF;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using PE.LabelProperties;
using PE.LabelProperties.PropertyHolders;
using PE.UDF.Enumerations;
using HorizontalAlignment = PE.UDF.Enumerations.HorizontalAlignment;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;


namespace BelneNor.PartialViews;

public partial class ParagraphTabPropertyView : ContentView, IRefreshableView
{
    private readonly EditorSurface _editorSurface;
    private DefaultProperties _defaultProperties;
    private readonly AppType _appType;
    private ICommand _alignLeftCommand;
    private ICommand _alignCenterCommand;
    private ICommand _alignRightCommand;
    private ICommand _alignTopCommand;
    private ICommand _alignMiddleCommand;
    private ICommand _alignBottomCommand;
    private ICommand _boundedTextCommand;
    private ICommand _unboundedTextCommand;
    private ICommand _horizontalTextCommand;
    private ICommand _verticalTextCommand;

    public ParagraphTabPropertyView(EditorSurface editorSurface, AppType appType)
    {
        _editorSurface = editorSurface;
        // Every selection change re-raises every property of this view, so the button highlights
        // follow the new selection.
        _editorSurface.SelectionPropertiesInstance.SelectionChangedPropertiesEvent += (s, e) => { RefreshView(); };
        // Line mode is read once here. The view is not rebuilt if the surface later changes mode,
        // and ShowBottomRow is bound OneTime.
        IsLineMode = editorSurface.IsLineMode;
        _appType = appType;
        InitializeComponent();
        BindingContext = this;
    }

    public SelectionProperties SelectionPropertiesInstance => _editorSurface.SelectionPropertiesInstance;

    public DefaultProperties DefaultPropertiesInstance
    {
        get
        {
            // The defaults are resolved once, from the first selected zone container at first
            // access, and then cached. Later selection changes do not switch zones. When no zone
            // container is selected, a null zone id is passed.
            if (_defaultProperties == null)
            {
                var zoneEntity = _editorSurface.SelectionPropertiesInstance.GetAllSelectedEntities().OfType<ZoneContainerEntity>().FirstOrDefault();
                _defaultProperties = _editorSurface.GetDefaultProperties(zoneEntity?.ZoneId);
            }
            return _defaultProperties;
        }
    }

    public bool IsAlignLeft => SelectionPropertiesInstance.RichTextProperties.HorizontalAlignment.HasValue && SelectionPropertiesInstance.RichTextProperties.HorizontalAlignment.Value == HorizontalAlignment.Left;
    public bool IsAlignCenter => SelectionPropertiesInstance.RichTextProperties.HorizontalAlignment.HasValue && SelectionPropertiesInstance.RichTextProperties.HorizontalAlignment.Value == HorizontalAlignment.Center;
    public bool IsAlignRight => SelectionPropertiesInstance.RichTextProperties.HorizontalAlignment.HasValue && SelectionPropertiesInstance.RichTextProperties.HorizontalAlignment.Value == HorizontalAlignment.Right;

    public ICommand AlignLeftCommand => _alignLeftCommand ?? (_alignLeftCommand = new Command(() => SetHorizontalAlignment(HorizontalAlignment.Left)));
    public ICommand AlignCenterCommand => _alignCenterCommand ?? (_alignCenterCommand = new Command(() => SetHorizontalAlignment(HorizontalAlignment.Center)));
    public ICommand AlignRightCommand => _alignRightCommand ?? (_alignRightCommand = new Command(() => SetHorizontalAlignment(HorizontalAlignment.Right)));


    /// <summary>
    /// The conditional operator binds looser than &amp;&amp;. In line mode with a stacked value,
    /// the stacked value decides. Otherwise the second branch runs, and it requires !IsLineMode. So
    /// line mode with no stacked value always yields false, and rich text alignment is consulted
    /// only outside line mode.
    /// </summary>
    public bool IsAlignTop => IsLineMode && SelectionPropertiesInstance.StackedTextProperties.VerticalAlignment.HasValue ? SelectionPropertiesInstance.StackedTextProperties.VerticalAlignment.Value == VerticalAlignment.Top :
        !IsLineMode && SelectionPropertiesInstance.RichTextProperties.VerticalAlignment.HasValue && SelectionPropertiesInstance.RichTextProperties.VerticalAlignment.Value == VerticalAlignment.Top;
    public bool IsAlignMiddle => IsLineMode && SelectionPropertiesInstance.StackedTextProperties.VerticalAlignment.HasValue ? SelectionPropertiesInstance.StackedTextProperties.VerticalAlignment.Value == VerticalAlignment.Middle :
        !IsLineMode && SelectionPropertiesInstance.RichTextProperties.VerticalAlignment.HasValue && SelectionPropertiesInstance.RichTextProperties.VerticalAlignment.Value == VerticalAlignment.Middle;
    public bool IsAlignBottom => IsLineMode && SelectionPropertiesInstance.StackedTextProperties.VerticalAlignment.HasValue ? SelectionPropertiesInstance.StackedTextProperties.VerticalAlignment.Value == VerticalAlignment.Bottom:
        !IsLineMode && SelectionPropertiesInstance.RichTextProperties.VerticalAlignment.HasValue && SelectionPropertiesInstance.RichTextProperties.VerticalAlignment.Value == VerticalAlignment.Bottom;

    public ICommand AlignTopCommand => _alignTopCommand ?? (_alignTopCommand = new Command(() => SetVerticalAlignment(VerticalAlignment.Top)));
    public ICommand AlignMiddleCommand => _alignMiddleCommand ?? (_alignMiddleCommand = new Command(() => SetVerticalAlignment(VerticalAlignment.Middle)));
    public ICommand AlignBottomCommand => _alignBottomCommand ?? (_alignBottomCommand = new Command(() => SetVerticalAlignment(VerticalAlignment.Bottom)));

    /// <summary>
    /// A null wrap flag counts as unbounded. In the same way, a null vertical flag counts as
    /// horizontal below.
    /// </summary>
    public bool IsBoundedText => SelectionPropertiesInstance.RichTextProperties.IsWrapText ?? false;
    public bool IsUnboundedText => !IsBoundedText;

    public ICommand BoundedTextCommand => _boundedTextCommand ?? (_boundedTextCommand = new Command(() =>
    {
        // TryEnter does not wait. If another property change holds the shared lock, this tap is
        // dropped rather than queued. The same rule applies in every command below.
        if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            try
            {
                SelectionPropertiesInstance.RichTextProperties.IsWrapText = true;
                SelectionPropertiesInstance.ApplyChanges();
                OnPropertyChanged(nameof(IsBoundedText));
                OnPropertyChanged(nameof(IsUnboundedText));
            }
            finally
            {
                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
            }
        }
    }));
    public ICommand UnboundedTextCommand => _unboundedTextCommand ?? (_unboundedTextCommand = new Command(() =>
    {
        if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            try
            {
                SelectionPropertiesInstance.RichTextProperties.IsWrapText = false;
                SelectionPropertiesInstance.ApplyChanges();
                OnPropertyChanged(nameof(IsBoundedText));
                OnPropertyChanged(nameof(IsUnboundedText));
            }
            finally
            {
                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
            }
        }
    }));

    public bool IsHorizontalText => !IsVerticalText;
    public bool IsVerticalText => SelectionPropertiesInstance.RichTextProperties.IsVerticalInputEnabled ?? false;

    public ICommand HorizontalTextCommand => _horizontalTextCommand ?? (_horizontalTextCommand = new Command(() =>
    {
        if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            try
            {
                SelectionPropertiesInstance.RichTextProperties.IsVerticalInputEnabled = false;
                SelectionPropertiesInstance.ApplyChanges();
                OnPropertyChanged(nameof(IsHorizontalText));
                OnPropertyChanged(nameof(IsVerticalText));
            }
            finally
            {
                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
            }
        }
    }));

    public ICommand VerticalTextCommand => _verticalTextCommand ?? (_verticalTextCommand = new Command(() =>
    {
        if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            try
            {
                SelectionPropertiesInstance.RichTextProperties.IsVerticalInputEnabled = true;
                SelectionPropertiesInstance.ApplyChanges();
                OnPropertyChanged(nameof(IsHorizontalText));
                OnPropertyChanged(nameof(IsVerticalText));
            }
            finally
            {
                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
            }
        }
    }));

    public bool IsLineMode { get; }

    public bool ShowBottomRow => !IsLineMode && _appType != AppType.Safety && _appType != AppType.Undefined;

    /// <summary>
    /// For these app types the XAML collapses the wrap and no-wrap columns to zero width. The
    /// direction buttons stay.
    /// </summary>
    public bool SupportsChangingBounding => _appType != AppType.BreakerBox && _appType != AppType.PatchPanel && _appType != AppType.TerminalBlock;

    public void RefreshView()
    {
        // Only properties declared on this class are raised, including the command properties.
        // Those are cached after first creation, so re-reading them returns the same instances.
        foreach (var propertyInfo in GetType().GetTypeInfo().DeclaredProperties)
        {
            OnPropertyChanged(propertyInfo.Name);
        }
    }

    private void SetHorizontalAlignment(HorizontalAlignment alignment)
    {
        if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            try
            {
                SelectionPropertiesInstance.RichTextProperties.HorizontalAlignment = alignment;

                // The choice is also written to the cached defaults for the zone resolved at first
                // access.
                DefaultPropertiesInstance.RichTextProperties.HorizontalAlignment = alignment;

                // Only the first selected entity is checked, and only when it is a RichTextEntity.
                // Its hint text's first paragraph gets the same alignment. Any further paragraphs
                // are left as they were.
                var richTextEntity = SelectionPropertiesInstance.GetSelectedEntities().FirstOrDefault() as RichTextEntity;
                if (richTextEntity != null)
                {
                    var hint = richTextEntity.HintText;
                    if (hint != null)
                    {
                        var firstPara = hint.Paragraphs.FirstOrDefault();
                        if (firstPara != null)
                        {
                            firstPara.TextAlignment = RichTextProperties.ToTextAlignment(alignment);
                        }
                    }
                }

                // ApplyChanges runs after the hint update, so both edits go out together.
                SelectionPropertiesInstance.ApplyChanges();
                if (IsLineMode)
                {
                    // Remembered per app type, and only in line mode. Outside line mode nothing is
                    // persisted.
                    AppSettings.SetLastUsedLinemodeHorizontalAlignment(_appType, alignment);
                }
                OnPropertyChanged(nameof(IsAlignLeft));
                OnPropertyChanged(nameof(IsAlignCenter));
                OnPropertyChanged(nameof(IsAlignRight));
            }
            finally
            {
                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
            }
        }
    }

    private void SetVerticalAlignment(VerticalAlignment alignment)
    {
        if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            try
            {
                // In line mode both the stacked and rich text values are set. IsAlignTop and its
                // siblings read the stacked value in line mode, while the rich text value keeps
                // rich entities consistent.
                if (IsLineMode)
                {
                    SelectionPropertiesInstance.StackedTextProperties.VerticalAlignment = alignment;
                    SelectionPropertiesInstance.RichTextProperties.VerticalAlignment = alignment;
                    DefaultPropertiesInstance.StackedTextProperties.VerticalAlignment = alignment;
                    DefaultPropertiesInstance.RichTextProperties.VerticalAlignment = alignment;
                }
                else
                {
                    SelectionPropertiesInstance.RichTextProperties.VerticalAlignment = alignment;
                    DefaultPropertiesInstance.RichTextProperties.VerticalAlignment = alignment;
                }
                SelectionPropertiesInstance.ApplyChanges();

                // This runs in both modes. The argument is null when no RichTextEntity is among
                // the selected entities.
                _editorSurface.SyncAllEntitiesAlignmentInLineMode(SelectionPropertiesInstance.GetSelectedEntities().OfType<RichTextEntity>().FirstOrDefault());

                if (IsLineMode)
                {
                    // Persisted per app type, mirroring the horizontal case.
                    AppSettings.SetLastUsedLinemodeVerticalAlignment(_appType, alignment);
                }

                OnPropertyChanged(nameof(IsAlignTop));
                OnPropertyChanged(nameof(IsAlignMiddle));
                OnPropertyChanged(nameof(IsAlignBottom));
            }
            finally
            {
                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
            }
        }
    }
}
