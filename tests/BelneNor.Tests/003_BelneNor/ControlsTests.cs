/*
 * Tests the app's own controls inside a headless MAUI app, with no device or renderer. Each test
 * first calls ControlsTestApp.Start, then builds one control and drives it as a user or the
 * platform would. It does so by running tap gesture commands through Tap, calling IButton.Clicked,
 * setting bound properties, or measuring and arranging. Then it checks the control's state, its
 * visual tree or the pixels it painted. Descendants walks control templates too, so a test can
 * reach the inner buttons, switches and entries a control builds for itself.
 */
using System.Collections.ObjectModel;
using BelneNor.Controls;
using BelneNor.Models;
using BelneNor.Templates;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Xunit;

namespace BelneNor.Tests.App;

/// <summary>
/// xUnit runs the tests of one collection one at a time, never in parallel with each other.
/// </summary>
[Collection("MAUI application")]
public class ControlsTests
{
    [Fact]
    public void TabControl_ShowsTheFirstTabAdded_ATappedTab_AndTheNeighbourOfARemovedOne()
    {
        ControlsTestApp.Start();
        var selected = new List<string>();
        // The expected list at the end shows that TabName carries the fourth argument of
        // AddTabItem ("Tab 0"), not the third.
        var tabs = new EdisonTabControl { TabItemSelectedCommand = new Command<TabItemSelectedArgs>(a => selected.Add(a.TabName)) };
        var contents = new[] { new Label(), new Label(), new Label() };
        for (var i = 0; i < contents.Length; i++)
            tabs.AddTabItem(Guid.NewGuid(), contents[i], $"tab{i}", $"Tab {i}", useScroll: false);
        // TabButton is excluded by name, so this picks the one content host that shows a tab's
        // Label.
        var mainView = tabs.Descendants().OfType<ContentView>().Single(v => v is not TabButton && v.Content is Label);
        Assert.Same(contents[0], mainView.Content);

        var second = tabs.Descendants().OfType<TabButton>().ElementAt(1);
        // The tab button reacts to the tap recognizer of its first Grid, so that is what gets
        // tapped.
        second.Descendants().OfType<Grid>().First().Tap();
        Assert.Same(contents[1], mainView.Content);
        Assert.True(second.IsSelected);
        Assert.False(tabs.Descendants().OfType<TabButton>().First().IsSelected);

        // Index 1 is the selected tab; once it is removed, the tab after it (index 2) is shown.
        tabs.RemoveTab(1);
        Assert.Same(contents[2], mainView.Content);
        // One entry per selection: the first tab added, the tap, and the removal.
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

        // With selection turned off, a second click keeps IsSelected true instead of toggling it
        // back, yet still runs the action, so taps reaches 2.
        chip.IsSelectable = false;
        ((IButton)button).Clicked();
        Assert.True(chip.IsSelected);
        Assert.Equal(2, taps);
    }

    /// <summary>
    /// The pipe is 2 x 8 in. A marker fills the width and takes height 300 * 2 / 8 = 75. An arrow
    /// tape fills the height and takes width 100 * 8 / 2 = 400.
    /// </summary>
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

        // Pixels stays null until a paint pass has run on the 40 x 40 frame.
        circle.Layout(new Rect(0, 0, 40, 40));

