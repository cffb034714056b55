/*
 * Builds the printer status UI in code: a tappable header, a supply section, a ribbon section and
 * a power icon, stacked vertically. Every data binding goes through ViewModelBinding, which binds
 * against this view's ViewModel property with the view itself as source, so it does not depend on
 * the inherited BindingContext. HideWhen adds conditional hiding on top of those bindings.
 * BuildStatusLayout wires everything and returns the root stack.
 */
using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

public partial class PrinterStatusView : ContentView
{
    /// <summary>
    /// Prefixes the path with the ViewModel property and uses this view as source, so "SupplyName"
    /// resolves as ViewModel.SupplyName on this view. A null stringFormat applies no formatting.
    /// </summary>
    private Binding ViewModelBinding(string path, string stringFormat = null)
    {
        return new Binding($"{nameof(ViewModel)}.{path}", stringFormat: stringFormat, source: this);
    }

    /// <summary>
    /// Builds a trigger that forces IsVisible to false only while the bound path equals value. When
    /// the condition stops holding, the trigger's setter is undone and IsVisible falls back to its
    /// own binding. targetType must match the type of the element the trigger is added to.
    /// </summary>
    private DataTrigger HideWhen(Type targetType, string path, bool value)
    {
        return new DataTrigger(targetType)
        {
            Binding = ViewModelBinding(path),
            Value = value,
            Setters = { new Setter { Property = IsVisibleProperty, Value = false } }
        };
    }

