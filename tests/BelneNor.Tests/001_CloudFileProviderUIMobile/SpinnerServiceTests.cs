/*
 * Checks that the spinner service counts nested shows: after two ShowSpinner calls and one
 * HideSpinner, a single modal page still shows the latest text. The first call's task completes
 * only once the second hide has emptied the modal stack.
 */
using CloudFileProvider.UI.Mobile.Services;
using CloudFileProvider.UI.Mobile.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Xunit;

namespace BelneNor.Tests.CloudFileProviderUIMobile;

[Collection("MAUI application")]
public class SpinnerServiceTests
{
    [Fact]
    public async Task KeepsOneSpinnerOpenUntilEveryShowIsHidden()
    {
        var app = TestApp.Start();
        var spinner = app.Handler.MauiContext.Services.GetRequiredService<SpinnerService>();

        // Not awaited, so the test can check later that this task is still pending while one show
        // remains.
        var shown = spinner.ShowSpinner("Loading");
        await spinner.ShowSpinner("Saving");
        await spinner.HideSpinner();

        var popup = (ContentPage)Assert.Single(app.Page.Navigation.ModalStack);
        Assert.Equal("Saving", ((SpinnerViewModel)popup.Content.BindingContext).Text);
        Assert.False(shown.IsCompleted);

        await spinner.HideSpinner();

        Assert.Empty(app.Page.Navigation.ModalStack);
        await shown;
    }
}
