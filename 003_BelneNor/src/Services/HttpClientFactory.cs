/*
 * Hands out one HttpClient per name, built on a fresh handler the first time that name is asked
 * for and reused afterwards.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace BelneNor.Services
{
    public class HttpClientFactory : IHttpClientFactory
    {
        private readonly HttpClientHandlerFactory _handlerFactory;
        private readonly Dictionary<string, HttpClient> _clients = new Dictionary<string, HttpClient>();

        public HttpClientFactory(HttpClientHandlerFactory handlerFactory)
        {
            _handlerFactory = handlerFactory;
        }

        public HttpClient CreateClient(string name)
        {
            // For example, two CreateClient("Api") calls return the same instance, while "Auth"
            // gets its own client and handler.
            if (!_clients.TryGetValue(name, out var client))
            {
                client = new HttpClient(_handlerFactory.CreateHandler());
                _clients[name] = client;
            }
            return client;
        }
    }
}