    private View BuildStatusLayout()
    {
        // Printer details, tap to reconnect
        var header = new ContentView();
        // Gives the header and its descendants the details object as their binding context.
        header.SetBinding(BindingContextProperty, ViewModelBinding(nameof(PrinterStatusViewModel.PrinterStatusDetails)));
        var reconnectTap = new TapGestureRecognizer();
        // The explicit source is needed because the header's context is now the details object.
        // Without it, this path would be looked up on the details object and not on the view that
        // owns the command.
        reconnectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(ReconnectPrinterTappedCommand), source: this));
        header.GestureRecognizers.Add(reconnectTap);

        // Supply
        var supplySection = new VerticalStackLayout();
        supplySection.SetBinding(BindingContextProperty, ViewModelBinding(nameof(PrinterStatusViewModel.PrinterStatusDetails)));
        // The whole supply section is visible only when ValidSupply is true. Its children also
        // bind ValidSupply, so each one hides on its own as well.
        supplySection.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ValidSupply)));

        var supplyNameLabel = new Label();
        supplyNameLabel.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ValidSupply)));
        // The path also goes through ViewModel. With ValidSupply true and IsAeppPrinter true, this
        // label is hidden and the one below is shown; with IsAeppPrinter false it is the other way
        // round. Both labels show the same SupplyName text.
        supplyNameLabel.Triggers.Add(HideWhen(typeof(Label), "PrinterStatusDetails.IsAeppPrinter", true));
        supplyNameLabel.SetBinding(Label.TextProperty, ViewModelBinding(nameof(PrinterStatusViewModel.SupplyName)));

        var aeppSupplyNameLabel = new Label();
        aeppSupplyNameLabel.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ValidSupply)));
        aeppSupplyNameLabel.Triggers.Add(HideWhen(typeof(Label), "PrinterStatusDetails.IsAeppPrinter", false));
        aeppSupplyNameLabel.SetBinding(Label.TextProperty, ViewModelBinding(nameof(PrinterStatusViewModel.SupplyName)));

        var supplyDimensionsLayout = new HorizontalStackLayout();
        supplyDimensionsLayout.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ValidSupply)));
        var supplyDimensionsLabel = new Label();
        supplyDimensionsLabel.SetBinding(Label.TextProperty, ViewModelBinding(nameof(PrinterStatusViewModel.SupplyDimensions)));
        // The dimensions label has its own flag, so the row can be visible while the label inside
        // it is hidden.
        supplyDimensionsLabel.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ShowSupplyDimensions)));
        supplyDimensionsLayout.Children.Add(supplyDimensionsLabel);

        var supplyIndicator = new HorizontalStackLayout();
        supplyIndicator.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ValidSupply)));
        var supplyColors = new VerticalStackLayout();
        supplyColors.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ShowSupplyColorUi)));
        var supplyColorTop = new BoxView();
        supplyColorTop.SetBinding(BoxView.ColorProperty, ViewModelBinding(nameof(PrinterStatusViewModel.SupplyColorTop)));
        var supplyColorBottom = new BoxView();
        supplyColorBottom.SetBinding(BoxView.ColorProperty, ViewModelBinding(nameof(PrinterStatusViewModel.SupplyColorBottom)));
        supplyColors.Children.Add(supplyColorTop);
        supplyColors.Children.Add(supplyColorBottom);
        var supplyPercentLabel = new Label();
        // Formats the value so that 42 becomes "42%". The same text is set as the semantic
        // description, so screen readers announce the percentage.
        supplyPercentLabel.SetBinding(Label.TextProperty, ViewModelBinding(nameof(PrinterStatusViewModel.SupplyRemainingPercentage), "{0}%"));
        supplyPercentLabel.SetBinding(SemanticProperties.DescriptionProperty, ViewModelBinding(nameof(PrinterStatusViewModel.SupplyRemainingPercentage), "{0}%"));
        supplyPercentLabel.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ShowSupplyPercent)));
        supplyIndicator.Children.Add(supplyColors);
        supplyIndicator.Children.Add(supplyPercentLabel);

        supplySection.Children.Add(supplyNameLabel);
        supplySection.Children.Add(aeppSupplyNameLabel);
        supplySection.Children.Add(supplyDimensionsLayout);
        supplySection.Children.Add(supplyIndicator);

        // Ribbon
        var ribbonSection = new VerticalStackLayout();
        // The ribbon section follows the same pattern as the supply section, with ValidRibbon
        // gating the section and its nested stacks. RibbonColor and ShowRibbonColorUi control the
        // single color swatch.
        ribbonSection.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ValidRibbon)));
        var ribbonNameLabel = new Label();
        ribbonNameLabel.SetBinding(Label.TextProperty, ViewModelBinding(nameof(PrinterStatusViewModel.RibbonName)));

        var ribbonDetails = new HorizontalStackLayout();
        ribbonDetails.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ValidRibbon)));
        var ribbonIndicator = new HorizontalStackLayout();
        ribbonIndicator.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ValidRibbon)));
        var ribbonColor = new BoxView();
        ribbonColor.SetBinding(BoxView.ColorProperty, ViewModelBinding(nameof(PrinterStatusViewModel.RibbonColor)));
        ribbonColor.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ShowRibbonColorUi)));
        var ribbonPercentLabel = new Label();
        ribbonPercentLabel.SetBinding(Label.TextProperty, ViewModelBinding(nameof(PrinterStatusViewModel.RibbonRemainingPercentage), "{0}%"));
        ribbonPercentLabel.SetBinding(SemanticProperties.DescriptionProperty, ViewModelBinding(nameof(PrinterStatusViewModel.RibbonRemainingPercentage), "{0}%"));
        ribbonPercentLabel.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ShowRibbonPercent)));
        ribbonIndicator.Children.Add(ribbonColor);
        ribbonIndicator.Children.Add(ribbonPercentLabel);
        ribbonDetails.Children.Add(ribbonIndicator);

        ribbonSection.Children.Add(ribbonNameLabel);
        ribbonSection.Children.Add(ribbonDetails);

        // Power
        var powerIcon = new Image { Source = "battery_power.png" };
        // The icon defaults to the battery image. While IsAcConnected is true, this trigger swaps
        // in the AC image, and it reverts to the battery image when the flag goes false.
        powerIcon.Triggers.Add(new DataTrigger(typeof(Image))
        {
            Binding = ViewModelBinding(nameof(PrinterStatusViewModel.IsAcConnected)),
            Value = true,
            Setters = { new Setter { Property = Image.SourceProperty, Value = "ac_power.png" } }
        });
        powerIcon.SetBinding(IsVisibleProperty, ViewModelBinding(nameof(PrinterStatusViewModel.ShowPowerIcon)));

        // The order in which children are added sets the top-to-bottom order: header, supply,
        // ribbon, then power.
        var layout = new VerticalStackLayout();
        layout.Children.Add(header);
        layout.Children.Add(supplySection);
        layout.Children.Add(ribbonSection);
        layout.Children.Add(powerIcon);
        return layout;
    }
}
