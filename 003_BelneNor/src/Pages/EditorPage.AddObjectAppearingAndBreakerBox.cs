using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
#if ANDROID
using Android.Content.Res;
#endif
#if IOS
using SyranexCorp.ProxyLogger;
using UIKit;
using Foundation;
#endif
using AsyncAwaitBestPractices;
using CommunityToolkit.Maui.Alerts;
using Common;
using BelneNor.BaseClasses;
using BelneNor.BaseClasses.BasePopups;
using BelneNor.BaseClasses.Controls;
using BelneNor.BaseClasses.Controls.AnimationController;
using BelneNor.BaseClasses.Controls.ListViewControl;
using BelneNor.ComponentView;
using BelneNor.Controls;
using BelneNor.Controls.NoticeView;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Helpers.FirstTimeSetup;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.BreakerBox;
using BelneNor.Models.LabelProperties;
using BelneNor.Models.LineMethod;
using BelneNor.Models.PatchPanel;
using BelneNor.Models.TerminalBlock;
using BelneNor.Models.Validation;
using BelneNor.Models.Wrap;
using BelneNor.PartialViews;
using BelneNor.Resx;
using BelneNor.Services;
using BelneNor.Services.AppFileManagers;
using BelneNor.Services.ApplicationStorageManager;
using BelneNor.Services.Rest;
using BelneNor.Services.VersionUpdateChecker;
using BelneNor.State.FileManagement;
using BarcodeLib;
using CloudFileProvider;
using CloudFileProvider.Services;
using IContinuousSupply = PE.LabelPartsDb.IContinuousSupply;
using PE.LabelPartsDb;
using PE.LabelProperties;
using PE.MonitoringEngine;
using PE.MonitoringEngineProtocol;
using PE.PrinterServices;
using PE.UDF;
using PE.UDF.ImageUdf;
using CymeNia.Common.Audit;
using CymeNia.Common.Commands;
using CymeNia.Entities;
using CymeNia.Logging;
using CymeNia.Common;
using CymeNia.UDF;
using BelneNor.Services.BarcodeScanner;

using BelneNor.Models;
using LabelOutputOrientation = CymeNia.LabelPartsDB.LabelOutputOrientation;
using Line = BelneNor.Models.LineMethod.Line;
using LocalizationResourceManager = Common.LocalizationResourceManager;
using ObservableObject = SyranexCorp.Mvvm.ObservableObject;
using ToolBarItems = BelneNor.Controls.ToolBarItems;
using WeakReferenceMessenger = BelneNor.Services.WeakReferenceMessenger;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Layouts;
using Microsoft.Extensions.DependencyInjection;
using One.Editor.Mobile.StateManagement;
using BelneNor.Services.Modal;
using BelneNor.Services.Popup;

namespace BelneNor.Pages
{ 
    /// <summary>
    /// Editor page class and display file chosen and/or currently being edited on canvas control
    /// </summary>
    public partial class EditorPage : BaseContentPage
    {
        private async Task OnAddNewObject()
        {
            if (EditorControl == null || EditorControl.EditorSurfaceInstance == null)
            {
                ProxyLogger.Instance.Warn(GetType(), "EditorControl or EditorSurfaceInstance is Null.");
                return;
            }

            EditorControl.EditorSurfaceInstance.CanZoomToFit = true;
            if (!IsObjectAdditionBounded)
            {
                EditorControl.EditorSurfaceInstance.CurrentSelectedLabel?.DeselectAllShapes();
            }
            OnZoomToFit();

            await HideAllSlideViews();

            if (IsELMLite && AnySpreadSheetEntitiesOnLabel() && EditorControl.EditorSurfaceInstance.ActiveRegion.LabelContents.Count > 1)
            {
                _isLabelHasMultiLabel = true;
                OnPropertyChanged(nameof(IsLabelHasMultiLabel));
            }

            if (EditorControl.EditorSurfaceInstance.IsLineMode)
            {
                return;
            }

            if (_bottomSlideViewContentPresenter?.Content is NewObjectView && _insertDrawerShown)
            {
                return;
            }

            _insertDrawerShown = true;
            View newObjectView = new NewObjectView(this, EditorControl.EditorSurfaceInstance, OnNewObjectViewClosed, OnNewObjectInserted);
            if (IsELMLite && DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                RibbonRow.Height = _newObjectHeight;
                RibbonColumn.Width = GridLength.Auto;
            }

            await DisplayBottomDrawerContent(newObjectView, _newObjectHeight);
        }

