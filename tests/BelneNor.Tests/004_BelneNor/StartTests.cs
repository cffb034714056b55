using Xunit;

namespace BelneNor.Tests.Full;

public class StartTests
{
    [Fact]
    public void TheProgramStartsThroughMainApplicationAndMainActivityAndShowsItsFirstPage()
    {
        using var phone = new Phone();

        var output = phone.Run("show");

        // the first screen printed, before the policy page comes over it
        var screen = output[output.IndexOf("--- ", StringComparison.Ordinal)..output.IndexOf("\n> ", StringComparison.Ordinal)];
        Assert.StartsWith("--- BelneNor.Pages.HomePage", screen);
        Assert.Contains("\"Cable flag\"", screen);
    }
}
