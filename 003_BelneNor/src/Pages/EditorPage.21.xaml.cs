using AsyncAwaitBestPractices;
using BelneNor.BaseClasses;
using BelneNor.Models;
using PE.LabelEditor.Mobile;
using PE.LabelProperties;
using CymeNia.Logging;
using CymeNia.UDF;
using Color = System.Drawing.Color;

namespace BelneNor.Pages;

public partial class EditorPage : BaseContentPage {

    #region Design Properties
    /// <summary>
    /// Being async void, exceptions here are not observed by any caller.
    /// </summary>
    private async void CompleteLabelSetup(LabelDesignFile labelDesignFile, bool doShowsFontsSubstitutedSnackbarMessage)
    {
        // This is awaited so the label is displayed and the thumbnail updated before the ribbon
        // colour and defaults below are derived.
        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
        {
            EditorControl.DisplayLabel(labelDesignFile.UdfDesign, labelDesignFile.PartInfo);
            UpdateThumbnailWithoutModifyingDesign();
            EditorControl.EditorSurfaceInstance.ToggleBorderForEditableTemplateObjects(
                labelDesignFile.IsTemplate);

            if (!doShowsFontsSubstitutedSnackbarMessage) return;
            await Common.CustomNavigation.ShowSnackbarMessage(
                 BelneNor.ExtensionMethods.StringExtensions.Localize("SubstituteFontApplied"),
                 IsELMLite ? null : BelneNor.ExtensionMethods.StringExtensions.Localize("Snackbar_More"), () =>
                 {
                     ((HamburgerMenuPage)((Microsoft.Maui.Controls.FlyoutPage)Microsoft.Maui.Controls.Application.Current.MainPage).Flyout).HamburgerViewModel
                         .ShowMappedFontsPage()
                         .SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping snackbar action to see fonts."));
                 }, 4);
        });

        OnPropertyChanged(nameof(LabelNumbersString));

        // Detaching before attaching keeps the handler registered only once when setup runs again
        // for another design.
        EditorControl.EditorSurfaceInstance.SelectionPropertiesInstance.SelectionChangedPropertiesEvent -= SelectionProperties_SelectionChangedPropertiesEvent;
        EditorControl.EditorSurfaceInstance.SelectionPropertiesInstance.SelectionChangedPropertiesEvent += SelectionProperties_SelectionChangedPropertiesEvent;

        var labelColor = labelDesignFile.UdfDesign.FirstSide.BackColor;
        var colors = labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities()
            .Select(e => e.ForeColor).Where(c => c != labelColor).ToList();
        // Falls back to opaque black when every non-container entity shares the background colour
        // or there are none.
        var firstColor = colors.Count == 0 ? Color.FromArgb(255, 0, 0, 0) : colors.First();

        labelDesignFile.SelectedRibbonColor = firstColor;

        DefaultProperties defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties();
        defaultProperties.LabelEntityProperties.ForeColor = firstColor;
        defaultProperties.LabelEntityProperties.BackColor = firstColor;
        defaultProperties.PolyLineProperties.IsFilled = true;


        DoFinishSetup = true;
        // The Dispatcher timer keeps firing every 5 ms while FinishSetup returns true, so
        // DoFinishSetup is set first.
        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), FinishSetup);
    }

    #endregion

    #region Delete Option Popup
    public static void RemovePlaceholdersForObjectsCopiedAcrossLabels(int deletionCount)
    {
        // Zero or negative counts mean nothing was copied, so there is nothing to remove.
        if (deletionCount <= 0)
        {
            return;
        }

        var editorSurface = Common.CurrentEditorPage?.EditorControlInstance?.EditorSurfaceInstance;
        if (editorSurface is null || editorSurface.SelectedEntities.Count <= 0)
        {
            return;
        }

        // Only the first selected entity drives placeholder removal.
        if (editorSurface!.SelectedEntities.First() is not { } entity)
        {
            return;
        }

        IList<int> affectedLabels = new List<int>();
        for (var x = deletionCount; x > 0; x--)
        {
            // These are the last deletionCount label indices. For example, RepeatCount 5 and
            // deletionCount 2 give labels 3 and 4.
            affectedLabels.Add(LabelDesignFile.Instance.RepeatCount - x);
        }

        Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
        {
            RemoveTemplatePlaceholdersForCopiedObject(editorSurface, entity, affectedLabels);
        });
    }

    public void ShowPopupMessage(string message, string? returnPage, bool showFlyOutPage = false)
    {
        ReturnPage = returnPage;
        // The flyout is closed first so the popup is not shown over the printing tab.
        if (IsPrintingTabShowing)
            ToggleFlyOutVisibility();

        Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
            Common.CustomNavigation.OpenPopupMessage(BelneNor.ExtensionMethods.StringExtensions.Localize("IncompatibleSupplyMessageCaption"), message,
                                              BelneNor.ExtensionMethods.StringExtensions.Localize("OK"), null, false, () => {
                                                  OnAppearing();
                                              }, null, true));
    }

    #endregion
}
