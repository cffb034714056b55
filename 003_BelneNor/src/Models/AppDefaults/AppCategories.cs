/*
 * Holds the app-category catalogue read from JSON: FromJson turns a document with a top-level
 * "categories" array into AppCategory objects, and each category holds its own "apps" array of
 * AppData entries. The [JsonProperty] attributes map the JSON keys and let Json.NET fill the
 * protected setters, so other code can read these objects but only derived types can change them.
 */
using Newtonsoft.Json;

namespace BelneNor.Models.AppDefaults
{
    public class AppCategories
    {
        [JsonProperty("categories")]
        public AppCategory[] AppCategoriesList { get; protected set; }
        /// <summary>
        /// Json.NET leaves any property whose key is absent at its default, so a category without
        /// an "apps" key ends up with AppsData null rather than an empty array.
        /// </summary>
        public static AppCategories FromJson(string json) => JsonConvert.DeserializeObject<AppCategories>(json);
    }

    public class AppCategory
    {
        [JsonProperty("id")]
        public string Id { get; protected set; }

        [JsonProperty("localizationKey")]
        public string LocalizationKey { get; protected set; }

        [JsonProperty("apps")]
        public AppData[] AppsData { get; protected set; }

        [JsonProperty("categoryImage")]
        public string CategoryImage { get; protected set; }

        [JsonProperty("categoryAutomationId")]
        public string CategoryAutomationId { get; protected set; }
    }

    public class AppData
    {
        [JsonProperty("appTypeId")]
        public string AppTypeId { get; protected set; }

        [JsonProperty("localizationKey")]
        public string LocalizationKey { get; protected set; }

        [JsonProperty("image")]
        public string Image { get; protected set; }

        [JsonProperty("automationId")]
        public string AutomationId { get; protected set; }

        [JsonProperty("launchType")]
        public string LaunchType { get; protected set; }

        [JsonProperty("shortName")]
        public string ShortName { get; protected set; }
    }
}
