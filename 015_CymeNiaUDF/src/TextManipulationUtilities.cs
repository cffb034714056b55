namespace CymeNia.UDF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CymeNia.Common.Framework;
    using CymeNia.Common.Framework.ExtensionMethods;

    /// <summary>
    /// Utilities for manipulating text (for instance, converting horizontal text to vertical).
    /// </summary>
    public static class TextManipulationUtilities
    {
        private const int ParagraphBreakLength = 4;

        /// <summary>
        /// Converts vertical text to horizontal.
        /// </summary>
        /// <param name="richTextDocument">The <see cref="RichTextDocument"/> to horizontalize.</param>
        /// <returns>The horizontalized <see cref="RichTextDocument"/>.</returns>
        public static RichTextDocument HorizontalizeText(RichTextDocument richTextDocument)
        {
            // A document with zero or one paragraph is returned as is, not cloned.
            if (richTextDocument.Paragraphs.Count() <= 1)
            {
                return richTextDocument;
            }

            RichTextDocument clonedDocument = richTextDocument.Clone();
            RichTextParagraph[] paragraphs = new RichTextParagraph[clonedDocument.Paragraphs.Count()];
            clonedDocument.Paragraphs.CopyTo(paragraphs, 0);
            // All later paragraphs are merged into the first one, so the result has exactly one
            // paragraph.
            RichTextParagraph horizontalParagraph = paragraphs[0];

            foreach (RichTextParagraph currentParagraph in paragraphs.Skip(1))
            {
                RichTextRun runTest = currentParagraph.Runs.FirstOrDefault();
                // A paragraph holding a single empty run becomes one space, which keeps the gap
                // between words.
                if (currentParagraph.Runs.Count == 1 && string.IsNullOrEmpty(runTest.Text))
                {
                    if (string.IsNullOrEmpty(runTest.Text))
                    {
                        runTest.Text = " ";
                    }

                    horizontalParagraph.Runs.Add(runTest);
                }
                else
                {
                    RichTextRun lastRun = horizontalParagraph.Runs.LastOrDefault();
                    foreach (var run in currentParagraph.Runs.Where(x => !string.IsNullOrEmpty(x.Text)))
                    {
                        // A run with the same font as the previous one is appended to that run
                        // rather than added as a new run.
                        if (lastRun != default(RichTextRun) && Equals(lastRun.Font, run.Font))
                        {
                            lastRun.Text += run.Text;
                        }
                        else
                        {
                            horizontalParagraph.Runs.Add(run);
                            lastRun = run;
                        }
                    }
                }
            }

            clonedDocument.Paragraphs.Clear();
            clonedDocument.Paragraphs.Add(horizontalParagraph);
            return clonedDocument;
        }

        /// <summary>
        /// Verticalizes the text for printer mobile.
        /// </summary>
        /// <param name="richTextDocument">The <see cref="RichTextDocument"/> to verticalize.</param>
        /// <returns>The verticalized <see cref="RichTextDocument"/>.</returns>
        public static RichTextDocument VerticalizeTextMobile(RichTextDocument richTextDocument)
        {
            // Each text or emoji part is put on its own line, joined with Environment.NewLine.
            var parsedTextData = richTextDocument.Text.SplitStringIntoTextAndEmojiData(false);
            var textToAdd = string.Join(Environment.NewLine, parsedTextData.Select(d => d.Text));

            RichTextDocument clonedDocument = richTextDocument.Clone();
            clonedDocument.Text = textToAdd;
            // Requires at least one paragraph with one run, otherwise indexing throws.
            RichTextRun lastRun = clonedDocument.Paragraphs[0].Runs[0].Clone();

            foreach (var run in clonedDocument.Paragraphs.SelectMany(paragraph => paragraph.Runs))
            {
                /*  We need to make sure all emojis in text align to the top of the line. Since we don't have a paragraph yet, 
                 *  created from the target text, just assign the first run's font to all others in the paragraph.
                 */
                run.Font = (UdfFont)lastRun.Font.Clone();
            }

            return clonedDocument;
        }
    }
}
