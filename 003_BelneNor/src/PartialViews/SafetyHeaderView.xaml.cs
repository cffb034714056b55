/*
 * Lists safety header choices for the label being edited and applies the one the user taps. The
 * list has a custom entry, the saved custom header strings from AppSettings, and graphic headers
 * for one culture. BuildHeaderList rebuilds these rows and marks the row that matches the header
 * on the selected shape. Tapping a graphic row pushes an undo item, loads the SVG resource and
 * updates the header group through the view model, while tapping a saved custom row writes its
 * text into the rich-text header entity. A language sub-view can replace the list, and OnBack
 * rebuilds the list for the chosen culture.
 */
using System.Reflection;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Controls;
using BelneNor.Messages;
using BelneNor.Pages;
using BelneNor.Models.Safety_App_Undo_Commands;
using BelneNor.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.Logging;
using CymeNia.UDF;
using ColorType = CymeNia.Common.ColorType;

namespace BelneNor.PartialViews;

/// <summary>
///     Displays For Safety Header
/// </summary>
public partial class SafetyHeaderView : ContentView
{
    #region Fields

    public const string NewCustomHeaderSelectedMessage = "New custom header selected";
    public const string ExistingCustomHeaderSelectedMessage = "Existing custom header selected";
    /// <summary>
    /// Holds headers for every culture and is loaded once in the constructor; each rebuild filters
    /// it by the current header language.
    /// </summary>
    private readonly IEnumerable<SafetyHeaderData> _headerList;
    private readonly EditorControl _editorControl;
    private readonly SafetyViewModel _safetyViewModel;
    private readonly SafetySignalWordLanguagesView _safetySignalWordLanguagesView;
    /// <summary>
    /// Saved when the language view opens and restored in OnBack, so returning to the list keeps
    /// its scroll position.
    /// </summary>
    private double _headerYScrollOffset;
    /// <summary>
    /// Saved in OnBack and restored when the language view opens; it stays 0 until OnBack first
    /// runs.
    /// </summary>
    private double _languageYScrollOffest;
    private ICommand _backCommand;
    private ICommand _changeLanguageCommand;
    private ICommand _showColorGraphicsCommand;
    private string _titleText;

    #endregion Fields
    
    #region Properties
    /// <summary>
    /// Each command is created on first access and then reused.
    /// </summary>
    public ICommand BackCommand => _backCommand ??= new Command(OnBack);
    public ICommand ChangeLanguageCommand => _changeLanguageCommand ??= new Command(OnLanguageTapped);
    public ICommand ShowColorGraphicsCommand => _showColorGraphicsCommand ??= new Command(OnShowColorGraphics);

