/*
 * A block control that sets its width, not its height, from the pitch as pitch / 0.15 ×
 * BaseControlSizeInScreenDots, so pitch 0.3 at size 48 gives 96.
 */
using Microsoft.Maui.Controls.Shapes;
using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace BelneNor.Controls;

/// <summary>
/// Control used to represent single unit of terminal block length information.
/// </summary>
public partial class TerminalBlockVerticalControl : TerminalBlockBaseControl
{
    /// <inheritdoc/>
    public TerminalBlockVerticalControl()
    {
        InitializeComponent();
        BindingContext = this;
    }

    /// <inheritdoc/>
    protected override void UpdateSizeOnPitchChange(double newSizeInScreenDots)
    {
        WidthRequest = newSizeInScreenDots;
    }
    
    private void OnArrowSizeChanged(object? sender, EventArgs e)
    {
        var path = (Path)sender!;
        
        // Inset by 3 from the sender Path's edges: a 50×100 path gets left and right lines from y
        // 3 to 97 at x 3 and 47, joined by a horizontal line at y 50.
        var width = Math.Round(path.Width - 3);
        var height = Math.Round(path.Height - 3);
        var from = new Point(3, Math.Round(path.Height / 2));
        var to = new Point(width, Math.Round(path.Height / 2));
        
        path.Data = (PathGeometry)new PathGeometryConverter().ConvertFromInvariantString(
            $"M{3},{3} L{3},{height}" +
            $"M{width},{3} L{width},{height}" +
            $"M{from.X},{from.Y} L{to.X},{to.Y}")!;
    }
    
}
