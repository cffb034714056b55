/*
 * Signs a user in to the cable-test service for one storage provider and passes the user id and
 * remember token to UserAuthenticatedAction. ValidateToken runs first: it takes the provider's
 * stored token, sets Basic authorization from it and probes the personas endpoint. Success signs
 * the user in silently, a rejected token is removed, and in every other case the email and
 * password form is shown. Login posts the credentials with the Authorization header cleared,
 * replaces the provider's stored token and reports failures in a popup. Both share one HttpClient,
 * whose default headers carry over between calls.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Windows.Input;
using BelneNor.ExtensionMethods;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Data;
using CymeNia.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyranexWebAPI.Models;

namespace BelneNor.ViewModels;

/// <summary>
/// Signs in to LinkWare Live: a remembered token of the provider is tried first, otherwise the user's email
/// and password are sent; the user id and remember token the service answers go to UserAuthenticatedAction.
/// </summary>
public class FlukeLinkWareAuthViewModel : ViewModel
{
    private const string _loginEndPoint = "https://cabletest-api.example/v1/users/login";
    private const string _personasEndPoint = "https://cabletest-api.example/v1/users";

    /// <summary>
    /// Supplied by the caller. SetAuthorization and Login both change its DefaultRequestHeaders,
    /// which then apply to every later request made with it.
    /// </summary>
    private readonly HttpClient _httpClient;
    private string _username;
    private string _password;
    private bool _persistAcrossSessions;
    private bool _showUsernameAndPassword;
    private ICommand _loginButtonTapped;

    public FlukeLinkWareAuthViewModel(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Used only to name the provider in the warning logged by ValidateToken.
    /// </summary>
    public string StorageProviderName { get; set; }

    /// <summary>
    /// Chooses which stored token ValidateToken reads or removes and which one Login replaces.
    /// </summary>
    public StorageProviderType StorageProviderType { get; set; }

    /// <summary>
    /// Called with the user id and the remember token once the user is signed in.
    /// </summary>
    public Action<string, string> UserAuthenticatedAction { get; set; }

    public string Username
    {
        get => _username;
        set => SetProperty(ref _username, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    /// <summary>
    /// Keeps the sign-in across app restarts.
    /// </summary>
    public bool PersistAcrossSessions
    {
        get => _persistAcrossSessions;
        set => SetProperty(ref _persistAcrossSessions, value);
    }

    public bool ShowUsernameAndPassword
    {
        get => _showUsernameAndPassword;
        set => SetProperty(ref _showUsernameAndPassword, value);
    }

    public string RememberMeText => Translator.Localize("FlukeLinkWareAuthPage_RememberMe");

    public ICommand LoginButtonTapped => _loginButtonTapped ??= new AsyncCommand(Login, null,
        ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to sign in.", nameof(LoginButtonTapped)));

    /// <summary>
    /// Signs in with the stored token of the provider if the service still takes it; otherwise shows the
    /// email and password form.
    /// </summary>
    public async Task ValidateToken()
    {
        // Only the first stored token of this provider type is tried.
        var token = CloudProviderTokenManager.CloudProviderTokens.FirstOrDefault(t => t.StorageProvider == StorageProviderType);
        if (token != null)
        {
            try
            {
                // The header must be in place before the probe, since the personas request is
                // authorized by it alone.
                SetAuthorization(token.AccessToken, token.RefreshToken);
                // Only the status code of this request matters; its body is not read.
                var response = await _httpClient.GetAsync($"{_personasEndPoint}/{token.AccessToken}/personas");
                if (response.IsSuccessStatusCode)
                {
                    // The callback is moved to the main thread here, whereas Login calls it
                    // directly after its awaits.
                    await MainThread.InvokeOnMainThreadAsync(() => UserAuthenticatedAction?.Invoke(token.AccessToken, token.RefreshToken));
                    return;
                }

                // A non-success answer removes the stored token, so the next check goes straight
                // to the form. An exception only logs a warning and leaves the token stored.
                CloudProviderTokenManager.RemoveStoredProviderToken(StorageProviderType);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Warn($"The stored {StorageProviderName} sign-in could not be checked.", ex);
            }
        }

        ShowUsernameAndPassword = true;
    }

    private async Task Login()
    {
        // A username of only whitespace is rejected, but any non-empty password is accepted, even
        // one of spaces.
        if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrEmpty(Password))
        {
            await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "FlukeLinkWareAuthPage_Required".Localize());
            return;
        }

        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_ContactingFlukeLinkWareLive");
        try
        {
            // remember_me is sent as true whatever PersistAcrossSessions says; that flag is only
            // stored with the token.
            var body = JsonConvert.SerializeObject(new { email = Username, password = Password, remember_me = true });
            // Clears any header left by ValidateToken, so it is not sent along with the
            // credentials.
            _httpClient.DefaultRequestHeaders.Authorization = null;
            var response = await _httpClient.PostAsync(_loginEndPoint, new StringContent(body, Encoding.UTF8, "application/json"));
            if (!response.IsSuccessStatusCode)
            {
                await Common.CustomNavigation.HideLoadingSpinner();
                // The HTTP reason phrase becomes the error text, for example "Unauthorized".
                await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), response.ReasonPhrase);
                return;
            }

            var user = JObject.Parse(await response.Content.ReadAsStringAsync());
            var id = user["id"].Value<string>();
            var rememberToken = user["remember_token"].Value<string>();

            // Replaces the provider's stored token. PersistAcrossSessions is kept with the new
            // token.
            CloudProviderTokenManager.RemoveStoredProviderToken(StorageProviderType);
            CloudProviderTokenManager.CloudProviderTokens.Add(new CloudProviderTokenData(StorageProviderType, id, rememberToken, PersistAcrossSessions));
            // Once the answer is stored, the password is cleared from the bound field.
            Password = string.Empty;

            await Common.CustomNavigation.HideLoadingSpinner();
            UserAuthenticatedAction?.Invoke(id, rememberToken);
        }
        catch (Exception ex)
        {
            await Common.CustomNavigation.HideLoadingSpinner();
            // Any failure in parsing or storing is reported with the exception's own message,
            // after the spinner is hidden.
            await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), ex.Message);
        }
    }

    /// <summary>
    /// The service's basic authorization, as the project browser signs its requests: "syranex-{id}:{token}".
    /// </summary>
    private void SetAuthorization(string id, string rememberToken)
    {
        // For example, id "42" and token "abc" give "syranex-42:abc", which is sent as "Basic
        // c3lyYW5leC00MjphYmM=".
        var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"syranex-{id}:{rememberToken}"));
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
    }
}
