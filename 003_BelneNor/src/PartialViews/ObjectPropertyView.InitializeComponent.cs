/*
 * Builds the object property panel in code: a format bar with arrange buttons and a direction pad,
 * followed by a list of object settings, all inside a scroll view. Controls bind by path to the
 * view's binding context for commands, visibility and two-way values. Small factory methods build
 * the repeated buttons and place them in grid cells. Styles and colors come from
 * FindStaticResource, which checks the view's own resources before the application's.
 */
using BelneNor.Converters;
using BelneNor.Templates;

namespace BelneNor.PartialViews;

public partial class ObjectPropertyView : ContentView
{
    /// <summary>
    /// The only control kept in a field; it stays null until InitializeComponent assigns it.
    /// </summary>
    private SettingsSwitchView CanCutToggle;

    public ObjectPropertyView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Resources is replaced first because FindStaticResource searches it, and the converter is
    /// read back from it a few lines below.
    /// </summary>
    private void InitializeComponent()
    {
        Resources = new ResourceDictionary
        {
            { "InverseBoolConverter", new InverseBoolConverter() }
        };
        BackgroundColor = (Color)FindStaticResource("AppBackgroundColor");

        var inverseBoolConverter = (IValueConverter)Resources["InverseBoolConverter"];

        // Format bar: arrange buttons and direction pad
        var formatBar = new VerticalStackLayout { Spacing = 0, Padding = new Thickness(0) };
        formatBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("HideFormatBar", converter: inverseBoolConverter));
        formatBar.Children.Add(new BoxView
        {
            HeightRequest = 1,
            VerticalOptions = LayoutOptions.Start,
            Color = (Color)FindStaticResource("LinesDividersColor")
        });

