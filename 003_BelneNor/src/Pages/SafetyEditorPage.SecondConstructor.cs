#nullable enable


using BelneNor.BaseClasses;
using BelneNor.Services;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;


namespace BelneNor.Pages;

using PE.LabelEditor.Mobile;

/// <summary>
/// An editor page for safety labels.
/// </summary>
public partial class SafetyEditorPage : BaseContentPage
{
    /// <summary>
    /// Called by WindowService when instantiating windows without dependency
    /// injection.
    /// </summary>
    public SafetyEditorPage()
    {
        // The view model takes its services from AppServices, since this constructor runs without
        // dependency injection.
        SafetyEditorPageViewModel safetyEditorPageViewModel = new(AppServices.PrinterEventQueueService, AppServices.Modals);
        InitializeComponent(safetyEditorPageViewModel);

        // Runs after InitializeComponent so the page's views exist before the bar colors are set.
        SetBlueTitleBarAndStatusBarColor();
    }
}
