using BelneNor.Constants;

namespace BelneNor.Models
{
    /// <summary>
    /// An error event for analytics: the category, action and label it is logged under.
    /// </summary>
    public class ErrorEventModel
    {
        /// <summary>
        /// What a design or a part asked for that the app does not support.
        /// </summary>
        public enum FeatureType
        {
            TwoSidedTemplate,
            Printer
        }

        public string Category { get; }

        public string Action { get; }

        public string Label { get; }

        public ErrorEventModel(string category, string action, string label)
        {
            Category = category;
            Action = action;
            Label = label;
        }

        /// <summary>
        /// The event for a feature the app does not support, labelled like the other "Entity Not
        /// Supported" events (for example "Entity Not Supported: TwoSidedTemplate").
        /// </summary>
        public static ErrorEventModel CreateNotSupportedEvent(FeatureType feature)
        {
            return new ErrorEventModel(AnalyticsConstants.CategoryError, AnalyticsConstants.ActionEntityNotSupported,
                $"{AnalyticsConstants.ActionEntityNotSupported}: {feature}");
        }
    }
}
