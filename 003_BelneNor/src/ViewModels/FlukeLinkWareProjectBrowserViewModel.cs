/*
 * Walks a remote web API in four levels: the user's organizations (taken from their personas),
 * then active projects, then a project's test setups, then a test setup's label sets, and finally
 * downloads one label set's labels and hands them to a callback. Each of the four list-loading
 * methods shows a spinner, hides every list but its own, clears the selections at and below its
 * level, and refills its collection from the response's "items" array. Each later call reads the
 * selections made before it, so the calls must run in that order. After the first call,
 * SelectedOrganization supplies the credentials. Failures inside a request are reported through
 * the error event rather than thrown, and the small classes at the end carry the parsed values.
 */
using System.Collections.ObjectModel;
using System.Net.Http.Headers;
using System.Text;
using BelneNor.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelneNor.ViewModels;

public class FlukeLinkWareProjectBrowserViewModel : ViewModel
{
  /// <summary>
  /// Raised with the HTTP reason phrase when a response is not successful, or with the exception
  /// message when anything inside a request's try block throws, such as a null selection or a
  /// missing JSON key.
  /// </summary>
  public event EventHandler<FlukeLinkWareLiveErrorEventArgs> FlukeLinkWareLiveErrorEncountered;

  /// <summary>
  /// Every method writes the Accept and Authorization headers into this client's defaults, so the
  /// values set by one call stay on the client and apply to any other request it sends.
  /// </summary>
  private readonly HttpClient _httpClient;
  private const string _personasEndPoint = "https://cabletest-api.example/v1/users";
  private const string _projectsEndPoint = "https://cabletest-api.example/v1/projects";
  private const string _testSetupsEndPoint = "https://cabletest-api.example/v1/testsetups";
  private const string _labelSetsEndPoint = "https://cabletest-api.example/v1/labelsets";
  /// <summary>
  /// Used twice by AttemptToGetPersonas: as the path segment of the personas URL, and behind the
  /// fixed prefix as the Basic user name.
  /// </summary>
  private readonly string _id;
  /// <summary>
  /// The password for the first call only; later calls switch to the token returned with the chosen
  /// organization's persona.
  /// </summary>
  private readonly string _rememberToken;

  public string Title => Translator.Localize("FileBrowserPage_Title_SelectCsv");
  /// <summary>
  /// Receives the downloaded labels, and only when the download response contains a "labels" array.
  /// </summary>
  public System.Action<LinkWareLabels> FileSelectedAction { get; }

  /// <summary>
  /// The collections are cleared and refilled in place, never replaced, so anything bound to them
  /// sees each reload.
  /// </summary>
  public ObservableCollection<LinkWareOrganization> Organizations { get; } = new ObservableCollection<LinkWareOrganization>();
  public ObservableCollection<LinkWareProject> Projects { get; } = new ObservableCollection<LinkWareProject>();
  public ObservableCollection<LinkWareTestSetup> TestSetups { get; } = new ObservableCollection<LinkWareTestSetup>();
  public ObservableCollection<LinkWareLabelSet> LabelSets { get; } = new ObservableCollection<LinkWareLabelSet>();

  #region Selected Properties
  /// <summary>
  /// The selection setters only store the value and notify; clearing of lower levels happens in the
  /// load methods.
  /// </summary>
  private LinkWareOrganization _selectedOrganization;
  public LinkWareOrganization SelectedOrganization
  {
    get => _selectedOrganization;
    set
    {
      _selectedOrganization = value;
      OnPropertyChanged(nameof(SelectedOrganization));
    }
  }

  private LinkWareProject _selectedProject;
  public LinkWareProject SelectedProject
  {
    get => _selectedProject;
    set
    {
      _selectedProject = value;
      OnPropertyChanged(nameof(SelectedProject));
    }
  }

  private LinkWareTestSetup _selectedTestSetup;
  public LinkWareTestSetup SelectedTestSetup
  {
    get => _selectedTestSetup;
    set
    {
      _selectedTestSetup = value;
      OnPropertyChanged(nameof(SelectedTestSetup));
    }
  }

  private LinkWareLabelSet _selectedLabelSet;
  public LinkWareLabelSet SelectedLabelSet
  {
    get => _selectedLabelSet;
    set
    {
      _selectedLabelSet = value;
      OnPropertyChanged(nameof(SelectedLabelSet));
    }
  }

