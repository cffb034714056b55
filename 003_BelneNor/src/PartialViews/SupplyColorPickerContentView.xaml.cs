/*
 * Shows one tappable two-tone swatch for each distinct colour pair among the label part's related
 * parts, and returns the chosen part through a callback. The constructor stores the callback and
 * label part, builds the swatches, then binds the view to itself so the markup can reach
 * GoBackCommand. Tapping a swatch writes that part's YNumber into the shared LabelPartInfo's
 * DefaultYNumber before calling the callback. Going back calls the same callback with the label
 * part unchanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BelneNor.Controls;
using BelneNor.Helpers;
using PE.LabelEditor.Mobile.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using Color = System.Drawing.Color;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;

namespace BelneNor.PartialViews;

public partial class SupplyColorPickerContentView : ContentView
{
    private readonly Func<LabelPartInfo, Task> _goBackFunction;
    private readonly LabelPartInfo _labelPart;

    private ICommand _goBackCommand;

    /// <summary>
    /// Built on first access and then reused; any exception from the callback is logged instead of
    /// being thrown.
    /// </summary>
    public ICommand GoBackCommand => _goBackCommand ??= new AsyncCommand(async () =>
            await _goBackFunction(_labelPart),
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to go back on supply color picker."));

	readonly ImageSource _badgeBlackImageSource = ImageSource.FromFile("baseline_check_circle_black_18.png");
	readonly ImageSource _badgeWhiteImageSource = ImageSource.FromFile("baseline_check_circle_white_18.png");

	public SupplyColorPickerContentView(Func<LabelPartInfo, Task> goBackFunction, LabelPartInfo labelPart)
	{
		InitializeComponent();

		_goBackFunction = goBackFunction;
		_labelPart = labelPart;

		PopulateColorSwatches();

		BindingContext = this;
	}


	private void PopulateColorSwatches()
	{
		var colorsCreated = new List<(Color topColor, Color bottomColor)>();

		foreach (var rp in _labelPart.RelatedParts.OrderBy(rp => rp.Color.Color, new SpecificColorFirstComparer(Color.FromArgb(255, 255, 255, 255))))
		{
			Color topColor;
			Color bottomColor;

			// Multi-zone parts: the distinct zone colours, with white added if none is white, give
			// the top and bottom colours. For example, zones {red} give [red, white], so the top
			// is red and the bottom white. Zones {white} give [white], so both halves are white.
			if (rp.ZoneColors.Count > 0)
			{
				var allZoneColors = rp.ZoneColors.Values.Select(tc => tc.Color).Distinct().ToList();

				if (allZoneColors.All(c => c != Color.FromArgb(255, 255, 255, 255)))
					allZoneColors.Add(Color.FromArgb(255, 255, 255, 255));

				topColor = allZoneColors.First();
				bottomColor = allZoneColors.Count == 1 ? topColor : allZoneColors[1];
            }
			else
			{
                // A part with no zone colours draws as one solid colour, or white when Color is
                // null.
                var rpColor = rp.Color?.Color ?? Color.FromArgb(255, 255, 255, 255);

				topColor = rpColor;
				bottomColor = rpColor;
			}


			// Only the first part with a given top/bottom pair gets a swatch, so tapping it picks
			// that part's YNumber.
			if (!colorsCreated.Any(c => c.Item1 == topColor && c.Item2 == bottomColor))
			{
				colorsCreated.Add((topColor, bottomColor));

				var colorColumn = new MulticolorRectangleControl
				{
					BorderThickness = 2,
					BorderColor = (Microsoft.Maui.Graphics.Color)Application.Current.Resources["LinesDividersColor"],
					Margin = new Thickness(4),
					TopColor = topColor.ToMauiColor(),
					BottomColor = bottomColor.ToMauiColor(),
					WidthRequest = 63,
					HeightRequest = 56
				};

				colorColumn.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new AsyncCommand(async () =>
							await OnSwatchTapped(rp.YNumber),
						onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping swatch in supply color picker.")),
				});

				// Badged when this part is the default, or when the default is a related part
				// whose single colour fills both halves.
				if (string.Equals(rp.YNumber, _labelPart.DefaultYNumber, StringComparison.OrdinalIgnoreCase)
				    || _labelPart.RelatedParts
					    .Where(p => p.Color.Color == topColor && p.Color.Color == bottomColor)
					    .Any(p => string.Equals(p.YNumber, _labelPart.DefaultYNumber, StringComparison.OrdinalIgnoreCase)))
				{
					// MAUI colour channels run from 0 to 1, so a light bottom gets a black badge.
					// For example, white (1,1,1) averages 1 and takes the black badge.
					colorColumn.Badge = (colorColumn.BottomColor.Red + colorColumn.BottomColor.Green + colorColumn.BottomColor.Blue) / 3 > 0.5
						? _badgeBlackImageSource
						: _badgeWhiteImageSource;
					colorColumn.DrawBadge = true;
				}

				ColorSwatchLayout.Children.Add(colorColumn);
			}
		}
	}

	private async Task OnSwatchTapped(object yNumber)
	{
		_labelPart.DefaultYNumber = yNumber.ToString();
		await _goBackFunction(_labelPart);
	}
}
