using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Platform;
using System.Drawing;
using LocalizationResourceManager.Maui;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using CymeNia.LabelPartsDB;
using BelneNor.Controls;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.TerminalBlock;
using BelneNor.Models.PatchPanel;
using CymeNia.Common;
using CymeNia.Logging;
using PE.LabelProperties;
using SyranexWebAPI.Models;
using static CymeNia.LabelPartsDB.LabelPartInfo;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using PE.Printing;
using BelneNor.Services;
using BelneNor.Helpers;
using PE.UDF;
using PE.UDF.Enumerations;
using BelneNor.BaseClasses;
using BelneNor.Models.BreakerBox;
using System.Collections.Concurrent;
using Raygun4Maui;
using AsyncAwaitBestPractices;
using HorizontalAlignment = PE.UDF.Enumerations.HorizontalAlignment;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;

namespace BelneNor.Pages
{
    public partial class EditorPage : BaseContentPage
    {
        async Task CreateNewLabel(DefaultSettingsBaseModel settingsModel, PE.LabelEditor.Mobile.Enums.FrameTypes? frameType = null, double frameWidth = 0, bool isFramePrint = false, bool isFrameCut = false, bool promptToChooseAnotherPart = false, bool promptDoubleSidedPart = false)
        {
            LabelDesignFile.Instance.Reset();
            LabelDesignFile labelDesignFile = LabelDesignFile.Instance;
            labelDesignFile.PropertyChanged += OnLabelDesignPropertyChanged;
            labelDesignFile.IsVoiceCreatedLabel = IsCreatedWithSyranexVoice;

            _fileSaveNeeded = false;
            _promptToChooseAnotherPart = promptToChooseAnotherPart;
            _promptDoubleSidedPart = promptDoubleSidedPart;

            CurrentSettingsModel = settingsModel;

            LabelPartInfo m_partData = Common.GetPartsDb().GetLabelPartByYNumber(settingsModel.YNumber);

            if(m_partData != null && m_partData.IsPrePrinted)
            {
                try
                {
                    await PrePrintImageHelper.DownloadPrePrintAsync(settingsModel.YNumber);
                }
                catch(Exception ex)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, $"Failed to download pre-print header for Y-number: {settingsModel.YNumber}.");

                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Common.CustomNavigation.ShowSnackbarMessage("Failed to download pre-printed label header."); // Note that even though the images will not show, the editorControl can still deal with the layouts...
                    });
                }
            }

            (LabelPartInfo labelPartInfo, CymeNia.UDF.Design labelDesign) = settingsModel.BuildLabel();
            var m_partInfo = labelPartInfo;
            var m_masterLabel = labelDesign;

            _newDefaultFilename = await Common.GetUniqueNewFilename("NewLabelFilename".Localize(), (IsELMLite ? "." + "bmm".ToString() : "." + "BWS".ToString()));

            labelDesignFile.CreateNewFromDesign(_newDefaultFilename, m_masterLabel, m_partInfo, !settingsModel.IsGraphicMode);

            _saveFileHelper = new SaveFileHelper(SaveInternal, _newDefaultFilename);

            _printerStatusView.PrintOptions.EndOfJobCutOption = labelDesignFile.PersistedCutOption = Common.GetDefaultCutOptionBasedOnLabelFamilyType(m_partInfo?.FamilyInfo);

            OnPropertyChanged("FileName");
            OnPropertyChanged("IsTemplate");
            OnPropertyChanged("HasMultipleLabelSets");

            IsSupportedPrinterPart = true;
            IsReadOnly = false;

            CheckIfShouldShowThumbnails(labelDesignFile);

            EditorControlInstance.EditorSurfaceInstance.SelectionPropertiesInstance.SelectionChangedPropertiesEvent -= SelectionProperties_SelectionChangedPropertiesEvent;
            EditorControlInstance.EditorSurfaceInstance.SelectionPropertiesInstance.SelectionChangedPropertiesEvent += SelectionProperties_SelectionChangedPropertiesEvent;
            EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = settingsModel.FitToContent && labelPartInfo.CanAutoUpdateRepeatLength();
            EditorControlInstance.EditorSurfaceInstance.IsMatchZoneHeightForContinuousParts = settingsModel is not DefaultSettingsCableFlagModel;
            EditorControlInstance.EditorSurfaceInstance.IsLineMode = labelDesignFile.IsLineMode;

            if (settingsModel is DefaultSettingsSupportsNumberOfRowsBaseModel defaultSettingsSupportsNumberOfRows && labelDesignFile.IsLineMode)
            {
                double height = m_partInfo.GetFontHeightNeededToFitNumberOfRows(settingsModel.Orientation, AppSettings.SavedFontName, defaultSettingsSupportsNumberOfRows.NumberOfRows);
                bool isDieCutPart = LabelDesignFile.Instance.PartInfo.FamilyInfo.Id == LabelFamilyInfo.DieCutPartFamilyId;
                if (m_partInfo.Zones.Count > 0)
                {
                    foreach (var zone in m_partInfo.Zones)
                    {
                        PE.LabelProperties.DefaultProperties defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties(zone.Id);
                        defaultProperties.RichTextProperties.HorizontalAlignment = isDieCutPart ? HorizontalAlignment.Center : AppSettings.GetLastUsedLinemodeHorizontalAlignment(settingsModel.ApplicationType);
                        defaultProperties.StackedTextProperties.VerticalAlignment = isDieCutPart ? VerticalAlignment.Center : AppSettings.GetLastUsedLinemodeVerticalAlignment(settingsModel.ApplicationType);
                        defaultProperties.FontProperties.FontSize = height / 96 * 72;
                        defaultProperties.FontProperties.FontFamily = AppSettings.SavedFontName;

                        if (CurrentAppType == AppType.CableWrap)
                        {
                            if (_launchWrapSetup)
                            {
                                SetWrapType();
                            }

                            if (settingsModel is DefaultSettingsCableWrapModel defaultSettings)
                            {
                                if (defaultSettings.WrapType == DefaultSettingsCableWrapModel.WrapTypes.SelfLaminating)
                                {
                                    defaultProperties.StackedTextProperties.VerticalAlignment = VerticalAlignment.Bottom;
                                }

                                labelDesignFile.WrapType = defaultSettings.WrapType;
                            }

                            if (m_partData.IsContinuous && m_partData.OutputOrientation == LabelOutputOrientation.LengthwiseAlongContent && EditorControl.EditorSurfaceInstance.AllowResizeLabelOnAutoSize)
                            {
                                defaultProperties.RichTextProperties.AutoFit = false;
                            }
                        }
                        else if (CurrentAppType == AppType.CableWrapSleeve || CurrentAppType == AppType.Custom)
                        {
                            if (m_partData.IsContinuous && m_partData.OutputOrientation == LabelOutputOrientation.LengthwiseAlongContent && EditorControl.EditorSurfaceInstance.AllowResizeLabelOnAutoSize)
                            {
                                defaultProperties.RichTextProperties.AutoFit = false;
                            }
                            else
                            {
                                defaultProperties.RichTextProperties.AutoFit = AppSettings.GetAutofitPreference(settingsModel.ApplicationType);
                            }
                        }
                    }
                }
                #if !PREBUILD
                else
                {
                    PE.LabelProperties.DefaultProperties defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties();
                    defaultProperties.RichTextProperties.HorizontalAlignment = isDieCutPart ? HorizontalAlignment.Center : AppSettings.GetLastUsedLinemodeHorizontalAlignment(settingsModel.ApplicationType);
                    defaultProperties.StackedTextProperties.VerticalAlignment = isDieCutPart ? VerticalAlignment.Center : AppSettings.GetLastUsedLinemodeVerticalAlignment(settingsModel.ApplicationType);
                    defaultProperties.FontProperties.FontSize = height / 96 * 72;
                    defaultProperties.FontProperties.FontFamily = AppSettings.SavedFontName;

                    if (CurrentAppType == AppType.CableWrap)
                    {
                        if (_launchWrapSetup)
                        {
                            SetWrapType();
                        }

                        defaultProperties.RichTextProperties.AutoFit = true;

                        if (settingsModel is DefaultSettingsCableWrapModel defaultSettings)
                        {
                            defaultProperties.StackedTextProperties.VerticalAlignment = VerticalAlignment.Bottom;
                            labelDesignFile.WrapType = defaultSettings.WrapType;
                        }

                        if (m_partData.IsContinuous && m_partData.OutputOrientation == LabelOutputOrientation.LengthwiseAlongContent && EditorControl.EditorSurfaceInstance.AllowResizeLabelOnAutoSize)
                        {
                            defaultProperties.RichTextProperties.AutoFit = false;
                        }
                    }
                    else if (CurrentAppType == AppType.CableWrapSleeve || CurrentAppType == AppType.Custom)
                    {
                        if (m_partData.IsContinuous && m_partData.OutputOrientation == LabelOutputOrientation.LengthwiseAlongContent && EditorControl.EditorSurfaceInstance.AllowResizeLabelOnAutoSize)
                        {
                            defaultProperties.RichTextProperties.AutoFit = false;
                        }
                        else
                        {
                            defaultProperties.RichTextProperties.AutoFit = AppSettings.GetAutofitPreference(settingsModel.ApplicationType);
                        }
                    }
                }
                #endif

                EditorControlInstance.EditorSurfaceInstance.SetupLinemodeLabel(labelDesignFile.UdfDesign, labelDesignFile.PartInfo);
            }
            else
            {
                if (m_partInfo.Zones.Count > 0)
                {
                    foreach (var zone in m_partInfo.Zones)
                    {
                        PE.LabelProperties.DefaultProperties defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties(zone.Id);
                        defaultProperties.FontProperties.FontSize = Convert.ToDouble(AppSettings.SavedFontSize);
                        defaultProperties.FontProperties.FontFamily = AppSettings.SavedFontName;
                    }
                }
                #if !PREBUILD
                else
                {
                    PE.LabelProperties.DefaultProperties defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties();
                    defaultProperties.FontProperties.FontSize = Convert.ToDouble(AppSettings.SavedFontSize);
                    defaultProperties.FontProperties.FontFamily = AppSettings.SavedFontName;
                }
                #endif
            }

            EditorControlInstance.DisplayLabel(labelDesignFile.UdfDesign, labelDesignFile.PartInfo);

            if (settingsModel.IsWiremarkMode)
            {
                EditorControlInstance.EditorSurfaceInstance.SetInitialLabelWiremarkModeOn();
            }

            if(settingsModel.IsGraphicMode)
            {
                EditorControlInstance.EditorSurfaceInstance.Frame = frameType;
                EditorControlInstance.EditorSurfaceInstance.FrameWidth = frameWidth;
                EditorControlInstance.EditorSurfaceInstance.IsFramePrint = isFramePrint;
                EditorControlInstance.EditorSurfaceInstance.IsFrameCut = isFrameCut;
            }

            EditorControlInstance.EditorSurfaceInstance.IsRunningTemplate = false;

            // Show add objects drawer if we are in graphic mode for anything other than continuous
            if(_needToDisplayAddObjectsDrawerOnNewLabelCreation)
            {
                _needToDisplayAddObjectsDrawerOnNewLabelCreation = CanAddObjects;
            }

            labelDesignFile.SelectedRibbonColor = settingsModel.RibbonColor;

            var vm = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties(null);
            vm.LabelEntityProperties.ForeColor = settingsModel.RibbonColor;
            vm.LabelEntityProperties.BackColor = settingsModel.RibbonColor;
            vm.PolyLineProperties.IsFilled = true;

            PE.LabelEditor.Mobile.EditorSurface.ChangeAllObjectsToColor(EditorControlInstance.EditorSurfaceInstance.LabelDesign, (System.Drawing.Color)settingsModel.RibbonColor);

            OnPropertyChanged("IsGraphicMode");
            OnPropertyChanged("CanAddObjects");
            OnPropertyChanged("CanSetupLabel");
            OnPropertyChanged("LabelDimensions");
            OnPropertyChanged("IsBreakerBox");
            OnPropertyChanged("IsTerminalBlock");
            OnPropertyChanged("IsWrap");
            OnPropertyChanged("IsPatchPanel");
            OnPropertyChanged("IsFlag");

            MobileDataLayoutManager.GetEntitiesCallback = null;

            if (IsBreakerBox)
            {
                BreakerBoxModelAppData breakerBoxData = BreakerBoxModelAppData.GetAppDataInstance(labelDesignFile.UdfDesign, true);
                breakerBoxData.BreakerBoxModels.Add(AppSettings.LastUsedOrDefaultBreakerBoxModelSettings);
            }

            if (IsTerminalBlock)
            {
                TerminalBlockModelAppData terminalBlockData = TerminalBlockModelAppData.GetAppDataInstance(labelDesignFile.UdfDesign, true);
                terminalBlockData.TerminalBlockModels.Add(AppSettings.LastUsedOrDefaultTerminalBlockModelSettings);
            }

            if (IsPatchPanel)
            {
                PatchPanelModelAppData patchPanelModelAppData = PatchPanelModelAppData.GetAppDataInstance(labelDesignFile.UdfDesign, true);
                patchPanelModelAppData.PatchPanelModels.Add(AppSettings.LastUsedOrDefaultPatchPanelModelSettings);
            }

            if (CurrentSettingsModel is DualEntitySettingsBaseModel dualEntitySettingsBaseModel)
            {
                MobileDataLayoutManager.GetEntitiesCallback = dualEntitySettingsBaseModel.BuildDataLayoutEntities;
            }

            RecentPartsPerAppManager.AddRecentPartForApp(settingsModel.ApplicationType, settingsModel.YNumber);

            EditorControlInstance.EditorSurfaceInstance.ClearUndoHistory();

            _labelCreatedOrFinishedLoading = true;
            labelDesignFile.IsBlankTemplate = true;
            labelDesignFile.LabelDesignFileId = Guid.NewGuid().ToString();

            DoFinishSetup = true;
            this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), FinishSetup);
        }

        async Task CreateNewLabelAfterBreakingChangeAsync(DefaultSettingsBaseModel model, PE.LabelEditor.Mobile.Enums.FrameTypes? frameType = null, double frameWidth = 0, bool isFramePrint = false, bool isFrameCut = false)
        {
            CurrentSettingsModel = model;

            AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);

            await CreateNewLabel(CurrentSettingsModel, frameType, frameWidth, isFramePrint, isFrameCut);

            RibbonFooter?.Refresh();

            _ = Task.Delay(500).ContinueWith(t =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    OnZoomToFit();
                    _printerStatusView.ViewModel.LoadPrinterInformation(AppSettings.SelectedPrinterInformation, true).SafeFireAndForget((ex) =>
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting to reload printer status information.");
                    });
                    _printerStatusView.UpdatePrintOptionsBasedOnDesignChange();
                });
            }).SafeFireAndForget();
        }
    }
}