  /// <summary>
  /// HideAllListViews runs before each list load, which then sets its own flag, so exactly one list
  /// is visible after any load.
  /// </summary>
  private bool _organizationsVisible;
  public bool OrganizationsVisible
  {
    get => _organizationsVisible;
    set
    {
      _organizationsVisible = value;
      OnPropertyChanged(nameof(OrganizationsVisible));
    }
  }

  private bool _projectsVisible;
  public bool ProjectsVisible
  {
    get => _projectsVisible;
    set
    {
      _projectsVisible = value;
      OnPropertyChanged(nameof(ProjectsVisible));
    }
  }

  private bool _testSetupsVisible;
  public bool TestSetupsVisible
  {
    get => _testSetupsVisible;
    set
    {
      _testSetupsVisible = value;
      OnPropertyChanged(nameof(TestSetupsVisible));
    }
  }

  private bool _labelSetsVisible;
  public bool LabelSetsVisible
  {
    get => _labelSetsVisible;
    set
    {
      _labelSetsVisible = value;
      OnPropertyChanged(nameof(LabelSetsVisible));
    }
  }
  #endregion


  #region Constructors
  /// <summary>
  /// Stores the values and loads nothing; AttemptToGetPersonas has to run first to fill
  /// Organizations.
  /// </summary>
  public FlukeLinkWareProjectBrowserViewModel(HttpClient client,
    System.Action<LinkWareLabels> onLabelSelected,
    string cDataId,
    string rememberToken)
  {
    _httpClient = client;
    FileSelectedAction = onLabelSelected;
    _id = cDataId;
    _rememberToken = rememberToken;
  }
  #endregion


