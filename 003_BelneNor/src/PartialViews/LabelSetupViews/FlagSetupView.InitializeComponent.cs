/*
 * Builds the flag label setup screen in code and wires it to view-model properties through
 * path-based bindings. The upper scrolling area holds three flag-type tiles and an SVG preview
 * with dimension images and labels. A titled bottom drawer holds the supply, orientation, flag
 * length, cable diameter and end-style controls, and an edit image button sits on top. The helper
 * methods build the repeated controls. The dimension visuals all bind IsVisible to the same
 * ShowDimensionsPath, so they show and hide together. Styles, colors and translations come through
 * GetStaticResource and SetTranslatedValue.
 */
using System.Windows.Input;
using BelneNor.Controls;
using BelneNor.Converters;
using BelneNor.ExtensionMethods;
using BelneNor.Models.AppDefaults;
using BelneNor.Templates;
using BelneNor.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace BelneNor.PartialViews.LabelSetupViews;

//******************************************************************
public partial class FlagSetupView : LabelSetupViewBase
{
    private const string ShowDimensionsPath = "DoShowCableDiameterFlagLengthOptions";
    /// <summary>
    /// Two style names separated by a semicolon, passed as the converter parameter so the boolean
    /// converter can choose between them.
    /// </summary>
    private const string EndsButtonStyleParameter = "DarkImageButtonHighlightStyle;DarkImageButtonDefaultStyle";

    private static readonly Color DimensionTextColor = new Color(0.972549f, 0.90588236f, 0.10980392f, 1f);

    private FlexLayout FlagTypeLayout;
    private SetupPageItemControl FlagContinuous;
    private SetupPageItemControl FlagPreSizedFlag;
    private SetupPageItemControl FlagPreSizedBlank;
    private ContentView BottomView;
    private SettingsDetailTextTwoLinesView SupplyTwoLines;
    private ImageButton EditButton;

    //------------------------------------------------------
    public FlagSetupView()
        : base() // Probably not required but doing it as reminder that this is what we support
    {
        // The constructor builds the whole view tree at once, so the named fields are set only
        // after this call.
        InitializeComponent();
    }

    //------------------------------------------------------
    private void InitializeComponent()
    {
        var booleanToButtonStyleConverter = new BooleanToButtonStyleConverter();
        var inchesToUnitConverter = new InchesToUnitOfMeasurementStringConverter();
        var partNameConverter = new PartYNumberToPartNameConverter();

        Resources = new ResourceDictionary
        {
            { "BooleanToButtonStyleConverter", booleanToButtonStyleConverter },
            { "InchesToUnitOfMeasurementStringConverter", inchesToUnitConverter },
            { "PartYNumberToPartNameConverter", partNameConverter }
        };
        SetValue(VisualElement.BackgroundColorProperty, GetStaticResource("BreakerBoxDarkColor"));

        // Upper area: flag type choice and preview
        FlagContinuous = CreateFlagTypeItem("ic_flag_continuous.png", "FlagType_Continuous", DefaultSettingsCableFlagModel.FlagTypes.Continuous);
        FlagPreSizedFlag = CreateFlagTypeItem("ic_flag_pre_sized_flag.png", "FlagType_PresizedFlag", DefaultSettingsCableFlagModel.FlagTypes.PreSizedFlag);
        FlagPreSizedBlank = CreateFlagTypeItem("ic_flag_pre_sized.png", "FlagType_PresizedBlank", DefaultSettingsCableFlagModel.FlagTypes.PreSizedBlank);

        FlagTypeLayout = new FlexLayout
        {
            Wrap = FlexWrap.Wrap,
            Margin = new Thickness(0),
            Padding = new Thickness(10),
            HorizontalOptions = LayoutOptions.Center
        };
        FlagTypeLayout.Children.Add(FlagContinuous);
        FlagTypeLayout.Children.Add(FlagPreSizedFlag);
        FlagTypeLayout.Children.Add(FlagPreSizedBlank);

        var previewGrid = new Grid
        {
            RowSpacing = 10,
            ColumnSpacing = 0,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(new GridLength(100)),
                new RowDefinition(new GridLength(24)),
                new RowDefinition(new GridLength(24))),
            ColumnDefinitions = CreateStarColumns(10),
            Margin = new Thickness(20, 10),
            Padding = new Thickness(40)
        };

        var preview = new SkiaCanvasView { HorizontalOptions = LayoutOptions.Fill };
        Grid.SetRow(preview, 0);
        Grid.SetColumn(preview, 0);
        Grid.SetColumnSpan(preview, 10);
        preview.SetBinding(SkiaCanvasView.SVGDrawableProperty, new Binding("PreviewSvgImage"));
        preview.SetValue(SkiaCanvasView.DoThrowExceptionOnErrorProperty, false);
        previewGrid.Children.Add(preview);

