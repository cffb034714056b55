/*
 * Decides once, on the first size change, whether the bottom view stacks horizontally by comparing
 * its height with the label preview's; errors are logged, not thrown.
 */
using BuildUDF;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Views;
using BelneNor._MVVM;
using BelneNor._Services.FileManagement;
using BelneNor.Models;
using BelneNor.PartialViews.PartialPageModels;
using BelneNor.Popup.AppSettings;
using BelneNor.Renderers;
using BelneNor.Resources.LocalizationResources;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.Printer;
using CymeNia.UDF;
using CymeNia.Utilities.FileOperations;
using BelneNor.Models.AppDefaults;
using BelneNor.Common.LabelProperties;

namespace BelneNor.PartialViews.LabelSetupViews;

public partial class LabelSetupView : LabelSetupViewBase
{
    private void OnSizeAllocated(object sender, EventArgs args)
    {
        try
        {
            // Unsubscribing first means later resizes never revisit the choice, even if the
            // comparison throws.
            SizeChanged -= OnSizeAllocated;
            
            // Equal heights choose horizontal: 300 against 300 gives true.
            ShowBottomViewHorizontallyStacked = BottomViewHeight >= LabelPreviewHeight;
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(this.GetType(), ex, "Error when showing label preview.");
        }
    }
}
