/*
 * Menu page that rebuilds its view model's item list whenever the translator reports a language
 * change or a cloud provider token collection change message arrives.
 */
using BelneNor.BaseClasses;
using BelneNor.Messages;
using BelneNor.ViewModels;
using CommunityToolkit.Mvvm.Messaging;

namespace BelneNor.Pages;

public partial class HamburgerMenuPage : BaseContentPage
{
    internal HamburgerViewModel HamburgerViewModel { get; set; }
    public HamburgerMenuPage(ViewModel viewModel) : base(viewModel)
    {
        InitializeComponent();

        Microsoft.Maui.Controls.NavigationPage.SetBackButtonTitle(this, String.Empty);
        Translator.LanguageChangedEvent += SettingsPage_CultureChangedEvent;

        // The constructor requires a HamburgerViewModel; any other ViewModel makes this cast
        // throw.
        HamburgerViewModel = (HamburgerViewModel)viewModel;
        ViewModel = HamburgerViewModel;
        BindingContext = HamburgerViewModel;

        // The weak messenger does not keep this page alive.
        WeakReferenceMessenger.Default.Register<CloudProviderTokenCollectionChangedMessage>(this, async (recipient, message) =>
        {
            HamburgerViewModel.RefreshItemsSource();
        });
    }

    private void SettingsPage_CultureChangedEvent(object sender, EventArgs e)
    {
        HamburgerViewModel.RefreshItemsSource();
    }
}
