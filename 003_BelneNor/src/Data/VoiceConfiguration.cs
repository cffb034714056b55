/*
 * Groups a subscription key, region, endpoint id and a phrase list that starts empty rather than
 * null.
 */
namespace BelneNor.Data
{
    public class VoiceConfiguration
    {
        public string SubscriptionKey { get; set; }
        public string Region { get; set; }
        public string EndpointId { get; set; }

        public List<string> Phrases { get; set; } = new List<string>();
    }
}
