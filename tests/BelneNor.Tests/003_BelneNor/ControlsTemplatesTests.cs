/*
 * Tests three settings controls through their visual trees after ControlsTestApp has set up the
 * resources their templates name. A row runs its tap command with itself and hides its left holder
 * only when told both to collapse and to hide the image. A picker selected by item reports its
 * index. The three-icon view highlights a tapped icon and clears the selection on a second tap.
 */
using BelneNor.Templates;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Xunit;

namespace BelneNor.Tests.App;

[Collection("MAUI application")]
public class ControlsTemplatesTests
{
    [Fact]
    public void SettingsRow_RunsItsTapCommandWithItself_AndCollapsesTheLeftHolderOnlyWhenAskedAndHidden()
    {
        ControlsTestApp.Start();
        object tapped = null;
        var row = new SettingsViewBase { ViewTappedCommand = new Command(p => tapped = p) };

        // The top row is found as the first grid with a gesture recognizer; Tap runs that
        // recognizer's command.
        var topRow = row.Descendants().OfType<Grid>().First(g => g.GestureRecognizers.Count > 0);
        topRow.Tap();
        Assert.Same(row, tapped);

        var leftHolder = row.Descendants().OfType<HorizontalStackLayout>().First();
        row.CollapseLeftImageHolder = true;
        // Collapsing alone keeps the holder visible; it hides only once the image is also hidden.
        Assert.True(leftHolder.IsVisible);
        row.IsLeftImageVisible = false;
        Assert.False(leftHolder.IsVisible);
    }

    [Fact]
    public void UpDownPicker_SelectsTheBoundItem_AndTellsItsCommandTheIndex()
    {
        ControlsTestApp.Start();
        var indexes = new List<object>();
        var picker = new SettingsUpDownPickerView
        {
            PickerItems = new List<string> { "1", "2", "3" },
            PickerSelectedIndexChangedCommand = new Command(i => indexes.Add(i)),
        };

        picker.PickerSelectedItem = "3";

        // Item "3" in a list of three is index 2.
        Assert.Equal(2, picker.Descendants().OfType<Picker>().Single().SelectedIndex);
        // Only the last index the command received is checked.
        Assert.Equal(2, indexes.Last());
    }

    [Fact]
    public void ThreeIcons_TappedIconIsHighlightedAndRunsItsCommand_TappedAgainClearsTheSelection()
    {
        ControlsTestApp.Start();
        var selected = 0;
        var icons = new SettingsThreeIconsSelectionView
        {
            Icon1ImageSource = "a.png",
            Icon2ImageSource = "b.png",
            Icon3ImageSource = "c.png",
            SelectionColor = Colors.Red,
            Icon2SelectedCommand = new Command(() => selected++),
        };
        // The three frames are taken in tree order, so frames[1] is the second icon.
        var frames = icons.Descendants().OfType<Frame>().ToList();

        frames[1].Tap();

        Assert.Equal(2, icons.IconSelected);
        Assert.Equal(1, selected);
        Assert.Equal(Colors.Red, frames[1].BackgroundColor);
        Assert.Equal(Colors.Transparent, frames[0].BackgroundColor);

        frames[1].Tap();

        Assert.Equal(0, icons.IconSelected);
        Assert.Equal(Colors.Transparent, frames[1].BackgroundColor);
        // The second tap clears the selection without running the command again, so the count
        // stays at 1.
        Assert.Equal(1, selected);
    }
}
