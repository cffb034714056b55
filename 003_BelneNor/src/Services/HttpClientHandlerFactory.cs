/*
 * Returns a new default HttpClientHandler on every call.
 */
using System.Net.Http;

namespace BelneNor.Services
{
    public class HttpClientHandlerFactory
    {
        public HttpClientHandler CreateHandler()
        {
            return new HttpClientHandler();
        }
    }
}