  #region Public
  /// <summary>
  /// this method gets the user/org
  /// </summary>
  public async Task AttemptToGetPersonas()
  {
    // The spinner is shown outside the try and hidden in finally, so it is dismissed after
    // success, after the early return on a bad status, and after a caught exception.
    await Common.CustomNavigation.ShowLoadingSpinner("Spinner_ContactingFlukeLinkWareLive");
    HideAllListViews();
    OrganizationsVisible = true;

    // Clear any lower selections
    SelectedOrganization = null;
    SelectedProject = null;
    SelectedTestSetup = null;
    SelectedLabelSet = null;

    try
    {
      Organizations.Clear();

      // Builds Basic credentials as prefix plus id, a colon, and the token, then Base64-encodes
      // them; for example id "42" and token "t" produce the text "syranex-42:t" before encoding.
      var myObject = "syranex-" + _id;
      // Adds an entry to the default Accept list on every call instead of replacing the list.
      _httpClient.DefaultRequestHeaders.Accept.Add(
          new MediaTypeWithQualityHeaderValue("application/json"));
      _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
        "Basic", Base64Encode($"{myObject}:{_rememberToken}"));

      var url = $"{_personasEndPoint}/{_id}/personas";

      JsonSerializer serializer = JsonSerializer.Create();

      var response = await _httpClient.GetAsync(url);

      // On a failed status the method returns after raising the event, leaving the collection
      // empty because it was cleared above.
      if (!response.IsSuccessStatusCode)
      {
        var ex = new FlukeLinkWareLiveErrorEventArgs(response.ReasonPhrase);
        FlukeLinkWareLiveErrorEncountered?.Invoke(this, ex);
        return;
      }
      using(var streamReader = new StreamReader(await response.Content.ReadAsStreamAsync()))
      {
        using JsonTextReader jsonTextReader = new(streamReader);
        JObject page = serializer.Deserialize<JObject>(jsonTextReader);
        // A body with no "items" key leaves the list empty and raises no error.
        if (page.TryGetValue("items", out var items))
        {
          foreach (JToken item in items)
          {
            JObject personasJsonItem = item.Value<JObject>();
            // The organization's name and id come from the nested "organization" object, while the
            // persona's own id and remember token are kept for authenticating every later call.
            JObject organizationJson = personasJsonItem["organization"].Value<JObject>();
            Organizations.Add(new LinkWareOrganization
            {
              Name = organizationJson["name"].Value<string>(),
              Id = organizationJson["id"].Value<string>(),
              RememberToken = personasJsonItem["remember_token"].Value<string>(),
              PersonaId = personasJsonItem["id"].Value<string>()
            });
          }
        }
      }
    }
    catch (Exception ex)
    {
      var args = new FlukeLinkWareLiveErrorEventArgs(ex.Message);
      FlukeLinkWareLiveErrorEncountered?.Invoke(this, args);
    }
    finally
    {
      await Common.CustomNavigation.HideLoadingSpinner();
    }
  }

  /// <summary>
  /// Needs SelectedOrganization; if it is null, the dereference below throws inside the try and is
  /// reported through the event.
  /// </summary>
  public async Task AttemptToPopulateProjects()
  {
    await Common.CustomNavigation.ShowLoadingSpinner("Spinner_ContactingFlukeLinkWareLive");
    HideAllListViews();
    ProjectsVisible = true;

    // Clear selections
    SelectedProject = null;
    SelectedTestSetup = null;
    SelectedLabelSet = null;

    try
    {
      Projects.Clear();

      // Authenticates with the chosen persona id and that persona's token, not the constructor's
      // id and token.
      var myObject = "syranex-" + SelectedOrganization.PersonaId;
      _httpClient.DefaultRequestHeaders.Accept.Add(
          new MediaTypeWithQualityHeaderValue("application/json"));
      _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
        "Basic", Base64Encode($"{myObject}:{SelectedOrganization.RememberToken}"));

      // The query only filters on active status and carries no organization id, so the
      // organization is identified only through the persona credentials.
      var url = $"{_projectsEndPoint}?status=active";

      JsonSerializer serializer = JsonSerializer.Create();

      var response = await _httpClient.GetAsync(url);

      if (!response.IsSuccessStatusCode)
      {
        var ex = new FlukeLinkWareLiveErrorEventArgs(response.ReasonPhrase);
        FlukeLinkWareLiveErrorEncountered?.Invoke(this, ex);
        return;
      }

      using (var streamReader = new StreamReader(await response.Content.ReadAsStreamAsync()))
      {
        using (JsonTextReader jsonTextReader = new(streamReader))
        {
          JObject page = serializer.Deserialize<JObject>(jsonTextReader);
          if (page.TryGetValue("items", out var items))
          {
            foreach (JToken item in items)
            {
              JObject projectsItem = item.Value<JObject>();
              Projects.Add(new LinkWareProject
              {
                Name = projectsItem["name"].Value<string>(),
                Id = projectsItem["id"].Value<string>()
              });
            }
          }
        }
      }
    }
    catch (Exception ex)
    {
      var args = new FlukeLinkWareLiveErrorEventArgs(ex.Message);
      FlukeLinkWareLiveErrorEncountered?.Invoke(this, args);
    }
    finally
    {
      await Common.CustomNavigation.HideLoadingSpinner();
    }
  }

  /// <summary>
  /// Needs both SelectedOrganization and SelectedProject, and the project's id becomes the query
  /// filter.
  /// </summary>
  public async Task AttemptToPopulateTestSetups()
  {
    await Common.CustomNavigation.ShowLoadingSpinner("Spinner_ContactingFlukeLinkWareLive");
    HideAllListViews();
    TestSetupsVisible = true;

    // Clear selections
    SelectedTestSetup = null;
    SelectedLabelSet = null;

    try
    {
      TestSetups.Clear();

      var myObject = "syranex-" + SelectedOrganization.PersonaId;
      _httpClient.DefaultRequestHeaders.Accept.Add(
          new MediaTypeWithQualityHeaderValue("application/json"));
      _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
        "Basic", Base64Encode($"{myObject}:{SelectedOrganization.RememberToken}"));
      var url = $"{_testSetupsEndPoint}?project_id={SelectedProject.Id}";

      JsonSerializer serializer = JsonSerializer.Create();

      var response = await _httpClient.GetAsync(url);

      if (!response.IsSuccessStatusCode)
      {
        var ex = new FlukeLinkWareLiveErrorEventArgs(response.ReasonPhrase);
        FlukeLinkWareLiveErrorEncountered?.Invoke(this, ex);
        return;
      }

      using (var streamReader = new StreamReader(await response.Content.ReadAsStreamAsync()))
      {
        using (JsonTextReader jsonTextReader = new(streamReader))
        {
          JObject page = serializer.Deserialize<JObject>(jsonTextReader);
          if (page.TryGetValue("items", out var items))
          {
            foreach (JToken item in items)
            {
              JObject testSetupsItem = item.Value<JObject>();
              // Each test setup keeps a reference to the project it was loaded under.
              TestSetups.Add(new LinkWareTestSetup
              {
                Project = SelectedProject,
                Description = testSetupsItem["description"].Value<string>(),
                Id = testSetupsItem["id"].Value<string>()
              });
            }
          }
        }
      }
    }
    catch (Exception ex)
    {
      var args = new FlukeLinkWareLiveErrorEventArgs(ex.Message);
      FlukeLinkWareLiveErrorEncountered?.Invoke(this, args);
    }
    finally
    {
      await Common.CustomNavigation.HideLoadingSpinner();
    }
  }

  /// <summary>
  /// Needs SelectedOrganization for credentials and SelectedTestSetup for the query filter.
  /// </summary>
  public async Task AttemptToPopulateLabelSets()
  {
    await Common.CustomNavigation.ShowLoadingSpinner("Spinner_ContactingFlukeLinkWareLive");
    HideAllListViews();
    LabelSetsVisible = true;

    // Clear label set selection
    SelectedLabelSet = null;

    try
    {
      LabelSets.Clear();

      var myObject = "syranex-" + SelectedOrganization.PersonaId;
      _httpClient.DefaultRequestHeaders.Accept.Add(
          new MediaTypeWithQualityHeaderValue("application/json"));
      _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
        "Basic", Base64Encode($"{myObject}:{SelectedOrganization.RememberToken}"));
      var url = $"{_labelSetsEndPoint}?test_setup_id={SelectedTestSetup.Id}";

      JsonSerializer serializer = JsonSerializer.Create();

      var response = await _httpClient.GetAsync(url);

      if (!response.IsSuccessStatusCode)
      {
        var ex = new FlukeLinkWareLiveErrorEventArgs(response.ReasonPhrase);
        FlukeLinkWareLiveErrorEncountered?.Invoke(this, ex);
        return;
      }

      using (var streamReader = new StreamReader(await response.Content.ReadAsStreamAsync()))
      {
        using (JsonTextReader jsonTextReader = new(streamReader))
        {
          JObject page = serializer.Deserialize<JObject>(jsonTextReader);
          if (page.TryGetValue("items", out var items))
          {
            foreach (JToken item in items)
            {
              JObject labelSets = item.Value<JObject>();
              var type = labelSets["type"].Value<string>();
              // The count is read as text and is used only in the display name.
              var count = labelSets["count"].Value<string>();
              string name;
              // The match is exact and case-sensitive. For example, a "Sequential" item with start
              // "A001", stop "A010" and count "10" gives Name "A001 to A010 (10)" and FileName
              // "A001 to A010.csv". Any other type uses its "name" field instead.
              if (type == "Sequential")
              {
                var start = labelSets["start"].Value<string>();
                var stop = labelSets["stop"].Value<string>();
                name = start + " to " + stop;
              }
              else
              {
                name = labelSets["name"].Value<string>();
              }

              LabelSets.Add(new LinkWareLabelSet
              {
                TestSetup = SelectedTestSetup,
                Name = name + " (" + count + ")",
                FileName = name + ".csv",
                Id = labelSets["id"].Value<string>()
              });
            }
          }
        }
      }
    }
    catch (Exception ex)
    {
      var args = new FlukeLinkWareLiveErrorEventArgs(ex.Message);
      FlukeLinkWareLiveErrorEncountered?.Invoke(this, args);
    }
    finally
    {
      await Common.CustomNavigation.HideLoadingSpinner();
    }
  }

  /// <summary>
  /// Unlike the list loads, this method neither hides lists nor clears selections; it needs
  /// SelectedOrganization and SelectedLabelSet.
  /// </summary>
  public async Task AttemptToDownloadLabelSet()
  {
    await Common.CustomNavigation.ShowLoadingSpinner("Spinner_ContactingFlukeLinkWareLive");
    try
    {
      var myObject = "syranex-" + SelectedOrganization.PersonaId;
      _httpClient.DefaultRequestHeaders.Accept.Add(
          new MediaTypeWithQualityHeaderValue("application/json"));
      _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
        "Basic", Base64Encode($"{myObject}:{SelectedOrganization.RememberToken}"));

      // Requests the label list for the chosen label set by its id in the path.
      var url = $"{_labelSetsEndPoint}/{SelectedLabelSet.Id}/labels";

      JsonSerializer serializer = JsonSerializer.Create();

      var response = await _httpClient.GetAsync(url);

      if (!response.IsSuccessStatusCode)
      {
        var ex = new FlukeLinkWareLiveErrorEventArgs(response.ReasonPhrase);
        FlukeLinkWareLiveErrorEncountered?.Invoke(this, ex);
        return;
      }
      using (var streamReader = new StreamReader(await response.Content.ReadAsStreamAsync()))
      {
        using (JsonTextReader jsonTextReader = new(streamReader))
        {
          JObject page = serializer.Deserialize<JObject>(jsonTextReader);
          // The labels sit under "labels", not "items"; if that key is absent, the callback is not
          // invoked and no error is raised.
          if (page.TryGetValue("labels", out var items))
          {
            LinkWareLabels labelSet = new LinkWareLabels
            {
              LabelSet = SelectedLabelSet,
              Labels = new List<string>()
            };
            foreach (JToken item in items)
            {
              // Each array element is converted to a string, and the order of the response is
              // kept.
              labelSet.Labels.Add(item.Value<string>());
            }
            // If no callback was supplied, this call throws, and the catch reports it through the
            // error event.
            FileSelectedAction.Invoke(labelSet);
          }
        }
      }
    }
    catch (Exception ex)
    {
      var args = new FlukeLinkWareLiveErrorEventArgs(ex.Message);
      FlukeLinkWareLiveErrorEncountered?.Invoke(this, args);
    }
    finally
    {
      await Common.CustomNavigation.HideLoadingSpinner();
    }
  }

  /// <summary>
  /// Builds the path top-down and skips any level that is null. Because each load clears the levels
  /// below it, the nulls are normally at the end; for example, with an organization and a project
  /// chosen, the list has those two names. Test setups show their Description, and label sets show
  /// their Name including the count.
  /// </summary>
  public List<string> GetBreadcrumbList()
  {
    var breadcrumbList = new List<string>();
    if (SelectedOrganization is not null)
    {
      breadcrumbList.Add(SelectedOrganization.Name);
    }
    if (SelectedProject is not null)
    {
      breadcrumbList.Add(SelectedProject.Name);
    }
    if (SelectedTestSetup is not null)
    {
      breadcrumbList.Add(SelectedTestSetup.Description);
    }
    if (SelectedLabelSet is not null)
    {
      breadcrumbList.Add(SelectedLabelSet.Name);
    }

    return breadcrumbList;
  }
  #endregion

  #region Private

  /// <summary>
  /// Called at the start of every list load so the flag set right afterwards is the only one that
  /// is true.
  /// </summary>
  private void HideAllListViews()
  {
    OrganizationsVisible = false;
    ProjectsVisible = false;
    TestSetupsVisible = false;
    LabelSetsVisible = false;
  }

  /// <summary>
  /// Encodes the text as UTF-8 and then as Base64, the form the Basic authorization header expects.
  /// </summary>
  private static string Base64Encode(string plainText)
  {
    var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
    return System.Convert.ToBase64String(plainTextBytes);
  }
  #endregion
}

