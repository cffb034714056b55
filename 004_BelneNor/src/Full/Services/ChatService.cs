/*
 * Sends a transcribed voice request to a remote endpoint and returns the labels it yields. The
 * post goes through the shared ConnectedService HTTP helper and carries a subscription-key header.
 */
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Services;

namespace BelneNor.Full.Services
{
    public class ChatService : ConnectedService, IChatService
    {
        private const string _subcriptionKey = "Ocp-Apim-Subscription-Key";
        private const string _labelPromptKey = "labelPrompt";

        public ChatService(IHttpClientFactory httpClientFactory)
            : base(httpClientFactory, "ChatService")
        {

        }

        public async Task<List<OpenAILabel>> GetLabelIntent(VoiceInput voiceInput)
        {
            // Ocp-Apim-Subscription-Key is the header Azure API Management reads to check a
            // subscription.
            var headers = new Dictionary<string, string>
            {
                { _subcriptionKey, CloudAppConstants.VoiceSubscriptionKey },
            };

            // The response body is read as a list. Callers treat a null or empty list as a server
            // error and catch HttpRequestException for failed requests.
            return await base.PostAsync<List<OpenAILabel>>(CloudAppConstants.VoiceUrl, voiceInput, headers);
        }

    }
}
