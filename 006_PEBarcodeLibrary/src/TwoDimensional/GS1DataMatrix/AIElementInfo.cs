/*
 * Describes one application identifier element and checks its data against the stored pattern.
 */
namespace PE.BarcodeLibrary.TwoDimensional.GS1DataMatrix
{
    using System.Text.RegularExpressions;

    internal class AIElementInfo
    {
        public string AINumber { get; set; }
        public string AIData { get; set; }
        public string Description { get; set; }
        public string Format { get; set; }
        public string RegExpression { get; set; }
        public string DataTitle { get; set; }
        public bool IsFNC1Needed { get; set; }

        /// <summary>
        /// Builds a new Regex on each read; the AI number followed by its data must give exactly
        /// one match, so a pattern that matches twice also fails. A null or empty pattern counts as
        /// invalid.
        /// </summary>
        internal bool IsDataValid
        {
            get
            {
                if (string.IsNullOrEmpty(RegExpression)) 
                {
                    return false;
                }
                else
                {
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(RegExpression);

                    System.Text.RegularExpressions.MatchCollection Ma1 = regex.Matches(AINumber.ToString() + AIData);
                    return Ma1.Count == 1;
                }
            }
        }
    }
}