    public string TitleText
    {
        get => _titleText;
        set
        {
            // Change notification is raised only when the text really changes.
            if (_titleText == value) return;

            _titleText = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// This is computed and raises no notification of its own, so code that toggles
    /// LanguageList.IsVisible calls OnPropertyChanged for it by name.
    /// </summary>
    public bool DisplayShowColorGraphics =>
        AppSettings.SelectedPrinterInformation != null &&
        AppSettings.SelectedPrinterInformation.PrinterData.ColorType != ColorType.NoColor &&
        !LanguageList.IsVisible;

    /// <summary>
    /// Decides whether rows and applied headers use the color or the plain image file; as an
    /// auto-property it raises no change notification.
    /// </summary>
    public bool ShowColorGraphics { get; set; }
    #endregion Properties

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="editorControl"></param>
    /// <param name="safetyViewModel"></param>
    public SafetyHeaderView(EditorControl editorControl, SafetyViewModel safetyViewModel)
    {
        InitializeComponent();
        // Starts with the same printer test as DisplayShowColorGraphics, but without the
        // language-list condition.
        ShowColorGraphics = AppSettings.SelectedPrinterInformation != null &&
                            AppSettings.SelectedPrinterInformation.PrinterData.ColorType != ColorType.NoColor;

        // The view binds to itself, so the XAML reads the commands and properties declared here.
        BindingContext = this;
        _editorControl = editorControl;
        _safetyViewModel = safetyViewModel;
        // Stays hidden until BuildHeaderList has filled the rows.
        ScrollViewControl.IsVisible = false;
        // The language view starts on the current header language; choosing a culture stores it
        // and calls OnBack, which rebuilds the list for that culture.
        _safetySignalWordLanguagesView = new SafetySignalWordLanguagesView(_safetyViewModel.HeaderLanguage)
        {
            OnLanguageSelectedCommand = new Command<string>(newCulture =>
            {
                _safetyViewModel.HeaderLanguage = newCulture;
                OnBack();
            })
        };
        // The language container holds only this one child.
        LanguageList.Children.Clear();
        LanguageList.Children.Add(_safetySignalWordLanguagesView);
        LanguageList.IsVisible = false;
        OnPropertyChanged(nameof(DisplayShowColorGraphics));

        // Must be loaded before BuildHeaderList, which filters this list.
        _headerList = SafetyHeaderHelper.MasterListOfAllPossibleGraphicHeadersInAllCultures();
        BuildHeaderList();
        TitleText = "Safety_SignalWord".Localize();
    }

    public void HideBackButton()
    {
        BackButton.IsVisible = false;
    }

    public void BuildHeaderList()
    {
        ScrollViewList.Children.Clear();
        var headerLanguage = _safetyViewModel.HeaderLanguage;
        // An empty or null header language (as ApplyCustomHeader leaves it) falls back to the
        // app's language.
        if (string.IsNullOrEmpty(headerLanguage)) headerLanguage = AppSettings.SelectedLanguage.CultureCode;
        // custome header list
        var customHeaderControl = new CustomSafetyHeaderControl
        {
            Title = "Safety_Custom".Localize(),
            AutomationId = "CustomHeaderLabel",
            IsLeftImageVisible = false,
            ViewTappedCommand = new Command(() =>
            {
                // The plain custom entry sends the message with true and no text, whereas a saved
                // header sends false and its own text.
                _safetyViewModel.SetHeaderVisibilityAndSelection(true, true);
                WeakReferenceMessenger.Default.Send(new SafetyCustomHeaderSelectedMessage(true, null));
            })
        };

        ScrollViewList.Children.Add(customHeaderControl);

        var divider = new BoxView { HeightRequest = 1, Color = Colors.Black };
        ScrollViewList.Children.Add(divider);

        //Add custom header labels to the list
        foreach (var customHeader in AppSettings.CustomSafetyHeaders)
        {
            // Each foreach iteration has its own customHeader variable, so each row's delete and
            // apply commands act on that row's text.
            var control = new CustomSafetyHeaderControl
            {
                Title = customHeader,
                AutomationId = $"{customHeader}Label",
                RightImageSource = "ic_delete_black_24dp.png",
                RightImageTappedCommand = new Command(() => { DeleteCustomHeader(customHeader); }),
                IsLeftImageVisible = false,
                ViewTappedCommand = new Command(() => { ApplyCustomHeader(customHeader); })
            };

            ScrollViewList.Children.Add(control);
        }

        // Add divider line between custom and Graphic headers, but only if there are custom header labels
        var dividerLine = new BoxView { HeightRequest = 1, Color = Colors.Black };
        // This second divider is added only when saved custom headers exist; DeleteCustomHeader
        // later removes a divider by looking for BoxView children.
        if (AppSettings.CustomSafetyHeaders.Any()) ScrollViewList.Children.Add(dividerLine);

        //Add graphic header images to the list
        foreach (var safetyHeaderData in _headerList.Where(h => h.Culture == headerLanguage))
        {
            // Graphic rows show the color or plain SVG according to ShowColorGraphics at build
            // time.
            var control = new CustomSafetyHeaderControl
            {
                Title = safetyHeaderData.LocalizedHeaderTextToShowInTheDrawer,
                AutomationId = $"{safetyHeaderData.SafetyHeader.ToString()}Label",
                IsLeftImageVisible = false,
                ViewTappedCommand = new Command(() => { ApplyGraphicHeader(safetyHeaderData); }),
                IsHeaderImageVisible = true,
                HeaderImage = "SVG." + (ShowColorGraphics
                    ? safetyHeaderData.HeaderColorImageFile
                    : safetyHeaderData.HeaderImageFile)
            };

            ScrollViewList.Children.Add(control);
        }

        // The selected shape's entity name shows which kind of header is on the label, and that
        // decides which row title to look for.
        var selectedShape =
            (ShapeBase)_editorControl.EditorSurfaceInstance.GetCurrentlySelectedShape();
        var headerText = string.Empty;
        if (!string.IsNullOrEmpty(selectedShape.LabelEntity.Name) &&
            selectedShape.LabelEntity.Name == _safetyViewModel.CustomHeaderID)
        {
            // For a custom header, the row to mark is the one whose title equals the entity's
            // text.
            headerText = ((RichTextEntity)selectedShape.LabelEntity).Value.Text;
        }
        else if (!string.IsNullOrEmpty(selectedShape.LabelEntity.Name) &&
                 selectedShape.LabelEntity.Name == _safetyViewModel.GraphicHeaderID)
        {
            foreach (var safetyHeaderData in _headerList
                    .Where(h => h.Culture == headerLanguage))
            {
                var hostTestFile = ShowColorGraphics
                    ? safetyHeaderData.HeaderColorImageFile
                    : safetyHeaderData.HeaderImageFile;
                // The stored path is compared after its resource prefix (assembly name and ".SVG.") is
                // dropped, so the remainder must match the bare file name from the header data; a null
                // path gives null and never matches.
                var headerImageFile = _safetyViewModel.HeaderImageFilePath?[(AppConstants.AssemblyName.Length + 5)..];
                // The loop does not stop at a match, so if several headers share a file, the last
                // one's text wins.
                if (hostTestFile == headerImageFile)
                {
                    headerText = safetyHeaderData.LocalizedHeaderTextToShowInTheDrawer;
                }
            }
        }

        // Every row whose title equals headerText is marked, so a saved custom header with the
        // same text as a graphic header would be marked too.
        foreach (var view in ScrollViewList.Children.OfType<CustomSafetyHeaderControl>())
        {
            view.IsLeftImageVisible = (headerText == view.Title);
        }

        // The list is shown only after all rows exist.
        ScrollViewControl.IsVisible = true;
    }

    private void OnShowColorGraphics()
    {
        // Only rebuilds the list; the image files it picks depend on ShowColorGraphics as set
        // before this call.
        BuildHeaderList();
    }

    private void OnLanguageTapped()
    {
        // The list's offset is taken before hiding it, so OnBack can restore it.
        _headerYScrollOffset = ScrollViewControl.ScrollY;
        ScrollViewControl.IsVisible = false;
        LanguageList.IsVisible = true;
        OnPropertyChanged(nameof(DisplayShowColorGraphics));
        _safetySignalWordLanguagesView.ScrollToSelectedLanguage();
        BackButton.IsVisible = true;

        LanguageButton.IsVisible = false;
        TitleText = "SettingsPage_Language".Localize();

        // The scroll is queued on the main thread after the visibility changes above.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await ScrollViewControl.ScrollToAsync(0, _languageYScrollOffest, false);
        });
    }

