/*
 * Base view for label setup screens that own a bottom content area. It sizes that drawer by device
 * idiom and page orientation, measures its natural width for tablet layouts, and swaps a sub view
 * into it with a slide animation. ReturnFromSubView restores only the content saved by an earlier
 * ShowSubView.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
namespace BelneNor.PartialViews.LabelSetupViews;

public abstract class LabelSetupViewBase : ContentView
{
    protected LabelSetupViewBase()
    {
    }


  

    protected abstract ContentView BottomContentView { get; }
    public virtual GridLength BottomDrawerHeight
    {
        get
        {
            // Phones always get 300; tablets get 300 in portrait and a star row in landscape,
            // judged by the top page of the navigation stack.
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                return 300;
            }

            var currentPage = Common.CustomNavigation.NavigationStack.Last();
            if (currentPage.Width > currentPage.Height)
            {
                return GridLength.Star;
            }

            return 300;
        }
    }

    private View _originalBottomView;
    private double? _calculatedBottomViewWidth;
    protected double _viewWidthExtraMargin = 50;

    public virtual double GetTabletViewWidth()
    {
        // Measures with unbounded space to get the content's desired width, margins included; for
        // example 400 yields 450 after the extra margin.
        if (BottomContentView.Measure(double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Width != 0)
        {
            _calculatedBottomViewWidth = BottomContentView.Measure(double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.IncludeMargins)
                .Request.Width;

        }
        else
        {
            _calculatedBottomViewWidth = 0;
        }



        return (double)_calculatedBottomViewWidth + _viewWidthExtraMargin;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Rotation changes the width/height comparison, so the drawer height is re-announced on
        // every size allocation.
        OnPropertyChanged(nameof(BottomDrawerHeight));
    }

    protected async Task ShowSubView(View subView)
    {
        subView.HeightRequest = BottomContentView.Height;
        _originalBottomView = BottomContentView.Content;
        BottomContentView.Content = subView;
        // The sub view first jumps one view width off screen, left on tablets and right otherwise,
        // then slides back to zero over 200 ms.
        await BottomContentView.Content.TranslateTo(DeviceInfo.Idiom == DeviceIdiom.Tablet ? -this.Width : this.Width, 0);
        await BottomContentView.Content.TranslateTo(0, 0, 200, Easing.CubicOut);
    }

    protected async Task ReturnFromSubView()
    {
        // Nothing has been saved before ShowSubView runs, so there is nothing to restore.
        if (_originalBottomView == null)
        {
            return;
        }
        BottomContentView.Content = _originalBottomView;
        await BottomContentView.Content.TranslateTo(-this.Width, 0);
        await BottomContentView.Content.TranslateTo(0, 0, 200, Easing.CubicOut);
    }
}
