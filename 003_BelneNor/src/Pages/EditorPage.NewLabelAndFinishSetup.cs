/*
 * Builds a new label design from a settings model, configures the editor surface for it, and then
 * finishes the layout-dependent setup on a dispatcher timer. CreateNewLabel resets the shared
 * LabelDesignFile singleton and optionally downloads a pre-print image. It then builds the part
 * and design, applies line-mode or free-form text defaults, displays the label and seeds
 * app-specific data. Last, it sets DoFinishSetup and starts FinishSetup on a 5 ms timer.
 * FinishSetup and FinishRibbonFooterSetup return true, which keeps their timer repeating, until
 * the editor surface or ribbon footer reports a measured size; only then do they do their work and
 * return false. ShowEditMode runs from FinishSetup; it selects the first editable, still-empty
 * text entity and opens the text preview input, unless any label has out-of-zone errors.
 */
using AsyncAwaitBestPractices;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.BreakerBox;
using BelneNor.Models.PatchPanel;
using BelneNor.Models.TerminalBlock;
using BelneNor.PartialViews;
using BelneNor.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using PE.UDF.Enumerations;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using static BelneNor.Models.LabelDesignFile;
using System.ComponentModel;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelProperties;
using HorizontalAlignment = PE.UDF.Enumerations.HorizontalAlignment;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;
using AppType = BelneNor.Models.AppDefaults.AppType;

namespace BelneNor.Pages;

