// Plays Android's part (a stand-in for the Android host): the handler of a view on screen that no handler of the
// app's draws. MAUI's own handlers have no platform view in net10.0, so here a view is laid out through MAUI's
// cross-platform layout managers; what a phone would measure (text) is estimated at Android's default text size.
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;

namespace AndroidLauncher;

sealed class HeadlessHandler : ViewHandler<IView, object>
{
    // A focus request is granted, as Android's view takes focus when asked.
    static readonly CommandMapper<IView, HeadlessHandler> s_commands = new(ViewCommandMapper)
    {
        [nameof(IView.Focus)] = (handler, view, args) => (args as FocusRequest)?.TrySetResult(true),
        [nameof(IScrollView.RequestScrollTo)] = ScrollTo,
    };

    public HeadlessHandler() : base(new PropertyMapper<IView, HeadlessHandler>(), s_commands)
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

    public override Size GetDesiredSize(double widthConstraint, double heightConstraint) => Desired(VirtualView, widthConstraint, heightConstraint);

    /// <summary>What a view measures on a phone: a layout its children's size, text its estimated size, its explicit size.</summary>
    internal static Size Desired(IView view, double widthConstraint, double heightConstraint)
    {
        var size = view is ICrossPlatformLayout layout ? layout.CrossPlatformMeasure(widthConstraint, heightConstraint) : TextSize(view, widthConstraint);
        if (view is IButton or ITextInput or IPicker or ISwitch or ICheckBox)
            size = new Size(Math.Max(size.Width, 48), Math.Max(size.Height, 48)); // a touch target
        return new Size(Explicit(size.Width, view.Width, view.MinimumWidth, view.MaximumWidth),
            Explicit(size.Height, view.Height, view.MinimumHeight, view.MaximumHeight));
    }

    public override void PlatformArrange(Rect frame) => Arrange(VirtualView, frame);

    internal static void Arrange(IView view, Rect frame)
    {
        if (view is ICrossPlatformLayout layout)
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

/// <summary>
/// The app's own handlers (the label editor's) derive from MAUI's ViewHandler, which measures nothing and arranges
/// nothing in net10.0; on Android it measures and lays out the handler's native view. Here their measuring and
/// arranging go the Android way: the view's size as a phone measures it, and the native view laid out at its frame.
/// </summary>
static class AndroidLayout
{
    public static void Apply()
    {
        var harmony = new HarmonyLib.Harmony("AndroidLauncher");
        var handler = typeof(ViewHandler<,>).MakeGenericType(typeof(IView), typeof(object)); // shared by the app's handlers
        harmony.Patch(handler.GetMethod(nameof(IViewHandler.GetDesiredSize)), prefix: new HarmonyLib.HarmonyMethod(typeof(AndroidLayout), nameof(Measure)));
        harmony.Patch(handler.GetMethod(nameof(IViewHandler.PlatformArrange)), prefix: new HarmonyLib.HarmonyMethod(typeof(AndroidLayout), nameof(Layout)));
    }

    static bool Measure(IViewHandler __instance, double widthConstraint, double heightConstraint, ref Size __result)
    {
        __result = __instance.VirtualView is { } view ? HeadlessHandler.Desired(view, widthConstraint, heightConstraint) : Size.Zero;
        return false;
    }

    static bool Layout(IViewHandler __instance, Rect rect)
    {
        var density = Android.StandIn.AndroidHost.ScreenDensity;
        if (__instance.PlatformView is Android.Views.View native)
            native.Layout((int)Math.Round(rect.X * density), (int)Math.Round(rect.Y * density), (int)Math.Round(rect.Right * density), (int)Math.Round(rect.Bottom * density));
        if (__instance.VirtualView is { } view)
            HeadlessHandler.Arrange(view, rect);
        return false;
    }
}