        protected override async void OnAppearing()
        {
            OnPropertyChanged(nameof(CanSaveLabelAs));
            int delay = DeviceInfo.Platform == DevicePlatform.iOS ? 2000 : 100;

            if (_promptToChooseAnotherPart)
            {
                _promptToChooseAnotherPart = false;
                await HideAllSlideViews();
                _showLineModeEditModeAfterIncompatibleSupply = true;
                _launchCustomSetup = CurrentAppType == AppType.Custom || CurrentAppType == AppType.Slide || CurrentAppType == AppType.Vial || CurrentAppType == AppType.Tube || CurrentAppType == AppType.CableWrapSleeve;
                string message = AppSettings.SelectedPrinterInformation.DriverName == "i7500" ? "IncompatibleSupplyMessageTextForCustom".Localize() : CurrentSettingsModel.IncompatibleSupplyMessage;
                Task.Delay(delay).ContinueWith(t => PromptForIncompatibleSupply(message));
            }
            else if (_promptDoubleSidedPart)
            {
                _promptDoubleSidedPart = false;
                Task.Delay(delay).ContinueWith(t =>
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        AppSettings.ShowDoubleSidedPartWarning = await Common.ShowPopupWithSwitch("Warning", "Two_Sided_Part_Warning");
                        OnAppearing();
                    });
                });
            }
            else if (_launchBreakerBoxSetup && IsBreakerBox)
            {
                OnSetupBreakerBox(true);
                return;
            }
            else if (_launchTerminalBlockSetup && IsTerminalBlock)
            {
                OnSetupTerminalBlock(true);
                return;
            }
            else if (_launchPatchPanelSetup && IsPatchPanel)
            {
                OnSetupPatchPanel(true);
                return;
            }
            else if (_launchWrapSetup && IsWrap)
            {
                OnSetupWrap(true);
                return;
            }
            else if (_launchFlagSetup && IsFlag)
            {
                OnSetupFlag(true);
                return;
            }
            else if (_launchCustomSetup)
            {
                _launchCustomSetup = false;
                OnLabelSetup(false);
                return;
            }

            if (!_hasEditorPageAppeared && IsELMLite)
            {
                await FirstTimeSetupHelper.Instance.RunFirstTimeELMLiteLASetupIfNotComplete();

                if (!_hasEditorPageAppeared)
                {
                    _hasEditorPageAppeared = true;
                    BlePrinterDiscoveryHelper.PrintersListChangedEvent += (sender, e) =>
                    {
                        OnBlePrinterListChanged(e).SafeFireAndForget(ex =>
                            ProxyLogger.Instance.Error(GetType(), ex, "Error when handling printer list changed event."));
                    };
                    PrinterConnectionHelper.PrinterForgottenEvent += (s, e) =>
                    {
                        OnBlePrinterListChanged(BlePrinterDiscoveryHelper.Printers).SafeFireAndForget(ex =>
                            ProxyLogger.Instance.Error(GetType(), ex, "Error when handling printer forgotten list change."));
                    };
                    OnBlePrinterListChanged(BlePrinterDiscoveryHelper.Printers);
                }
            }

            if (LoadPrinterInfoOnAppearing && !(Common.CustomNavigation.NavigationStack.Last() is PrinterStatusDetailsPage))
            {
                Task.Run(async () => await _printerStatusView.ViewModel.LoadPrinterInformation(AppSettings.SelectedPrinterInformation, true));
            }
            else
            {
                LoadPrinterInfoOnAppearing = true;
            }

            if (_needToDisplayAddObjectsDrawerOnNewLabelCreation && !IsObjectAdditionBounded && !FirstTimeCoachingManager.ShouldShowFirstTimeAddCoaching(CurrentAppType))
            {
                _needToDisplayAddObjectsDrawerOnNewLabelCreation = false;
                OnAddNewObject();
            }

            if (!FirstTimeCoachingManager.ShouldShowFirstTimeAddCoaching(CurrentAppType) && IsELMLite
                && !(Common.CustomNavigation.NavigationStack.Last() is ScannerPage)
                && !(Common.CustomNavigation.NavigationStack.Last() is FileBrowserPage)
                && !(Common.CustomNavigation.NavigationStack.Last() is FileLocationPage))
            {
                await OnAddNewObject();
                if (IsELMLite && DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    PositionPrinterButton();
                }
            }

            if (FirstTimeCoachingManager.ShouldShowFirstTimeAddCoaching(CurrentAppType) && AddButton.IsVisible && !MainLayout.Children.OfType<FirstTimeAddView>().Any())
            {
                if (_needToDisplayAddObjectsDrawerOnNewLabelCreation)
                {
                    _needToDisplayAddObjectsDrawerOnNewLabelCreation = false;
                }

                if (AddButton.X <= 0 || AddButton.Y <= 0)
                {
                    Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), SetUpFirstTimeAddButtonView);
                }
                else
                {
                    SetUpFirstTimeAddButtonView();
                }
            }

            if (FirstTimeSetupHelper.Instance.IsFirstTimeSetupComplete && FirstTimeCoachingManager.ShowFirstTimeElmLiteLabelEditorArea && IsELMLite && EditorControl.IsVisible && !MainLayout.Children.OfType<FirstTimeElmLiteLabelEditorAreaView>().Any())
            {
                if (EditorControl.X <= 0 || EditorControl.Y <= 0)
                {
                    Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), SetUpFirstTimeElmLiteLabelEditorArea);
                }
                else
                {
                    SetUpFirstTimeElmLiteLabelEditorArea();
                }
            }
        }

        private async Task ApplyBreakerBoxSetup(BreakerBoxModel breakerBoxModel, string selectedYNumber, bool doClearUndoHistory)
        {
            int currentLabelNumber = EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber < BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign, false).BreakerBoxModels.Count
                ? EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber
                : 0;
            BreakerBoxModel previousModel = BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign, false).BreakerBoxModels[currentLabelNumber];

            if (previousModel != null && (BreakerBoxModelAppData.AreBreakingChangesBeingMade(previousModel, breakerBoxModel) || CurrentSettingsModel.YNumber != selectedYNumber))
            {
                DefaultSettingsBaseModel settings = CurrentSettingsModel.Clone();
                settings.YNumber = selectedYNumber;
                settings.Orientation = breakerBoxModel.IsVertical ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;

                if (LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Any(text => !text.HasIsAppDefaultTextKey())
                    || LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<GroupEntity>().Any())
                {
                    await ShowCreateNewLabelPopUp("CreateNewLabel_Title".Localize(), "HomePage_CreateNewBreakerBoxLabelMessage".Localize(), settings, null, 0, true, false,
                        () => OnBreakerBoxLabelCreationConfirmed(breakerBoxModel, currentLabelNumber), true, true, false, false);
                }
                else
                {
                    BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign, false).BreakerBoxModels[currentLabelNumber] = breakerBoxModel;
                    AppSettings.LastUsedOrDefaultBreakerBoxModelSettings = breakerBoxModel;
                    CurrentSettingsModel = settings;
                    AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
                    await CreateNewLabel(CurrentSettingsModel, null, 1, false, true, false, false);

                    if (RibbonFooter != null)
                    {
                        RibbonFooter.ShowAddButton = LabelDesignFile.Instance.PartInfo.IsContinuous;
                        RibbonFooter.Refresh();
                    }

                    await DismissLabelSetup();
                    OnZoomToFit();
                    EditorControl.EditorSurfaceInstance.CanZoomToFit = true;
                    Task.Delay(500).ContinueWith(t => AfterBreakerBoxLabelCreated(breakerBoxModel, currentLabelNumber)).SafeFireAndForget();
                }
            }
            else
            {
                bool isSameModel = new BreakerBoxModelEqualityComparer().Equals(previousModel, breakerBoxModel);
                _fileSaveNeeded = _fileSaveNeeded || !isSameModel;
                BreakerBoxModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign, false).BreakerBoxModels[currentLabelNumber] = breakerBoxModel;
                AppSettings.LastUsedOrDefaultBreakerBoxModelSettings = breakerBoxModel;

                if (!isSameModel)
                {
                    BreakerBoxModelChangedHistoryItemData historyData = ((DefaultSettingsBreakerBoxModel)CurrentSettingsModel).UpdateDesignForNewLabel(breakerBoxModel, LabelDesignFile.Instance.PartInfo, EditorControlInstance.EditorSurfaceInstance.LabelDesign, currentLabelNumber, EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel);
                    historyData.NewModel = breakerBoxModel;
                    historyData.PreviousModel = previousModel;
                    EditorControlInstance.EditorSurfaceInstance.PushUndoItem(new BreakerBoxModelChangedHistoryItem(historyData,
                        (data, action) => OnBreakerBoxModelHistoryChanged(data, action, currentLabelNumber)));
                }

                UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo, currentLabelNumber)
                    .SafeFireAndForget(ex => OnBreakerBoxLabelUpdateFailed(ex));

                if (doClearUndoHistory)
                {
                    EditorControlInstance.EditorSurfaceInstance.ClearUndoHistory();
                    _fileSaveNeeded = _userModifiedLabel = false;
                }

                await DismissLabelSetup();
            }

            OnPropertyChanged(nameof(CanHideThumbnailsOption));
        }
    }
}