    /// <summary>
    ///     Apply graphic header
    /// </summary>
    /// <param name="safetyHeaderData"></param>
    private void ApplyGraphicHeader(SafetyHeaderData safetyHeaderData)
    {
        try
        {
            // A missing group gives null here, and later uses of it throw into the catch below.
            var groupEntity = LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.OfType<GroupEntity>()
                .FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == _safetyViewModel.GraphicHeaderID);

            var oldImageShape = (TemplateImageShape)_editorControl.EditorSurfaceInstance.CurrentSelectedLabel
                ?.GetShapeFromEntity(groupEntity);
            // First throws when no custom header entity exists; the catch logs this and leaves the
            // label unchanged.
            var richTextEntity = _editorControl.EditorSurfaceInstance.LabelDesign.FirstSide.LabelEntities
                .OfType<RichTextEntity>()
                .First(e => !string.IsNullOrEmpty(e.Name) && e.Name == _safetyViewModel.CustomHeaderID);
            var assembly = GetType().GetTypeInfo().Assembly;
            // The resource name is the assembly name, then ".SVG.", then the file name;
            // BuildHeaderList strips that prefix again when it matches the selection.
            var headerImageFile = AppConstants.AssemblyName + ".SVG." +
                                  (ShowColorGraphics
                                      ? safetyHeaderData.HeaderColorImageFile
                                      : safetyHeaderData.HeaderImageFile);

            // The undo item is pushed before any change, so it records the old bounds and the
            // current custom header text.
            _editorControl.EditorSurfaceInstance.PushUndoItem(new GraphicHeaderChangedHistoryItem(_safetyViewModel,
                groupEntity, oldImageShape.BoundsInInches, headerImageFile, safetyHeaderData.Culture,
                _safetyViewModel.CustomHeaderText, richTextEntity, !ShowColorGraphics));

            var svgStream = assembly.GetManifestResourceStream(headerImageFile);
            // When a color resource is missing, the plain file is tried instead, e.g. "X
            // Color.svg" becomes "X.svg".
            if (svgStream == null && headerImageFile.EndsWith(" Color.svg"))
            {
                headerImageFile = headerImageFile.Replace(" Color.svg", ".svg");
                svgStream = assembly.GetManifestResourceStream(headerImageFile);
            }

            // The z-order is put back after UpdateHeader, so the header group keeps its stacking
            // place whatever the update does.
            var zOrder = groupEntity.ZOrder;
            _safetyViewModel.UpdateHeader(groupEntity, oldImageShape.BoundsInInches, svgStream,
                    headerImageFile, !ShowColorGraphics);

            groupEntity.ZOrder = zOrder;
            // Storing the header's culture makes later rebuilds list headers of that culture.
            _safetyViewModel.HeaderLanguage = safetyHeaderData.Culture;
            _safetyViewModel.SetHeaderVisibilityAndSelection(false, true);

            // Only the applied header's row is marked; rows are matched by title.
            foreach (var view in ScrollViewList.Children.OfType<CustomSafetyHeaderControl>())
            {
                view.IsLeftImageVisible = (view.Title == safetyHeaderData.LocalizedHeaderTextToShowInTheDrawer);
            }

            // we only want to clear custom header if it exists
            if (!string.IsNullOrEmpty(_safetyViewModel.CustomHeaderText.Text))
            {
                // Both the view model copy and the entity text are cleared, so a graphic header
                // and a custom text are not shown together.
                _safetyViewModel.CustomHeaderText = new RichTextDocument();
                richTextEntity.Value.Text = string.Empty;
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed; steps completed before the failure remain.
            ProxyLogger.Instance.Error(GetType(), ex, "Error applying graphic header.");
        }
    }

