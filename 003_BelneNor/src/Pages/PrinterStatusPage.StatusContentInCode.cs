/*
 * Builds the printer status screen in code as one vertical stack whose controls bind to the page
 * itself, either directly or through its ViewModel property paths. Because every binding names the
 * page as its source, the controls ignore their inherited BindingContext, and each value updates
 * only when the page or view model raises a change for that path. Visibility flags on the view
 * model decide which areas show, while taps and buttons route to commands exposed by the page or
 * view model. The order in which children are added at the end fixes their top-to-bottom order on
 * screen.
 */
using BelneNor.Interfaces;
using BelneNor.Models;
using BelneNor.ViewModels;
using CymeNia.Common.Language;
using BelneNor.Services;


namespace BelneNor.Pages
{
    public partial class PrinterStatusPage
    {
		/// <summary>
		/// Paths are plain strings, so renaming a page or view model property stops the matching
		/// binding from updating without a compile error.
		/// </summary>
		private View CreateStatusContent()
		{
			var printerNameLabel = new Label();
			printerNameLabel.SetBinding(Label.TextProperty, new Binding("PrinterName", source: this));

			var content = new VerticalStackLayout();
			content.SetBinding(VisualElement.BackgroundColorProperty, new Binding("AppBackgroundColor", source: this));

			var printerImage = new Image();
			printerImage.SetBinding(Image.SourceProperty, new Binding("PrinterImageFile", source: this));

			var printerModelLabel = new Label();
			printerModelLabel.SetBinding(Label.TextProperty, new Binding("ViewModel.PrinterModel", source: this));

			//cut and feed
			var cutFeedArea = new HorizontalStackLayout();
			// The cut and feed buttons are hidden as a group by this one flag; each button's own
			// enabled state is bound separately.
			cutFeedArea.SetBinding(VisualElement.IsVisibleProperty, new Binding("ViewModel.ShowCutFeedUiArea", source: this));

			var cutButton = new Button();
			cutButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("ViewModel.PrinterSupportsSendingCutCommands", source: this));
			cutButton.SetBinding(Button.CommandProperty, new Binding("ViewModel.CutTappedCommand", source: this));

			var feedButton = new Button();
			feedButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("ViewModel.PrinterSupportsSendingFeedCommands", source: this));
			feedButton.SetBinding(Button.CommandProperty, new Binding("ViewModel.FeedTappedCommand", source: this));

			cutFeedArea.Children.Add(cutButton);
			cutFeedArea.Children.Add(feedButton);

			var cutFeedSeparator = new BoxView { HeightRequest = 1 };
			// Binding to the same flag as the cut and feed area makes the separator line appear
			// and disappear with it.
			cutFeedSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ViewModel.ShowCutFeedUiArea", source: this));

			//supply and ribbon
			var supplyArea = new ContentView();
			// The supply and ribbon areas carry only a visibility binding, so they show or hide as
			// a whole with the validity flags.
			supplyArea.SetBinding(VisualElement.IsVisibleProperty, new Binding("ViewModel.ValidSupply", source: this));

			var ribbonArea = new ContentView();
			ribbonArea.SetBinding(VisualElement.IsVisibleProperty, new Binding("ViewModel.ValidRibbon", source: this));

			//printer settings
			var powerArea = new ContentView();
			powerArea.SetBinding(VisualElement.IsVisibleProperty, new Binding("ViewModel.ShowPower", source: this));

			var autoShutoffArea = new ContentView();
			autoShutoffArea.SetBinding(VisualElement.IsVisibleProperty, new Binding("ViewModel.ShowAutoShutoffUiArea", source: this));

			var connectionArea = new ContentView();
			connectionArea.SetBinding(VisualElement.IsVisibleProperty, new Binding("ViewModel.ShowConnection", source: this));

			var aboutArea = new ContentView();
			aboutArea.SetBinding(VisualElement.IsVisibleProperty, new Binding("ViewModel.ShowAbout", source: this));

			var settingsArea = new VerticalStackLayout();
			// This flag lives on the page, not the view model. A hidden parent hides its children,
			// so each inner area shows only when both this flag and its own flag are true.
			settingsArea.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowPrinterSettings", source: this));
			settingsArea.Children.Add(powerArea);
			settingsArea.Children.Add(autoShutoffArea);
			settingsArea.Children.Add(connectionArea);
			settingsArea.Children.Add(aboutArea);

