/*
 * Loads an opened label design into the editor page and decides whether editing can go on. It
 * checks the design against features the editor does not support, and it either stops with a
 * warning or strips and unbinds those parts before continuing. It then sets the page's fields, the
 * editor surface options, the zone and frame defaults and the printer status view from the file's
 * header and part data. Per-load flags are reset at the start. Some warning flags live on the page
 * and are never cleared here, so those warnings show at most once per page instance across loads.
 * Each popup shown during loading is wrapped by hiding the loading spinner and showing it again
 * afterwards.
 */
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.UI.Mobile;
using BelneNor.BaseClasses;
using BelneNor.Constants;
using BelneNor.Data;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.PartialViews;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using PE.Common.Framework;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Shapes;
using PE.UDF.Extension_Methods;
using CymeNia.Common;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Databinding.SerializedData;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LoadedFileSuccess = BelneNor.Enumeration.LoadedFileSuccess;
using PrinterData = CymeNia.Common.Framework.PrinterData;


using static BelneNor.PartialViews.PrinterStatusView;

namespace BelneNor.Pages;

/// <summary>
/// Editor page.
/// </summary>
public partial class EditorPage : BaseContentPage
{
    #region Private Functions

    /// <summary>
    /// Returns WarningGiven for a null file, a two-sided template or a serialized counter (unless
    /// reloading), and Failed for a custom part whose printer driver header is i7500. Every other
    /// path returns Successful, because loadedFileSuccess is never reassigned after it is set. The
    /// multi-colour, read-only and other warnings let loading continue. Exceptions are not caught
    /// here, apart from the pre-print download, so they reach the caller after the finally block
    /// runs. When reloading, the counter, data-source, pre-print and per-entity passes are skipped.
    /// </summary>
    private async Task<LoadedFileSuccess> LoadFile(BelneNor.Models.LabelDesignFile? labelDesignFile, string localFilePath,
        OpenFromLocation openFromLocation = OpenFromLocation.DoNotTrack, bool hideLoadingSpinner = true, bool isReloadingFile = false)
    {
        LoadedFileSuccess loadedFileSuccess;
        // The flag is cleared for the new file. Later steps set it again only if loading changed
        // the design: the pre-print image update or a font substitution.
        _fileSaveNeeded = false;
        loadedFileSuccess = LoadedFileSuccess.Successful;

        try
        {
            if (labelDesignFile is null)
            {
                // The popup's callback clears LastOpenedLabelPath, so the broken path is not
                // offered again. A successful load sets that path further down.
                await Common.CustomNavigation.OpenPopupMessage("Error".Localize(),
                    "MainPage_ErrorLoadingFile".Localize(), null, null, false, () => { AppSettings.LastOpenedLabelPath = string.Empty; }, null, false);

                return LoadedFileSuccess.WarningGiven;
            }

            // A new save helper is built for each load and bound to SaveInternal.
            _saveFileHelper = new SaveFileHelper(SaveInternal);

            // This subscription is how the page hears about later changes to this design object.
            labelDesignFile.PropertyChanged += OnLabelDesignPropertyChanged;

            // Undo history is cleared so that undo cannot step back into the file that was open
            // before.
            EditorControlInstance.EditorSurfaceInstance.ClearUndoHistory();

            if (labelDesignFile.HasMultipleLabelSets)
            {
                // NOTE: Set back to default selection - label header - to ensure shown data matches with export file that will be uploaded to E250 or DAS.
                // Reason is that label headers as well as patch panel can be provided as a defulat in BWS.
                // On export both label header and patch panel(especially when IsolatedLabelHeader set) might result in a conflic as the latest design set to PersistedActiveMultiDesignIndex,
                // or the inverse evaulat in this case

                if (_isShowingPatchPanelWiremarkLabels)
                {
                    // Index 1 is chosen while patch panel wiremark labels are showing, and index 0
                    // (the label header) otherwise.
                    labelDesignFile.SetActiveMultiDesignAndHeader(1);
                }
                else
                {
                    labelDesignFile.SetActiveMultiDesignAndHeader(0);
                }
            }

            // These notifications make bindings re-read the values that depend on the newly loaded
            // file. Without them the toolbar and setup commands would keep the previous file's
            // state.
            OnPropertyChanged(nameof(LabelDesignFile.IsTemplate));
            OnPropertyChanged(nameof(LabelDesignFile.HasMultipleLabelSets));
            OnPropertyChanged(nameof(CanSetupLabel));
            OnPropertyChanged(nameof(CanAddObjects));
            OnPropertyChanged(nameof(IsBreakerBox));
            OnPropertyChanged(nameof(IsTerminalBlock));
            OnPropertyChanged(nameof(IsWrap));
            OnPropertyChanged(nameof(IsPatchPanel));
            OnPropertyChanged(nameof(IsFlag));
            OnPropertyChanged(nameof(CanSaveLabelAs));

            // DoNotTrack is the default, so only callers that pass a location are counted in
            // analytics.
            if (openFromLocation is not OpenFromLocation.DoNotTrack)
            {
                LogOpenFileAnalytics(localFilePath, openFromLocation);
            }

            if (labelDesignFile.IsVoiceCreatedLabel)
            {
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogCommonEventFromKey("voice");
                });
            }