        var cableDiameterImage = new Image
        {
            Source = ImageSource.FromFile("ic_flag_cable_diameter.png"),
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetRow(cableDiameterImage, 1);
        Grid.SetColumn(cableDiameterImage, 4);
        Grid.SetColumnSpan(cableDiameterImage, 2);
        cableDiameterImage.SetBinding(VisualElement.IsVisibleProperty, new Binding(ShowDimensionsPath));
        previewGrid.Children.Add(cableDiameterImage);

        var flagLengthImage = new Image
        {
            Source = ImageSource.FromFile("ic_flag_flag_length.png"),
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(3, 0, 0, 0),
            HorizontalOptions = LayoutOptions.Start
        };
        Grid.SetRow(flagLengthImage, 1);
        Grid.SetColumn(flagLengthImage, 6);
        Grid.SetColumnSpan(flagLengthImage, 3);
        flagLengthImage.SetBinding(VisualElement.IsVisibleProperty, new Binding(ShowDimensionsPath));
        previewGrid.Children.Add(flagLengthImage);

        previewGrid.Children.Add(CreateDimensionLabel(4, 2, "FlagModel.CableDiameterInInches", inchesToUnitConverter));
        previewGrid.Children.Add(CreateDimensionLabel(6, 3, "FlagModel.FlagLengthInInches", inchesToUnitConverter));

        var upperStack = new VerticalStackLayout();
        upperStack.Children.Add(FlagTypeLayout);
        upperStack.Children.Add(previewGrid);

        var upperScroll = new ScrollView { Content = upperStack };
        Grid.SetRow(upperScroll, 0);

        // Bottom drawer: supply, orientation, sizes and ends
        SupplyTwoLines = new SettingsDetailTextTwoLinesView();
        SupplyTwoLines.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_supply.png"));
        SetTranslatedValue(SupplyTwoLines, SettingsViewBase.TitleProperty, "LabelSetupPage_Supply");
        SupplyTwoLines.SetBinding(SettingsDetailTextTwoLinesView.DetailTextFirstLineProperty, new Binding("FlagModel.YNumber", converter: partNameConverter));
        SupplyTwoLines.SetBinding(SettingsDetailTextTwoLinesView.DetailTextSecondLineProperty, new Binding("LabelSize"));
        SupplyTwoLines.SetBinding(SettingsViewBase.ViewTappedCommandProperty, new Binding("SupplyTapped", BindingMode.OneTime));
        SupplyTwoLines.SetValue(SettingsViewBase.RightImageSourceProperty, ImageSource.FromFile("ic_navigate_next_black_24dp.png"));
        SupplyTwoLines.AutomationId = "FlagLabelSetupSupplyTextView";
        SupplyTwoLines.SetValue(SettingsDetailTextTwoLinesView.DetailTextFirstLineAutomationIdProperty, "FlagPartNameDetail");
        SupplyTwoLines.SetValue(SettingsDetailTextTwoLinesView.DetailTextSecondLineAutomationIdProperty, "FlagPartSizeDetail");

        var orientationSelection = new SettingsTwoIconsSelectionView();
        orientationSelection.SetValue(SettingsTwoIconsSelectionView.Icon1ImageSourceProperty, ImageSource.FromFile("ic_orientation_portrait.png"));
        orientationSelection.SetValue(SettingsTwoIconsSelectionView.Icon2ImageSourceProperty, ImageSource.FromFile("ic_orientation_landscape.png"));
        orientationSelection.SetValue(SettingsTwoIconsSelectionView.Icon1AutomationIdProperty, "BreakerPortraitOrientation");
        orientationSelection.SetValue(SettingsTwoIconsSelectionView.Icon2AutomationIdProperty, "BreakerLandscapeOrientation");
        orientationSelection.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanChangeOrientation"));
        orientationSelection.SetBinding(SettingsTwoIconsSelectionView.Icon1IsSelectedProperty, new Binding("IsOrientationPortrait"));
        orientationSelection.SetValue(SettingsTwoIconsSelectionView.SelectionColorProperty, GetStaticResource("DarkButtonHighlightColor"));
        orientationSelection.SetValue(SettingsViewBase.IsLeftImageVisibleProperty, true);
        orientationSelection.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile("ic_orientation.png"));
        orientationSelection.SetBinding(SettingsViewBase.TitleProperty, new Binding("LabelOrientationString", BindingMode.TwoWay));

        var flagLengthEntry = CreateUpDownEntry("ic_straighten_black_24dp.png", "LabelSetupPage_FlagLength",
            "FlagLengthUpCommand", "FlagLengthDownCommand", "FlagModel.FlagLengthInInches", "FlagLengthTappedCommand",
            "BlankLabelFlagLengthTextView", inchesToUnitConverter);

