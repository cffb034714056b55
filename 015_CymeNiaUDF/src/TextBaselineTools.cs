/*
 * Makes sure each paragraph with visible text has at least one run with baseline alignment. It
 * does this by appending an empty clone of the paragraph's last run set to baseline alignment, and
 * reports whether any paragraph changed.
 */
namespace CymeNia.UDF
{
    using CymeNia.Common.Framework;
    using global::PE.UDF.Enumerations;
    using System.Linq;

    /// <summary>
    /// Class TextBaselineTools.
    /// </summary>
    public static class TextBaselineTools
    {
        /// <summary>
        /// Checks the baseline.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <returns>true if the document is modified</returns>
        public static bool CheckBaseline(this RichTextDocument doc)
        {
            bool modified = false;
            // Loops over an array copy of the paragraphs; only each paragraph's run list gets
            // appended to.
            foreach (RichTextParagraph paragraph in doc.Paragraphs.ToArray())
            {
                // Runs holding only empty text or a zero-width space don't count as text, so such
                // paragraphs stay unchanged.
                if (paragraph.Runs.Any(x => x.Text != string.Empty && x.Text != RichTextRun.ZeroWidthSpace) &&
                    !paragraph.Runs.Any(x => x.Font.BaselineAlignment == BaselineAlignment.Baseline))
                {
                    RichTextRun lastText = paragraph.Runs.LastOrDefault();
                    if (lastText != default(RichTextRun))
                    {
                        RichTextRun runZSP = lastText.Clone();
                        runZSP.Text = string.Empty;
                        runZSP.Font.BaselineAlignment = BaselineAlignment.Baseline;
                        paragraph.Runs.Add(runZSP);
                        modified = true;
                    }
                }
            }

            return modified;
        }
    }
}
