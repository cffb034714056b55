/*
 * Builds a scrollable vertical list with one tappable row per item and shows a check image on the
 * row at the given index. Tapping a row moves the check to that row and passes the item's value to
 * the supplied callback. A row's position in the layout is used as the index into the stored item
 * list, so both must keep the same order.
 */
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Controls;
using BelneNor.Templates;
using CymeNia.Logging;

namespace BelneNor.PartialViews;

public class TitledContentItemSelectionView<T> : TitledContentControl
{
    private readonly VerticalStackLayout _itemLayout;
    private readonly Func<T?, Task>? _itemTappedFunction;
    private readonly IList<Item> _items;

    /// <summary>
    /// An index outside the item range, such as -1, leaves every row unchecked. The items are
    /// enumerated twice, here and in ToList below, and the tap lookup relies on both passes giving
    /// the same order.
    /// </summary>
    public TitledContentItemSelectionView(IEnumerable<Item> items, int indexOfSelectedItem, Func<T?, Task>? itemTappedFunction)
    {
        _itemLayout = new VerticalStackLayout { Spacing = 0, Padding = new Thickness(0, 0, 0, 40) };

        var i = 0;

        foreach (var item in items)
        {
            // Each row's command passes the row itself to OnItemTapped, and any exception from it
            // goes to the logger.
            var settingView = new SettingsViewBase
            {
                AutomationId = item.AutomationId,
                IsLeftImageVisible = i == indexOfSelectedItem,
                IsRightImageVisible = false,
                LeftImageSource =
                    "ic_check_black_24dp.png",
                Title = item.Name,
                ViewTappedCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand<SettingsViewBase>(OnItemTapped, null,
                    (Action<Exception>)(ex =>
                        ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping an item.")), true)
            };

            _itemLayout.Children.Add(settingView);
            i++;
        }

        var scrollView = new ScrollView
        {
            Content = _itemLayout,
            Padding = new Thickness(0, 0, 0, 20)
        };

        Content = scrollView;
        _items = items.ToList();
        _itemTappedFunction = itemTappedFunction;
    }

    private async Task OnItemTapped(SettingsViewBase? tappedSettingsView)
    {
        // Without a callback, a tap changes nothing, not even the check mark.
        if (_itemTappedFunction == null)
        {
            return;
        }

        // The cast holds because the constructor adds only SettingsViewBase rows.
        foreach (var settingsView in _itemLayout.Children.Cast<SettingsViewBase>())
        {
            settingsView.IsLeftImageVisible = settingsView == tappedSettingsView;
        }

        // Rows were added in item order, so tapping the third row gives index 2 and then
        // _items[2].Value.
        var index = _itemLayout.Children.IndexOf(tappedSettingsView);

        await _itemTappedFunction(_items[index].Value);
    }

    public class Item
    {
        public string? Name { get; set; }

        public T? Value { get; set; }

        public string? AutomationId { get; set; }
    }
}
