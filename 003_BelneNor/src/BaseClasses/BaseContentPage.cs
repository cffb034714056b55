/*
 * MAUI page base that takes its background colour from app resources, records Raygun navigation
 * breadcrumbs on entry and exit, flags phone landscape layouts on resize, and cleans up its view
 * model each time it disappears. Subclasses can override the empty OnAppSleep and OnAppResume
 * hooks.
 */
using System;
using Mindscape.Raygun4Net;
using Mindscape.Raygun4Net.Breadcrumbs;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using BelneNor.Navigation;
using CymeNia.Logging;
using BelneNor.ViewModels;

using Microsoft.Maui.Controls;
using System.Threading.Tasks;

namespace BelneNor.BaseClasses;

public class BaseContentPage : ContentPage
{
    public BaseContentPage()
    {
        if (Application.Current != null)
        {
            // Common.IsELMLite picks which resource key to use. A resource that is not a Color
            // gives null, and the default background is kept.
            var color = Common.IsELMLite ? Application.Current.Resources["ELMLiteAppBarColor"] as Color : Application.Current.Resources["AppBarColor"] as Color;
            if (color != null)
            {
                BackgroundColor = color;
            }
        }
    }

    public BaseContentPage(ViewModel viewModel) : this()
    {
        ViewModel = viewModel;
    }

    public ViewModel ViewModel { get; set; }

    public bool RecalculateLayout { get; internal set; }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        try
        {
            // A breadcrumb failure is only logged, so navigation is never interrupted by it.
            RaygunBreadcrumbs.Record(new RaygunBreadcrumb
            {
                Message = $"Navigated to {this.GetType().Name}",
                Type = "navigation"
            });
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(this.GetType(), ex, "Error adding navigation breadcrumb.");
        }
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);

        try
        {
            RaygunBreadcrumbs.Record(new RaygunBreadcrumb
            {
                Message = $"Navigated from {this.GetType().Name}",
                Type = "navigation"
            });
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(this.GetType(), ex, "Error adding navigation breadcrumb.");
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        try
        {
            base.OnSizeAllocated(width, height);
            // True only for a phone wider than tall; for example, 800 by 400 on a phone sets it.
            RecalculateLayout = (width > height) && (DeviceInfo.Idiom == DeviceIdiom.Phone);

            if (RecalculateLayout)
            {
                // -1 clears any explicit height, so the page sizes to fit the landscape layout.
                HeightRequest = -1;
            }
        }
        catch
        {
            // Just in case
        }
    }
    /// <summary>
    /// No-op defaults, so pages override only the hooks they need.
    /// </summary>
    public virtual Task OnAppSleep()
    {
        return Task.CompletedTask;
    }
    public virtual Task OnAppResume()
    {
        return Task.CompletedTask;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Runs on every disappearance, not only on removal, so a page shown again keeps a view
        // model that has already been cleaned up.
        ViewModel?.CleanUp();
    }

}
