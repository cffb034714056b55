/*
 * Shows the user's custom label parts and handles their row actions. The page is its own binding
 * context, so the XAML binds to these commands and reaches the data through ViewModel. Tapping a
 * row's three dots opens a bottom sheet built for that part. DeleteCustomPart and RenameCustomPart
 * are public: each lets the view model act, then hides the sheet. Help opens a popup, and Back
 * pops the navigation stack.
 */
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using static BelneNor.Common;

namespace BelneNor.Pages.Settings;

public partial class CustomPartSettingsPage : BaseContentPage
{
    public CustomPartSettingsPage(CustomPartViewModel model)
    {
        InitializeComponent();
        this.ViewModel = model;
        // Bindings resolve against the page, not the view model, which is why UpdateViewModel
        // raises a change for ViewModel.
        BindingContext = this;
        NavigationPage.SetHasNavigationBar(this, false);
    }

    public CustomPartViewModel ViewModel { get; private set; }

    #region Commands

    ICommand _threeDotsTappedCommand;

    /// <summary>
    /// Each command is created on first read and cached. A parameter that is not a LabelPartInfo
    /// becomes null and is ignored.
    /// </summary>
    public ICommand ThreeDotsTappedCommand =>
        _threeDotsTappedCommand ?? (_threeDotsTappedCommand = new Command<object>((o) =>
        {
            OnThreeDotsTapped(o as LabelPartInfo);
        }));

    ICommand _bottomViewBackgroundTappedCommand;

    public ICommand BottomViewBackgroundTappedCommand =>
        _bottomViewBackgroundTappedCommand ?? (_bottomViewBackgroundTappedCommand = new Command(BottomViewBackgroundTapped));

    ICommand _deleteCustomPartCommand;

    public ICommand DeleteCustomPartCommand =>
        _deleteCustomPartCommand ?? (_deleteCustomPartCommand = new Command<object>((o) =>
        {
            DeleteCustomPart(o as LabelPartInfo);
        }));

    ICommand _helpTappedCommand;

    public ICommand HelpTappedCommand =>
        _helpTappedCommand ?? (_helpTappedCommand = new AsyncCommand(OnHelpTapped, onException: (ex) =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping help.");
        }));

    ICommand _backCommand;

    public ICommand BackCommand =>
        _backCommand ?? (_backCommand = new AsyncCommand(OnBack, onException: (ex) =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping back.");
        }));

    #endregion

    #region Methods

    public void UpdateViewModel(ViewModel model)
    {
        // The as cast sets ViewModel to null if the model is of another type.
        ViewModel = model as CustomPartViewModel;
        OnPropertyChanged(nameof(ViewModel));
    }

    public void DeleteCustomPart(LabelPartInfo labelPartInfo)
    {
        ViewModel.DeleteCustomPart(labelPartInfo);

        BottomView.IsVisible = false;
        BottomViewBackground.IsVisible = false;
        // Clearing ItemsSource before reassigning Parts makes the list rebind, even when Parts is
        // the same collection instance.
        LstTextItems.ItemsSource = null;
        LstTextItems.ItemsSource = ViewModel.Parts;
    }

    public async Task RenameCustomPart(LabelPartInfo labelPartInfo)
    {
        // The sheet is hidden only after the rename completes. If it throws, the sheet stays open.
        await ViewModel.RenameCustomPart(labelPartInfo);

        BottomView.IsVisible = false;
        BottomViewBackground.IsVisible = false;
    }

    void OnThreeDotsTapped(LabelPartInfo labelPartInfo)
    {
        if (labelPartInfo is null)
            return;

        this.BottomView.IsVisible = true;
        this.BottomViewBackground.IsVisible = true;
        // A new sheet view, holding this page and the tapped part, replaces the slider's content
        // on every tap.
        var bottomView = new PartialViews.CustomPartsBottomView(this, labelPartInfo);
        BottomSlider.Content = bottomView;
    }

    void BottomViewBackgroundTapped(object obj)
    {
        this.BottomView.IsVisible = false;
        this.BottomViewBackground.IsVisible = false;
    }

    async Task OnHelpTapped()
    {
        var popup = new UsingCustomSuppliesPopup(new UsingCustomSuppliesViewModel());
        await CustomNavigation.OpenPopup(popup);
    }

    Task OnBack()
    {
        // Returning the pop task lets BackCommand's onException handler log any failure.
        return CustomNavigation.PopAsync();
    }

    const int _addLabelImageHeight = 93;
    const int _addLabelImageWidth = 80;
    const int _addLabelImageVerticalPadding = 30;
    const int _addLabelImageHorizontalPadding = 16;
    const int _addLabelImagePaddingToButton = 12;
    const int _addLabelButtonSideLength = 56;

    #endregion
}
