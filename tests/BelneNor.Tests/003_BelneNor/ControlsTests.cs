using BelneNor.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Xunit;

namespace BelneNor.Tests.App;

[Collection("MAUI application")]
public class ControlsTests
{
    [Fact]
    public void TabControl_ShowsTheFirstTabAdded_ATappedTab_AndTheNeighbourOfARemovedOne()
    {
        ControlsTestApp.Start();
        var selected = new List<string>();
        var tabs = new EdisonTabControl { TabItemSelectedCommand = new Command<TabItemSelectedArgs>(a => selected.Add(a.TabName)) };
        var contents = new[] { new Label(), new Label(), new Label() };
        for (var i = 0; i < contents.Length; i++)
            tabs.AddTabItem(Guid.NewGuid(), contents[i], $"tab{i}", $"Tab {i}", useScroll: false);
        var mainView = tabs.Descendants().OfType<ContentView>().Single(v => v is not TabButton && v.Content is Label);
        Assert.Same(contents[0], mainView.Content);

        var second = tabs.Descendants().OfType<TabButton>().ElementAt(1);
        second.Descendants().OfType<Grid>().First().Tap();
        Assert.Same(contents[1], mainView.Content);
        Assert.True(second.IsSelected);
        Assert.False(tabs.Descendants().OfType<TabButton>().First().IsSelected);

        tabs.RemoveTab(1);
        Assert.Same(contents[2], mainView.Content);
        Assert.Equal(new[] { "Tab 0", "Tab 1", "Tab 2" }, selected);
    }

    [Fact]
    public void Chip_TapTogglesItsSelectionAndColours_AndRunsItsAction_EvenWhenNotSelectable()
    {
        ControlsTestApp.Start();
        var taps = 0;
        var chip = new Chip(_ => taps++) { SelectedColor = Colors.Blue, UnSelectedColor = Colors.Gray };
        var button = chip.Descendants().OfType<Button>().Single();

        ((IButton)button).Clicked();
        Assert.True(chip.IsSelected);
        Assert.Equal(Colors.Blue, button.BackgroundColor);

        chip.IsSelectable = false;
        ((IButton)button).Clicked();
        Assert.True(chip.IsSelected);
        Assert.Equal(2, taps);
    }

    [Theory]
    [InlineData(true, 300, 1000, 300, 75)]
    [InlineData(false, 1000, 100, 400, 100)]
    public void PipemarkerImage_TakesItsSizeFromThePipe_MarkersByWidthAndArrowTapesByHeight(bool isPipemarker, double widthConstraint, double heightConstraint, double width, double height)
    {
        ControlsTestApp.Start();
        IView image = new PipemarkerImageView { IsDisplayingPipemarker = isPipemarker, PipeWidthInInches = 2, PipeLengthInInches = 8 };

        Assert.Equal(new Size(width, height), image.Measure(widthConstraint, heightConstraint));
    }

    [Fact]
    public void MulticolorCircle_PaintsItsTopAndBottomHalvesInTheirColours()
    {
        ControlsTestApp.Start();
        var circle = new PaintedCircle { TopColor = Colors.Red, BottomColor = Colors.Blue, DrawBorder = false };

        circle.Layout(new Rect(0, 0, 40, 40));

        Assert.Equal(SKColors.Red, circle.Pixels.GetPixel(20, 5));
        Assert.Equal(SKColors.Blue, circle.Pixels.GetPixel(20, 35));
        Assert.Equal(0, circle.Pixels.GetPixel(1, 1).Alpha);
    }

    [Fact]
    public void FuelGauge_FillsItsPercentFromTheLeft()
    {
        ControlsTestApp.Start();
        var gauge = new FuelGaugeControl { PercentFull = 35, FillColor = Colors.Green };

        // As the platform lays a layout out: its frame, then its children.
        ((IView)gauge).Arrange(new Rect(0, 0, 200, 10));
        ((Microsoft.Maui.ILayout)gauge).CrossPlatformArrange(new Rect(0, 0, 200, 10));

        var fill = (BoxView)gauge.Children[0];
        Assert.Equal(new Rect(0, 0, 70, 10), fill.Bounds);
        Assert.Equal(Colors.Green, fill.Color);
    }

    /// <summary>
    /// Keeps what the circle painted.
    /// </summary>
    private sealed class PaintedCircle : MulticolorCircleControl
    {
        public SKBitmap Pixels { get; private set; }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            Pixels = SKBitmap.FromImage(e.Surface.Snapshot());
        }
    }
}
