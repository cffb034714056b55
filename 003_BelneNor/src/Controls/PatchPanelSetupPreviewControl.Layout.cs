using SkiaSharp.Views.Maui.Controls;

namespace BelneNor.Controls;

public partial class PatchPanelSetupPreviewControl
{
    public PatchPanelSetupPreviewControl()
    {
        InitializeComponent();
        LayoutControl();
    }

    /// <summary>
    /// Rebuilds the preview for the current orientation: the port icons in a stack along the panel, over a
    /// canvas of the same size that draws the separators between them.
    /// </summary>
    private void LayoutControl()
    {
        if (_grid == null)
        {
            _grid = new InvalidateMeasure.ImGrid();
            Content = _grid;
        }

        if (_canvas != null)
        {
            _canvas.PaintSurface -= OnPaintPreviewLabelVertical;
            _canvas.PaintSurface -= OnPaintPreviewLabelHorizontal;
        }
        _grid.Children.Clear();

        // The grid takes the length of the stack along the panel, so the closing separator falls after the last port.
        _grid.VerticalOptions = IsVertical ? LayoutOptions.Start : LayoutOptions.Fill;
        _grid.HorizontalOptions = IsVertical ? LayoutOptions.Fill : LayoutOptions.Start;

        _canvas = new SKCanvasView { InputTransparent = true };
        if (IsVertical)
            _canvas.PaintSurface += OnPaintPreviewLabelVertical;
        else
            _canvas.PaintSurface += OnPaintPreviewLabelHorizontal;

        Layout panelLayout = IsVertical ? new VerticalStackLayout { Spacing = 0 } : new HorizontalStackLayout { Spacing = 0 };
        LayoutPortIcons(panelLayout);

        _grid.Children.Add(_canvas);
        _grid.Children.Add(panelLayout);
        _grid.DoInvalidateMeasure();
    }
}
