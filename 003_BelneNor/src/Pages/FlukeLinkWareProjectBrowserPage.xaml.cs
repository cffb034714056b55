using BelneNor.ExtensionMethods;
using BelneNor.ViewModels;
using CymeNia.Logging;

namespace BelneNor.Pages;

/// <summary>
/// Browses LinkWare Live from the signed-in user's organizations down to a label set: picking an
/// entry in one list loads the next level, and picking a label set downloads its labels, which the
/// view model hands to its file-selected action.
/// </summary>
public partial class FlukeLinkWareProjectBrowserPage : global::BelneNor.BaseClasses.BaseContentPage
{
    private bool _organizationsRequested;

    public FlukeLinkWareProjectBrowserViewModel ViewModel { get; }

    public FlukeLinkWareProjectBrowserPage(FlukeLinkWareProjectBrowserViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        BindingContext = ViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        ViewModel.FlukeLinkWareLiveErrorEncountered += OnFlukeLinkWareLiveErrorEncountered;

        // The organizations are asked for once; coming back to the page keeps the level it showed.
        if (!_organizationsRequested)
        {
            _organizationsRequested = true;
            await Run(ViewModel.AttemptToGetPersonas);
        }
    }

    protected override void OnDisappearing()
    {
        ViewModel.FlukeLinkWareLiveErrorEncountered -= OnFlukeLinkWareLiveErrorEncountered;
        base.OnDisappearing();
    }

    private async void OnOrganizationSelected(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is LinkWareOrganization organization)
        {
            ViewModel.SelectedOrganization = organization;
            await Run(ViewModel.AttemptToPopulateProjects);
        }
    }

    private async void OnProjectSelected(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is LinkWareProject project)
        {
            ViewModel.SelectedProject = project;
            await Run(ViewModel.AttemptToPopulateTestSetups);
        }
    }

    private async void OnTestSetupSelected(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is LinkWareTestSetup testSetup)
        {
            ViewModel.SelectedTestSetup = testSetup;
            await Run(ViewModel.AttemptToPopulateLabelSets);
        }
    }

    private async void OnLabelSetSelected(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is LinkWareLabelSet labelSet)
        {
            ViewModel.SelectedLabelSet = labelSet;
            await Run(ViewModel.AttemptToDownloadLabelSet);
        }
    }

    private async Task Run(Func<Task> step)
    {
        try
        {
            await step();
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when browsing LinkWare Live.");
        }
    }

    private async void OnFlukeLinkWareLiveErrorEncountered(object sender, FlukeLinkWareLiveErrorEventArgs e)
    {
        await Common.CustomNavigation.HideLoadingSpinner();
        await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), e.Message);
    }
}
