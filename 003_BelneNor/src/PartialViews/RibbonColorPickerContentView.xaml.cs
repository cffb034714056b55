/*
 * Builds a row of tappable ribbon color swatches from the parts database and returns the chosen
 * color through an async callback supplied by the caller. The constructor stores that callback and
 * the starting color, fills ColorSwatchLayout, and then makes the view its own binding context so
 * the XAML can bind GoBackCommand. Tapping a swatch passes that swatch's color to the callback.
 * Going back passes the color the view was opened with, so the caller always gets a color either
 * way. The swatch that matches the starting color gets a check badge, shaded to contrast with the
 * swatch's brightness.
 */
using System.Drawing;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Controls;
using PE.LabelEditor.Mobile.ExtensionMethods;
using CymeNia.Common;
using CymeNia.LabelPartsDB;
using Color = System.Drawing.Color;

namespace BelneNor.PartialViews;

public partial class RibbonColorPickerContentView
{
    /// <summary>
    /// Both the back command and every swatch tap await this callback with the color the user ends
    /// up with.
    /// </summary>
    private readonly Func<Color, Task> _goBackFunction;
    /// <summary>
    /// Kept for two uses: it is the result when the user goes back, and it picks which swatch gets
    /// the badge.
    /// </summary>
    private readonly Color _currentColor; 
    private ICommand _goBackCommand;
    /// <summary>
    /// Created on first read and cached in _goBackCommand, so bindings reuse one instance. Errors
    /// thrown by the callback reach the onException handler, which logs them.
    /// </summary>
    public ICommand GoBackCommand =>
        _goBackCommand ?? (_goBackCommand = new AsyncCommand(async () => { await _goBackFunction(_currentColor); },
                                                             onException: ex =>
                                                                             {
                                                                                 CymeNia.Logging.ProxyLogger.Instance.Error(
                                                                                         GetType(),
                                                                                         ex,
                                                                                         "Error when tapping to go back while picking ribbon color");
                                                                             }));


    public RibbonColorPickerContentView(Func<Color, Task> goBackFunction, Color currentColor)
    {
        // Must run before PopulateColorSwatches, because ColorSwatchLayout is created from the
        // XAML here.
        InitializeComponent();
        _goBackFunction = goBackFunction;
        _currentColor = currentColor;
        PopulateColorSwatches();
        // Set after the swatches are built, so bindings see a view that is fully populated.
        BindingContext = this;
    }
    

    private void PopulateColorSwatches()
    {
        // Adds one swatch per database entry, in enumeration order. If there are no entries, the
        // layout stays empty and only going back is possible.
        foreach (RibbonColor ribbonColor in Common.GetPartsDb()
                                                  .RibbonColors)
        {
            // Top and bottom are given the same color, so the two-part rectangle shows one solid
            // color. The border uses the app resource LinesDividersColor.
            MulticolorRectangleControl multicolorRectangleControl = new MulticolorRectangleControl
                                                                    {
                                                                            BorderThickness = 2,
                                                                            BorderColor =
                                                                                    (Microsoft.Maui.Graphics.Color)Application
                                                                                            .Current
                                                                                            .Resources
                                                                                            ["LinesDividersColor"],
                                                                            Margin = new Microsoft.Maui.Thickness(4),
                                                                            TopColor =
                                                                                    ribbonColor.Color
                                                                                               .ToMauiColor(),
                                                                            BottomColor =
                                                                                    ribbonColor.Color
                                                                                               .ToMauiColor(),
                                                                            WidthRequest = 63,
                                                                            HeightRequest = 56,
                                                                    };
            // Each iteration captures its own ribbonColor, so every swatch's command reports that
            // swatch's color, not the last one in the loop.
            multicolorRectangleControl.GestureRecognizers.Add(new TapGestureRecognizer
                                                              {
                                                                      Command =
                                                                              new AsyncCommand(
                                                                                      async () =>
                                                                                      {
                                                                                          await OnSwatchTapped(ribbonColor
                                                                                                  .Color);
                                                                                      },
                                                                                      onException: ex =>
                                                                                                   {
                                                                                                       CymeNia.Logging.ProxyLogger.Instance
                                                                                                               .Error(
                                                                                                                       GetType(),
                                                                                                                       ex,
                                                                                                                       message:
                                                                                                                       "Error when tapping swatch.");
                                                                                                   }),
                                                              });
            // Only a swatch whose color equals the starting color is badged. If none matches, no
            // badge is drawn.
            if (ribbonColor.Color == _currentColor)
            {
                // MAUI color channels run from 0 to 1, so an average above 0.5 counts as a light
                // swatch and gets the black badge. For example, yellow (1, 1, 0) averages 0.67 and
                // gets black, while blue (0, 0, 1) averages 0.33 and gets white.
                multicolorRectangleControl.Badge = ((multicolorRectangleControl.BottomColor.Red +
                                                     multicolorRectangleControl.BottomColor.Green +
                                                     multicolorRectangleControl.BottomColor.Blue) / 3d > 0.5)
                                                           ? _badgeBlackImageSource
                                                           : _badgeWhiteImageSource;
                multicolorRectangleControl.DrawBadge = true; 
            }
            
            // Swatches appear in the same order the database enumerates them.
            ColorSwatchLayout.Children.Add(multicolorRectangleControl);
        }
    }

    

    /// <summary>
    /// The parameter is typed object and cast back to Color, so passing any other type throws an
    /// InvalidCastException.
    /// </summary>
    private async Task OnSwatchTapped(object ribbonColor)
    {
        await _goBackFunction((Color)ribbonColor);
    }

    /// <summary>
    /// Field initializers run before the constructor body, so both badge images exist by the time
    /// PopulateColorSwatches reads them.
    /// </summary>
    private readonly Microsoft.Maui.Controls.ImageSource _badgeBlackImageSource =
            Microsoft.Maui.Controls.ImageSource.FromFile("baseline_check_circle_black_18.png");

    private readonly Microsoft.Maui.Controls.ImageSource _badgeWhiteImageSource =
            Microsoft.Maui.Controls.ImageSource.FromFile("baseline_check_circle_white_18.png");
}
