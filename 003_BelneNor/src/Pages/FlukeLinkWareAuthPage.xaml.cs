/*
 * Shows a loading spinner while the token is validated in the background each time the page
 * appears online, with the view model as binding context.
 */
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using BelneNor.ViewModels;
using CymeNia.Logging;

namespace BelneNor.Pages;

public partial class FlukeLinkWareAuthPage : global::BelneNor.BaseClasses.BaseContentPage
{
	public FlukeLinkWareAuthViewModel ViewModel { get; }

	public FlukeLinkWareAuthPage(FlukeLinkWareAuthViewModel viewModel)
	{
		InitializeComponent();
		ViewModel = viewModel;
		BindingContext = ViewModel;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		ViewModel.ShowUsernameAndPassword = false;
		if (await Common.ConnectedToInternet())
		{
			await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
			// The continuation hides the spinner whether validation succeeds or fails, then awaits
			// t so any exception reaches SafeFireAndForget and is logged.
			Task.Run(async () => await ViewModel.ValidateToken())
				.ContinueWith(async t => { await Common.CustomNavigation.HideLoadingSpinner(); await t; }).Unwrap()
				.SafeFireAndForget(ex => ProxyLogger.Instance.Error(ex), false);
		}
	}
}
