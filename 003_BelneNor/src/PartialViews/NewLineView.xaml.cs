/*
 * Adds a horizontal or vertical line to the selected label from a menu panel. Its commands wrap
 * the supplied back action and two line creators. Each creator takes the page's default bounds for
 * a new shape, shrinks one side to 0.2, hides the menu, creates the line and passes it to the
 * callback, then logs an analytics event. Cable-flag settings pass their duplicate-ends and
 * rotate-ends flags to the surface; any other settings pass false for both.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Input;
using BelneNor.Helpers;
using BelneNor.Models.AppDefaults;
using BelneNor.Pages;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Shapes;
using Microsoft.Maui.Controls;

namespace BelneNor.PartialViews;

public partial class NewLineView
{
    private readonly Action _backAction;
    private readonly EditorSurface _editorSurface;
    private readonly Func<Task> _hideMenu;
    private readonly Action<ShapeBase> _shapeAddedAction;
    private readonly EditorPage _editorPage;

    private ICommand _backToNewCommand;
    /// <summary>
    /// Each command is built on first read and then cached, so later reads return the same
    /// instance.
    /// </summary>
    public ICommand BackToNewCommand => _backToNewCommand ??= new Command(_backAction);
    private ICommand _newHorizontalLineCommand;
    public ICommand NewHorizontalLineCommand => _newHorizontalLineCommand ??= new Command(CreateHorizontalLine);
    private ICommand _newVerticalLineCommand;
    public ICommand NewVerticalLineCommand => _newVerticalLineCommand ??= new Command(CreateVerticalLine);

    public NewLineView(Action backAction, EditorPage editorPage, EditorSurface editorSurface,
        Func<Task> hideMenu, Action<ShapeBase> shapeAddedAction)
    {
        _editorPage = editorPage;
        _backAction = backAction;
        _editorSurface = editorSurface;
        _shapeAddedAction = shapeAddedAction;
        InitializeComponent();
        BindingContext = this;
        _hideMenu = hideMenu;
    }

    /// <summary>
    /// This is async void so it can be passed to Command as an Action; an exception thrown after
    /// the await does not reach the caller.
    /// </summary>
    private async void CreateVerticalLine()
    {
        var bounds = _editorPage.GetDefaultBoundsForNewShape();
        // A width of 0.2 turns the default bounds into a thin vertical strip; the default height
        // is kept.
        bounds.Width = 0.2f;
        await AddLine(LineType.Vertical, bounds);
        AnalyticsHelper.TryLogAnalytics(() =>
        {
            Common.Analytics?.LogEvent("Editing", "Graphic Object Added", "Added Line : Vertical", (long?)null);
        });
    }

    private async void CreateHorizontalLine()
    {
        var bounds = _editorPage.GetDefaultBoundsForNewShape();
        bounds.Height = 0.2f;
        await AddLine(LineType.Horizontal, bounds);
        AnalyticsHelper.TryLogAnalytics(() =>
        {
            Common.Analytics?.LogEvent("Editing", "Graphic Object Added", "Added Line : Horizontal", (long?)null);
        });
    }

    private async Task AddLine(LineType lineType, RectangleF lineBounds)
    {
        // The menu is hidden before the line is created.
        await _hideMenu.Invoke();

        ShapeBase newShape;
        // The using block disposes the change block when the line has been created, and also if
        // creation throws.
        using (_editorSurface.DeclareChangeBlock())
        {
            if (_editorPage.CurrentSettingsModel is DefaultSettingsCableFlagModel cableFlagModel)
                newShape = _editorSurface.CreateNewLineAndAddToSelectedLabel(lineType, lineBounds,
                    cableFlagModel.DoDuplicateEnds, cableFlagModel.DoRotateEnds);
            else
                newShape = _editorSurface.CreateNewLineAndAddToSelectedLabel(lineType, lineBounds, false, false);
        }

        // The null-conditional call skips the callback when none was supplied.
        _shapeAddedAction?.Invoke(newShape);
    }
}
