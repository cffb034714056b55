using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Platform;
using PE;
using PE.LabelEditor.Mobile;
using PE.LabelProperties;
using PE.PrinterServices;
using PE.UDF;
using CymeNia.Common.Framework;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using Shapes = Microsoft.Maui.Controls.Shapes;

namespace BelneNor.Pages
{
    public partial class EditorPage : BaseContentPage
    {
        /// <summary>
        /// Shows the warning popup with a switch; the switch result is stored so later appearances
        /// can skip the popup. async void, so callers continue without waiting for the user.
        /// </summary>
        private async void ShowDualEntitySequenceCSVWarning()
        {
            AppSettings.ShowDualEntitySequenceCSVWarning = await Common.ShowPopupWithSwitch("Warning".Localize(), "DualEntitySequenceCSVWarning".Localize());
            // Runs the base appearing logic only after the popup closes, so it happens after the
            // user's choice is saved.
            base.OnAppearing();
        }

        // Msg to alert users that double sided labels cannot be printed on the reverse side of material supported.
        private async void ShowDoubleSidedPartWarning()
        {
            AppSettings.ShowDoubleSidedPartWarning = await Common.ShowPopupWithSwitch("Warning", "Two_Sided_Part_Warning");
            base.OnAppearing();
        }

        private async Task DualEntitySequenceCSVWarning()
        {
            // Check if there is any entity with an error in the design
            var labelContent = LabelDesignFile.Instance?.UdfDesign?.Regions?
                .FirstOrDefault()?.LabelContents?
                .FirstOrDefault(t => t.LabelEntities.GetNonContainerEntities().Any(y => y.HasError));

            // Returns when there is no design, no region, no label contents, or no label whose
            // entities have an error.
            if (labelContent == null)
                return;

            // LabelNumber is zero-based, while the ribbon footer calls take it plus one, e.g.
            // label 0 is thumbnail 1.
            var labelNumber = labelContent.LabelNumber + 1;

            // Show that label
            EditorControlInstance.EditorSurfaceInstance.ShowLabelInSingleView(labelNumber - 1);

            // Redraws the shapes of the label now shown so their error state is visible.
            EditorControl.EditorSurfaceInstance.CurrentSelectedLabel?.RefreshLabelShapes();

            // Show that label thumbnail
            if (RibbonFooter != null)
            {
                // Selects the thumbnail before scrolling and refreshing it, so both act on the
                // selected label.
                RibbonFooter.SelectLabel(labelNumber);

                // Scroll to the selected label position in the ribbon footer
                await RibbonFooter.ScrollToChildLocation(labelNumber);

                // Refresh the selected label thumb
                RibbonFooter.Refresh(labelNumber);
            }
        }
    }
}
