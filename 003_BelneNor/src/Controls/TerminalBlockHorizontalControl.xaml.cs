/*
 * A block control whose height follows its pitch: the base class passes pitch / 0.15 ×
 * BaseControlSizeInScreenDots, so pitch 0.3 at size 48 gives a height request of 96.
 */
using Microsoft.Maui.Controls.Shapes;
using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace BelneNor.Controls;

/// <summary>
/// Control used to represent single unit of terminal block length information.
/// </summary>
public partial class TerminalBlockHorizontalControl : TerminalBlockBaseControl
{
    /// <inheritdoc/>
    public TerminalBlockHorizontalControl()
    {
        InitializeComponent();
        BindingContext = this;
    }

    /// <inheritdoc/>
    protected override void UpdateSizeOnPitchChange(double newSizeInScreenDots)
    {
        HeightRequest = newSizeInScreenDots;
    }
    
    private void OnArrowSizeChanged(object? sender, EventArgs e)
    {
        var path = (Path)sender!;
        
        // Redraws the sender Path from its current size, inset by 3: a 100×50 path gets top and
        // bottom lines from x 3 to 97 at y 3 and 47, joined by a vertical line at x 50.
        var width = Math.Round(path.Width - 3);
        var height = Math.Round(path.Height - 3);
        var from = new Point(Math.Round(path.Width / 2), 3);
        var to = new Point(Math.Round(path.Width / 2), height);
        
        path.Data = (PathGeometry)new PathGeometryConverter().ConvertFromInvariantString(
            $"M{3},{3} L{width},{3}" +
            $"M{3},{height} L{width},{height}" +
            $"M{from.X},{from.Y} L{to.X},{to.Y}")!;
    }
}