        // The point (20, 5) lies in the top half and (20, 35) in the bottom half. The corner (1,
        // 1) lies outside the circle, so it is left transparent.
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
        // 35 percent of the 200 wide frame gives a fill 70 wide, at the full height of 10,
        // starting at the left edge.
        Assert.Equal(new Rect(0, 0, 70, 10), fill.Bounds);
        Assert.Equal(Colors.Green, fill.Color);
    }

    [Fact]
    public void SetupPageItem_SelectingATileClearsTheOtherTilesOfItsLayout()
    {
        ControlsTestApp.Start();
        var tiles = new[] { new SetupPageItemControl(), new SetupPageItemControl(), new SetupPageItemControl() };
        var layout = new HorizontalStackLayout();
        foreach (var tile in tiles)
            layout.Add(tile);

        // The tiles must share one layout: selecting the third tile clears the first.
        tiles[0].IsSelected = true;
        tiles[2].IsSelected = true;

        Assert.Equal(new[] { false, false, true }, tiles.Select(t => t.IsSelected));
    }

    [Fact]
    public void SettingsSwitch_AToggleRunsItsCommandWithTheNewState()
    {
        ControlsTestApp.Start();
        var states = new List<bool>();
        var row = new SettingsSwitchView { SwitchToggledCommand = new Command<ToggledEventArgs>(e => states.Add(e.Value)) };
        var toggle = row.Descendants().OfType<Switch>().Single();

        toggle.IsToggled = true;
        // Setting the row's own IsToggled pushes the value down to its inner switch and runs the
        // command again, so both paths report.
        row.IsToggled = false;

        Assert.Equal(new[] { true, false }, states);
        Assert.False(toggle.IsToggled);
    }

    [Fact]
    public void Stepper_StepsThroughItsValuesAndStopsAtTheEnds()
    {
        ControlsTestApp.Start();
        var stepper = new BaseStepperView { ItemsSource = new ObservableCollection<double> { 1, 2, 3 }, MinimumValue = 1, MaximumValue = 3, Value = 1 };
        var buttons = stepper.Descendants().OfType<ImageButton>().ToList();
        // The order of buttons comes from the template: index 0 is neither the decrement nor the
        // increment button.
        var decrement = (IImageButton)buttons[1];
        var increment = (IImageButton)buttons[2];

        increment.Clicked();
        Assert.Equal((2d, 1), (stepper.Value, stepper.SelectedIndex));
        // From 2, two increments stop at 3, the last item, at index 2.
        increment.Clicked();
        increment.Clicked();
        Assert.Equal((3d, 2), (stepper.Value, stepper.SelectedIndex));
        decrement.Clicked();
        Assert.Equal((2d, 1), (stepper.Value, stepper.SelectedIndex));
    }

    [Fact]
    public void Stepper_ReportsTheValuesPickedInItsPicker_TheFirstOneAndTheOneBeforeAStepToo()
    {
        ControlsTestApp.Start();
        // ValueChanged may be raised off the test thread, so the values go through a blocking
        // collection. Next waits up to 5 s for each one and gives NaN if none comes, so a missing
        // report fails the assertion instead of hanging.
        var reported = new System.Collections.Concurrent.BlockingCollection<double>();
        var stepper = new BaseStepperView();
        stepper.ValueChanged += (_, e) => reported.Add(e.NewValue);
        stepper.ItemsSource = new ObservableCollection<double> { 1, 2, 3 };
        stepper.Value = 2;
        var picker = stepper.Descendants().OfType<Picker>().Single();
        var increment = (IImageButton)stepper.Descendants().OfType<ImageButton>().ElementAt(2);
        double Next() => reported.TryTake(out var value, 5000) ? value : double.NaN;
        // Setting Value to 2 before any step is reported too.
        Assert.Equal(2, Next());

        increment.Clicked();
        Assert.Equal(3, Next());
        picker.SelectedIndex = 1;
        // A value picked in the picker is reported just as a step is.
        Assert.Equal(2, Next());
        picker.SelectedIndex = 0;
        Assert.Equal(1, Next());
    }

    [Theory]
    [InlineData("12", "12")]
    [InlineData("123", "12")]
    public void IntegerNumberBehavior_KeepsANumberTypedDigitByDigitUpToMaximum_ThoughItStartsBelowMinimum(string typed, string shown)
    {
        ControlsTestApp.Start();
        var entry = new Entry();
        entry.Behaviors.Add(new BelneNor.Behaviors.IntegerNumberBehavior { Minimum = 10, Maximum = 99 });

        // Appending one character at a time makes the behavior see every keystroke. "1" is kept
        // though it is below Minimum 10. The "3" of "123" would give 123 > 99, so the text stays
        // "12".
        foreach (var digit in typed)
            entry.Text += digit;

        Assert.Equal(shown, entry.Text);
    }

    [Fact]
    public void PipeContentEntry_ListsTheContentsThatHoldTheTypedText_AndCountsTheMatchesOfAllGroups()
    {
        ControlsTestApp.Start();
        ChemicalCategoriesInfoModel Content(string text) => new() { Content = text };
        var entry = new PipeContentAutoCompleteEntry
        {
            DataList = new[]
            {
                new PipeContentAutoCompleteEntry.ChemicalCategoriesInfoModelGroup("Clean", new[] { Content("WATER"), Content("AIR") }),
                new PipeContentAutoCompleteEntry.ChemicalCategoriesInfoModelGroup("Waste", new[] { Content("WASTE WATER"), Content("SEWAGE") }),
            },
        };
        var list = entry.Descendants().OfType<CollectionView>().Single();
        var text = entry.Descendants().OfType<Entry>().Single();

        // The lowercase "wat" matches the uppercase WATER and WASTE WATER, so matching ignores
        // case. It also matches inside the text, not just at the start.
        text.Text = "wat";
        var groups = (IEnumerable<PipeContentAutoCompleteEntry.ChemicalCategoriesInfoModelGroup>)list.ItemsSource;
        Assert.Equal(new[] { "Clean: WATER", "Waste: WASTE WATER" }, groups.SelectMany(g => g.Select(c => $"{g.Name}: {c.Content}")));
        Assert.Equal(2, entry.NumberOfSearchResults);
        Assert.True(list.IsVisible);

        text.Text = "sew";
        groups = (IEnumerable<PipeContentAutoCompleteEntry.ChemicalCategoriesInfoModelGroup>)list.ItemsSource;
        // A group with no match is left out of the list, not shown empty.
        Assert.Equal("Waste", Assert.Single(groups).Name);

        // Empty text hides the list and clears the count to null rather than setting it to 0.
        text.Text = "";
        Assert.False(list.IsVisible);
        Assert.Null(entry.NumberOfSearchResults);
    }

    [Fact]
    public void PipemarkerPreview_ReportsATapForItsPipe_AndTakesANewPipeSize()
    {
        ControlsTestApp.Start();
        var pipeId = Guid.NewGuid();
        var preview = new PipemarkerPreviewControl(2, 8, pipeId, () => new MemoryStream());
        Guid? tapped = null;
        preview.TappedEvent += (sender, _) => tapped = ((ArrowAndPipePreviewControlBase)sender).PipeModelId;

        // The sender carries the pipe id given to the constructor, which the handler reads back.
        preview.Tap();
        preview.UpdatePreview(4, 12);

        Assert.Equal(pipeId, tapped);
        var image = preview.Descendants().OfType<PipemarkerImageView>().Single();
        // UpdatePreview passes the new width and length on to the inner image, and its source is a
        // stream source.
        Assert.Equal((4d, 12d), (image.PipeWidthInInches, image.PipeLengthInInches));
        Assert.IsType<StreamImageSource>(image.Source);
    }

    /// <summary>
    /// Keeps what the circle painted.
    /// </summary>
    private sealed class PaintedCircle : MulticolorCircleControl
    {
        /// <summary>
        /// The painted surface as a bitmap, taken right after the control's own painting.
        /// </summary>
        public SKBitmap Pixels { get; private set; }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            // The snapshot is taken after base.OnPaintSurface, so it holds what the circle drew.
            Pixels = SKBitmap.FromImage(e.Surface.Snapshot());
        }
    }
}
