/*
 * Handles an interval chosen on the auto-shutoff page by unsubscribing, saving it through the view
 * model, then popping that page without awaiting.
 */
using AsyncAwaitBestPractices;

using BelneNor.BaseClasses;
using BelneNor.ViewModels;
using static BelneNor.Common;

namespace BelneNor.Pages;
public partial class PrinterStatusPage : BaseContentPage
{
    private async void OnAutoShutoffIntervalSelected(object sender, int intervalInMinutes)
    {
        if (sender is AutoShutoffTimePage page)
        {
            // Detaching first keeps repeat raises from re-running this handler.
            page.ShutoffIntervalSelectedEvent -= OnAutoShutoffIntervalSelected;

            await ViewModel.SetAutoShutoffInterval(intervalInMinutes);

            CustomNavigation.PopAsync().SafeFireAndForget();
        }
    }

} // PrinterStatusPage