			//printer status
			var statusLabel = new Label();
			// Status text, message title and last-checked text each get their own tap recognizer
			// bound to the same page command, so tapping any of them starts the same navigation.
			statusLabel.SetBinding(Label.TextProperty, new Binding("ViewModel.PrinterStatusDetails.CurrentStatus", source: this));
			var statusTap = new TapGestureRecognizer();
			statusTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigatePrinterStatusDetailsTapped", source: this));
			statusLabel.GestureRecognizers.Add(statusTap);

			//navigation not allowed if status ok or warning
			var detailsArrow = new Label { Text = ">" };
			// The arrow stays visible by default. These two triggers hide it only while the
			// current status equals Ok or Warning, so any other status value shows it.
			detailsArrow.Triggers.Add(new DataTrigger(typeof(Label))
			{
				Binding = new Binding("ViewModel.PrinterStatusDetails.CurrentStatus", source: this),
				Value = PrinterStatusDetailsModel.PrinterStatus.Ok,
				Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
			});
			detailsArrow.Triggers.Add(new DataTrigger(typeof(Label))
			{
				Binding = new Binding("ViewModel.PrinterStatusDetails.CurrentStatus", source: this),
				Value = PrinterStatusDetailsModel.PrinterStatus.Warning,
				Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
			});

			var messageTitleLabel = new Label();
			messageTitleLabel.SetBinding(Label.TextProperty, new Binding("ViewModel.PrinterStatusDetails.MessageTitle", source: this));
			var messageTitleTap = new TapGestureRecognizer();
			messageTitleTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigatePrinterStatusDetailsTapped", source: this));
			messageTitleLabel.GestureRecognizers.Add(messageTitleTap);

			var lastCheckedLabel = new Label();
			lastCheckedLabel.SetBinding(Label.TextProperty, new Binding("ViewModel.LastCheckedStatusText", source: this));
			// Text and visibility come from separate view model properties, so the label can hide
			// while its text stays set.
			lastCheckedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ViewModel.ShowLastCheckedStatusText", source: this));
			var lastCheckedTap = new TapGestureRecognizer();
			lastCheckedTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigatePrinterStatusDetailsTapped", source: this));
			lastCheckedLabel.GestureRecognizers.Add(lastCheckedTap);

			//reconnect
			var reconnectMessage = new Label();
			// Setting the BindingContext to the status details object makes any context-relative
			// bindings on this label resolve against that object, not the page.
			reconnectMessage.SetBinding(BindableObject.BindingContextProperty, new Binding("ViewModel.PrinterStatusDetails", source: this));

			var reconnectButton = new Button();
			reconnectButton.SetBinding(Button.CommandProperty, new Binding("ReconnectPrinterTapped", source: this));
			// The command binding above names the page as its source, so replacing the button's
			// BindingContext here does not change which command it runs.
			reconnectButton.SetBinding(BindableObject.BindingContextProperty, new Binding("ViewModel.PrinterStatusDetails", source: this));

			//loaded supply
			var supplyNameLabel = new Label();
			supplyNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ViewModel.ValidSupply", source: this));
			supplyNameLabel.SetBinding(Label.TextProperty, new Binding("ViewModel.SupplyName", source: this));

			var supplyDimensionsLabel = new Label();
			supplyDimensionsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ViewModel.ValidSupply", source: this));
			supplyDimensionsLabel.SetBinding(Label.TextProperty, new Binding("ViewModel.SupplyDimensions", source: this));

			// The order of these adds sets the on-screen order: header, cut and feed, supply and
			// ribbon, settings, status, reconnect, then loaded supply details.
			content.Children.Add(printerNameLabel);
			content.Children.Add(printerImage);
			content.Children.Add(printerModelLabel);
			content.Children.Add(cutFeedArea);
			content.Children.Add(cutFeedSeparator);
			content.Children.Add(supplyArea);
			content.Children.Add(ribbonArea);
			content.Children.Add(settingsArea);
			content.Children.Add(statusLabel);
			content.Children.Add(detailsArrow);
			content.Children.Add(messageTitleLabel);
			content.Children.Add(lastCheckedLabel);
			content.Children.Add(reconnectMessage);
			content.Children.Add(reconnectButton);
			content.Children.Add(supplyNameLabel);
			content.Children.Add(supplyDimensionsLabel);

			return content;
		}
	}
}
