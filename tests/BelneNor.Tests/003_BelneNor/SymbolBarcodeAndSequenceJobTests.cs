using BelneNor.Tests.Full;
using Xunit;
using static BelneNor.Tests.App.EditorJobTests;

namespace BelneNor.Tests.App;

/// <summary>
/// The editor's symbol, two-dimensional barcode and alphanumeric sequence jobs (issue 26) through the program as it
/// starts, on a fresh phone whose user has seen the input types hints.
/// </summary>
[Collection("Android host")]
public class SymbolBarcodeAndSequenceJobTests
{
    [Fact]
    public void A_symbol_found_by_a_keyword_is_placed_on_the_label_and_a_search_matching_nothing_lists_none()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();

        var output = phone.Run([.. BlankEditorWithAddMenu, "tap 24", "wait 2000", "tap 18", "wait",
            "type 18 zebra", "wait 1400", "type 18 helmet", "wait 1300", "tap 19", "wait 1200"]);

        Assert.DoesNotContain("AddSvgCommand", output);
        Assert.DoesNotContain("ImageShape", Phone.Screen(output, "wait 1400"));
        Assert.Contains("ImageShape drawn 68x68", Phone.Screen(output, "wait 1300"));
        Assert.Contains("ImageShape drawn 115x115", Phone.LastScreen(output));
    }
}
