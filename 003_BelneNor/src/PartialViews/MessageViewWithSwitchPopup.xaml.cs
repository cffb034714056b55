using System.CodeDom.Compiler;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;

using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

public partial class MessageViewWithSwitchPopup : Popup
{
    //Constructor for Message view Popup with switch
    public MessageViewWithSwitchPopup(MessageViewWithSwitchViewModel vm)
    {
        // InitializeComponent must run first: it creates RootGrid from the XAML, so setting its
        // WidthRequest before this call would dereference a null field.
        InitializeComponent();

        // Assigning the ViewModel instance to the BindingContext of the page
        BindingContext = vm;

        //Set the widthrequest of the popup grid to 50% of the width of the device on tablets and 90% on mobiles
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            // MainDisplayInfo.Width is in physical pixels; dividing by Density converts to
            // device-independent units, e.g. 1600 px at density 2 gives 800, so half is 400.
            RootGrid.WidthRequest = 0.5 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
        }
        else
        {
            // Any idiom other than Tablet, including desktop or unknown, takes the 90% width.
            RootGrid.WidthRequest = 0.9 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
        }
    }
}
