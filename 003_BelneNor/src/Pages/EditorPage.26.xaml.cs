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
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Helpers.FirstTimeSetup;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.BreakerBox;
using BelneNor.Models.PatchPanel;
using BelneNor.Models.TerminalBlock;
using BelneNor.PartialViews;
using BelneNor.Services;
using CloudFileProvider;
using PE.LabelProperties;
using PE.MonitoringEngine;
using PE.PrinterServices;
using PE.UDF;
using CymeNia.Logging;
using CymeNia.Common;
using CymeNia.UDF;

using BelneNor.Models;
using LabelOutputOrientation = CymeNia.LabelPartsDB.LabelOutputOrientation;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Layouts;
using Microsoft.Extensions.DependencyInjection;

namespace BelneNor.Pages
{ 
    /// <summary>
    /// Editor page class and display file chosen and/or currently being edited on canvas control
    /// </summary>
    public partial class EditorPage : BaseContentPage
    {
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
