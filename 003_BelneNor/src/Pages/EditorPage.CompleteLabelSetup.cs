/*
 * Finishes loading a label design into the editor. On the main thread it displays the design,
 * refreshes the thumbnail, outlines editable template objects and can show a snackbar that links
 * to the mapped-fonts page. Afterwards it re-subscribes the selection-changed handler, picks a
 * default color from the design, and starts a short dispatcher timer that runs FinishSetup.
 */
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
    /// Because this is async void, callers cannot await it, and the steps after the first await run
    /// only once the main-thread block has finished.
    /// </summary>
    private async void CompleteLabelSetup(LabelDesignFile labelDesignFile, bool doShowsFontsSubstitutedSnackbarMessage)
    {
        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
        {
            EditorControl.DisplayLabel(labelDesignFile.UdfDesign, labelDesignFile.PartInfo);
            UpdateThumbnailWithoutModifyingDesign();
            EditorControl.EditorSurfaceInstance.ToggleBorderForEditableTemplateObjects(
                labelDesignFile.IsTemplate);

            // The snackbar appears only when fonts were substituted, and its "More" action text is
            // left out when IsELMLite is true.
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

        // Removing the handler before adding it keeps a single subscription if setup runs more
        // than once on the same selection-properties instance.
        EditorControl.EditorSurfaceInstance.SelectionPropertiesInstance.SelectionChangedPropertiesEvent -= SelectionProperties_SelectionChangedPropertiesEvent;
        EditorControl.EditorSurfaceInstance.SelectionPropertiesInstance.SelectionChangedPropertiesEvent += SelectionProperties_SelectionChangedPropertiesEvent;

        var labelColor = labelDesignFile.UdfDesign.FirstSide.BackColor;
        // Takes the first foreground color of a non-container entity that differs from the label
        // background. For example, a white label with white, red and blue entities gives red, and
        // if no color qualifies it falls back to opaque black.
        var colors = labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities()
            .Select(e => e.ForeColor).Where(c => c != labelColor).ToList();
        var firstColor = colors.Count == 0 ? Color.FromArgb(255, 0, 0, 0) : colors.First();

        labelDesignFile.SelectedRibbonColor = firstColor;

        // New entities get the chosen color as both their fore and back color, and new polylines
        // start filled.
        DefaultProperties defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties();
        defaultProperties.LabelEntityProperties.ForeColor = firstColor;
        defaultProperties.LabelEntityProperties.BackColor = firstColor;
        defaultProperties.PolyLineProperties.IsFilled = true;


        // The flag is set before the 5 ms timer starts, so it is already true when FinishSetup
        // first runs.
        DoFinishSetup = true;
        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), FinishSetup);
    }

    #endregion
}
