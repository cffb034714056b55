using Xunit;

namespace BelneNor.Tests.Full;

public class StartTests
{
    [Fact]
    public void TheProgramStartsThroughMainApplicationAndMainActivityAndShowsItsFirstPage()
    {
        using var phone = new Phone();

        var output = phone.Run("show");

        var screen = Phone.LastScreen(output);
        Assert.StartsWith("--- BelneNor.Pages.HomePage", screen);
        Assert.Contains("\"Cable flag\"", screen);
    }
}