            // Only the first side is edited. A template with a second side is rejected outright:
            // the app returns to HomePage and nothing more is loaded.
            if (labelDesignFile.UdfDesign.Regions.Count > 1)
            {
                if (labelDesignFile.IsTemplate)
                {
                    await Common.CustomNavigation.PopToPageAsync(typeof(HomePage));
                    await Common.CustomNavigation.OpenPopupMessage("LabelEditorPage_UnsupportedDesign".Localize(),
                        "Two_Sided_Template_Warning".Localize());
                   
                    AnalyticsHelper.TryLogAnalytics(() =>
                    {
                        Common.Analytics?.LogEvent(ErrorEventModel.CreateNotSupportedEvent(ErrorEventModel.FeatureType.TwoSidedTemplate));
                    });

                    return LoadedFileSuccess.WarningGiven;
                }

                // The warning is given only if the second side holds something that would be lost.
                // In line mode that means a rich-text entity with non-empty text. Otherwise it
                // means any non-container entity. The warning can be switched off through
                // ShowTwoSidedPartWarning.
                if (AppSettings.ShowTwoSidedPartWarning &&
                    ((labelDesignFile.IsLineMode && labelDesignFile.UdfDesign.Regions[1].LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Any(t => !string.IsNullOrEmpty(t.Value.Text))) ||
                    (!labelDesignFile.IsLineMode && labelDesignFile.UdfDesign.Regions[1].LabelEntities.GetNonContainerEntities().Any())))
                {
                    await Common.CustomNavigation.HideLoadingSpinner();
                    await Common.CustomNavigation.OpenPopupMessage("Warning".Localize(), 
                        "Two_Sided_Part_In_BWS_File".Localize(), "CloseTemplateView_GotIt".Localize());
                    await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
                }

                // Only the region at index 1 is removed. A design with two regions is left with
                // just the first one.
                labelDesignFile.UdfDesign.Regions.RemoveAt(1);
            }