    /// <summary>
    ///     Apply custom header
    /// </summary>
    /// <param name="customHeader"></param>
    private void ApplyCustomHeader(string customHeader)
    {
        try
        {
            // The custom header entity is found in the design file, while the group comes from the
            // editor surface's design.
            var richTextEntity = LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.OfType<RichTextEntity>()
                .FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == _safetyViewModel.CustomHeaderID);
            var groupEntity = _editorControl.EditorSurfaceInstance.LabelDesign.FirstSide.LabelEntities
                .OfType<GroupEntity>()
                .FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == _safetyViewModel.GraphicHeaderID);
            var oldImageShape = (TemplateImageShape)_editorControl.EditorSurfaceInstance.CurrentSelectedLabel
                ?.GetShapeFromEntity(groupEntity);
            var zOrder = groupEntity.ZOrder;

            // The disposable change block surrounds every edit below.
            using (_editorControl.EditorSurfaceInstance.DeclareChangeBlock())
            {
                // If the lock is already held, the whole update is skipped, yet the message at the
                // end is still sent.
                if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                    try
                    {
                        // Re-applying the same text adds no undo entry.
                        if (_safetyViewModel.CustomHeaderText.Text != customHeader)
                        {
                            _editorControl.EditorSurfaceInstance.PushUndoItem(
                                new CustomHeaderChangedHistoryItem(_safetyViewModel,
                                    _safetyViewModel.CustomHeaderText, richTextEntity, groupEntity,
                                    oldImageShape.BoundsInInches));
                        }
                        
                        _safetyViewModel.UpdateHeaderPlaceholderImage();
                        // The z-order read before UpdateHeaderPlaceholderImage is restored right
                        // after it.
                        groupEntity.ZOrder = zOrder;

                        // This will clear the headerImage from the shape
                        groupEntity?.SetProperty("SafetyHeaderFilePathProperty", string.Empty);
                        // Clearing the path and language means the next rebuild marks no graphic
                        // row and falls back to the app's language.
                        _safetyViewModel.HeaderImageFilePath = null;
                        _safetyViewModel.HeaderLanguage = null;
                        richTextEntity.Value.Text = customHeader;
                        // A clone is stored rather than the entity's own document, so later edits
                        // to the entity do not alter the saved copy.
                        _safetyViewModel.CustomHeaderText = richTextEntity.Value.Clone() as RichTextDocument;
                        // The same text is pushed into the selection properties and applied, so
                        // the editor's property state matches the entity.
                        _editorControl.EditorSurfaceInstance.SelectionPropertiesInstance.RichTextProperties.Value =
                            customHeader;
                        _editorControl.EditorSurfaceInstance.SelectionPropertiesInstance.ApplyChanges(false);
                        _safetyViewModel.SetHeaderVisibilityAndSelection(true, true);
                    }
                    finally
                    {
                        Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                    }
            }