        var formatPanels = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };

        var arrangeGrid = new Grid
        {
            RowSpacing = 2,
            ColumnSpacing = 3,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(1)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(1)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        arrangeGrid.Children.Add(CreateArrangeButton(0, 0, "ic_center_vertically.png", "AlignCenterVertical", "AlignCenterVerticalButton"));
        arrangeGrid.Children.Add(CreateArrangeButton(0, 1, "ic_center_horizontally.png", "AlignCenterHorizontal", "AlignCenterHorizontalButton"));
        arrangeGrid.Children.Add(CreateVerticalDivider(1));
        arrangeGrid.Children.Add(CreateArrangeButton(2, 0, "ic_flip_to_front_black_24dp.png", "PushToFront", "PushToFrontButton"));
        arrangeGrid.Children.Add(CreateArrangeButton(2, 1, "ic_flip_to_back_black_24dp.png", "PushToBack", "PushToBackButton"));
        arrangeGrid.Children.Add(CreateVerticalDivider(3));
        arrangeGrid.Children.Add(CreateArrangeButton(4, 0, "ic_rotate_left_black_24dp.png", "RotateLeft", "RotateLeftButton"));
        arrangeGrid.Children.Add(CreateArrangeButton(4, 1, "ic_rotate_right_black_24dp.png", "RotateRight", "RotateRightButton"));

        var arrangeBorder = CreatePanelBorder(0, arrangeGrid);
        arrangeBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("HideFormatButtons", converter: inverseBoolConverter));
        formatPanels.Children.Add(arrangeBorder);

        var dPadGrid = new Grid
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };
        dPadGrid.Children.Add(CreateDPadButton(0, 1, 0, "PushToUp"));
        dPadGrid.Children.Add(CreateDPadButton(1, 0, 270, "PushToLeft"));
        dPadGrid.Children.Add(CreateDPadButton(1, 2, 90, "PushToRight"));
        dPadGrid.Children.Add(CreateDPadButton(2, 1, 180, "PushToDown"));

        var dPadBorder = CreatePanelBorder(1, dPadGrid);
        dPadBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowDPad"));
        formatPanels.Children.Add(dPadBorder);

        formatBar.Children.Add(formatPanels);

        // Object settings
        var settingsList = new VerticalStackLayout { Spacing = 0, Padding = new Thickness(0) };

        var wireMarkerSwitch = new SettingsSwitchView();
        wireMarkerSwitch.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_wiremarker.png"));
        SetTranslated(wireMarkerSwitch, SettingsViewBase.TitleProperty, new ExtensionMethods.TranslateExtension { Text = "ObjectTabPropertyView_WireMarker" });
        wireMarkerSwitch.SetBinding(VisualElement.IsVisibleProperty, new Binding("AllowWiremarking"));
        wireMarkerSwitch.SetBinding(VisualElement.IsEnabledProperty, new Binding("AllowWiremark"));
        wireMarkerSwitch.SetBinding(SettingsSwitchView.IsToggledProperty, new Binding("WireMark", BindingMode.TwoWay));
        wireMarkerSwitch.SetValue(SettingsSwitchView.SwitchAutomationIdProperty, "WiremarkerSwitch");
        wireMarkerSwitch.SetValue(SettingsViewBase.IsRightImageVisibleProperty, false);
        settingsList.Children.Add(wireMarkerSwitch);

        var lineWidthPicker = new SettingsUpDownPickerView();
        SetTranslated(lineWidthPicker, SettingsViewBase.TitleProperty, new ExtensionMethods.TranslateExtension { Text = "ShapePropertyView_LineWidth" });
        lineWidthPicker.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_line_width.png"));
        lineWidthPicker.SetBinding(SettingsUpDownPickerView.UpTappedCommandProperty, new Binding("LineWidthUpCommand"));
        lineWidthPicker.SetValue(SettingsUpDownPickerView.UpAutomationIdProperty, "IncreaseLineWidthButton");
        lineWidthPicker.SetBinding(SettingsUpDownPickerView.PickerItemsProperty, new Binding("LineWidthPickerList"));
        lineWidthPicker.SetBinding(SettingsUpDownPickerView.PickerSelectedItemProperty, new Binding("LineWidth", BindingMode.TwoWay));
        lineWidthPicker.SetValue(SettingsUpDownPickerView.PickerAutomationIdProperty, "LineWidthValuePicker");
        lineWidthPicker.SetBinding(SettingsUpDownPickerView.DownTappedCommandProperty, new Binding("LineWidthDownCommand"));
        lineWidthPicker.SetValue(SettingsUpDownPickerView.DownAutomationIdProperty, "DecreaseLineWidthButton");
        lineWidthPicker.SetValue(SettingsViewBase.IsRightImageVisibleProperty, false);
        lineWidthPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowLineWidth"));
        settingsList.Children.Add(lineWidthPicker);

        var fillPatternGrid = new Grid
        {
            Padding = new Thickness(0, 0, 8, 0),
            RowSpacing = 0,
            ColumnSpacing = 0,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(48)),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(48)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(40)),
                new ColumnDefinition(new GridLength(80)),
                new ColumnDefinition(new GridLength(40))
            }
        };
        fillPatternGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFillPatternVisible"));

        var fillPatternIcon = new ImageButton
        {
            Aspect = Aspect.Center,
            Source = ImageSource.FromFile("ic_color_lens_black_24dp.png"),
            WidthRequest = 48,
            HeightRequest = 48,
            Style = (Style)FindStaticResource("DarkImageButtonDefaultStyle")
        };
        Grid.SetRow(fillPatternIcon, 0);
        Grid.SetColumn(fillPatternIcon, 0);
        fillPatternGrid.Children.Add(fillPatternIcon);

        var fillPatternLabel = new Label
        {
            Margin = new Thickness(0, 0, 8, 0),
            VerticalOptions = LayoutOptions.Center,
            Style = (Style)FindStaticResource("BlackTextLabelFontSizeStyle"),
            AutomationId = "FillPatternLabel",
            HorizontalOptions = LayoutOptions.Start
        };
        SetTranslated(fillPatternLabel, Label.TextProperty, new ExtensionMethods.TranslateExtension { Text = "ShapePropertyView_FillPattern" });
        Grid.SetRow(fillPatternLabel, 0);
        Grid.SetColumn(fillPatternLabel, 1);
        fillPatternGrid.Children.Add(fillPatternLabel);

        var fillPatternButton = new Button
        {
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(8, 0, 0, 0),
            BorderColor = (Color)FindStaticResource("EditorBackgroundColor"),
            HeightRequest = 34,
            WidthRequest = 34,
            BorderWidth = 1,
            CornerRadius = 16,
            AutomationId = "FillPatternButton"
        };
        fillPatternButton.SetBinding(Button.CommandProperty, new Binding("IsFilledCommand"));
        fillPatternButton.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FillColor"));
        Grid.SetRow(fillPatternButton, 0);
        Grid.SetColumn(fillPatternButton, 3);
        Grid.SetColumnSpan(fillPatternButton, 2);
        fillPatternGrid.Children.Add(fillPatternButton);

        settingsList.Children.Add(fillPatternGrid);

        var symbolRow = new HorizontalStackLayout { Spacing = 0, Padding = new Thickness(0) };
        symbolRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsChangeSymbolVisible"));
        var symbolTap = new TapGestureRecognizer();
        symbolTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AddSvgCommand", BindingMode.OneTime));
        symbolRow.GestureRecognizers.Add(symbolTap);

        var insertSymbolButton = new Button
        {
            ImageSource = ImageSource.FromFile("laptop.png"),
            WidthRequest = 48,
            HeightRequest = 48,
            Style = (Style)FindStaticResource("DarkButtonDefaultStyle"),
            AutomationId = "InsertSymbolButton"
        };
        insertSymbolButton.SetBinding(Button.CommandProperty, new Binding("AddSvgCommand", BindingMode.OneTime));
        symbolRow.Children.Add(insertSymbolButton);

        var insertSymbolLabel = new Label
        {
            Margin = new Thickness(12, 0, 8, 0),
            Style = (Style)FindStaticResource("BlackTextLabelFontSizeStyle"),
            HorizontalOptions = LayoutOptions.Start,
            VerticalTextAlignment = TextAlignment.Center,
            InputTransparent = true,
            AutomationId = "InsertSymbolLabel"
        };
        SetTranslated(insertSymbolLabel, Label.TextProperty, new ExtensionMethods.TranslateExtension { Text = "UpdateObjectView_Symbol" });
        insertSymbolLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsELMLite"));
        symbolRow.Children.Add(insertSymbolLabel);

        settingsList.Children.Add(symbolRow);

        var showOnEveryLabelSwitch = new SettingsSwitchView();
        showOnEveryLabelSwitch.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_infinity.png"));
        SetTranslated(showOnEveryLabelSwitch, SettingsViewBase.TitleProperty, new ExtensionMethods.TranslateExtension { Text = "ObjectTabPropertyView_ShowOnEveryLabel" });
        showOnEveryLabelSwitch.SetBinding(VisualElement.IsEnabledProperty, new Binding("AllowShowOnEveryLabel"));
        showOnEveryLabelSwitch.SetBinding(SettingsSwitchView.IsToggledProperty, new Binding("ShowOnEveryLabel", BindingMode.TwoWay));
        showOnEveryLabelSwitch.SetValue(SettingsSwitchView.SwitchAutomationIdProperty, "ShowOnEveryLabelSwitch");
        showOnEveryLabelSwitch.SetValue(SettingsViewBase.IsRightImageVisibleProperty, false);
        showOnEveryLabelSwitch.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShowOnEveryLabelVisible"));
        settingsList.Children.Add(showOnEveryLabelSwitch);

        var brightnessGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(48)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(48))
            },
            Padding = new Thickness(10, 0, 10, 0)
        };
        brightnessGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("AllowImageMonoEditing", BindingMode.OneTime));

        brightnessGrid.Children.Add(CreateBrightnessImage(0, "ic_darker.png", -0.1));

        var brightnessSlider = new Slider
        {
            Minimum = 0.1,
            Maximum = 6,
            HeightRequest = 48,
            MinimumTrackColor = (Color)FindStaticResource("LinesDividersColor"),
            MaximumTrackColor = (Color)FindStaticResource("LinesDividersColor"),
            ThumbColor = (Color)FindStaticResource("TabHighlightColor")
        };
        Grid.SetColumn(brightnessSlider, 1);
        brightnessSlider.SetBinding(Slider.ValueProperty, new Binding("ImageBrightness"));
        brightnessSlider.SetBinding(Slider.DragStartedCommandProperty, new Binding("DarkenBrightenDragStartedCommand", BindingMode.OneTime));
        brightnessSlider.SetBinding(Slider.DragCompletedCommandProperty, new Binding("DarkenBrightenDragCompletedCommand", BindingMode.OneTime));
        brightnessGrid.Children.Add(brightnessSlider);

        brightnessGrid.Children.Add(CreateBrightnessImage(2, "ic_brighter.png", 0.1));

        settingsList.Children.Add(brightnessGrid);

        CanCutToggle = new SettingsSwitchView();
        SetTranslated(CanCutToggle, SettingsViewBase.TitleProperty, new ExtensionMethods.TranslateExtension { Text = "ShapePropertyView_Cut" });
        CanCutToggle.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_content_cut_black_24dp.png"));
        CanCutToggle.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasXYCutterShapeOrImage"));
        CanCutToggle.SetBinding(SettingsSwitchView.IsToggledProperty, new Binding("CanCut", BindingMode.TwoWay));
        CanCutToggle.SetValue(SettingsViewBase.IsRightImageVisibleProperty, false);
        CanCutToggle.SetValue(SettingsViewBase.LeftImageAutomationIdProperty, "CutButton");
        CanCutToggle.SetValue(SettingsViewBase.TitleAutomationIdProperty, "CutLabel");
        CanCutToggle.SetValue(SettingsSwitchView.SwitchAutomationIdProperty, "CutSwitch");
        settingsList.Children.Add(CanCutToggle);

        var textCutSelection = new SettingsThreeIconsSelectionView();
        textCutSelection.SetValue(SettingsThreeIconsSelectionView.Icon1ImageSourceProperty, ImageSource.FromFile("ic_xycut_letter_boarder.png"));
        textCutSelection.SetValue(SettingsThreeIconsSelectionView.Icon2ImageSourceProperty, ImageSource.FromFile("ic_xycut_letter.png"));
        textCutSelection.SetValue(SettingsThreeIconsSelectionView.Icon3ImageSourceProperty, ImageSource.FromFile("ic_xycut_text_obj.png"));
        textCutSelection.SetValue(SettingsThreeIconsSelectionView.Icon1AutomationIdProperty, "TextCutLetterBoarder");
        textCutSelection.SetValue(SettingsThreeIconsSelectionView.Icon2AutomationIdProperty, "TextCutLeter");
        textCutSelection.SetValue(SettingsThreeIconsSelectionView.Icon3AutomationIdProperty, "TextCutObject");
        textCutSelection.SetBinding(SettingsThreeIconsSelectionView.IconSelectedProperty, new Binding("TextCutOption"));
        textCutSelection.SetValue(SettingsThreeIconsSelectionView.SelectionColorProperty, FindStaticResource("DarkButtonHighlightColor"));
        textCutSelection.SetValue(SettingsViewBase.IsLeftImageVisibleProperty, true);
        textCutSelection.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_content_cut_black_24dp.png"));
        SetTranslated(textCutSelection, SettingsViewBase.TitleProperty, new ExtensionMethods.TranslateExtension { Text = "ShapePropertyView_Cut" });
        textCutSelection.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasXYCutterText"));
        settingsList.Children.Add(textCutSelection);

        var root = new VerticalStackLayout { Spacing = 0, Padding = new Thickness(0) };
        root.Children.Add(formatBar);
        root.Children.Add(settingsList);

        Content = new ScrollView
        {
            AutomationId = "OBJECTTab",
            Content = root
        };
    }

    /// <summary>
    /// Takes column before row, the reverse of CreateDPadButton. For example, (2, 0) puts the
    /// push-to-front button in column 2, row 0, between the 1-unit divider columns 1 and 3.
    /// </summary>
    private ImageButton CreateArrangeButton(int column, int row, string image, string commandPath, string automationId)
    {
        var button = new ImageButton
        {
            Source = ImageSource.FromFile(image),
            Aspect = Aspect.Center,
            Style = (Style)FindStaticResource("DarkImageButtonDefaultStyle"),
            BorderWidth = 0,
            HeightRequest = 40,
            WidthRequest = 40,
            CornerRadius = 10,
            HorizontalOptions = LayoutOptions.Center,
            AutomationId = automationId,
            Padding = new Thickness(10)
        };
        button.SetBinding(ImageButton.CommandProperty, new Binding(commandPath, BindingMode.OneWay));
        Grid.SetColumn(button, column);
        Grid.SetRow(button, row);
        return button;
    }

    /// <summary>
    /// One triangle image is rotated to point each way: 0 up, 90 right, 180 down and 270 left, as
    /// the calls pass them.
    /// </summary>
    private static ImageButton CreateDPadButton(int row, int column, double rotation, string commandPath)
    {
        var button = new ImageButton
        {
            Source = ImageSource.FromFile("ic_dpad_triangle.png"),
            HeightRequest = 40,
            WidthRequest = 40,
            Rotation = rotation,
            Aspect = Aspect.Center,
            BackgroundColor = Colors.Transparent,
            Padding = new Thickness(10)
        };
        button.SetBinding(ImageButton.CommandProperty, new Binding(commandPath, BindingMode.OneWay));
        Grid.SetRow(button, row);
        Grid.SetColumn(button, column);
        return button;
    }

    private BoxView CreateVerticalDivider(int column)
    {
        var divider = new BoxView
        {
            WidthRequest = 1,
            Color = (Color)FindStaticResource("LinesDividersColor")
        };
        Grid.SetColumn(divider, column);
        Grid.SetRow(divider, 0);
        // Spans both button rows so the line separates whole pairs.
        Grid.SetRowSpan(divider, 2);
        return divider;
    }

    private Border CreatePanelBorder(int column, View content)
    {
        var border = new Border
        {
            HeightRequest = 100,
            Stroke = Brush.LightGray,
            Margin = new Thickness(10),
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(5) },
            BackgroundColor = (Color)FindStaticResource("BottomSheetHeaderColor"),
            Content = content
        };
        // Column 0 or 1 of the two-column format panel grid.
        Grid.SetColumn(border, column);
        return border;
    }

    private Image CreateBrightnessImage(int column, string image, double step)
    {
        var brightnessImage = new Image
        {
            Source = ImageSource.FromFile(image),
            Style = (Style)FindStaticResource("DarkImageStyle"),
            HorizontalOptions = LayoutOptions.Start
        };
        Grid.SetColumn(brightnessImage, column);

        // The step goes to the shared command as its parameter: -0.1 for the darker icon and 0.1
        // for the brighter one.
        var tap = new TapGestureRecognizer { CommandParameter = step };
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DarkenBrightenImageTappedCommand", BindingMode.OneTime));
        brightnessImage.GestureRecognizers.Add(tap);
        return brightnessImage;
    }

    private static void SetTranslated(BindableObject target, BindableProperty property, IMarkupExtension translation)
    {
        // A null service provider is passed. A returned binding is attached so the text can follow
        // it; any other value is set once.
        var value = translation.ProvideValue(null);
        if (value is BindingBase binding)
            target.SetBinding(property, binding);
        else
            target.SetValue(property, value);
    }

    private object FindStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        var application = Microsoft.Maui.Controls.Application.Current;
        if (application != null && application.Resources.TryGetValue(key, out value))
            return value;

        // Callers cast this result directly, so a missing key gives them null rather than an error
        // here.
        return null;
    }
}