        var cableDiameterEntry = CreateUpDownEntry("ic_diameter.png", "LabelSetupPage_CableDiameter",
            "CableDiameterUpCommand", "CableDiameterDownCommand", "FlagModel.CableDiameterInInches", "CableDiameterTappedCommand",
            "BlankLabelCableDiameterTextView", inchesToUnitConverter);

        var endsGrid = new Grid
        {
            ColumnDefinitions = CreateStarColumns(4),
            HorizontalOptions = LayoutOptions.Fill
        };
        endsGrid.Children.Add(CreateEndsButton(0, "ic_flag_duplicate_ends.png", "DuplicateEndsNotRotatedCommand", "IsDuplicateEndsNotRotated", "DuplicateEnds", booleanToButtonStyleConverter));
        endsGrid.Children.Add(CreateEndsButton(1, "ic_flag_rotate_ends.png", "DuplicateEndsRotatedCommand", "IsDuplicateEndsRotated", "DuplicateRotateEnds", booleanToButtonStyleConverter));
        endsGrid.Children.Add(CreateEndsButton(2, "ic_flag_different_rotate_ends.png", "DifferentEndsRotatedCommand", "IsDifferentEndsRotated", "DifferentRotateEnds", booleanToButtonStyleConverter));
        endsGrid.Children.Add(CreateEndsButton(3, "ic_flag_different_ends.png", "DifferentEndsNotRotatedCommand", "IsDifferentEndsNotRotated", "DifferentEnds", booleanToButtonStyleConverter));

        var drawerStack = new VerticalStackLayout();
        drawerStack.Children.Add(SupplyTwoLines);
        drawerStack.Children.Add(orientationSelection);
        drawerStack.Children.Add(flagLengthEntry);
        drawerStack.Children.Add(cableDiameterEntry);
        drawerStack.Children.Add(endsGrid);

        var drawerScroll = new ScrollView
        {
            Padding = (Thickness)new OnIdiom<Thickness>
            {
                Phone = new Thickness(0, 0, 0, 40),
                Tablet = new Thickness(0, 0, 0, 80)
            },
            Content = drawerStack
        };

        var drawer = new TitledContentControl();
        SetTranslatedValue(drawer, TitledContentControl.TitleProperty, "BreakerBoxSetupPage_DrawerTitle");
        drawer.SetValue(ContentView.ContentProperty, drawerScroll);

        BottomView = new ContentView();
        Grid.SetRow(BottomView, 1);
        BottomView.SetValue(VisualElement.BackgroundColorProperty, GetStaticResource("AppBackgroundColor"));
        BottomView.Content = drawer;

        // Page layout
        var bottomRow = new RowDefinition();
        bottomRow.SetBinding(RowDefinition.HeightProperty, new Binding("BottomDrawerHeight"));

