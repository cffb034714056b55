/*
 * Builds the view's content in code as a wrapping row of fixed-width tiles inside a scroll view.
 * Each tile binds its command, enabled state and optional icon to properties on the view itself,
 * and the Border tile also binds its visibility to IsELMLite.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;


namespace BelneNor.PartialViews;

public partial class NewObjectView : ContentView
{
	private void InitializeComponent()
	{
		var layout = new FlexLayout { Wrap = FlexWrap.Wrap, JustifyContent = FlexJustify.Start };

		layout.Add(CreateItem("Text", nameof(AddTextCommand), nameof(AddTextEnabled)));
		layout.Add(CreateItem("Barcode", nameof(AddBarcodeCommand), nameof(AddBarcodeEnabled)));
		layout.Add(CreateItem("Symbol", nameof(AddSvgCommand), null, nameof(SymbolImage)));
		layout.Add(CreateItem("Image", nameof(AddImageCommand), nameof(AddImageEnabled)));

		var border = CreateItem("Border", nameof(AddBorderCommand), null);
		border.SetBinding(IsVisibleProperty, new Binding(nameof(IsELMLite), source: this));
		layout.Add(border);

		layout.Add(CreateItem("Date/Time", nameof(AddDateTimeCommand), nameof(AddDateTimeEnabled)));
		layout.Add(CreateItem("Shape", nameof(AddShapeCommand), nameof(AddShapeEnabled)));
		layout.Add(CreateItem("Line", nameof(AddLineCommand), nameof(AddLineEnabled)));
		layout.Add(CreateItem("Sequence", nameof(SequenceCommand), nameof(AddSequenceEnabled)));
		layout.Add(CreateItem("Spreadsheet", nameof(SpreadsheetCommand), nameof(AddSpreadsheetEnabled)));
		layout.Add(CreateItem("Scan Data", nameof(ScanDataCommand), nameof(AddScanDataEnabled)));

		Content = new ScrollView { Content = layout };
	}

	private View CreateItem(string title, string commandPath, string enabledPath, string imagePath = null)
	{
		var icon = new ImageButton { WidthRequest = 48, HeightRequest = 48, BackgroundColor = Colors.Transparent };
		icon.SetBinding(ImageButton.CommandProperty, new Binding(commandPath, source: this));
		if (imagePath != null)
			icon.SetBinding(ImageButton.SourceProperty, new Binding(imagePath, source: this));

		var label = new Label { Text = title, HorizontalTextAlignment = TextAlignment.Center };
		var tap = new TapGestureRecognizer();
		// The label and the whole tile bind the same command as the icon, so a tap anywhere on the
		// tile runs it.
		tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: this));
		label.GestureRecognizers.Add(tap);

		var item = new VerticalStackLayout { Padding = 8, WidthRequest = 96 };
		item.Add(icon);
		item.Add(label);

		var itemTap = new TapGestureRecognizer();
		itemTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: this));
		item.GestureRecognizers.Add(itemTap);

		// With a null path the tile has no enabled binding, as for Symbol and Border.
		if (enabledPath != null)
			item.SetBinding(IsEnabledProperty, new Binding(enabledPath, source: this));

		return item;
	}
}
