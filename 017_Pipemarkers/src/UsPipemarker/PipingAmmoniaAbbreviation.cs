/*
 * Holds an ammonia piping abbreviation: a description, initials, a custom flag and a combined
 * display form.
 */
namespace Pipemarkers.UsPipemarker
{
    public class PipingAmmoniaAbbreviation
    {
        public string Description { get; set; }

        public string Initials { get; set; }

        public bool IsCustom { get; set; }

        /// <summary>
        /// Joins the initials and description with " - ", and a null part becomes empty.
        /// </summary>
        public string CombinedTextFormat
        {
            get { return Initials + " - " + Description; }
        }

        public PipingAmmoniaAbbreviation(string description, string initials, bool isCustom)
        {
            Description = description;
            Initials = initials;
            IsCustom = isCustom;
        }
    }
}