/// <summary>
/// Holds the organization's identity plus the persona id and token that authenticate every request
/// after the persona lookup.
/// </summary>
public class LinkWareOrganization
{
  public string Id { get; set; }
  public string Name { get; set; }
  public string RememberToken { get; set; }
  public string PersonaId { get; set; }
}

public class LinkWareProject
{
  public string Id { get; set; }
  public string Name { get; set; }
}

/// <summary>
/// Project points back to the parent it was loaded under.
/// </summary>
public class LinkWareTestSetup
{
  public LinkWareProject Project { get; set; }
  public string Id { get; set; }
  public string Description { get; set; }
  public List<string> LabelSetIds { get; set; }
}

/// <summary>
/// Name includes the item count for display, while FileName is the bare name with ".csv" appended.
/// </summary>
public class LinkWareLabelSet
{
  public LinkWareTestSetup TestSetup { get; set; }
  public string Id { get; set; }
  public string Name { get; set; }
  public string FileName { get; set; }
}

/// <summary>
/// The payload passed to the callback: the chosen label set together with its labels in response
/// order.
/// </summary>
public class LinkWareLabels
{
  public LinkWareLabelSet LabelSet { get; set; }
  public List<string> Labels { get; set; }
}

/// <summary>
/// Carries only the text of the failure: a reason phrase or an exception message.
/// </summary>
public class FlukeLinkWareLiveErrorEventArgs : EventArgs
{
  public string Message { get; set; }

  public FlukeLinkWareLiveErrorEventArgs(string message)
  {
    Message = message;
  }
}
