/*
 * Reacts to a newly selected label part. It rebuilds the settings Model from the application
 * defaults for that part and picks the label-size text from whether the part is loaded, recent or
 * neither. It forces orientation for pre-printed or self-lam wrap parts, then builds the label,
 * compares it with the last built part to decide whether to drop the frame, and redraws the
 * preview. It ends by raising change notifications for every bound property that depends on Model
 * or the part.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Services;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using CymeNia.LabelPartsDB;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using BelneNor.Models.AppDefaults;
using Common;
namespace BelneNor.PartialViews.LabelSetupViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LabelSetupView : LabelSetupViewBase
{
    public async void OnLabelPartChanged(PartListItemModel e)
    {
        if (e == null)
        {
            return;
        }
        

        // Model becomes a Clone of the defaults for its current ApplicationType and the part's
        // DefaultYNumber, so any earlier edits on the old Model are discarded.
        Model = (DefaultSettingsSupportsNumberOfRowsBaseModel)AppSettings.GetAppDefaultSettings(
            Model.ApplicationType, e.LabelPartInfo?.DefaultYNumber).Clone();
        // The defaults may carry a different YNumber, so a non-blank part default overrides it.
        if (!string.IsNullOrWhiteSpace(e.LabelPartInfo?.DefaultYNumber) && Model.YNumber != e.LabelPartInfo.DefaultYNumber)
        {
            Model.YNumber = e.LabelPartInfo.DefaultYNumber;
        }

        // Only the recently-used text sets _isLabelSizeSpecialString; the installed and computed
        // texts leave it false.
        if (e.IsLoaded)
        {
            LabelSize = "PrinterSupply_UseInstalled".Localize();
            _isLabelSizeSpecialString = false;
        }
        else if(e.IsRecent)
        {
            LabelSize = "PrinterSupply_RecentlyUsed".Localize();
            _isLabelSizeSpecialString = true;
        }
        else
        {
            SupplyTwoLines.IsVisible = true;
            LabelSize = UpdateLabelSizeStringBasedOnPart();
            _isLabelSizeSpecialString = false;
        }

        if (e.LabelPartInfo != null)
        {
            // For these parts the part decides orientation, and this must happen before
            // IsFitToContent reads it.
            if (e.LabelPartInfo.IsPrePrinted || e.LabelPartInfo.IsSelfLamWrapPart())
            {
                Model.Orientation = e.LabelPartInfo.OutputOrientation;
            }
        }


        // Fit-to-content only applies to continuous parts printed in portrait.
        IsFitToContent = e.LabelPartInfo != null && e.LabelPartInfo.IsContinuous &&
                         Model.Orientation == LabelOutputOrientation.portrait;


        var (part, design) = Model.BuildLabel();
        _newPart = part;

        if (_newPart != _oldPart)
        {
            // Example: a null _newPart gives null <= 0, which is false, so FrameType is cleared;
            // it is kept only for a part with no zones in graphic mode.
            if (!(_newPart?.Zones.Count <= 0) || !Model.IsGraphicMode)
            {
                FrameType = null;
            }
        }

        LabelPreview.ResetEditorControl();
        // _oldPart and _oldFitToContent hold this build so the next selection can compare against
        // it.
        _oldPart = part;
        _oldFitToContent = Model.FitToContent;
        await LoadPrePrintPartHeader();
        LabelPreview.UpdateEditorSettingsBasedOnDesign(Model);
        LabelPreview.ShowLabelPreview(part, design, Model, FrameType,FrameWidth, false);

        PartInfo = _newPart;
        // Reapplies the kept or cleared frame to the preview when the part allows a frame.
        if (CanAddFrame)
        {
            OnFrameTypeTapped(FrameType);
        }



        SetSupplyColorIndicatorFromPart(e.LabelPartInfo);


        UpdateSizeString();

        OnPropertyChanged(nameof(CanChangePreprint));

        OnPropertyChanged(nameof(IsSizeSettingVisible));
        OnPropertyChanged(nameof(CanChangeFitToContentOption));
        OnPropertyChanged(nameof(IsFitToContent));
        OnPropertyChanged(nameof(LabelOrientation));
        OnPropertyChanged(nameof(LayoutString));
        OnPropertyChanged(nameof(CanAddFrame));
        OnPropertyChanged(nameof(FrameOption));
        OnPropertyChanged(nameof(IsFrameNone));
        OnPropertyChanged(nameof(CanChangeOrientation));
        OnPropertyChanged(nameof(IsOrientationPortrait));
        OnPropertyChanged(nameof(CanChooseColor));
        OnPropertyChanged(nameof(IsLayoutGraphicMode));

    }

}