public partial class EditorPage : BaseContentPage
{
    /// <summary>
    /// The frame arguments (frameType, frameWidth, isFramePrint, isFrameCut) are applied only when
    /// settingsModel.IsGraphicMode is true and are ignored otherwise. The two prompt flags are only
    /// stored in fields here.
    /// </summary>
    public async Task CreateNewLabel(DefaultSettingsBaseModel settingsModel, FrameTypes? frameType = null, double frameWidth = 1, bool promptToChooseAnotherPart = false,bool isFramePrint = true, bool isFrameCut = false, bool promptDoubleSidedPart = false)
    {
        // The singleton is reset before anything is written to it, because every later step fills
        // the same shared LabelDesignFile.Instance.
        LabelDesignFile.Instance.Reset();

        var labelDesignFile = LabelDesignFile.Instance;
        labelDesignFile.PropertyChanged += OnLabelDesignPropertyChanged;
        labelDesignFile.IsVoiceCreatedLabel = IsCreatedWithSyranexVoice;
        
        // A freshly created label starts without pending changes; OnLabelDesignPropertyChanged
        // turns this back on when persisted print or cut settings change.
        _fileSaveNeeded = false;
        _promptToChooseAnotherPart = promptToChooseAnotherPart;
        _promptDoubleSidedPart = promptDoubleSidedPart;
        CurrentSettingsModel = settingsModel;

        // The part lookup by YNumber may return null; the result gates the pre-print download and
        // later feeds the continuous/landscape checks in line mode.
        var partInfo = Common.GetPartsDb().GetLabelPartByYNumber(settingsModel.YNumber, true);

        if (partInfo is not null && partInfo.IsPrePrinted)
        {
            // A failed pre-print download is logged and reported in a 4-second snackbar, but label
            // creation carries on without the header.
            try
            {
                await PrePrintImageHelper.DownloadPrePrintAsync(settingsModel.YNumber);
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, $"Failed to download pre-print header for Y-number: {settingsModel.YNumber}.");

                // The snackbar call is routed through MainThread because it updates UI.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Common.CustomNavigation.ShowSnackbarMessage(@"Failed to download pre-printed label header.", duration: 4);
                });
            }
        }
        
        // BuildLabel returns the part and the design as a tuple, and both are passed to
        // CreateNewFromDesign below.
        var (part, labelDesign) = settingsModel.BuildLabel();

        // The extension depends on IsELMLite (".bmm" or ".BWS"), and GetUniqueNewFilename starts
        // from the localized base name.
        var newDefaultFilename = await Common.GetUniqueNewFilename("NewLabelFilename".Localize(), IsELMLite ? ".bmm" : ".BWS");
        _newDefaultFilename = newDefaultFilename;

        // The last argument is the inverse of IsGraphicMode, so it is true for every non-graphic
        // settings model.
        labelDesignFile.CreateNewFromDesign(_newDefaultFilename, labelDesign, part, !settingsModel.IsGraphicMode);
            
        // SaveFileHelper is built with SaveInternal as its save callback and the same default name
        // given to the design file.
        _saveFileHelper = new SaveFileHelper(SaveInternal, _newDefaultFilename);
        
        // Chained assignment: one default cut option, derived from the part's family, goes to both
        // the design file and the printer status view's end-of-job option. If part is null, null
        // is passed.
        _printerStatusView.PrintOptions.EndOfJobCutOption = 
            labelDesignFile.PersistedCutOption = Common.GetDefaultCutOptionBasedOnLabelFamilyType(part?.FamilyInfo);

        // These notifications refresh bindings that depend on the new file's name, template state
        // and label sets.
        OnPropertyChanged(nameof(FileName));
        OnPropertyChanged(nameof(IsTemplate));
        OnPropertyChanged(nameof(HasMultipleLabelSets));

        IsSupportedPrinterPart = true;

        IsReadOnly = false;

        CheckIfShouldShowThumbnails(labelDesignFile);

        // Removing the handler before adding it keeps exactly one subscription, even when
        // CreateNewLabel runs for several labels on the same page.
        EditorControlInstance.EditorSurfaceInstance.SelectionPropertiesInstance.SelectionChangedPropertiesEvent -=
            SelectionProperties_SelectionChangedPropertiesEvent;
        
        EditorControlInstance.EditorSurfaceInstance.SelectionPropertiesInstance.SelectionChangedPropertiesEvent +=
            SelectionProperties_SelectionChangedPropertiesEvent;

        // Auto-resizing the label is allowed only when the settings ask to fit content and the
        // part can update its repeat length.
        EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = settingsModel.FitToContent && part.CanAutoUpdateRepeatLength();

        // Only cable-flag settings skip matching zone height on continuous parts; every other
        // settings model turns it on.
        EditorControlInstance.EditorSurfaceInstance.IsMatchZoneHeightForContinuousParts = settingsModel is not DefaultSettingsCableFlagModel;

        // The surface's line mode follows the design file, which was just set by
        // CreateNewFromDesign.
        EditorControlInstance.EditorSurfaceInstance.IsLineMode = labelDesignFile.IsLineMode;

        // Row-based font sizing applies only to settings models that carry a number of rows, and
        // only when the new design is in line mode; other cases fall to the saved font size below.
        if (settingsModel is DefaultSettingsSupportsNumberOfRowsBaseModel numberOfRowsModel && labelDesignFile.IsLineMode)
        {
            var fontSizeToFitNumberOfRowsDpi = part.GetFontHeightNeededToFitNumberOfRows(settingsModel.Orientation, AppSettings.SavedFontName,
                numberOfRowsModel.NumberOfRows);//the DPI will be based on the font height needed, eg 0.125 will make no sense.

            // Die-cut parts always get centered text on both axes; other families reuse the last
            // line-mode alignment saved for the application type.
            bool isDieCutFamily = labelDesignFile.PartInfo.FamilyInfo.Id == LabelFamilyInfo.DieCutPartFamilyId;

            // Parts with zones get defaults per zone id; parts without zones use the single
            // default property set in the else branch.
            if (part.Zones.Count > 0)
            {
                //Com Blocks on Polyester (x9), and NB Pamark will not allow the user to save correctly unless we darn'
                //well hard code the horizontal alignment here.
                foreach (var labelZoneInfo in part.Zones)
                {
                    var properties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties(labelZoneInfo.Id);

                    // Center alignment here is hard coded for die-cut parts and overrides any
                    // saved last-used alignment.
                    properties.RichTextProperties.HorizontalAlignment = isDieCutFamily ? HorizontalAlignment.Center : AppSettings.GetLastUsedLinemodeHorizontalAlignment(settingsModel.ApplicationType);
                    properties.StackedTextProperties.VerticalAlignment = isDieCutFamily ? VerticalAlignment.Center : AppSettings.GetLastUsedLinemodeVerticalAlignment(settingsModel.ApplicationType);

                    //we need to translate the metrics (dpi) into points.
                    properties.FontProperties.FontSize = ((fontSizeToFitNumberOfRowsDpi / 96) * 72);
                    properties.FontProperties.FontFamily = AppSettings.SavedFontName;

                    // CableWrap, CableWrapSleeve and Custom get extra wrap and autofit handling;
                    // other app types keep only the alignment and font set above.
                    if (CurrentAppType == AppType.CableWrap)
                    {
                        if (_launchWrapSetup)
                        {
                            // This runs once per zone while _launchWrapSetup is true, and it may
                            // change the wrap type on CurrentSettingsModel before that type is
                            // read just below.
                            SetWrapType();
                        }

                        // The wrap type chosen in the settings is copied into the design file. In
                        // the zoned branch only CableWrapFlag also forces top alignment.
                        if (settingsModel is DefaultSettingsCableWrapModel cableWrapModelThatHasRowsAndLegend)
                        {
                            // For CablewrapFlag (only has static rows) and CableWrapSleeve when there are no rows.
                            if (cableWrapModelThatHasRowsAndLegend.WrapType == DefaultSettingsCableWrapModel.WrapTypes.CableWrapFlag)
                            {
                                properties.StackedTextProperties.VerticalAlignment = VerticalAlignment.Top;
                            }

                            labelDesignFile.WrapType = cableWrapModelThatHasRowsAndLegend.WrapType;
                        }

                        // When a continuous landscape part can grow to fit its content, AutoFit is
                        // turned off. Unlike the zoneless branch, AutoFit is not first set to true
                        // here, so it otherwise keeps its default.
                        if ((partInfo.IsContinuous) &&
                            (partInfo.OutputOrientation == LabelOutputOrientation.Landscape) &&
                            EditorControl.EditorSurfaceInstance.AllowResizeLabelOnAutoSize)
                        {
                            properties.RichTextProperties.AutoFit = false;
                        }
                    }
                    else if (CurrentAppType == AppType.CableWrapSleeve || CurrentAppType == AppType.Custom)
                    {
                        if ((partInfo.IsContinuous) &&
                            (partInfo.OutputOrientation == LabelOutputOrientation.Landscape) &&
                            EditorControl.EditorSurfaceInstance.AllowResizeLabelOnAutoSize)
                        {
                            properties.RichTextProperties.AutoFit = false;
                        }
                        else
                        {
                            properties.RichTextProperties.AutoFit = AppSettings.GetAutofitPreference(settingsModel.ApplicationType);
                        }
                    }
                }
            }
            else
            {
                // Without zones, a single default property set covers the whole label and gets the
                // same alignment, font and app-specific rules as each zone above.
                var properties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties();

                properties.RichTextProperties.HorizontalAlignment = isDieCutFamily?HorizontalAlignment.Center:AppSettings.GetLastUsedLinemodeHorizontalAlignment(settingsModel.ApplicationType);
                properties.StackedTextProperties.VerticalAlignment = isDieCutFamily?VerticalAlignment.Center:AppSettings.GetLastUsedLinemodeVerticalAlignment(settingsModel.ApplicationType);

                //if this is bad, the user can change it in the editor unless it cant adjust
                //to the label height minus the pitch/repeat values.
                //we need to translate the metric system into a points system.
                properties.FontProperties.FontSize = ((fontSizeToFitNumberOfRowsDpi / 96) * 72);
                properties.FontProperties.FontFamily = AppSettings.SavedFontName;

                if (CurrentAppType == AppType.CableWrap)
                {
                    if (_launchWrapSetup)
                    {
                        SetWrapType();
                    }

                    // Zoneless cable wraps start with AutoFit on; the continuous landscape check
                    // below can still clear it.
                    properties.RichTextProperties.AutoFit = true;

                    if (settingsModel is DefaultSettingsCableWrapModel cableWrapModelThatHasRowsAndLegend)
                    {
                        // Here any cable wrap settings model gets top vertical alignment, not only
                        // the CableWrapFlag type as in the zoned branch.
                        properties.StackedTextProperties.VerticalAlignment = VerticalAlignment.Top;
                        labelDesignFile.WrapType = cableWrapModelThatHasRowsAndLegend.WrapType;
                    }

                    if ((partInfo.IsContinuous) &&
                        (partInfo.OutputOrientation == LabelOutputOrientation.Landscape) &&
                        EditorControl.EditorSurfaceInstance.AllowResizeLabelOnAutoSize)
                    {
                        properties.RichTextProperties.AutoFit = false;
                    }
                }
                else if (CurrentAppType == AppType.CableWrapSleeve || CurrentAppType == AppType.Custom)
                {
                    if ((partInfo.IsContinuous) &&
                        (partInfo.OutputOrientation == LabelOutputOrientation.Landscape) &&
                        EditorControl.EditorSurfaceInstance.AllowResizeLabelOnAutoSize)
                    {
                        properties.RichTextProperties.AutoFit = false;
                    }
                    else
                    {
                        properties.RichTextProperties.AutoFit = AppSettings.GetAutofitPreference(settingsModel.ApplicationType);
                    }
                }
            }

            // SetupLinemodeLabel runs after every default property above has been set.
            EditorControlInstance.EditorSurfaceInstance.SetupLinemodeLabel(labelDesignFile.UdfDesign, labelDesignFile.PartInfo);
        }
        else
        {
            // Outside line mode only the font is set, from the saved size and name, and alignment
            // and autofit keep their defaults.
            if (part.Zones.Count > 0)
            {
                foreach (var labelZoneInfo in part.Zones)
                {
                    var defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties(labelZoneInfo.Id);
                    defaultProperties.FontProperties.FontSize =
                        Convert.ToDouble(AppSettings.SavedFontSize);

                    defaultProperties.FontProperties.FontFamily = AppSettings.SavedFontName;
                }
            }
            else
            {
                var defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties();

                defaultProperties.FontProperties.FontSize = Convert.ToDouble(AppSettings.SavedFontSize);
                defaultProperties.FontProperties.FontFamily = AppSettings.SavedFontName;
            }
        }

        // The label is displayed only after all default properties are in place.
        EditorControlInstance.DisplayLabel(labelDesignFile.UdfDesign, labelDesignFile.PartInfo);

        if (settingsModel.IsWiremarkMode)
        {
            // Send -1 to use the entire universe to search for unused wiremark numbers instead of just the current document.
            EditorControlInstance.EditorSurfaceInstance.SetInitialLabelWiremarkModeOn(-1);
        }

        // Frame settings are copied to the surface only for graphic-mode labels.
        if (settingsModel.IsGraphicMode)
        {
            EditorControlInstance.EditorSurfaceInstance.Frame = frameType;
            EditorControlInstance.EditorSurfaceInstance.FrameWidth = frameWidth;
            EditorControlInstance.EditorSurfaceInstance.IsFramePrint = isFramePrint;
            EditorControlInstance.EditorSurfaceInstance.IsFrameCut = isFrameCut;
        }

        EditorControlInstance.EditorSurfaceInstance.IsRunningTemplate = false;
        // The add-objects drawer flag can only be cleared here, never set: if it is already true
        // it becomes CanAddObjects, so the drawer is not requested for designs that cannot take
        // objects.
        if (_needToDisplayAddObjectsDrawerOnNewLabelCreation)
        {
            _needToDisplayAddObjectsDrawerOnNewLabelCreation = CanAddObjects;
        }

        // Old WYSIWYG LabelDesigner uses 'SelectedRibbonColor' rather than the new way of storing color in the frame/props.
        // This is still used by the legacy printing renderers.
        labelDesignFile.SelectedRibbonColor = settingsModel.RibbonColor;

        // Zone 0 should always exist, and the new CymeNia rendering stack relies on retrieving properties
        // from the top left zone to generate the background. Legacy WYSIWYG LabelDesigner (used by mobile prior
        // to 9.1.1) would default this to white, which causes the printed output to have white objects on a
        // colored background unless the user manually goes to the label setup menu. This change should make
        // sure that it matches perfectly with WYSIWYG LabelDesigner unless the user intentionally modifies it afterwards.
        var defaultObjectProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties();
        // Fore and back colors both take the ribbon color, and polylines are filled, so new
        // objects match the background defaults described above.
        defaultObjectProperties.LabelEntityProperties.ForeColor = settingsModel.RibbonColor;
        defaultObjectProperties.LabelEntityProperties.BackColor = settingsModel.RibbonColor;
        defaultObjectProperties.PolyLineProperties.IsFilled = true;

        // Every object already in the design is recolored to the ribbon color, so content built by
        // BuildLabel matches the new defaults.
        EditorSurface.ChangeAllObjectsToColor(EditorControlInstance.EditorSurfaceInstance.LabelDesign, settingsModel.RibbonColor, null, true);

        // These notifications update bindings whose values depend on the design and settings just
        // applied.
        OnPropertyChanged(nameof(IsGraphicMode));
        OnPropertyChanged(nameof(CanAddObjects));
        OnPropertyChanged(nameof(CanSetupLabel));
        OnPropertyChanged(nameof(LabelDimensions));
        OnPropertyChanged(nameof(IsBreakerBox));
        OnPropertyChanged(nameof(IsTerminalBlock));
        OnPropertyChanged(nameof(IsWrap));
        OnPropertyChanged(nameof(IsPatchPanel));
        OnPropertyChanged(nameof(IsFlag));

        // Clearing the callback on every new label stops a previous label's sequencing from
        // carrying over; dual-entity settings set it again below.
        MobileDataLayoutManager.GetEntitiesCallback = null; // Default for no sequencing, probably need for other apps later.
        
        // Breaker box, terminal block and patch panel labels each get app data on the design,
        // created if absent and seeded with the last-used or default model settings.
        if (IsBreakerBox)
        {
            BreakerBoxModelAppData
                .GetAppDataInstance(LabelDesignFile.Instance.UdfDesign, createIfNotExists: true)
                .BreakerBoxModels
                .Add(AppSettings.LastUsedOrDefaultBreakerBoxModelSettings);
        }

        if (IsTerminalBlock)
        {
            TerminalBlockModelAppData
                .GetAppDataInstance(LabelDesignFile.Instance.UdfDesign, createIfNotExists: true)
                .TerminalBlockModels
                .Add(AppSettings.LastUsedOrDefaultTerminalBlockModelSettings);
        }
        if(IsPatchPanel)
        {
            PatchPanelModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign, createIfNotExists: true).PatchPanelModels.Add(AppSettings.LastUsedOrDefaultPatchPanelModelSettings);
        }

        var settings = CurrentSettingsModel;

        // Dual-entity settings supply the entities for sequences or spreadsheets; the callback
        // captures the model and forwards row count, label number and prototype entity unchanged.
        if ((settings is DualEntitySettingsBaseModel dualEntitySettingsBaseModel))
        {
            MobileDataLayoutManager.GetEntitiesCallback = (totalNumberOfRows, labelNumber, prototypeEntity) =>
            {
                return dualEntitySettingsBaseModel.GetEntitiesForSequenceOrSpreadsheet(totalNumberOfRows, labelNumber, prototypeEntity);
            };
        }
        
        // The chosen part is recorded as recently used for its application type.
        RecentPartsPerAppManager.AddRecentPartForApp(
            settingsModel.ApplicationType,
            settingsModel.YNumber);

        // Undo history is cleared so none of the setup changes above can be undone by the user.
        EditorControlInstance.EditorSurfaceInstance.ClearUndoHistory();

        _labelCreatedOrFinishedLoading = true;

        // A new label is flagged as a blank template and gets a fresh GUID as its id.
        labelDesignFile.IsBlankTemplate = true;
        labelDesignFile.LabelDesignFileId = Guid.NewGuid().ToString();

        // DoFinishSetup enables the one-time work in FinishSetup; the 5 ms timer keeps calling
        // FinishSetup until it returns false.
        DoFinishSetup = true;
        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), FinishSetup);
    }

    /// <summary>
    /// Only changes to the four persisted print and cut settings mark the label as modified, and
    /// only when it is editable, is not a template, and the app's save setting is not
    /// SaveSetting_Never.
    /// </summary>
    void OnLabelDesignPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(LabelDesignFile.PersistedCutOption) ||
            e.PropertyName == nameof(LabelDesignFile.PersistedPrintAdjustment) ||
            e.PropertyName == nameof(LabelDesignFile.PersistedCutAfterRowValue) ||
            e.PropertyName == nameof(LabelDesignFile.PersistedUsePrinterSettings))
        {
            if (!IsReadOnly &&
                !LabelDesignFile.Instance.IsTemplate &&
                AppSettings.LabelSaveSetting != SaveSettingEnum.SaveSetting_Never)
            {
                _userModifiedLabel = true;
                _fileSaveNeeded = true;
            }
        }
    }

    /// <summary>
    /// Thumbnails are never shown for labels with data validation objects or in the PatchPanel app.
    /// Otherwise, comm-port app labels, multiple label sets and multi-column parts always show
    /// them. For two or more label contents, the file's ShowThumbnails header decides: "false" (any
    /// case) hides them and "true" shows them. A missing or empty header falls back to
    /// AppSettings.ShowThumbnails. AllowPopupMenu is raised in every case.
    /// </summary>
    private void CheckIfShouldShowThumbnails(LabelDesignFile labelDesignFile)
    {
        // TryGetValue leaves the value null when the header is absent, which the check below
        // treats as "use the app setting".
        labelDesignFile.HeaderData.TryGetValue("ShowThumbnails", out var showThumbnailsValue);
        // Hide the thumbnail for template labels.
        if (!LabelDesignFile.Instance.HasDataValidationObjects && CurrentAppType != AppType.PatchPanel)
        {
            if (labelDesignFile.IsBwsDataCommPortIdApp || //always show thumbnails for communit port by appid labels
                labelDesignFile.HasMultipleLabelSets || //always show thumbnails for multiple label sets
                (LabelDesignFile.Instance?.PartInfo is not null && labelDesignFile.PartInfo.IsMultiColumn) ||
                // Show Thumbnails if settings = CUSTOM and showthumbnails setting is true, or
                // if no setting is saved in the file, then use the AppSettings setting as a default, or
                // show thumbnails for multiple label sets.

                (labelDesignFile.UdfDesign.FirstSide.LabelContents.Count >= 2 &&
                    (!string.Equals(showThumbnailsValue, "false", StringComparison.InvariantCultureIgnoreCase)
                     && (string.Equals(showThumbnailsValue, "true", StringComparison.InvariantCultureIgnoreCase) || (string.IsNullOrEmpty(showThumbnailsValue) && AppSettings.ShowThumbnails)) //file settings overwrite default behavior
                    )
                )
            )
            {
                AssignThumbnailPresenterContent();
            }
        }
        OnPropertyChanged(nameof(AllowPopupMenu));
    }

    /// <summary>
    /// When the preview area changes height, the current selection is panned again so it stays
    /// visible above the preview.
    /// </summary>
    void OnResizePreviewHeight()
    {
        PanEntityUnderPreview(_currentlySelectedEntity);
    }

    /// <summary>
    /// The editor surface raises this event with the entity to keep visible, and it is handled the
    /// same way as a preview resize.
    /// </summary>
    void EditorSurface_PanEntityUnderPreviewAreaEvent(object sender, EntityBase e)
    {
        PanEntityUnderPreview(e);
    }

    /// <summary>
    /// The handler removes itself when navigating to HomePage, so it stops receiving events after
    /// the editor is left that way.
    /// </summary>
    private void CustomNavigation_BeforeNavigation(object sender, Navigation.CustomNavigationEventArgs e)
    {
        if (e.ToPage is HomePage)
        {
            Common.CustomNavigation.BeforeNavigation -= CustomNavigation_BeforeNavigation;
        }
    }

    /// <summary>
    /// Timer callback with the same readiness test as FinishSetup. Because &amp;&amp; binds tighter
    /// than ||, it proceeds when the surface has width and there is no footer, or when a footer
    /// exists whose scroll view has width or height. With no footer it does nothing and stops the
    /// timer by returning false.
    /// </summary>
    private bool FinishRibbonFooterSetup()
    {
        // EditorControlInstance.EditorSurfaceInstance.Height property isn't set until second OnSizeAllocated().
        if ((EditorControl.EditorSurfaceInstance.Width > 0) && (RibbonFooter is null) ||
                                                                (RibbonFooter is not null) &&
                                                                ((RibbonFooter.ScrlMain.Width > 0) || (RibbonFooter.ScrlMain.Height > 0)))
        {
            if (RibbonFooter is not null)
            {
                // In portrait the editor's margin is cleared when a footer is present.
                if (!DeviceIsLandscape)
                {
                    EditorControl.Margin = new Thickness(0);
                }

                // The add button is hidden for comm-port app labels and ELM Lite. For breaker
                // boxes, add and delete follow whether the part is continuous. Other cases keep
                // the footer's own values.
                if (LabelDesignFile.Instance.IsBwsDataCommPortIdApp || IsELMLite)
                {
                    RibbonFooter.ShowAddButton = false;
                }
                else if (CurrentAppType == AppType.BreakerBox && LabelDesignFile.Instance.PartInfo is not null)
                {
                    RibbonFooter.ShowAddButton = RibbonFooter.CanDeleteLabels = LabelDesignFile.Instance.PartInfo.IsContinuous;
                }
                RibbonFooter.Initialize(EditorControl.EditorSurfaceInstance);
                // Initialize runs before scrolling, so the footer scrolls to the surface's
                // currently selected label.
                RibbonFooter.ScrollToChildLocation(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber);
                
                // The ELM Lite ribbon coaching is added only if no FirstTimeElmLiteRibbonView is
                // already in MainLayout, so repeated runs do not stack overlays.
                if (IsELMLite && FirstTimeCoachingManager.ShowFirstTimeElmLiteRibbonArea && !MainLayout.Children.OfType<FirstTimeElmLiteRibbonView>().Any())
                {
                    FirstTimeCoachingManager.SetUpFirstTimeElmLiteRibbonArea(MainLayout, RibbonFooter, _firstTimeBubbleScrims);
                }
            }
        }
        else
        {
            // EditorControlInstance.EditorSurfaceInstance.Height (and probably Width) need to be set to continue
            // with other setup operations, so keep this timer going until they're set bc this loop is faster than
            // waiting for OnSizeAllocated.
            return true;
        }

        return false;
    }

    private bool FinishSetup()
    {
        // EditorControlInstance.EditorSurfaceInstance.Height property isn't set until second OnSizeAllocated().
        if ((EditorControl.EditorSurfaceInstance.Width > 0) && (RibbonFooter is null) ||
                                                                (RibbonFooter is not null) &&
                                                                ((RibbonFooter.ScrlMain.Width > 0) || (RibbonFooter.ScrlMain.Height > 0)))
        {
            // DoFinishSetup limits the zoom, footer initialization and error checks to the first
            // ready pass after CreateNewLabel, since it is cleared at the end of that block.
            if (DoFinishSetup)
            {
                // ZoomToFit is called with an empty Size on both axes once the surface has a
                // measured width.
                EditorControl.ZoomToFit(ZoomType.Both, new Size(0, 0));
                RibbonFooter?.Initialize(EditorControlInstance.EditorSurfaceInstance);

                if (!IsReadOnly)
                {
                    // Out-of-zone checks and error selection run only for editable labels.
                    // Selection is fire-and-forget, so its failures are logged here instead of
                    // being thrown into the timer.
                    CheckLabelsForOutOfZoneErrors();
                    SelectNextLabelWithError().SafeFireAndForget(ex =>
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, "Error when selecting next label with error");
                    });
                }

                DoFinishSetup = false;
            }

            // Edit mode opens only for non-graphic labels, and CableWrap skips it except on
            // phones.
            if (!IsGraphicMode)
            {
                if (CurrentAppType != AppType.CableWrap || DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    ShowEditMode();
                }
            }

            // A supply change stored while setup was pending is taken and the field is cleared
            // before it is handled, so the stored value is processed once.
            if (_yNumberFromLoadedSupplyChanged is not null)
            {
                var value = _yNumberFromLoadedSupplyChanged;
                _yNumberFromLoadedSupplyChanged = null;
                OnLoadedSupplyChanged(value);
            }

            // The voice service is told the label is ready only outside ELM Lite and while it is
            // in setup mode.
            if (!IsELMLite && _syranexVoiceService is not null && _syranexVoiceService.IsInSetUpMode)
            {
                _syranexVoiceService.LabelReady(this, _printerStatusView);
            }
        }
        else
        {
            // EditorControlInstance.EditorSurfaceInstance.Height (and probably Width) need to be set to continue
            // with other setup operations, so keep this timer going until they're set bc this loop is faster than
            // waiting for OnSizeAllocated.
            return true;
        }

        return false;
    }

    /// <summary>
    /// The wrap type comes from the last part discovered in the selected printer. With no selected
    /// printer or no discovered part nothing changes. If the part's Y number cannot set the wrap
    /// type, it falls back to Continuous. On success base.OnAppearing is called.
    /// </summary>
    private void SetWrapType()
    {
        LabelPartInfo lastDiscoveredPart = null;
        if (AppSettings.SelectedPrinterInformation is not null)
        {
            lastDiscoveredPart = PrinterConnectionHelper.GetLastDiscoveredPartInPrinter(AppSettings.SelectedPrinterInformation);
        }
        if (lastDiscoveredPart is not null)
        {
            if (CurrentSettingsModel is DefaultSettingsCableWrapModel cableWrapModel)
            {
                if (cableWrapModel.InitializeWrapTypeBasedOnPart(lastDiscoveredPart.DefaultYNumber))
                {
                    base.OnAppearing();
                }
                else
                {
                    // Fall back to the (typical) continuous wrap setting.
                    cableWrapModel.WrapType = DefaultSettingsCableWrapModel.WrapTypes.Continuous;
                }
            }
        }
    }

    /// <summary>
    /// Returns early if any label on the first side has out-of-zone errors. Otherwise it uses the
    /// first ZoneContainerEntity in the active region, and the keypad opens only when every nested
    /// rich text entity is empty, wiremark-generated or static.
    /// </summary>
    private void ShowEditMode()
    {
        foreach (var labelContent in LabelDesignFile.Instance.UdfDesign.FirstSide.LabelContents)
        {
            if (LabelEntitiesWithOutOfZoneErrors(labelContent).Any())
            {
                return;
            }
        }

        var dataValidationZoneContainerEntity =
            EditorControlInstance.EditorSurfaceInstance.ActiveRegion.LabelEntities.OfType<ZoneContainerEntity>()
                .FirstOrDefault();

        if (dataValidationZoneContainerEntity is not null)
        {
            var shouldShowKeypad = true;
            // GetAllEntities collects nested rich text entities, while the later search for an
            // entity to select looks only at the container's direct children.
            var textRichTextEntities = dataValidationZoneContainerEntity.LabelEntities.GetAllEntities().OfType<RichTextEntity>().ToList();

            foreach (var textRichTextEntity in textRichTextEntities)
            {
                // A single user-editable entity that already has text is enough to skip the
                // keypad.
                if (textRichTextEntity.Value.Text != string.Empty &&
                    !textRichTextEntity.IsWiremarkGenerated() &&
                    !TemplateObjectHelper.IsStatic(textRichTextEntity))
                {
                    shouldShowKeypad = false;
                    break;
                }
            }

            if (shouldShowKeypad)
            {
                RichTextEntity firstRichTextEntity = null;
                // The entity to select is the first direct child that is rich text with no pick
                // list, not wiremark-generated and not static.
                foreach (var entity in dataValidationZoneContainerEntity.LabelEntities)
                {
                    if (!TemplateObjectHelper.GetHasPickList(entity as EntityWithDynamicProperties) &&
                        entity is RichTextEntity richTextEntity &&
                        !richTextEntity.IsWiremarkGenerated() &&
                        !TemplateObjectHelper.IsStatic(richTextEntity))
                    {
                        firstRichTextEntity = entity as RichTextEntity;
                        break;
                    }
                }

                if (firstRichTextEntity is not null)
                {
                    if (!IsELMLite && _syranexVoiceService is not null && _syranexVoiceService.IsInSetUpMode)
                    {
                        // Text titles with nothing entered yet will trigger keypad event; avoid re-triggering.
                        return;
                    }
                    // The shape lookup can return null, for example with no selected label; then
                    // nothing is selected and no preview opens.
                    var shape = EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel?.GetShapeFromEntity(firstRichTextEntity);
                    if (shape is not null)
                    {
                        EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel?.SelectShape(shape);

                        _currentlySelectedEntity = firstRichTextEntity;
                        // The dark scrim is shown before the text preview content is built, and
                        // the top bar input switches to text whether or not preview content was
                        // created.
                        PreviewAreaDarkScrim.IsVisible = true;
                        var previewAreaContent = CreatePreviewAreaContent(_currentlySelectedEntity, InputDataType.Text);
                        if (previewAreaContent is not null)
                        {
                            DisplayPreviewAreaContent(previewAreaContent);
                        }
                            
                        TopBarInputTypeContent.SetTextInputType(InputDataType.Text);
                    }
                }
            }
        }
    }
}