        var mainGrid = new Grid
        {
            RowSpacing = 0,
            ColumnSpacing = 0,
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star), bottomRow)
        };
        AbsoluteLayout.SetLayoutBounds(mainGrid, new Rect(1, 1, 1, 1));
        AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
        mainGrid.Children.Add(upperScroll);
        mainGrid.Children.Add(BottomView);

        EditButton = new ImageButton
        {
            BackgroundColor = Colors.Transparent,
            Source = ImageSource.FromFile("fab_edit.png"),
            WidthRequest = 84,
            HeightRequest = 94
        };
        EditButton.SetBinding(ImageButton.CommandProperty, new Binding("BeginEditingCommand", BindingMode.OneTime));

        var rootLayout = new AbsoluteLayout();
        rootLayout.Children.Add(mainGrid);
        rootLayout.Children.Add(EditButton);

        SetValue(ContentView.ContentProperty, rootLayout);
    }

    //------------------------------------------------------
    private SetupPageItemControl CreateFlagTypeItem(string imageFileName, string textKey, DefaultSettingsCableFlagModel.FlagTypes flagType)
    {
        var item = new SetupPageItemControl();
        item.SetValue(SetupPageItemControl.ThumbnailImageFileNameProperty, imageFileName);
        item.WidthRequest = 120;
        SetTranslatedValue(item, SetupPageItemControl.ThumbnailTextProperty, textKey);
        item.SetBinding(SetupPageItemControl.TappedCommandProperty, new Binding("FlagLayoutTypeTapped", BindingMode.OneTime));
        // The control passes itself as the command parameter, so the tap command receives the tile
        // and can read the flag type stored in Data below.
        item.SetValue(SetupPageItemControl.TappedCommandParameterProperty, item);
        item.SetBinding(SetupPageItemControl.ShowThumbnailImageProperty, new Binding("ShowGraphicalFlagTypeView"));
        item.SetValue(SetupPageItemControl.DataProperty, flagType);
        item.SetValue(SetupPageItemControl.ItemTextStyleProperty, GetStaticResource("BlackTextDetailFontSizeStyle"));
        return item;
    }

    //------------------------------------------------------
    private static Label CreateDimensionLabel(int column, int columnSpan, string valuePath, IValueConverter converter)
    {
        var label = new Label
        {
            TextColor = DimensionTextColor,
            FontSize = 20,
            HorizontalTextAlignment = TextAlignment.Center
        };
        // Row 2 sits under the dimension images in row 1. The same column and span are used, so
        // each value lines up with its icon: columns 4–5 for diameter and 6–8 for length.
        Grid.SetRow(label, 2);
        Grid.SetColumn(label, column);
        Grid.SetColumnSpan(label, columnSpan);
        // Unlike the drawer entries, this label gives the converter the string "false" as its
        // parameter.
        label.SetBinding(Label.TextProperty, new Binding(valuePath, converter: converter, converterParameter: "false"));
        label.SetBinding(VisualElement.IsVisibleProperty, new Binding(ShowDimensionsPath));
        return label;
    }

    //------------------------------------------------------
    private SettingsUpDownTextEntryView CreateUpDownEntry(string leftImageFileName, string titleKey, string upCommandPath, string downCommandPath,
        string valuePath, string tappedCommandPath, string automationId, IValueConverter converter)
    {
        var entry = new SettingsUpDownTextEntryView();
        entry.SetValue(SettingsViewBase.LeftImageSourceProperty, ImageSource.FromFile(leftImageFileName));
        SetTranslatedValue(entry, SettingsViewBase.TitleProperty, titleKey);
        entry.SetValue(SettingsViewBase.IsRightImageVisibleProperty, false);
        entry.SetValue(SettingsUpDownTextEntryView.IsUpButtonVisibleProperty, true);
        entry.SetBinding(SettingsUpDownTextEntryView.UpTappedCommandProperty, new Binding(upCommandPath, BindingMode.OneTime));
        entry.SetValue(SettingsUpDownTextEntryView.IsDownButtonVisibleProperty, true);
        entry.SetBinding(SettingsUpDownTextEntryView.DownTappedCommandProperty, new Binding(downCommandPath, BindingMode.OneTime));
        // The value is shown through the same inches converter as the preview labels, with no
        // parameter, and is refreshed whenever the bound inches value changes.
        entry.SetBinding(SettingsUpDownTextEntryView.LabelTextProperty, new Binding(valuePath, converter: converter));
        entry.SetBinding(SettingsUpDownTextEntryView.LabelTappedCommandProperty, new Binding(tappedCommandPath, BindingMode.OneTime));
        entry.SetBinding(VisualElement.IsVisibleProperty, new Binding(ShowDimensionsPath));
        entry.AutomationId = automationId;
        return entry;
    }

    //------------------------------------------------------
    private static ImageButton CreateEndsButton(int column, string imageFileName, string commandPath, string isSelectedPath,
        string automationId, IValueConverter styleConverter)
    {
        var button = new ImageButton
        {
            Source = ImageSource.FromFile(imageFileName),
            WidthRequest = 60,
            HeightRequest = 48,
            CornerRadius = 10,
            HorizontalOptions = LayoutOptions.Center,
            AutomationId = automationId
        };
        Grid.SetColumn(button, column);
        button.SetBinding(ImageButton.CommandProperty, new Binding(commandPath, BindingMode.OneTime));
        // The style follows the bound selection flag, so only the end mode the view model reports
        // as active gets the other style of the pair.
        button.SetBinding(VisualElement.StyleProperty, new Binding(isSelectedPath, converter: styleConverter, converterParameter: EndsButtonStyleParameter));
        return button;
    }

    //------------------------------------------------------
    private static ColumnDefinitionCollection CreateStarColumns(int count)
    {
        // Makes equal star columns. With 10, each takes a tenth of the width. A count of 0 gives
        // an empty collection, and a negative count throws when the array is allocated.
        var columns = new ColumnDefinition[count];
        for (int i = 0; i < count; i++)
        {
            columns[i] = new ColumnDefinition(GridLength.Star);
        }
        return new ColumnDefinitionCollection(columns);
    }

    //------------------------------------------------------
    private static void SetTranslatedValue(BindableObject target, BindableProperty property, string textKey)
    {
        // The translate extension is evaluated with no service provider. If the result is a
        // binding, the text stays live through that binding. Otherwise the returned value is set
        // once.
        object value = ((IMarkupExtension)new TranslateExtension { Text = textKey }).ProvideValue(null);
        if (value is BindingBase binding)
        {
            target.SetBinding(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }

    //------------------------------------------------------
    private object GetStaticResource(string key)
    {
        // Lookup order is the page's own dictionary, which holds only the three converters, then
        // the application resources. A key found in neither gives null to the caller.
        if (Resources.TryGetValue(key, out object value))
        {
            return value;
        }
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }
        return null;
    }
}
