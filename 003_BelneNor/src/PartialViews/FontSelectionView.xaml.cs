/*
 * A font picker panel that lists font items built from a FontsViewModel seeded with the current
 * font family, and binds its XAML to itself. Once the view gets a parent, it scrolls the list to
 * whichever item is marked selected. When the user picks a font, the view marks the item, hands it
 * to the caller's callback and then runs the back action. That work runs only while holding a lock
 * shared with EditorPage, and a tap is dropped if the lock is already held.
 */
using BelneNor.Models;
using BelneNor.ExtensionMethods;
using BelneNor.Pages;
using BelneNor.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using CymeNia.Common;
using CymeNia.Logging;
using System;
using System.Linq;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;

namespace BelneNor.PartialViews;

public partial class FontSelectionView : ContentView
{
    private readonly Action _backAction;
    private readonly Action<FontListItem> _fontSelectedAction;
    private ICommand _backToNewCommand;

    public string Title { get; }

    public ObservableCollectionEx<BaseSettingItemModel> FontsViewModel { get; private set; }

    /// <summary>
    /// Created once on first access; a null back action gives a command that does nothing.
    /// </summary>
    public ICommand BackToNewCommand =>
        _backToNewCommand ??= new Command(_backAction ?? (() => { }));

    public FontSelectionView(
        Action backAction,
        Action<FontListItem> fontSelectedAction,
        string selectedFontFamily)
    {
        _backAction = backAction;
        _fontSelectedAction = fontSelectedAction;
        // Only the items collection is kept; the FontsViewModel instance itself is not stored.
        FontsViewModel = new FontsViewModel(selectedFontFamily).ItemsSource;
        Title = "SelectFontsText".Localize();
        InitializeComponent();

        // Binding to itself lets the XAML reach Title, FontsViewModel and BackToNewCommand.
        BindingContext = this;
    }

    protected override void OnParentSet()
    {
        base.OnParentSet();
        var selectedItem = FontsViewModel.FirstOrDefault(t => t.IsSelected);
        if (selectedItem == null)
        {
            return;
        }

        // The scroll is put off by about 100 ms and then sent to the main thread, because the
        // continuation runs off the UI thread.
        Task.Delay(100).ContinueWith(_ =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
                FontView.ScrollTo(selectedItem, animate: false));
        });
    }

    private void Handle_ItemTapped(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not CollectionView cv ||
            e.CurrentSelection.FirstOrDefault() is not FontListItem selectedItem)
        {
            return;
        }

        // TryEnter does not wait, so if the shared lock is already held, this tap is ignored
        // entirely.
        if (!Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            return;
        }
        try
        {
            selectedItem.IsSelected = true;
            selectedItem.ShowDefaultText = true;
            // The chosen font reaches the caller before the back action runs.
            _fontSelectedAction?.Invoke(selectedItem);
            _backAction?.Invoke();
        }
        catch (Exception e1)
        {
            // An exception from either callback is logged, not rethrown, and the finally block
            // still releases the lock.
            ProxyLogger.Instance.Error(GetType(), e1, "Error handling font selection.");
        }
        finally
        {
            Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
        }
    }
}
