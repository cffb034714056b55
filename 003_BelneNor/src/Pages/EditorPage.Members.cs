using System.Runtime.CompilerServices;
using AsyncAwaitBestPractices;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.TerminalBlock;
using CymeNia.LabelEditor.CommandHistory;
using BelneNor.ViewModels;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;

namespace BelneNor.Pages;

/// <summary>
/// Members of the editor page that its pieces call but none of them declares.
/// </summary>
public partial class EditorPage
{
    /// <summary>
    /// The app's logger, as the other pieces reach it through <see cref="ProxyLogger.Instance"/>.
    /// </summary>
    private ILogger _logger => ProxyLogger.Instance;

    /// <summary>
    /// Redraws a label after a breaker box, terminal block, patch panel or wrap setup (or the undo or
    /// redo of one) has rewritten its contents in the design: the label's surface is rebuilt from the
    /// design and the label list below the editor is refreshed.
    /// </summary>
    private async Task UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(Design labelDesign, LabelPartInfo partInfo, int labelNumber)
    {
        await DeviceHelper.RunOnMainThreadAsync(() =>
        {
            EditorControlInstance.EditorSurfaceInstance.UpdateLabelsToUdf(labelNumber, labelNumber);
            RibbonFooter?.Refresh();
        });
    }

    /// <summary>
    /// Shows the first label of the design that still has an object with an error, so that the user
    /// sees what stopped the print or preview.
    /// </summary>
    private async Task SelectNextLabelWithError()
    {
        await DeviceHelper.RunOnMainThreadAsync(() =>
        {
            var nextContent = LabelDesignFile.Instance.UdfDesign.Regions.First().LabelContents
                .FirstOrDefault(t => t.LabelEntities.GetNonContainerEntities().Any(y => y.HasError));
            if (nextContent != null)
            {
                EditorControlInstance.EditorSurfaceInstance.ShowLabelInSingleView(nextContent.LabelNumber);
                EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel?.RefreshLabelShapes();
            }
        });
    }

    /// <summary>
    /// The close-template warning was acknowledged: the popup closes, its "do not show again"
    /// choice is kept, and the editor is left (a template's changes are not saved).
    /// </summary>
    private async Task OnCloseTemplateConfirmed(BasicPopupViewModel vm)
    {
        await Common.CustomNavigation.ClosePopupAsync();

        if (vm.DoNotShowWarningAgain)
        {
            AppSettings.ShowTemplateWarning = false;
        }

        await ExitEditorPage();
    }

    /// <summary>
    /// Undoes or redoes a terminal block setup change: the label's stored terminal block model becomes
    /// the one before or after the change, and the label is redrawn when it is the one on screen.
    /// </summary>
    private void TerminalBlockModelChangedHistoryItemCallback(TerminalBlockModelChangedHistoryItemData data, HistoryChangeAction undoRedoAction)
    {
        TerminalBlockModelAppData.GetAppDataInstance(data.LabelDesign).TerminalBlockModels[data.LabelNumber] =
            undoRedoAction == HistoryChangeAction.Undo ? data.PreviousModel : data.NewModel;

        if (EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber == data.LabelNumber)
        {
            UpdateLabelAfterBreakerBoxOrTerminalBlockOrWrapSetup(data.LabelDesign, data.PartInfo, data.LabelNumber)
                .SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when updating the terminal block label."));
        }
    }

    /// <summary>
    /// How many of the fonts the user added to the app (the fonts of the app's font folder) the open
    /// design's texts are written in, each font counted once.
    /// </summary>
    private int GetNumberOfNewFontsFoundInLabelDesign()
    {
        var addedFonts = FontMapper.FontCache
            .Where(f => f.Path != null && f.Path.StartsWith(AppSettings.ApplicationFontDirectoryPath, StringComparison.Ordinal))
            .ToList();

        return FontHelper.GetDesignFonts(LabelDesignFile.Instance.UdfDesign)
            .Count(font => addedFonts.Any(added => added.MatchesFontFile(font, false)));
    }

    /// <summary>
    /// The layout that follows every new size at once, asleep or not: an open tablet label setup view
    /// keeps its place beside the header, and the printer button its place above the bottom panels.
    /// </summary>
    private void DirectlyHandleOrientationOrSizeChanged(double width, double height)
    {
        if (width <= 0 || height <= 0)
        {
            return;
        }

        if (_isTablet && _isLabelSetupPageOpen)
        {
            PositionTabletLabelSetupView();
        }

        PositionPrinterButton();
    }

    /// <summary>
    /// Lays the ELM Lite ribbon guide out again beside the ribbon as it now stands (after a new size);
    /// with <paramref name="userDismissed"/> the guide is closed as if the user had tapped "got it".
    /// </summary>
    private void ElmLiteRibbonFooterPositioning(bool userDismissed)
    {
        FirstTimeCoachingManager.HideFirstTimeElmLiteRibbonArea(MainLayout, RibbonFooter, _firstTimeBubbleScrims, userDismissed);

        if (!userDismissed)
        {
            FirstTimeCoachingManager.SetUpFirstTimeElmLiteRibbonArea(MainLayout, RibbonFooter, _firstTimeBubbleScrims);
        }
    }

    /// <summary>
    /// The source file of the caller, for the log entries that name where they were written.
    /// </summary>
    private static string CurrentFilePath([CallerFilePath] string filePath = "") => filePath;

    /// <summary>
    /// The source line of the caller, for the log entries that name where they were written.
    /// </summary>
    private static int LineNumber([CallerLineNumber] int lineNumber = 0) => lineNumber;
}
