/*
 * Holds a parsed quota reply; JsonProperty attributes bind the JSON keys errno, used, total and
 * request_id to properties.
 */
using Newtonsoft.Json;

namespace BelneNor.Baidu
{
    internal class BaiduQuotaResponse
    {
        [JsonProperty("errno")]
        public long Errno { get; set; }

        [JsonProperty("used")]
        public long Used { get; set; }

        [JsonProperty("total")]
        public long Total { get; set; }

        [JsonProperty("request_id")]
        public double RequestId { get; set; }
    }
}
