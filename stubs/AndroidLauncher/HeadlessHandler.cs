// Plays Android's part (a stand-in for the Android host): the handler of a view on screen that no handler of the
// app's draws. MAUI's own handlers have no platform view in net10.0, so here a view is laid out through MAUI's
// cross-platform layout managers; what a phone would measure (text) is estimated at Android's default text size.
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;

namespace AndroidLauncher;

sealed class HeadlessHandler : ViewHandler<IView, object>
{
    public HeadlessHandler() : base(new PropertyMapper<IView, HeadlessHandler>(),
        new CommandMapper<IView, HeadlessHandler> { [nameof(IScrollView.RequestScrollTo)] = ScrollTo })
    {
    }

    // As Android's scroll view does: it scrolls to the requested offsets and reports the scroll done (ScrollToAsync waits for that).
    static void ScrollTo(HeadlessHandler handler, IView view, object args)
    {
        if (view is IScrollView scrollView && args is ScrollToRequest request)
        {
            scrollView.HorizontalOffset = request.HorizontalOffset;
            scrollView.VerticalOffset = request.VerticalOffset;
            scrollView.ScrollFinished();
        }
    }

    protected override object CreatePlatformView() => new object();

    public override Size GetDesiredSize(double widthConstraint, double heightConstraint)
    {
        var view = VirtualView;
        var size = view is ICrossPlatformLayout layout ? layout.CrossPlatformMeasure(widthConstraint, heightConstraint) : TextSize(view, widthConstraint);
        if (view is IButton or ITextInput or IPicker or ISwitch or ICheckBox)
            size = new Size(Math.Max(size.Width, 48), Math.Max(size.Height, 48)); // a touch target
        return new Size(Explicit(size.Width, view.Width, view.MinimumWidth, view.MaximumWidth),
            Explicit(size.Height, view.Height, view.MinimumHeight, view.MaximumHeight));
    }

    public override void PlatformArrange(Rect frame)
    {
        if (VirtualView is ICrossPlatformLayout layout)
            layout.CrossPlatformArrange(new Rect(0, 0, frame.Width, frame.Height));
    }

    // An unset request, minimum or maximum is NaN, which no comparison takes.
    static double Explicit(double measured, double requested, double min, double max)
    {
        var size = requested >= 0 ? requested : measured;
        return min > size ? min : max < size ? max : size;
    }

    static Size TextSize(IView view, double widthConstraint)
    {
        var text = view is Microsoft.Maui.Controls.Label { FormattedText: { } formatted }
            ? string.Concat(formatted.Spans.Select(s => s.Text))
            : (view as IText)?.Text is { Length: > 0 } t ? t : (view as IPlaceholder)?.Placeholder;
        if (string.IsNullOrEmpty(text))
            return Size.Zero;
        var fontSize = (view as ITextStyle)?.Font.Size is > 0 and var s ? s : 14;
        var padding = view is IButton ? 32 : 0;
        double charWidth = fontSize * 0.55, width = 0;
        int lines = 0;
        foreach (var line in text.Split('\n'))
        {
            width = Math.Max(width, line.Length * charWidth + padding);
            lines += double.IsFinite(widthConstraint) && widthConstraint > 0 ? Math.Max(1, (int)Math.Ceiling((line.Length * charWidth + padding) / widthConstraint)) : 1;
        }
        return new Size(double.IsFinite(widthConstraint) ? Math.Min(width, widthConstraint) : width, lines * fontSize * 1.2);
    }
}
