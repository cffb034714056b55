/*
 * A MAUI view that binds to itself and exposes two commands: one runs a caller-supplied action to
 * go back, and the other takes a shape id, hides the menu, creates the shape on the editor surface
 * inside a change block, passes it to a callback and logs an analytics event. All collaborators
 * arrive through the constructor, and the view's only other state is the two lazily built
 * commands.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using BelneNor.Helpers;
using BelneNor.Pages;
using Microsoft.Maui.Controls;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.Common;
using CymeNia.Logging;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Models.AppDefaults;

namespace BelneNor.PartialViews;

public partial class NewShapeView : ContentView
{
    readonly Action _backAction;
    readonly EditorPage _editorPage;
    readonly EditorSurface _editorSurface;
    readonly Func<Task> _hideMenu;
    readonly Action<ShapeBase> _shapeAddedAction;

    ICommand _backToNewCommand;

    ICommand _newShapeCommand;

    /// <summary>
    /// Built on first read and reused after that, so every binding shares one command instance.
    /// </summary>
    public ICommand BackToNewCommand => _backToNewCommand ??= new Command(_backAction);

    /// <summary>
    /// Exceptions thrown by CreateShape are handled by this delegate, which logs them with the
    /// command name.
    /// </summary>
    public ICommand NewShapeCommand => _newShapeCommand ?? (_newShapeCommand =
        new AsyncCommand<string>(CreateShape, null, ex => { ProxyLogger.Instance.Error(GetType(), ex, "Error creating a new shape.", "NewShapeCommand"); }));

    public NewShapeView(Action backAction, EditorPage editorPage, EditorSurface editorSurface, Func<Task> hideMenu, Action<ShapeBase> shapeAddedAction)
    {
        _editorPage = editorPage;
        _backAction = backAction;
        _editorSurface = editorSurface;
        _shapeAddedAction = shapeAddedAction;
        InitializeComponent();
        // Binding to itself lets the XAML bind directly to BackToNewCommand and NewShapeCommand.
        BindingContext = this;
        _hideMenu = hideMenu;
    }

    async Task CreateShape(string shapeId)
    {
        // The menu is hidden, and the await finishes, before any shape is created.
        await _hideMenu();
        ShapeBase newShape;
        // Creation runs inside the surface's change block, which closes when the using block ends.
        using (_editorSurface.DeclareChangeBlock())
        {
            // Cable flag settings pass their duplicate-ends and rotate-ends flags; any other
            // settings model passes false for every flag.
            if (_editorPage.CurrentSettingsModel is DefaultSettingsCableFlagModel cableModel)
            {
                newShape = _editorSurface.CreateNewShapeAndAddToSelectedLabel(shapeId, _editorPage.GetDefaultBoundsForNewShape(), null,
                    false, false, cableModel.DoDuplicateEnds, cableModel.DoRotateEnds, false);
            }
            else
            {
                newShape = _editorSurface.CreateNewShapeAndAddToSelectedLabel(shapeId, _editorPage.GetDefaultBoundsForNewShape(), null,
                    false, false, false, false, false);
            }
        }
        // Called after the change block has closed; if no callback was given, the call is skipped.
        _shapeAddedAction?.Invoke(newShape);
        AnalyticsHelper.TryLogAnalytics(() =>
        {
            // If the id matches no case, the name stays empty and the note reads "Added Shape: ".
            string shapeName = string.Empty;
            switch (shapeId)
            {
                case "2B0AA1D3-9929-4DCA-8D3D-278440B6CAD6":
                    shapeName = "Rectangle";
                    break;
                case "319EB7FC-6DF1-4B24-867E-E1A7C7209921":
                    shapeName = "Rounded Rectangle";
                    break;
                case "C01BD149-5545-42E4-B1BA-F1D6A3F9286B":
                    shapeName = "Square";
                    break;
                case "42E4C69D-05E6-4FA1-9935-E4B3BDCD35F6":
                    shapeName = "Circle";
                    break;
                case "B189B123-0199-4ECA-9824-A3EB05D939B4":
                    shapeName = "Ellipse";
                    break;
                case "278185D4-8DD1-4630-A917-D7E67B726543":
                    shapeName = "Diamond";
                    break;
                case "62A6B413-AABA-4BEB-AEDB-157C2D4FC92C":
                    shapeName = "Triangle";
                    break;
                case "8AEEC083-B35F-4C2C-8045-579CAD1D234E":
                    shapeName = "Polygon";
                    break;
                case "91A6BE04-8A46-4D05-8F0B-D96724889881":
                    shapeName = "Star";
                    break;
                case "7876E665-BDC8-402B-956E-E7C2B93F08B7":
                    shapeName = "Seal";
                    break;
                case "1B5D2F3F-2967-4F5E-89E9-BCC2DEC25FCC":
                    shapeName = "Arrow";
                    break;
            }

            string eventNote = "Added Shape: " + shapeName;
            // If Analytics is null, no event is logged.
            Common.Analytics?.LogEvent("Editing", "Graphic Object Added", eventNote);
        });
    }
}
