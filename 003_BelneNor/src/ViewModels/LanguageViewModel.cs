/*
 * Holds a language's display name and culture codes; ToString renders name, dash, culture code.
 */
namespace BelneNor.ViewModels
{
    public class LanguageViewModel
    {
        public string Name { get; set; }
        public string CultureCode { get; set; }
        public string PartsDatabaseCultureCode { get; set; }

        public override string ToString()
        {
            return $"{Name} - {CultureCode}";
        }
    }
}
