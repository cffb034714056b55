/*
 * Tests the app's view models on their own, with no page around them, by driving their commands
 * and property setters and recording what they raise: events, changed property names, saved values
 * and messenger messages. Tests that read application resources start the shared test app first.
 * The collection attribute keeps them from running in parallel with other tests that touch that
 * app.
 */
using BelneNor.Messages;
using BelneNor.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Xunit;

namespace BelneNor.Tests.App;

[Collection("MAUI application")]
public class ViewModelsTests
{
    [Fact]
    public void PopupMessage_AcceptAndCancel_CloseThePopupBeforeTheirAction()
    {
        var steps = new List<string>();
        // Both actions and the close event append to one list, so the list records the order in
        // which the view model calls them.
        var popup = new PopupMessageViewModel { AcceptAction = () => steps.Add("accept"), CancelAction = () => steps.Add("cancel") };
        popup.ClosePopupEvent += (_, _) => steps.Add("close");

        popup.AcceptCommand.Execute(null);
        popup.CancelCommand.Execute(null);

        // Each command raises ClosePopupEvent before running its own action. If the action ran
        // first, the list would begin accept, close.
        Assert.Equal(new[] { "close", "accept", "close", "cancel" }, steps);
    }

    /// <summary>
    /// With bounds 1 and 10, "5" is saved and left as typed. "0" and "12" save nothing and are
    /// shown as the nearest bound. "2.5" and "." are not whole numbers, so nothing is saved and the
    /// text stays as typed.
    /// </summary>
    [Theory]
    [InlineData("5", 5, null)]
    [InlineData("0", null, "1")]
    [InlineData("12", null, "10")]
    [InlineData("2.5", null, "2.5")]
    [InlineData(".", null, ".")]
    public void IntegerEntry_OkSavesAWholeNumberInRange_AndPullsOneOutOfRangeToTheNearestBound(string entered, int? saved, string shownAfterOk)
    {
        ControlsTestApp.Start();
        int? savedValue = null;
        var entry = new CustomIntegerEntryViewModel(1, 10, 3, "Copies");
        entry.SavedLengthEvent += (_, value) => savedValue = value;

        entry.CustomValue = entered;
        entry.OkCommand.Execute(null);

        Assert.Equal(saved, savedValue);
        // A null expectation means the text is expected to stay exactly as entered.
        Assert.Equal(shownAfterOk ?? entered, entry.CustomValue);
    }

    [Fact]
    public void IntegerEntry_OkButtonLooksEnabledOnlyForAValueInRange()
    {
        var app = ControlsTestApp.Start();
        var entry = new CustomIntegerEntryViewModel(1, 10, 3, "Copies");
        // The starting value is in range, so the OK style is that resource instance itself;
        // Assert.Same checks identity, not an equal copy.
        Assert.Same(app.Resources["DarkModalOkButtonStyle"], entry.OKButtonStyle);

        entry.CustomValue = "11";
        // An out-of-range value takes the cancel button's style instead, which is how the OK
        // button looks disabled.
        Assert.Same(app.Resources["DarkModalCancelButtonStyle"], entry.OKButtonStyle);
    }

    [Fact]
    public void ListItem_ShowsItsNameAndWhetherItIsTheDefault()
    {
        var item = new ImageWithTextListItemViewModel { DisplayName = "M611" };
        Assert.Equal("M611", item.ToString());

        item.IsDefault = true;
        Assert.Equal("M611 Default", item.ToString());
    }

    [Fact]
    public void ViewModel_TellsAChangedValueOnly()
    {
        var changes = new List<string>();
        var item = new ImageWithTextListItemViewModel();
        item.PropertyChanged += (_, e) => changes.Add(e.PropertyName);

        item.DisplayName = "a";
        // Setting the same value again raises nothing, so DisplayName appears in the list only
        // once.
        item.DisplayName = "a";
        item.IsBusy = true;

        Assert.Equal(new[] { nameof(item.DisplayName), nameof(item.IsBusy) }, changes);
    }

    [Fact]
    public void FirstTimeVoice_NextIsToldToTheHomePage()
    {
        var heard = new List<string>();
        var recipient = new object();
        // A separate recipient object lets the finally block remove this registration, so it does
        // not stay in the process-wide default messenger for later tests.
        WeakReferenceMessenger.Default.Register<FirstTimeVoiceNextMessage>(recipient, (_, _) => heard.Add("next"));
        try
        {
            var voice = new FirstTimeVoiceViewModel();
            voice.NextCommand.Execute(null);
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }

        Assert.Equal(new[] { "next" }, heard);
    }
}
