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

namespace BelneNor.Pages
{
    public partial class EditorPage : BaseContentPage
    {
        async Task CreateNewLabelAfterBreakingChangeAsync(DefaultSettingsBaseModel model, PE.LabelEditor.Mobile.Enums.FrameTypes? frameType = null, double frameWidth = 0, bool isFramePrint = false, bool isFrameCut = false)
        {
            CurrentSettingsModel = model;

            // Saved before the label is built, so the defaults stay stored even if creation
            // throws.
            AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);

            await CreateNewLabel(CurrentSettingsModel, frameType, frameWidth, isFramePrint: isFramePrint, isFrameCut: isFrameCut);

            RibbonFooter?.Refresh();

            // Runs half a second later, after this method has returned. The continuation runs off
            // the UI thread, so the view work is sent back to the main thread. Exceptions are
            // dropped.
            Task.Delay(500).ContinueWith(t =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    OnZoomToFit();
                    // Not awaited, so the next line may run before the printer information
                    // finishes loading. Failures are only logged.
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
