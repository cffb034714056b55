/*
 * Base class for services that call HTTP endpoints through one named client taken from the
 * injected factory. The generic GetAsync and PostAsync handle JSON with Newtonsoft.Json and
 * delegate to the string overloads. Those overloads check connectivity first, merge query
 * parameters into the URL, add per-request headers, send, and return the body of a success status.
 * Error handling is layered: the string overloads log and rethrow HttpRequestException, and the
 * generic overloads pass those through while logging and rethrowing JSON and other failures.
 */
using Microsoft.Maui.Networking;
using Newtonsoft.Json;
using CymeNia.Logging;
using System.Net.Http.Headers;
using System.Web;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BelneNor.Services
{
    public abstract class ConnectedService
    {
        protected HttpClient _httpClient;
        protected IHttpClientFactory _httpClientFactory;

        public ConnectedService(IHttpClientFactory httpClientFactory, string clasName)
        {
            _httpClientFactory = httpClientFactory;
            // The name is the cache key in HttpClientFactory, so every service built with the same
            // name shares one HttpClient, including its default headers.
            _httpClient = httpClientFactory.CreateClient(clasName);
        }

        /// <summary>
        /// Message of the HttpRequestException thrown when no network is available, so callers can
        /// tell that case apart from server errors by comparing messages.
        /// </summary>
        public static string NoInternetConnectionError = "No Internet Connection.";

        /// <summary>
        /// Network failures, error statuses and the no-connection case surface as
        /// HttpRequestException unchanged; JSON failures are logged and rethrown without the inner
        /// exception; anything else is logged and wrapped.
        /// </summary>
        protected async Task<T> GetAsync<T>(string url, Dictionary<string, string>? queryParams = null, Dictionary<string, string>? headers = null, bool showNoConnectionMessage = false)
        {
            try
            {
                var result = await GetAsync(url, queryParams, headers, showNoConnectionMessage);
                // Returns default(T) when the body is empty.
                return JsonConvert.DeserializeObject<T>(result);
            }
            catch (JsonSerializationException jsx)
            {
                // Only JsonSerializationException lands here; malformed JSON raises
                // JsonReaderException, which falls to the general handler below and comes out
                // wrapped in a plain Exception.
                ProxyLogger.Instance.Error($"JsonSerializationException: Error converting call to {url} to {typeof(T).Name}", jsx);
                throw new JsonSerializationException(jsx.Message);
            }
            catch (HttpRequestException)
            {
                // Rethrown as is, so connectivity and status errors are neither logged again nor
                // wrapped.
                throw;
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error($"Error retrieving {url}", ex);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the raw body of a success status; throws HttpRequestException on an error status,
        /// and with NoInternetConnectionError when the device reports no network access.
        /// </summary>
        protected async Task<string> GetAsync(string url,  Dictionary<string, string>? queryParams = null, Dictionary<string, string>? headers = null, bool showNoConnectionMessage = false)
        {
            var hasConnection = await CheckForConnection(showNoConnectionMessage);
            if (hasConnection)
            {
                var builder = new UriBuilder(url);

                if (queryParams != null)
                {
                    var query = HttpUtility.ParseQueryString(builder.Query);
                    foreach (var param in queryParams)
                    {
                        query[param.Key] = param.Value;
                    }
                    builder.Query = query.ToString();
                }

                var uri = builder.Uri;
                using var request = new HttpRequestMessage(HttpMethod.Get, uri);

                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        // Headers are added to this request only, not to the shared client's defaults.
                        request.Headers.Add(header.Key, header.Value);
                    }
                }

                try
                {
                    var response = await _httpClient.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
                catch(HttpRequestException ex)
                {
                    ProxyLogger.Instance.Error($"HttpRequestException: Error retrieving {url} ", ex);
                    // The rethrown exception carries only the message, so the status code and the
                    // inner exception are not passed on to callers.
                    throw new HttpRequestException(ex.Message);
                }
            }
            else
            {
                throw new HttpRequestException(NoInternetConnectionError);
            }
          }

        /// <summary>
        /// Serializes the VoiceInput to JSON and posts it; headers come before queryParams here,
        /// the reverse of the string overload, and the call below maps them back by position.
        /// </summary>
        protected async Task<T> PostAsync<T>(string url, VoiceInput content, Dictionary<string, string>? headers = null, Dictionary<string, string>? queryParams = null, bool showNoConnectionMessage = false)
        {
            try
            {
                string input = JsonConvert.SerializeObject(content);
                var result = await PostAsync(url, input, queryParams, headers, showNoConnectionMessage);
                return JsonConvert.DeserializeObject<T>(result);
            }
            catch (JsonSerializationException jsx)
            {
                ProxyLogger.Instance.Error($"JsonSerializationException: Error converting call to {url} to {typeof(T).Name}", jsx);
                throw new JsonSerializationException(jsx.Message);
            }
            catch (HttpRequestException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error($"Error retrieving {url}", ex);
                throw new Exception(ex.Message, ex);
            }
        }

        public async Task<string> PostAsync(string url,  string stringContent, Dictionary<string, string>? queryParams = null, Dictionary<string, string>? headers = null, bool showNoConnectionMessage = false)
        {
            // Follows the same steps as the string GetAsync, apart from the JSON body and the
            // cache header.
            var hasConnection = await CheckForConnection(showNoConnectionMessage);
            if (hasConnection)
            {
                var builder = new UriBuilder(url);

                if (queryParams != null)
                {
                    var query = HttpUtility.ParseQueryString(builder.Query);
                    foreach (var param in queryParams)
                    {
                        query[param.Key] = param.Value;
                    }
                    builder.Query = query.ToString();
                }

                var uri = builder.Uri;
                using var request = new HttpRequestMessage(HttpMethod.Post, uri);

                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        request.Headers.Add(header.Key, header.Value);
                    }
                }

                try
                {
                    // Sets no-cache on the shared client's default headers rather than on this
                    // request, so it also applies to every later request sent through the same
                    // client, GETs included.
                    _httpClient.DefaultRequestHeaders.CacheControl = CacheControlHeaderValue.Parse("no-cache");
                    // The body is always sent as UTF-8 application/json, whatever the string
                    // holds.
                    var content = new StringContent(stringContent, Encoding.UTF8, "application/json");
                    request.Content = content;
                    var response = await _httpClient.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
                catch(HttpRequestException ex)
                {
                    ProxyLogger.Instance.Error($"HttpRequestException: Error retrieving {url} ", ex);
                    throw new HttpRequestException(ex.Message);
                }
            }
            else
            {
                throw new HttpRequestException(NoInternetConnectionError);
            }
        }

        /// <summary>
        /// Only NetworkAccess.None counts as offline; Local or ConstrainedInternet access returns
        /// true and the request is attempted.
        /// </summary>
        protected async Task<bool> CheckForConnection(bool showNoConnectionMessage)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                if (showNoConnectionMessage)
                {
                    // The caller still gets false and an exception once the message is closed.
                    await Common.CustomNavigation.ShowNoInternetMessage();
                }
                return false;
            }
            return true;
        }
    }
}
