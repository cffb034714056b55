/*
 * Lists setting items on a page bound to itself, scrolls the selected item into view when shown,
 * and passes taps to OnTapCommand, which the caller sets along with ItemsSource and CurrentTitle.
 */
using CommunityToolkit.Maui.Views;
using BelneNor.BaseClasses;
using BelneNor.Models;
using BelneNor.Templates;
using BelneNor.ViewModels;
using CymeNia.Common;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.Pages.Settings;

public partial class SettingsDetailPage : BaseContentPage
{
    private ObservableCollectionEx<BaseSettingItemModel> _itemSource;
    private string _currentTitle;
    
    public Command<BaseSettingItemModel> OnTapCommand { get; set; }
    
    public ObservableCollectionEx<BaseSettingItemModel> ItemsSource
    {
        get => _itemSource; 
        set
        {
            _itemSource = value;
            OnPropertyChanged();
        } 
    }

    public string CurrentTitle
    {
        get => _currentTitle;
        set
        {
            _currentTitle = value;
            OnPropertyChanged();
        }
    }
    
    public SettingsDetailPage(ViewModel viewModel) : base(viewModel)
    {
        InitializeComponent();
        // The XAML binds to this page's properties, not to the view model given to the base.
        BindingContext = this;
    }
    
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // With no items set or none marked IsSelected, no scroll happens.
        var selectedItem = ItemsSource?.FirstOrDefault(t => t.IsSelected);
        if (selectedItem != null)
        {
            // Use a slight delay to ensure layout is complete
            Task.Delay(100).ContinueWith(_ =>
            {
                // The delay's continuation runs off the UI thread, so the scroll is sent back to
                // it.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DetailList.ScrollTo(selectedItem, null, ScrollToPosition.Center, animate: false);
                });
            });
        }
    }

    private void Handle_ItemTapped(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection lets the same item be tapped again; the handler then re-enters
        // with an empty selection, which this check skips.
        if (e.CurrentSelection.FirstOrDefault() is BaseSettingItemModel model)
        {
            ((CollectionView)sender).SelectedItem = null;
            OnTapCommand?.Execute(model);
        }
    }
}
