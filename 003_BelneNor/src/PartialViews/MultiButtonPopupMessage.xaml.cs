/*
 * Shows a popup message bound to a view model and sizes it from its measured content, capped at
 * 90% of the display, switching between a horizontal and a vertical button row depending on device
 * and orientation.
 */
using CommunityToolkit.Maui.Views;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls;
using System.Windows.Input;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using System.Diagnostics.CodeAnalysis;

namespace BelneNor.PartialViews;

public partial class MultiButtonPopupMessage : Popup, IResizablePopup
{

    public MultiButtonPopupMessage(MultiButtonPopupMessageViewModel vm, Action backButtonCancelAction = null)
    {
        InitializeComponent();
        // The XAML bindings resolve against this view model.
        BindingContext = vm;
    }

    public void UpdateSize()
    {
        // Only tablets in landscape get the horizontal row; phones and portrait tablets take the
        // vertical branch.
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet && DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
        {
            VerticalButtonStack.IsVisible = false;
            HorizontalButtonStack.IsVisible = true;
            // Each button is measured unconstrained, so the sum is their natural total width.
            double myHorizontalButtonStackWidth = HorizontalButtonStack.Children.Sum(b => b.Measure(double.MaxValue, double.MaxValue).Width);
            // Display width is in pixels, so dividing by density gives layout units; e.g. 2000 px
            // at density 2 is 1000 units, capping width at 900.
            RootGrid.WidthRequest = Math.Min(myHorizontalButtonStackWidth + RootGrid.Padding.HorizontalThickness, 0.9 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density);
        }
        else
        {
            VerticalButtonStack.IsVisible = true;
            HorizontalButtonStack.IsVisible = false;
            double myLabel1Height = Label1.Measure(double.MaxValue, double.MaxValue).Height + Label1.Margin.VerticalThickness;
            double myLabel2Height = (Label2.Measure(double.MaxValue, double.MaxValue).Height * 1.3) + Label2.Margin.VerticalThickness;
            double mySeparatorHeight = Separator.Measure(double.MaxValue, double.MaxValue).Height + Separator.Margin.VerticalThickness;
            double myVerticalButtonStackHeight = VerticalButtonStack.Children.Sum(b => b.Measure(double.MaxValue, double.MaxValue).Height) + 20;
            // Height is the summed measured sections plus padding, capped at 90% of display height
            // in layout units.
            RootGrid.HeightRequest = Math.Min(myLabel1Height + myLabel2Height + mySeparatorHeight + myVerticalButtonStackHeight + RootGrid.Padding.VerticalThickness, 0.9 * DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density);
            RootGrid.WidthRequest = 0.9 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
        }
    }
}
