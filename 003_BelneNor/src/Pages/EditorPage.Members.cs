using System.Runtime.CompilerServices;
using BelneNor.Helpers;
using BelneNor.Models;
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
    /// The source file of the caller, for the log entries that name where they were written.
    /// </summary>
    private static string CurrentFilePath([CallerFilePath] string filePath = "") => filePath;

    /// <summary>
    /// The source line of the caller, for the log entries that name where they were written.
    /// </summary>
    private static int LineNumber([CallerLineNumber] int lineNumber = 0) => lineNumber;
}