            // Manual supply not supported for I7500
            if (labelDesignFile.PartInfo.IsCustom && labelDesignFile.HeaderData.ContainsKey("PrinterDriverName") && labelDesignFile.HeaderData["PrinterDriverName"] == "i7500")
            {
                // A custom (manual) supply with the i7500 driver name in the header ends the load
                // with Failed, after the popup and an analytics event.
                await Common.CustomNavigation.HideLoadingSpinner();
                await Common.CustomNavigation.OpenPopupMessage(title: "ManualSupply_NotSupported".Localize(), message: "ManualSupplyLoaded_Error".Localize());
                await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogEvent("Error", "Entity Not Supported", $"Manual supply for i7500 not supported");
                });

                return LoadedFileSuccess.Failed;
            }

            // Entities use more than one color, but the selected printer is unknown or monochrome.
            if (labelDesignFile.UdfDesign.FirstSide.LabelEntities.Select(p => p.ForeColor).Distinct().Count() > 1 &&
                (AppSettings.SelectedPrinterInformation == null || AppSettings.SelectedPrinterInformation.PrinterData.ColorType == CymeNia.Common.ColorType.Monochrome))
            {
                // This case only warns and logs; loading continues. The check is that more than
                // one distinct ForeColor exists on the first side while no printer is selected or
                // the printer is monochrome.
                await Common.CustomNavigation.HideLoadingSpinner();
                await Common.CustomNavigation.OpenPopupMessage("LabelEditorPage_UnsupportedDesign".Localize(),
                    "LabelEditorPage_UnsupportedMultiColorPart".Localize());
                await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogEvent("Error", "Entity Not Supported", $"Entity Not Supported: Multi-color");
                });
            }

            // Files flagged as BWS data-comm port ID apps open read-only. The warning below is
            // shown once per page instance and never for templates.
            IsReadOnly = labelDesignFile.IsBwsDataCommPortIdApp;

            // The add-objects drawer is queued only for non-template files that allow adding
            // objects and are not in the cable flag app type.
            _needToDisplayAddObjectsDrawerOnNewLabelCreation = !labelDesignFile.IsTemplate && CanAddObjects && CurrentAppType is not AppType.CableFlag;
            if (IsReadOnly && !_readOnlyWarningMessageWasAlreadyDisplayed && !labelDesignFile.IsTemplate)
            {                
                _readOnlyWarningMessageWasAlreadyDisplayed = true;
                await Common.CustomNavigation.HideLoadingSpinner();
                
                await Common.CustomNavigation.OpenPopupMessage("EditorPage_AdvancedFileCaption".Localize(),
                    "EditorPage_AdvancedFileMessage".Localize());
                
                await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
            }

            // The predicate accepts every scheme, so any data scheme whose adapter type is the
            // serialized counter causes a return to HomePage and ends the load with WarningGiven.
            // This check is skipped on reload.
            if (!isReloadingFile && labelDesignFile.UdfDesign.GetDataSchemes(scheme => true).Any(scheme => scheme.DataAdapter.TypeId.Equals(DataBindingConstants.SerializedCounterDataAdapterTypeId)))
            {
                await Common.CustomNavigation.PopToPageAsync(typeof(HomePage));
                await Common.CustomNavigation.OpenPopupMessage("LabelEditorPage_UnsupportedCounter".Localize(),
                    "LabelEditorPage_UnsupportedSerializedCounter".Localize(), "OK".Localize(), null, false, null, null, false);

                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogEvent("Editing", "Entity Not Supported", $"Entity Not Supported: Counters");
                });

                return LoadedFileSuccess.WarningGiven;
            }

            if (!isReloadingFile)
            {
                // This flag is shared with the serialized-adapter check in the entity loop. Either
                // place can show the unsupported data-source popup, and it appears at most once
                // per page instance.
                if (DataBindingFactory.HasUnsupportedSchemeOrAdapter && !_unsupportedDatasourceWarningMessageAlreadyDisplayed)
                {
                    _unsupportedDatasourceWarningMessageAlreadyDisplayed = true;
                    await Common.CustomNavigation.HideLoadingSpinner();
                    await Common.CustomNavigation.OpenPopupMessage("EditorPage_AdvancedFileCaption".Localize(),
                        "EditorPage_UnsupportedDatasourceMessage".Localize(), "OK".Localize());
                    await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
                }

                // The image is fetched only for a pre-printed part whose first template region
                // does not already hold a pre-printed graphic.
                if (labelDesignFile.PartInfo.IsPrePrinted && !(labelDesignFile.UdfDesign.TemplateRegions.Any() &&
                    labelDesignFile.UdfDesign.TemplateRegions.First().LabelEntities.Any(e => e.IsPreprintedGraphic())))
                {
                    // Reload the pre-printed image in islated temp folder
                    // Header.Download(get from cache)
                    // update image in BelneNor.Models.LabelDesignFile
                    try
                    {
                        // The download is keyed by the part's DefaultYNumber. The returned cached
                        // path is what the surface uses as the header image.
                        var cachedFilePath = await PrePrintImageHelper.DownloadPrePrintAsync(labelDesignFile.PartInfo.DefaultYNumber);

                        // With no template region to hold the image, an empty copy of the first
                        // region is added. Its entities and contents are cleared so that only its
                        // layout is kept.
                        if(labelDesignFile.UdfDesign.TemplateRegions.Count is 0)
                        {
                            // SF-17534: Accompanied by PE-2312.
                            var templateRegion = labelDesignFile.UdfDesign.Regions.First().Clone(false);
                            templateRegion.LabelEntities.Clear();
                            templateRegion.LabelContents.Clear();
                            labelDesignFile.UdfDesign.TemplateRegions.Add(templateRegion);
                        }

                        PE.LabelEditor.Mobile.EditorSurface.UpdatePreprintedImage(labelDesignFile.UdfDesign, cachedFilePath);

                        _fileSaveNeeded = true; // To prevent updated data loss upon sleep mode when app in BG
                    }
                    catch (Exception ex)
                    {
                        // A failed download is logged and reported in a snackbar. Loading then
                        // continues without the pre-printed image.
                        ProxyLogger.Instance.Error(typeof(OpenFileHelper), ex, $"Failed to download pre-print header for Y-number: {labelDesignFile.PartInfo.DefaultYNumber}.");
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await Common.CustomNavigation.ShowSnackbarMessage("Failed to download pre-printed label header.");
                        });
                    }
                }

                // These two local flags limit each warning to one popup per load, however many
                // entities match.
                bool barcodeHumanReadableErrorDisplayed = false;
                bool advancedRepeatPatternWarningDisplayed = false;
                // This walks the non-container entities of every remaining region.
                foreach (var entity in labelDesignFile.UdfDesign.Regions.SelectMany(r => r.LabelEntities.GetNonContainerEntities()))
                {
                    if (!barcodeHumanReadableErrorDisplayed && entity is BarcodeEntity barcode && barcode.HasHumanReadableEntities())
                    {
                        await Common.CustomNavigation.HideLoadingSpinner();
                        await Common.CustomNavigation.OpenPopupMessage("LabelEditorPage_AdvancedBarcode".Localize(),
                            "LabelEditorPage_UnsupportedBarcodeHumanReadableFreeText".Localize(), "OK".Localize());
                        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

                        AnalyticsHelper.TryLogAnalytics(() =>
                        {
                            Common.Analytics?.LogEvent("Editing", "Entity Not Supported", $"Entity Not Supported: Barcodes with Free Text");
                        });

                        barcodeHumanReadableErrorDisplayed = true;
                    }

                    // Pre-printed graphics keep their colours, because monochrome conversion is
                    // switched off for them.
                    if (entity is ImageEntity monoChromeImageEntity && monoChromeImageEntity.IsPreprintedGraphic())
                    {
                        monoChromeImageEntity.MonochormizeImage = false;
                    }

                    // The warning fires when an entity uses a copy layout other than Standard, or
                    // when it is a copied rich-text entity inside a wiremarked zone container.
                    if (!advancedRepeatPatternWarningDisplayed && 
                        ((entity.GetObjectCopiedLayoutType(out ObjectCopyLayoutType? layoutType) && layoutType is not ObjectCopyLayoutType.Standard)
                        || (entity.IsEntityObjectCopied() && entity is RichTextEntity { ParentZoneContainer: not null } rte && rte.ParentZoneContainer.IsWiremarked)))
                    {
                        advancedRepeatPatternWarningDisplayed = true;
                        await Common.CustomNavigation.HideLoadingSpinner();
                        await Common.CustomNavigation.OpenPopupMessage("EditorPage_AdvancedRepeatPatternTitle".Localize(),
                            "EditorPage_AdvancedRepeatPatternMessage".Localize(), "OK".Localize());
                        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

                        AnalyticsHelper.TryLogAnalytics(() =>
                        {
                            Common.Analytics?.LogEvent("Editing", "Entity Not Supported", $"Entity Not Supported: Object copies advanced repeat pattern");
                        });

                        // SF-7855: Turn off Fill to fit for zone containers, so zone containers will be split, instead of being placed on top of each other.
                        labelDesignFile.UdfDesign.RemoveAdvancedObjectCopiesProperties();
                        // The design-wide cleanup runs once, at the first match, together with the
                        // warning.
                        UpdateZoneContainerEntitiesHelper.TurnOffObjectCopiesForWiremarkedZones(labelDesignFile.UdfDesign);
                    }

                    if(entity is BarcodeEntity barcodeEntity && labelDesignFile.IsPromptAtPrint())
                    {
                        // For prompt-at-print files, line breaks are removed from barcode values.
                        // The "\r" pass catches carriage returns left over when
                        // Environment.NewLine is "\n". For example, "A\r\nB" becomes "A\rB" after
                        // the first Replace and "AB" after the second.
                        barcodeEntity.Value = barcodeEntity.Value.Replace(Environment.NewLine, string.Empty).Replace("\r", string.Empty);
                    }

                    if (entity is IDataBoundEntity dataBoundEntity)
                    {
                        // When the factory reports an unsupported scheme or adapter, every
                        // data-bound entity is unbound. The rest of the checks for that entity are
                        // skipped.
                        if (DataBindingFactory.HasUnsupportedSchemeOrAdapter)
                        {
                            dataBoundEntity.Unbind();
                            continue;
                        }

                        // Get adapter and check if it is a SerializedDataAdapter
                        var adapter = entity.GetAdapterIfDatabound(labelDesignFile.UdfDesign);
                        if (adapter is SerializedDataAdapter serializedDataAdapter)
                        {
                            // Is > 2, because we replaced it with label set value when we opened the file
                            if (serializedDataAdapter.Counters.Count > 2)
                            {
                                // An adapter with more than two counters is unbound. For example,
                                // 3 counters unbinds the entity, while 2 counters leaves the
                                // binding in place.
                                dataBoundEntity.Unbind();

                                if (!_unsupportedDatasourceWarningMessageAlreadyDisplayed)
                                {
                                    _unsupportedDatasourceWarningMessageAlreadyDisplayed = true;
                                    await Common.CustomNavigation.HideLoadingSpinner();
                                    await Common.CustomNavigation.OpenPopupMessage("EditorPage_AdvancedFileCaption".Localize(),
                                        "EditorPage_UnsupportedDatasourceMessage".Localize(), "OK".Localize());
                                    await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
                                }
                            }
                        }
                    }
                }
            }
        
            if (labelDesignFile.IsTemplate)
            {
                // The template path is kept in its own field, which is separate from the display
                // file name set below.
                _templateFilepath = localFilePath;
            }
        
            // How the display name is formed depends on where the file is. A file directly in the
            // user files directory shows its bare name; for example, the directory plus
            // "Cable1.lbl" shows "Cable1.lbl". On iOS the name is a path relative to the user
            // files directory. In ELM Lite the extension is dropped. Otherwise the full path is
            // used.
            if (Path.GetDirectoryName(localFilePath) == AppSettings.ApplicationUserFilesDirectoryPath)
            {
                labelDesignFile.FileName = Path.GetFileName(localFilePath);
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                var localFileService = Common.GetInstance<ILocalFileService>();
                labelDesignFile.FileName = localFileService.GetRelativePathFromUserFilesDirectory(localFilePath);
            }
            else if (IsELMLite)
            {
                labelDesignFile.FileName = Path.GetFileNameWithoutExtension(localFilePath);
            }
            else
            {
                labelDesignFile.FileName = localFilePath;
            }
        
            OnPropertyChanged(nameof(FileName));

            // This records the path for the next start. It is the value the null-file popup
            // clears.
            AppSettings.LastOpenedLabelPath = localFilePath;
            var partsDb = Common.GetPartsDb();

            // The list is rebuilt on every load. Printer type IDs that are not in the parts
            // database are skipped, and the ones that are found get the database name written back
            // onto the part info.
            _printerTypes = [];
            foreach (var printerType in labelDesignFile.PartInfo.PrinterTypes)
            {
                var printerTypeInfo = partsDb.GetPrinterTypeInfoById(printerType.Id);
                if (printerTypeInfo != null)
                {
                    _printerTypes.Add(printerTypeInfo);
                    printerType.Name = printerTypeInfo.Name;
                }
            }

            // A part counts as supported if it equals a database part or if its name appears among
            // any part's related part names.
            var isPartSupported = partsDb.Parts.Any(p => p.Equals(labelDesignFile.PartInfo)) || partsDb.Parts.SelectMany(p => p.RelatedParts.Select(rp => rp.PartName)).Contains(labelDesignFile.PartInfo.Name);
            // As a fallback, the part also counts as supported if any resolved printer type name
            // matches a known printer driver name. Either test passing is enough.
            var ppSupported = _printerTypes.Select(p => p?.Name).Intersect(PrinterData.PrinterDataList.Select(q => q.DriverName)).Any();
            var isSupportedPrinterPart = isPartSupported || ppSupported;

            if (!isSupportedPrinterPart && !_printerNotSupportedWarningMessageWasAlreadyDisplayed)
            {
                _printerNotSupportedWarningMessageWasAlreadyDisplayed = true;
                await Common.CustomNavigation.HideLoadingSpinner();
                await Common.CustomNavigation.OpenPopupMessage("LabelEditorPage_UnexpectedSupply".Localize(), "LabelEditorPage_UnsupportedPrinterDetail".Localize());
                await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogEvent(ErrorEventModel.CreateNotSupportedEvent(ErrorEventModel.FeatureType.Printer));
                });

                // This flag is set here but not cleared anywhere in this method. CanSetupLabel is
                // refreshed so that the setup command reflects it.
                _partNotFoundInPartsDb = true;
                OnPropertyChanged(nameof(CanSetupLabel));
            }

            if (labelDesignFile.IsBwsTerminalBlockApp)
            {
                // WasMultipleLabelSetRemovedOnOpen tells whether the file had wiremarker label
                // sets that were dropped on open.
                var fileHadMultipleLabelSets = labelDesignFile.WasMultipleLabelSetRemovedOnOpen;
                var fileHasBwsSpacers = DefaultSettingsTerminalBlockModel.HasBwsTerminalBlockSpacers(labelDesignFile);

                string? unsupportedBwsTbFeaturemessage = null;
                // The combined message is used when both features are present, and a specific
                // message when only one is. If neither is present, the message stays null and no
                // popup is shown.
                if (fileHadMultipleLabelSets && fileHasBwsSpacers)
                {
                    unsupportedBwsTbFeaturemessage = "LabelEditorPage_FileContainsBwsTerminalBlockWiremarkersSpacersMessage".Localize();
                }
                else if (fileHadMultipleLabelSets)
                {
                    unsupportedBwsTbFeaturemessage = "LabelEditorPage_FileContainsBwsTerminalBlockWiremarkersMessage".Localize();
                }
                else if (fileHasBwsSpacers)
                {
                    unsupportedBwsTbFeaturemessage = "LabelEditorPage_FileContainsBwsTerminalBlockSpacersMessage".Localize();
                }

                if (unsupportedBwsTbFeaturemessage is not null)
                {
                    await Common.CustomNavigation.HideLoadingSpinner();
                    await Common.CustomNavigation.OpenPopupMessage("LabelEditorPage_FileContainsBwsTerminalBlockFeatureNotSupportedTitle".Localize(), unsupportedBwsTbFeaturemessage);
                    await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
                }
            }

            // Setup launch requests are cleared so that a request from the previous file is not
            // carried into this one.
            _launchBreakerBoxSetup = false;
            _launchTerminalBlockSetup = false;
            _launchPatchPanelSetup = false;
            _launchWrapSetup = false;
            _launchFlagSetup = false;
            IsSupportedPrinterPart = isSupportedPrinterPart;

            // The settings model is built from the app type and the loaded file. Later steps read
            // it for wiremark mode and for the dual-entity checks.
            CurrentSettingsModel = AppSettings.CreateDefaultSettingsModel(CurrentAppType, null, labelDesignFile);
            // The callback is cleared first so that a previous file's model is not reused. It is
            // installed again only when the new model is a dual-entity model.
            MobileDataLayoutManager.GetEntitiesCallback = null;

            if (CurrentSettingsModel is DualEntitySettingsBaseModel dualEntitySettingsBaseModel)
            {
                MobileDataLayoutManager.GetEntitiesCallback = (arg1, arg2, arg3) =>
                {
                    return dualEntitySettingsBaseModel.GetEntitiesForSequenceOrSpreadsheet(arg1, arg2, arg3);
                };
            }

            // The trailer is suppressed by the app setting, or for wiremark mode with landscape
            // output orientation.
            labelDesignFile.PartInfo.DontPrintTrailer = AppSettings.DontPrintTrailerKey || (CurrentSettingsModel.IsWiremarkMode
                && labelDesignFile.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape);

            // Line mode is read from the shared LabelDesignFile.Instance and not from the
            // parameter.
            EditorControl.EditorSurfaceInstance.IsLineMode = LabelDesignFile.Instance.IsLineMode;

            // Because && binds tighter than ||, resizing is allowed when the first content has an
            // override length, or when auto-size from BWS is combined with line mode. In both
            // cases the settings model must not be a dual-entity model.
            EditorControl.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = (labelDesignFile.UdfDesign.Regions[0].LabelContents.Find(0)?.OverrideLabelLength is not null ||  labelDesignFile.IsAutoSizeFromBWS() && LabelDesignFile.Instance.IsLineMode) && !(CurrentSettingsModel is DualEntitySettingsBaseModel);
            // The two flags below are opposite for non-cable-flag apps. Data-comm port ID files,
            // when patch panel wiremark labels are not showing, lay out across zones instead of
            // matching zone height.
            EditorControl.EditorSurfaceInstance.IsMatchZoneHeightForContinuousParts = CurrentAppType is not AppType.CableFlag && !(labelDesignFile.IsBwsDataCommPortIdApp && !_isShowingPatchPanelWiremarkLabels);
            EditorControl.EditorSurfaceInstance.IsLayoutAcrossZones = labelDesignFile.IsBwsDataCommPortIdApp && !_isShowingPatchPanelWiremarkLabels;
            EditorControl.EditorSurfaceInstance.IsRunningTemplate = labelDesignFile.IsTemplate;

            OnPropertyChanged(nameof(CanAddObjects));
            OnPropertyChanged(nameof(CanSetupLabel));

            if (labelDesignFile.IsTemplate)
            {
                // Running templates are adapted first. Editing is then limited to the four shape
                // types listed.
                LabelDesignFile.UpdateDesignForRunningTemplate(labelDesignFile.UdfDesign, labelDesignFile.IsLabelMarkFile);

                EditorControl.EditorSurfaceInstance.SupportedEditableShapeTypes =
                [
                    typeof(TemplateTextShape),
                    typeof(TemplateImageShape),
                    typeof(RichTextShape),
                    typeof(BarcodeShape),
                ];
            }

            // Each zone's default text properties take the saved font size and name. The wiremark
            // setting is copied from the zone container with the same ID in the first region, if
            // one exists.
            if (labelDesignFile.PartInfo.Zones.Count > 0)
            {
                foreach (var zone in labelDesignFile.PartInfo.Zones)
                {
                    var defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties(zone.Id);
                    defaultProperties.FontProperties.FontSize = Convert.ToDouble(AppSettings.SavedFontSize);
                    defaultProperties.FontProperties.FontFamily = AppSettings.SavedFontName;

                    var matchingZoneContainer = labelDesignFile.UdfDesign.Regions[0].LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.ZoneId == zone.Id);
                    if (matchingZoneContainer is not null)
                    {
                        defaultProperties.StackedTextProperties.WireMark = matchingZoneContainer.IsWiremarked;
                    }

                    // On continuous parts, except flags, data-comm files and multi-set files, each
                    // zone is given the full part height.
                    if (labelDesignFile.PartInfo.IsContinuous && !IsFlag && !labelDesignFile.IsBwsDataCommPortIdApp && !labelDesignFile.HasMultipleLabelSets)
                    {
                        zone.Height = labelDesignFile.PartInfo.Height;
                    }
                }
            }
            else
            {
                // A part without zones has a single set of default properties, and it takes the
                // same saved font settings.
                var defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties();
                defaultProperties.FontProperties.FontSize = Convert.ToDouble(AppSettings.SavedFontSize);
                defaultProperties.FontProperties.FontFamily = AppSettings.SavedFontName;
            }

            // The frame is cleared first so that a frame from the previous file does not remain
            // when the header has none.
            EditorControl.EditorSurfaceInstance.Frame = null;

            if (labelDesignFile.HeaderData.TryGetValue("Frame", out string? frame))
            {
                // The header value is comma-separated as type, width, print and cut. For example,
                // "<type>,0.5,true,false" sets width 0.5, printing on and cutting off. Missing or
                // unparsable trailing parts leave those properties unchanged. An unknown type
                // leaves the frame null and skips the rest.
                var frameValues = frame.Split(",");

                if (Enum.TryParse(frameValues[0], out FrameTypes frameType))
                {
                    EditorControlInstance.EditorSurfaceInstance.Frame = frameType;

                    // The invariant culture makes "0.5" parse the same way whatever the device's
                    // locale is.
                    if (frameValues.Length > 1 && double.TryParse(frameValues[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var frameWidth))
                    {
                        EditorControl.EditorSurfaceInstance.FrameWidth = frameWidth;
                    }

                    if (frameValues.Length > 2 && bool.TryParse(frameValues[2], out var isFramePrint))
                    {
                        EditorControl.EditorSurfaceInstance.IsFramePrint = isFramePrint;
                    }

                    if (frameValues.Length > 3 && bool.TryParse(frameValues[3], out var isFrameCut))
                    {
                        EditorControl.EditorSurfaceInstance.IsFrameCut = isFrameCut;
                    }
                }
            }
            else if (EditorControl.EditorSurfaceInstance.Frame == null)
            {
                // Set default frame values
                EditorControlInstance.EditorSurfaceInstance.FrameWidth = 1.0;
                // Since the frame was just cleared, these defaults apply whenever the header has
                // no Frame entry.
                EditorControlInstance.EditorSurfaceInstance.IsFramePrint = true;
                EditorControlInstance.EditorSurfaceInstance.IsFrameCut = false;
            }

            // Date and time entities are refreshed against the first region.
            DateTimeUtilities.UpdateDateTimeEntities(labelDesignFile.UdfDesign, labelDesignFile.UdfDesign.Regions.FirstOrDefault(), false);

            // A non-empty result names the spreadsheet data that will not be refreshed. It is
            // inserted into the localized warning text.
            var spreadsheetShowingCsvOrSqliteDataForReloadMessage = SerializedDataUtilities.CheckForSpreadsheetEntityDesiringRefresh(labelDesignFile.UdfDesign);
            if (!string.IsNullOrEmpty(spreadsheetShowingCsvOrSqliteDataForReloadMessage))
            {
                ProxyLogger.Instance.Warn(GetType(), "Showing CSV won't be refreshed message");

                await Common.CustomNavigation.HideLoadingSpinner();
                await Common.CustomNavigation.OpenPopupMessage("Warning".Localize(), string.Format("RefreshDataErrorMessage".Localize(), spreadsheetShowingCsvOrSqliteDataForReloadMessage));
                await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
            }

            // The recent files list is updated only after the checks above have passed without an
            // early return.
            Common.UpdateRecentFiles(localFilePath);

            // The header value wins when it is "true", in any letter case. When the value is
            // missing or empty, the setting is turned on if the first side has any data-bound
            // entity. Any other value, such as "false", leaves the field as it is.
            labelDesignFile.HeaderData.TryGetValue("CopyObjectsToAllLabels", out var copyObjectsToAllLabels);
            // PE-4308: Use value from file even if false
            if (string.Equals(copyObjectsToAllLabels, "true", StringComparison.InvariantCultureIgnoreCase))
            {
                _copyNewObjectsToAllLabels = true;
            }
            // SF-13069: Only set on first load time
            else if (string.IsNullOrEmpty(copyObjectsToAllLabels))
            {
                foreach (var entity in labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities())
                {
                    if (entity is IDataBoundEntity { IsDataBound: true })
                    {
                        _copyNewObjectsToAllLabels = true;
                        break;
                    }
                }
            }

            CheckIfShouldShowThumbnails(labelDesignFile);

            // The callback marks the file as needing a save when fonts had to be replaced, and
            // then finishes the label setup with that result.
            await HandleNotAvailableFonts(notAvailableFonts =>
            {
                if (notAvailableFonts)
                {
                    _fileSaveNeeded = true;
                }
                CompleteLabelSetup(labelDesignFile, notAvailableFonts);
            });

            // This records that loading has finished. The printer and print option steps below
            // still follow it.
            _labelCreatedOrFinishedLoading = true;

            // Printer information is loaded only for files that do not prompt at print.
            if (!labelDesignFile.IsPromptAtPrint())
            {
                await _printerStatusView.ViewModel.LoadPrinterInformation(AppSettings.SelectedPrinterInformation, true);
            }

            // The print options shown come from the values persisted on the shared design
            // instance.
            _printerStatusView.DisplayPrintOptions = PartialViews.PrinterStatusView.PrintOptionsVisibility.All;
            _printerStatusView.PrintOptions.EndOfJobCutOption = LabelDesignFile.Instance.PersistedCutOption;
            _printerStatusView.PrintOptions.PostPrintUsePrinterSettings = LabelDesignFile.Instance.PersistedUsePrinterSettings;
            _printerStatusView.PrintOptions.PostPrintCutAfterRowValue = LabelDesignFile.Instance.PersistedCutAfterRowValue;

            OnPropertyChanged(nameof(LabelDimensions));

            // Callers that keep working after the load pass false so the spinner stays up.
            if (hideLoadingSpinner)
            {
                await Common.CustomNavigation.HideLoadingSpinner();
            }
        }
        finally
        {
            // This runs on every exit, including the early returns and exceptions, so graphic mode
            // and object adding always reflect the final state.
            OnPropertyChanged(nameof(IsGraphicMode));
            OnPropertyChanged(nameof(CanAddObjects));
        }

        return loadedFileSuccess;
    }
    #endregion Private Functions
}