            // Sends false with the applied text, unlike the plain custom entry.
            WeakReferenceMessenger.Default.Send(new SafetyCustomHeaderSelectedMessage(false, customHeader));
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error applying custom header.");
        }
    }

    private void DeleteCustomHeader(string customHeader)
    {
        // The saved list is copied, the first equal entry is removed, and the whole list is
        // written back to AppSettings.
        var headerList = AppSettings.CustomSafetyHeaders.ToList();
        if (headerList.Contains(customHeader))
        {
            headerList.Remove(customHeader);
            AppSettings.CustomSafetyHeaders = headerList;
        }

        View viewToRemove = null;
        // If several rows share the title, the last one found is removed.
        foreach (var view in ScrollViewList.Children.OfType<CustomSafetyHeaderControl>())
        {
            if (view.Title == customHeader) viewToRemove = view;
        }

        if (viewToRemove != null) ScrollViewList.Children.Remove(viewToRemove);

        // With no saved headers left, the first BoxView (the divider after the custom entry) is
        // removed, leaving one divider before the graphic headers.
        if (!AppSettings.CustomSafetyHeaders.Any())
            ScrollViewList.Children.Remove(ScrollViewList.Children.OfType<BoxView>().FirstOrDefault());
    }

    private void OnBack()
    {
        LanguageList.IsVisible = false;
        BackButton.IsVisible = false;
        LanguageButton.IsVisible = true;
        OnPropertyChanged(nameof(DisplayShowColorGraphics));
        ScrollViewList.Children.Clear();
        TitleText = "Safety_SignalWord".Localize();
        // The scroll value is read before the rebuild, and it is restored the next time the
        // language view opens.
        _languageYScrollOffest = ScrollViewControl.ScrollY;
        // The rebuild uses the header language, which a pick in the language view may have just
        // changed.
        BuildHeaderList();
        // The scroll restore is started without being awaited.
        ScrollViewControl.ScrollToAsync(0, _headerYScrollOffset, false);
    }
}
