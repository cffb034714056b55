/*
 * Starts a test app and builds the first-time add view at 300, 500. It checks that running the
 * command of the view's only button raises the view's tap event exactly once, and that the button
 * is laid out at that point at 48 by 48.
 */
using BelneNor.PartialViews;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Xunit;

namespace BelneNor.Tests.App;

[Collection("MAUI application")]
public class PartialViewsFirstTimeTests
{
    [Fact]
    public void FirstTimeAddView_TheHighlightedAddButtonPassesItsTapOn()
    {
        var app = ControlsTestApp.Start();
        app.Resources["LightButtonDefaultStyle"] = new Style(typeof(Button));
        app.Resources["WhiteTextLargeFontSizeStyle"] = new Style(typeof(Label));
        var taps = 0;

        var view = new FirstTimeAddView(300, 500);
        view.AddButtonTappedEvent += (_, _) => taps++;
        var button = view.Children.OfType<Button>().Single();
        button.Command.Execute(null);

        Assert.Equal(1, taps);
        Assert.Equal(new Rect(300, 500, 48, 48), AbsoluteLayout.GetLayoutBounds(button));
    }
}
