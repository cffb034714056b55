/*
 * Builds a scrolling text-formatting panel in code: a column of toggle buttons, then pickers and
 * switches placed in rows 1 to 7 of an inner grid. Every control binds by property name to the
 * inherited binding context. The six fields are registered in this view's name scope. Titles come
 * from Translate and fixed styles from FindResource.
 */
using BelneNor.Converters;
using BelneNor.ExtensionMethods;
using BelneNor.Templates;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace BelneNor.PartialViews;

public partial class TextTabPropertyView : ContentView, IRefreshableView
{
    private SettingsUpDownPickerView TextBoxesPicker;
    private SettingsUpDownPickerView FontSizePicker;
    private SettingsSwitchView AutofitToggle;
    private SettingsUpDownPickerView ExpandCondensePicker;
    private SettingsUpDownPickerView LineSpacingPicker;
    private SettingsSwitchView ReverseColorToggle;

    /// <summary>
    /// These attributes tell the compiler that all six fields are non-null once this method
    /// returns.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("TextBoxesPicker")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("FontSizePicker")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("AutofitToggle")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("ExpandCondensePicker")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("LineSpacingPicker")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("ReverseColorToggle")]
    private void InitializeComponent()
    {
        var booleanToButtonStyleConverter = new BooleanToButtonStyleConverter();
        var inverseBoolConverter = new InverseBoolConverter();
        const string buttonStyles = "DarkImageButtonHighlightStyle;DarkImageButtonDefaultStyle";

        TextBoxesPicker = new SettingsUpDownPickerView();
        FontSizePicker = new SettingsUpDownPickerView();
        AutofitToggle = new SettingsSwitchView();
        ExpandCondensePicker = new SettingsUpDownPickerView();
        LineSpacingPicker = new SettingsUpDownPickerView();
        ReverseColorToggle = new SettingsSwitchView();

        var nameScope = Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this) ?? new Microsoft.Maui.Controls.Internals.NameScope();
        Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nameScope);
        RegisterName(nameScope, "TextBoxesPicker", TextBoxesPicker);
        RegisterName(nameScope, "FontSizePicker", FontSizePicker);
        RegisterName(nameScope, "AutofitToggle", AutofitToggle);
        RegisterName(nameScope, "ExpandCondensePicker", ExpandCondensePicker);
        RegisterName(nameScope, "LineSpacingPicker", LineSpacingPicker);
        RegisterName(nameScope, "ReverseColorToggle", ReverseColorToggle);

        var rootResources = new ResourceDictionary
        {
            { "BooleanToButtonStyleConverter", booleanToButtonStyleConverter },
            { "InverseBoolConverter", inverseBoolConverter }
        };

        var rootGrid = new Grid
        {
            Resources = rootResources,
            Padding = new Thickness(0),
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star))
        };

        var scrollView = new ScrollView { HeightRequest = 200d };
        Grid.SetRow(scrollView, 0);

        var contentGrid = new Grid
        {
            Padding = new Thickness(0),
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(new GridLength(50d)),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto))
        };

        var attributesLayout = new FlexLayout
        {
            Direction = FlexDirection.Column,
            AlignItems = FlexAlignItems.Start,
            JustifyContent = FlexJustify.SpaceAround,
            Wrap = FlexWrap.NoWrap,
            Padding = new Thickness(8, 4),
            Margin = new Thickness(20, 0)
        };
        Grid.SetRow(attributesLayout, 0);

        var boldButton = new ImageButton { Source = ImageSource.FromFile("ic_format_bold_black_24dp.png") };
        boldButton.SetBinding(ImageButton.CommandProperty, new Binding("BoldCommand", BindingMode.OneTime));
        boldButton.SetBinding(VisualElement.StyleProperty, new Binding("Bold", converter: booleanToButtonStyleConverter, converterParameter: buttonStyles));
        boldButton.HeightRequest = 24d;
        boldButton.CornerRadius = 10;
        boldButton.IsVisible = true;
        boldButton.AutomationId = "BoldButton";
        attributesLayout.Children.Add(boldButton);

        var italicButton = new ImageButton { Source = ImageSource.FromFile("ic_format_italic_black_24dp.png") };
        italicButton.SetBinding(ImageButton.CommandProperty, new Binding("ItalicCommand", BindingMode.OneTime));
        italicButton.SetBinding(VisualElement.StyleProperty, new Binding("Italic", converter: booleanToButtonStyleConverter, converterParameter: buttonStyles));
        italicButton.HeightRequest = 24d;
        italicButton.CornerRadius = 10;
        italicButton.IsVisible = true;
        italicButton.AutomationId = "ItalicButton";
        attributesLayout.Children.Add(italicButton);

        var underlineButton = new ImageButton { Source = ImageSource.FromFile("ic_format_underlined_black_24dp.png") };
        underlineButton.SetBinding(ImageButton.CommandProperty, new Binding("UnderlineCommand", BindingMode.OneTime));
        underlineButton.SetBinding(VisualElement.StyleProperty, new Binding("Underline", converter: booleanToButtonStyleConverter, converterParameter: buttonStyles));
        underlineButton.HeightRequest = 24d;
        underlineButton.CornerRadius = 10;
        underlineButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBarcode", converter: inverseBoolConverter));
        underlineButton.AutomationId = "UnderlineButton";
        attributesLayout.Children.Add(underlineButton);

        var linkedButton = new ImageButton { Source = ImageSource.FromFile("ic_format_link_black.png") };
        linkedButton.SetBinding(ImageButton.CommandProperty, new Binding("LinkedCommand", BindingMode.OneTime));
        linkedButton.SetBinding(VisualElement.StyleProperty, new Binding("IsLinked", converter: booleanToButtonStyleConverter, converterParameter: buttonStyles));
        linkedButton.HeightRequest = 24d;
        linkedButton.CornerRadius = 10;
        linkedButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowLinkedFormatting"));
        linkedButton.AutomationId = "LinkedButton";
        attributesLayout.Children.Add(linkedButton);

        var sixNineButton = new ImageButton { Source = ImageSource.FromFile("ic_69_underlined.png") };
        sixNineButton.SetBinding(ImageButton.CommandProperty, new Binding("SixNineCommand", BindingMode.OneTime));
        sixNineButton.SetBinding(VisualElement.StyleProperty, new Binding("SixNine", converter: booleanToButtonStyleConverter, converterParameter: buttonStyles));
        sixNineButton.HeightRequest = 24d;
        sixNineButton.CornerRadius = 10;
        sixNineButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Show69Underline"));
        sixNineButton.AutomationId = "SixNineButton";
        attributesLayout.Children.Add(sixNineButton);

        contentGrid.Children.Add(attributesLayout);

        Grid.SetRow(TextBoxesPicker, 1);
        TextBoxesPicker.SetValue(SettingsViewBase.TitleProperty, Translate("TextTabPropertyView_TextBoxes"));
        TextBoxesPicker.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_text_rows.png"));
        TextBoxesPicker.SetBinding(SettingsUpDownPickerView.DownTappedCommandProperty, new Binding("TextBoxesDownCommand", BindingMode.OneTime));
        TextBoxesPicker.SetBinding(SettingsUpDownPickerView.UpTappedCommandProperty, new Binding("TextBoxesUpCommand", BindingMode.OneTime));
        TextBoxesPicker.SetBinding(SettingsUpDownPickerView.PickerItemsProperty, new Binding("TextBoxesPickerList"));
        TextBoxesPicker.SetBinding(SettingsUpDownPickerView.PickerSelectedIndexProperty, new Binding("TextBoxesPickIndex"));
        TextBoxesPicker.SetBinding(SettingsUpDownPickerView.PickerSelectedIndexChangedCommandProperty, new Binding("TextBoxesPickerSelectedIndexChangedCommand", BindingMode.OneTime));
        TextBoxesPicker.SetValue(SettingsViewBase.IsRightImageVisibleProperty, false);
        TextBoxesPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowTextBoxes"));
        TextBoxesPicker.SetValue(SettingsViewBase.LeftImageAutomationIdProperty, "TextBoxesButton");
        TextBoxesPicker.SetValue(SettingsViewBase.TitleAutomationIdProperty, "TextBoxesLabel");
        TextBoxesPicker.SetValue(SettingsUpDownPickerView.DownAutomationIdProperty, "DecreaseTextBoxesButton");
        TextBoxesPicker.SetValue(SettingsUpDownPickerView.UpAutomationIdProperty, "IncreaseTextBoxesButton");
        TextBoxesPicker.SetValue(SettingsUpDownPickerView.PickerAutomationIdProperty, "TextBoxesPickList");
        contentGrid.Children.Add(TextBoxesPicker);

        var fontGrid = new Grid
        {
            Padding = new Thickness(0),
            HorizontalOptions = LayoutOptions.Fill,
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto))
        };
        Grid.SetRow(fontGrid, 2);

        var fontTapGesture = new TapGestureRecognizer();
        fontTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("FontFamilyTappedCommand", BindingMode.OneTime));
        fontGrid.GestureRecognizers.Add(fontTapGesture);

        var fontButton = new ImageButton
        {
            Source = ImageSource.FromFile("ic_text_format_black_24dp.png"),
            WidthRequest = 24d,
            HeightRequest = 24d,
            Margin = new Thickness(12, 0)
        };
        Grid.SetColumn(fontButton, 0);
        fontButton.SetValue(VisualElement.StyleProperty, FindResource("DarkImageButtonDefaultStyle"));
        fontButton.SetBinding(ImageButton.CommandProperty, new Binding("FontFamilyTappedCommand", BindingMode.OneTime));
        fontButton.AutomationId = "FontButton";
        fontGrid.Children.Add(fontButton);

        var fontTitleLabel = new Label();
        Grid.SetColumn(fontTitleLabel, 1);
        fontTitleLabel.SetValue(Label.TextProperty, Translate("TextTabPropertyView_Font"));
        fontTitleLabel.SetValue(VisualElement.StyleProperty, FindResource("BlackTextLabelFontSizeStyle"));
        fontTitleLabel.HorizontalOptions = LayoutOptions.Start;
        fontTitleLabel.VerticalTextAlignment = TextAlignment.Center;
        fontTitleLabel.InputTransparent = true;
        fontTitleLabel.AutomationId = "FontLabel";
        fontGrid.Children.Add(fontTitleLabel);

        var fontFamilyLabel = new Label();
        Grid.SetColumn(fontFamilyLabel, 2);
        fontFamilyLabel.SetBinding(Label.TextProperty, new Binding("FontFamily"));
        fontFamilyLabel.SetValue(VisualElement.StyleProperty, FindResource("BlackTextLabelFontSizeStyle"));
        fontFamilyLabel.HorizontalTextAlignment = TextAlignment.End;
        fontFamilyLabel.TextDecorations = TextDecorations.Underline;
        fontFamilyLabel.HorizontalOptions = LayoutOptions.End;
        fontFamilyLabel.VerticalTextAlignment = TextAlignment.Center;
        fontFamilyLabel.InputTransparent = true;
        fontFamilyLabel.AutomationId = "FontLabel";
        fontGrid.Children.Add(fontFamilyLabel);

        var fontArrowButton = new ImageButton
        {
            Source = ImageSource.FromFile("ic_keyboard_arrow_down_black_24dp.png"),
            WidthRequest = 24d,
            HeightRequest = 24d,
            Margin = new Thickness(8, 0)
        };
        Grid.SetColumn(fontArrowButton, 3);
        fontArrowButton.SetValue(VisualElement.StyleProperty, FindResource("DarkImageButtonDefaultStyle"));
        fontArrowButton.SetBinding(ImageButton.CommandProperty, new Binding("FontFamilyTappedCommand", BindingMode.OneTime));
        fontArrowButton.Rotation = 270d;
        fontArrowButton.HorizontalOptions = LayoutOptions.End;
        fontArrowButton.AutomationId = "FontArrowButton";
        fontGrid.Children.Add(fontArrowButton);

        contentGrid.Children.Add(fontGrid);

        Grid.SetRow(FontSizePicker, 3);
        FontSizePicker.SetValue(SettingsViewBase.TitleProperty, Translate("TextTabPropertyView_FontSize"));
        FontSizePicker.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_format_size_black_24dp.png"));
        FontSizePicker.SetBinding(SettingsUpDownPickerView.DownTappedCommandProperty, new Binding("FontSizeDownCommand", BindingMode.OneTime));
        FontSizePicker.SetBinding(SettingsUpDownPickerView.UpTappedCommandProperty, new Binding("FontSizeUpCommand", BindingMode.OneTime));
        FontSizePicker.SetBinding(SettingsUpDownPickerView.PickerItemsProperty, new Binding("FontSizePickerList"));
        FontSizePicker.SetBinding(SettingsUpDownPickerView.PickerSelectedIndexProperty, new Binding("FontSizePickIndex"));
        FontSizePicker.SetBinding(SettingsUpDownPickerView.PickerSelectedIndexChangedCommandProperty, new Binding("FontSizePickerSelectedIndexChangedCommand", BindingMode.OneTime));
        FontSizePicker.SetValue(SettingsViewBase.IsRightImageVisibleProperty, false);
        FontSizePicker.SetValue(SettingsViewBase.LeftImageAutomationIdProperty, "FontSizeButton");
        FontSizePicker.SetValue(SettingsViewBase.TitleAutomationIdProperty, "FontSizeLabel");
        FontSizePicker.SetValue(SettingsUpDownPickerView.DownAutomationIdProperty, "DecreaseFontSizeButton");
        FontSizePicker.SetValue(SettingsUpDownPickerView.UpAutomationIdProperty, "IncreaseFontSizeButton");
        FontSizePicker.SetValue(SettingsUpDownPickerView.PickerAutomationIdProperty, "FontSizePickList");
        contentGrid.Children.Add(FontSizePicker);

        Grid.SetRow(AutofitToggle, 4);
        AutofitToggle.SetValue(SettingsViewBase.TitleProperty, Translate("TextTabPropertyView_Autofit"));
        AutofitToggle.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_autofit.png"));
        AutofitToggle.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanAutosize", BindingMode.OneTime));
        AutofitToggle.SetBinding(SettingsSwitchView.IsToggledProperty, new Binding("IsAutofit", BindingMode.TwoWay));
        AutofitToggle.SetValue(SettingsViewBase.IsRightImageVisibleProperty, false);
        AutofitToggle.SetValue(SettingsViewBase.LeftImageAutomationIdProperty, "AutoFitButton");
        AutofitToggle.SetValue(SettingsViewBase.TitleAutomationIdProperty, "AutoFitLabel");
        AutofitToggle.SetValue(SettingsSwitchView.SwitchAutomationIdProperty, "AutoFitSwitch");
        contentGrid.Children.Add(AutofitToggle);

        Grid.SetRow(ExpandCondensePicker, 5);
        ExpandCondensePicker.SetValue(SettingsViewBase.TitleProperty, Translate("TextTabPropertyView_ExpandCondense"));
        ExpandCondensePicker.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_expand.png"));
        ExpandCondensePicker.SetBinding(SettingsUpDownPickerView.DownTappedCommandProperty, new Binding("ExpandCondenseDownCommand", BindingMode.OneTime));
        ExpandCondensePicker.SetBinding(SettingsUpDownPickerView.UpTappedCommandProperty, new Binding("ExpandCondenseUpCommand", BindingMode.OneTime));
        ExpandCondensePicker.SetBinding(SettingsUpDownPickerView.PickerItemsProperty, new Binding("ExpandCondensePickerList"));
        ExpandCondensePicker.SetBinding(SettingsUpDownPickerView.PickerSelectedIndexProperty, new Binding("ExpandCondensePickIndex"));
        ExpandCondensePicker.SetBinding(SettingsUpDownPickerView.PickerSelectedIndexChangedCommandProperty, new Binding("ExpandCondensePickerSelectedIndexChangedCommand", BindingMode.OneTime));
        ExpandCondensePicker.SetValue(SettingsViewBase.IsRightImageVisibleProperty, false);
        ExpandCondensePicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowExpandCondense"));
        ExpandCondensePicker.SetValue(SettingsViewBase.LeftImageAutomationIdProperty, "ExpandCondenseButton");
        ExpandCondensePicker.SetValue(SettingsViewBase.TitleAutomationIdProperty, "ExpandCondenseLabel");
        ExpandCondensePicker.SetValue(SettingsUpDownPickerView.DownAutomationIdProperty, "CondenseFontWidthButton");
        ExpandCondensePicker.SetValue(SettingsUpDownPickerView.UpAutomationIdProperty, "ExpandFontWidthButton");
        ExpandCondensePicker.SetValue(SettingsUpDownPickerView.PickerAutomationIdProperty, "ExpandCondensePickList");
        contentGrid.Children.Add(ExpandCondensePicker);

        Grid.SetRow(LineSpacingPicker, 6);
        LineSpacingPicker.SetValue(SettingsViewBase.TitleProperty, Translate("TextTabPropertyView_LineSpacing"));
        LineSpacingPicker.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_format_line_spacing_black_24dp.png"));
        LineSpacingPicker.SetBinding(SettingsUpDownPickerView.DownTappedCommandProperty, new Binding("LineSpacingDownCommand", BindingMode.OneTime));
        LineSpacingPicker.SetBinding(SettingsUpDownPickerView.UpTappedCommandProperty, new Binding("LineSpacingUpCommand", BindingMode.OneTime));
        LineSpacingPicker.SetBinding(SettingsUpDownPickerView.PickerItemsProperty, new Binding("LineSpacingPickerList"));
        LineSpacingPicker.SetBinding(SettingsUpDownPickerView.PickerSelectedIndexProperty, new Binding("LineSpacingPickIndex"));
        LineSpacingPicker.SetBinding(SettingsUpDownPickerView.PickerSelectedIndexChangedCommandProperty, new Binding("LineSpacingPickerSelectedIndexChangedCommand", BindingMode.OneTime));
        LineSpacingPicker.SetValue(SettingsViewBase.IsRightImageVisibleProperty, false);
        LineSpacingPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowLineSpacing"));
        LineSpacingPicker.SetValue(SettingsViewBase.LeftImageAutomationIdProperty, "LineSpacingButton");
        LineSpacingPicker.SetValue(SettingsViewBase.TitleAutomationIdProperty, "LineSpacingLabel");
        LineSpacingPicker.SetValue(SettingsUpDownPickerView.DownAutomationIdProperty, "DecreaseLineSpacingButton");
        LineSpacingPicker.SetValue(SettingsUpDownPickerView.UpAutomationIdProperty, "IncreaseLineSpacingButton");
        LineSpacingPicker.SetValue(SettingsUpDownPickerView.PickerAutomationIdProperty, "LineSpacingPickList");
        contentGrid.Children.Add(LineSpacingPicker);

        Grid.SetRow(ReverseColorToggle, 7);
        ReverseColorToggle.SetValue(SettingsViewBase.TitleProperty, Translate("TextTabPropertyView_ReverseColors"));
        ReverseColorToggle.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_font_download_black_24dp.png"));
        ReverseColorToggle.SetBinding(VisualElement.IsVisibleProperty, new Binding("AllowReverseTextColor"));
        ReverseColorToggle.SetBinding(SettingsSwitchView.IsToggledProperty, new Binding("ReverseColor", BindingMode.TwoWay));
        ReverseColorToggle.SetBinding(SettingsSwitchView.SwitchToggledCommandProperty, new Binding("ReverseColorsSwitch_OnSwitchedCommand", BindingMode.OneTime));
        ReverseColorToggle.SetValue(SettingsViewBase.IsRightImageVisibleProperty, false);
        ReverseColorToggle.SetValue(SettingsViewBase.LeftImageAutomationIdProperty, "ReverseColorsButton");
        ReverseColorToggle.SetValue(SettingsViewBase.TitleAutomationIdProperty, "ReverseColorsButton");
        ReverseColorToggle.SetValue(SettingsSwitchView.SwitchAutomationIdProperty, "ReverseColorsSwitch");
        contentGrid.Children.Add(ReverseColorToggle);

        scrollView.Content = contentGrid;
        rootGrid.Children.Add(scrollView);
        Content = rootGrid;
    }

    private static void RegisterName(Microsoft.Maui.Controls.Internals.INameScope nameScope, string name, Element element)
    {
        nameScope.RegisterName(name, element);
        // StyleId is set only when it is null, so an id set earlier is kept.
        if (element.StyleId == null)
        {
            element.StyleId = name;
        }
    }

    private static object Translate(string key)
    {
        // The extension is given a null service provider.
        return new TranslateExtension { Text = key }.ProvideValue(null!);
    }

    private static object? FindResource(string key)
    {
        // If there is no current application or the key is missing, the result is null, and the
        // caller sets that null as the style.
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value))
        {
            return value;
        }
        return null;
    }
}
