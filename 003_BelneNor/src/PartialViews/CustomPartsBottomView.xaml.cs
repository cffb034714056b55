/*
 * Shows a bottom panel for one custom label part and forwards its delete and rename actions to the
 * settings page that opened it. The view binds to itself and exposes commands that are created on
 * first use; their handlers pass the stored part to that page.
 */
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Pages.Settings;
using CymeNia.LabelPartsDB;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BelneNor.PartialViews;

public partial class CustomPartsBottomView
{
    private ICommand _deleteCustomPartCommand = null;
    private ICommand _renameCustomPartCommand = null;

    private readonly CustomPartSettingsPage _customPartSettingsPage = null;
    /// <summary>
    /// The command is created on first read and cached, so every binding shares one instance.
    /// </summary>
    public ICommand DeleteCustomPartCommand => _deleteCustomPartCommand ?? (_deleteCustomPartCommand = new Microsoft.Maui.Controls.Command(DeleteCustomPart));
    /// <summary>
    /// Rename errors are logged instead of rethrown.
    /// </summary>
    public ICommand RenameCustomPartCommand => _renameCustomPartCommand ?? (_renameCustomPartCommand = new AsyncCommand(RenameCustomPart, onException: ex => CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), ex, "Error when renaming custom part."), continueOnCapturedContext: false));

    public LabelPartInfo PartInfo { get; private set; } = null;

    public CustomPartsBottomView(CustomPartSettingsPage customPartSettingsPage, LabelPartInfo labelPartInfo)
    {
        _customPartSettingsPage = customPartSettingsPage;
        PartInfo = labelPartInfo;
        InitializeComponent();
        // Binding to itself lets the XAML reach the commands and PartInfo directly.
        BindingContext = this;
    }

    private void DeleteCustomPart()
    {
        _customPartSettingsPage.DeleteCustomPart(PartInfo);
    }

    private async Task RenameCustomPart()
    {
        await _customPartSettingsPage.RenameCustomPart(PartInfo);
    }
}
