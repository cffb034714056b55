/*
 * Posts app feedback as JSON to an HTTP function endpoint through a single shared HttpClient,
 * which the static constructor configures once with the base address, a JSON Accept header and a
 * function key header. PostFeedback serializes the DTO and hands it to SendRequest, and it turns
 * any exception into a logged false result. SendRequest passes the call to SendRawRequest. A 3xx
 * response is sent again to its Location URI, and any other non-success status is logged and
 * thrown. SendRawRequest builds the message and adds a bearer Authorization header only when it is
 * given a non-blank token.
 */
using Newtonsoft.Json;
using CymeNia.Logging;
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace BelneNor.Helpers
{
    public static class AzureFunctionsApiClient
    {
        /// <summary>
        /// Shared by every request, so the default headers set in the static constructor go out
        /// with each call.
        /// </summary>
        static readonly HttpClient _httpClient;
        static AzureFunctionsApiClient()
        {
            // The trailing slash matters for relative URIs. With a base of ".../api/",
            // "PostFeedback" resolves to ".../api/PostFeedback". Without the slash it would
            // replace "api" and resolve to ".../PostFeedback".
            _httpClient = new HttpClient(){
                BaseAddress = new Uri(CloudAppConstants.AzureFunctionsBaseUrl.EndsWith("/") ? CloudAppConstants.AzureFunctionsBaseUrl : $"{CloudAppConstants.AzureFunctionsBaseUrl}/"),
            };
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _httpClient.DefaultRequestHeaders.Add("x-functions-key", CloudAppConstants.AzureFunctionsKey);
        }

        /// <summary>
        /// Returns true only when the request finishes without an exception, and false after
        /// logging otherwise. A null argument throws before the try, so that error reaches the
        /// caller instead of being logged.
        /// </summary>
        public static async Task<bool> PostFeedback(AzureFunctionsFeedbackDto feedback)
        {
            if (feedback is null)
                throw new ArgumentNullException(nameof(feedback));
            try
            {
                var content = new StringContent(AzureFunctionsFeedbackDto.ToJson(feedback), Encoding.UTF8, "application/json");
                // A null auth header means no Authorization header is added, so the
                // x-functions-key default header is the only credential sent.
                await SendRequest("PostFeedback", null, HttpMethod.Post, content).ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(typeof(AzureFunctionsApiClient), ex, "Error occurred while trying to send feedback request.");
            }
            return false;
        }

        static async Task SendRequest(string requestUri, string authHeader, HttpMethod httpMethod, HttpContent httpContent = null)
        {
            var response = await SendRawRequest(requestUri, authHeader, httpMethod, httpContent).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // Any status from 300 to 399, for example 302, is treated as a redirect and sent
                // once more to the Location header's URI.
                if ((int)response.StatusCode >= 300 & (int)response.StatusCode <= 399)
                {
                    await SendRawRequest(response.Headers.Location.AbsoluteUri, authHeader, httpMethod, httpContent).ConfigureAwait(false);
                }
                else
                {
                    var exceptionMessage = $"An exception occurred while attempting to call an Azure function - HttpStatus: {response.StatusCode}, Reason: {response.ReasonPhrase}.";
                    var ex = new Exception(exceptionMessage);
                    ProxyLogger.Instance.Error(typeof(AzureFunctionsApiClient), ex, exceptionMessage);
                    throw ex;
                }
            }
        }

        static async Task<T> SendRequest<T>(string requestUri, string authHeader, HttpMethod httpMethod, HttpContent httpContent = null) where T : class
        {
            var response = await SendRawRequest(requestUri, authHeader, httpMethod, httpContent).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                // If T can hold a Stream, such as Stream itself or object, the raw response stream
                // is returned. Otherwise the body is read as a string and deserialized from JSON.
                return typeof(T).GetTypeInfo().IsAssignableFrom(typeof(System.IO.Stream).GetTypeInfo()) ?
                    await response.Content.ReadAsStreamAsync().ConfigureAwait(false) as T :
                    JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            else
            {
                if ((int)response.StatusCode >= 300 & (int)response.StatusCode <= 399)
                {
                    // Following the redirect recursively means each hop of a redirect chain gets
                    // the same success, redirect or error handling.
                    return await SendRequest<T>(response.Headers.Location.AbsoluteUri, authHeader, httpMethod, httpContent).ConfigureAwait(false);
                }
                else
                {
                    var exceptionMessage = $"An exception occurred while attempting to call an Azure function - HttpStatus: {response.StatusCode}, Reason: {response.ReasonPhrase}.";
                    var ex = new Exception(exceptionMessage);
                    ProxyLogger.Instance.Error(typeof(AzureFunctionsApiClient), ex, exceptionMessage);
                    throw ex;
                }
            }
        }

        static async Task<HttpResponseMessage> SendRawRequest(string requestUri, string authHeader, HttpMethod httpMethod, HttpContent httpContent)
        {
            var httpRequest = new HttpRequestMessage(httpMethod, requestUri);
            if (!string.IsNullOrWhiteSpace(authHeader))
            {
                httpRequest.Headers.Authorization = new AuthenticationHeaderValue("bearer", authHeader);
            }
            httpRequest.Content = httpContent;
            return await _httpClient.SendAsync(httpRequest).ConfigureAwait(false);
        }
    }
}
