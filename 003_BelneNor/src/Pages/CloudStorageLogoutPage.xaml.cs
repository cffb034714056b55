/*
 * Builds one logout row for each stored cloud provider token whose provider type has a matching
 * entry in CloudAppConstants.StorageProviders. The rows are added to CloudStorageLogoutButtons. A
 * tap starts the logout without awaiting it, and any exception goes to the error log. The logout
 * shows a spinner, clears the provider's token and hides the spinner. It then removes the matching
 * row by its ClassId, pops the page once no rows remain, and records an analytics event.
 */
using AsyncAwaitBestPractices;
using SyranexWebAPI.Models;
using CloudFileProvider.UI;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using CymeNia.Logging;

namespace BelneNor.Pages;

public partial class CloudStorageLogoutPage : BaseContentPage
{
	public CloudStorageLogoutPage()
	{
		InitializeComponent();
		BindingContext = this;

		SetUpCloudProviders();
    }

    private void SetUpCloudProviders()
    {
        foreach (var provider in CloudProviderTokenManager.CloudProviderTokens)
        {
            //-- Get icon for provider
            var storageProviderModel = CloudAppConstants.StorageProviders.FirstOrDefault(s => s.StorageProviderType == provider.StorageProvider);
            // A token whose provider type has no matching model gets no row, so it cannot be
            // logged out from this page.
            if (storageProviderModel is not null)
            {
                // ClassId holds the provider enum's ToString text, and OnLogoutFromCloud finds the
                // row to remove by that same text, so both sides must keep using ToString. The
                // columns hold a fixed 48-unit icon, a star-sized name that takes the remaining
                // width, and an auto-sized sign-out label.
                Grid gridStorageItem = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(new GridLength(48)),
                        new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(1, GridUnitType.Auto))
                    },
                    ClassId = provider.StorageProvider.ToString(),
                    Margin = new Thickness(12,0,40,0),
                    MinimumHeightRequest = 48
                };

                // The logo and both labels are InputTransparent, so a tap anywhere on the row
                // reaches the grid's TapGestureRecognizer instead of being taken by a child view.
                Image logo = new()
                {
                    Source = storageProviderModel.Icon,
                    HeightRequest = 48,
                    WidthRequest = 48,
                    VerticalOptions = LayoutOptions.Center,
                    InputTransparent = true
                };
                gridStorageItem.Children.Add(logo);
                gridStorageItem.SetColumn(logo, 0);


                Label labelProvider = new()
                {
                    Text = storageProviderModel.StorageProviderName,
                    VerticalOptions = LayoutOptions.Center,
                    Style = Application.Current.Resources["BlackTextLabelFontSizeStyle"] as Style,
                    Margin = new Thickness(12,0,0,0),
                    InputTransparent = true,
                    AutomationId = storageProviderModel.StorageProviderName
                };
                gridStorageItem.Children.Add(labelProvider);
                gridStorageItem.SetColumn(labelProvider, 1);


                Label labelSignOut = new()
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new(5, 0, 5, 0),
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = "CloudStorage_logout".Localize(),
                    Style = Application.Current.Resources["BlackTextLabelFontSizeStyle"] as Style,
                    InputTransparent = true,
                    AutomationId = "LogoutButton"
                };
                gridStorageItem.Children.Add(labelSignOut);
                gridStorageItem.SetColumn(labelSignOut, 2);


                //-- Adding a tap command
                TapGestureRecognizer tapGR = new();
                tapGR.Tapped += (sender, e) =>
                {
                    // The handler does not await the logout. SafeFireAndForget passes any
                    // exception to this callback, which logs it.
                    OnLogoutFromCloud(provider.StorageProvider).SafeFireAndForget(ex =>
                    {
                        ProxyLogger.Instance.Error(ex);
                    });
                };
                gridStorageItem.GestureRecognizers.Add(tapGR);


                CloudStorageLogoutButtons.Children.Add(gridStorageItem);
            }
        }
    }

    async Task OnLogoutFromCloud(StorageProviderType storageProviderType)
    {
        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_LoggingOut");
        CloudProviderTokenManager.LogoutFromCloudProvider(storageProviderType);
        await Common.CustomNavigation.HideLoadingSpinner();

        // For example, logging out of a provider whose enum name is X looks for the child whose
        // ClassId is "X". If no child matches, nothing is removed.
        View layoutToDelete = CloudStorageLogoutButtons.Children.OfType<View>().FirstOrDefault(c => c.ClassId == storageProviderType.ToString());

        if (layoutToDelete is not null)
            CloudStorageLogoutButtons.Children.Remove(layoutToDelete);

        // The count is checked only after the removal, so the page pops itself only when the last
        // remaining provider has been logged out.
        if (CloudStorageLogoutButtons.Children.Count == 0)
        {
            await Common.CustomNavigation.PopAsync();
        }

        // The event name is "Logout_" followed by the enum name. If Common.Analytics is null, no
        // event is logged.
        AnalyticsHelper.TryLogAnalytics(() =>
        {
            string eventName = $"Logout_{storageProviderType.ToString()}";
            Common.Analytics?.LogEvent("Environment", "Logout of Cloud Provider", eventName);
        });
    }
}
