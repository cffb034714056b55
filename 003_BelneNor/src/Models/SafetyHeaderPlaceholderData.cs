/*
 * Pairs a culture with a placeholder image file path.
 */
namespace BelneNor.Models
{
    public class SafetyHeaderPlaceholderData
    {
        public string Culture { get; set; }
        public string PlaceholderImageFile { get; set; }
    }
}
