/*
 * Shows one tappable row for each shutoff interval passed in, with a check image visible only on
 * the row whose interval equals the current value. Tapping a row raises
 * ShutoffIntervalSelectedEvent with that row's interval. The page does not store or apply the
 * choice itself, so acting on the selection is left to whoever subscribes.
 */
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Templates;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AutoShutoffTimePage : BaseContentPage
{
    private readonly int _currentShutoffIntervalInMinutes;
    public event EventHandler<int> ShutoffIntervalSelectedEvent;

    public AutoShutoffTimePage(int shutoffTimeInMinutes, IEnumerable<int> intervalsInMinutes)
    {
        InitializeComponent();
        // This must be assigned before CreateShutoffUiItems runs, because each row's check
        // visibility is decided by comparing against it while the rows are built.
        this._currentShutoffIntervalInMinutes = shutoffTimeInMinutes;
        CreateShutoffUiItems(intervalsInMinutes);
        BindingContext = this;
    }
    private void CreateShutoffUiItems(IEnumerable<int> intervalsInMinutes)
    {
        foreach (int interval in intervalsInMinutes)
        {
            var settingsViewBase = new SettingsViewBase()
            {
                LeftImageSource = ImageSource.FromFile("ic_check_black_24dp.png"),
                IsLeftImageVisible = _currentShutoffIntervalInMinutes == interval,
                IsRightImageVisible = false,
                Title = string.Format("PrinterStatus_AutoShutdown_InMinutes".Localize(), interval),
                ViewTappedCommand = new Command(() =>
                {
                    // Each lambda captures that iteration's own interval, so a row always reports
                    // its own value. With no subscriber the tap does nothing.
                    this.ShutoffIntervalSelectedEvent?.Invoke(this, interval);
                }),
            };
            ListLayout.Children.Add(settingsViewBase);
        }
    }
}
