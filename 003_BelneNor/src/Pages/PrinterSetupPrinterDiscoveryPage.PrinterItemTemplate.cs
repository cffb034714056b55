/*
 * Builds the row template for the discovered-printer list and looks up named styles for it. Each
 * row is a three-column grid holding a print icon, the printer name bound to
 * PrinterInformation.Name, and a next-arrow icon, wrapped in a ViewCell. FindStyle looks in the
 * page's resources first, then the application's.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelneNor.BaseClasses;
using BelneNor.Behaviors;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PE.PrinterServices;
using System.Net.NetworkInformation;

namespace BelneNor.Pages
{
    public partial class PrinterSetupPrinterDiscoveryPage : BaseContentPage
    {
        private DataTemplate CreatePrinterItemTemplate()
        {
            // The factory runs once per row, so every row gets its own controls, and each row's
            // binding context is its list item.
            return new DataTemplate(() =>
            {
                var item = new Grid { StyleId = "Item" };
                // Auto, Star, Auto: the two 48-unit icons keep their width and the name takes the
                // remaining space.
                item.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                item.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                item.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var printIcon = new ImageButton
                {
                    Source = ImageSource.FromFile("ic_print_white_24dp.png"),
                    WidthRequest = 48,
                    HeightRequest = 48,
                    BackgroundColor = Colors.Transparent,
                    Aspect = Aspect.Center
                };
                Grid.SetColumn(printIcon, 0);
                item.Children.Add(printIcon);

                var nameLabel = new Label();
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, nameof(PrinterInformation.Name));
                nameLabel.Style = FindStyle("WhiteTextLabelFontSizeStyle");
                nameLabel.Margin = new Thickness(0, 0, 0, 0);
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                nameLabel.VerticalOptions = LayoutOptions.Center;
                // CharacterWrap lets a long name with no spaces still wrap inside the middle
                // column.
                nameLabel.LineBreakMode = LineBreakMode.CharacterWrap;
                item.Children.Add(nameLabel);

                var nextIcon = new ImageButton
                {
                    WidthRequest = 48,
                    HeightRequest = 48,
                    Source = ImageSource.FromFile("ic_navigate_next_white_24dp.png"),
                    BackgroundColor = Colors.Transparent,
                    Aspect = Aspect.Center
                };
                Grid.SetColumn(nextIcon, 2);
                item.Children.Add(nextIcon);

                return new ViewCell { View = item };
            });
        }

        private Style FindStyle(string key)
        {
            // Page resources win over application resources with the same key; a null
            // Application.Current yields false and skips the second lookup.
            if (Resources.TryGetValue(key, out var value)
                || (Application.Current?.Resources.TryGetValue(key, out value) ?? false))
            {
                // A key holding a non-Style value gives null here, just like a missing key.
                return value as Style;
            }
            return null;
        }
    }
}
