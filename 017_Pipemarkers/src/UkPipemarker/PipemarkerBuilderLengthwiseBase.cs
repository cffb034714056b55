/*
 * Turns legend strings into rich-text entities for lengthwise pipemarkers. In the text, parts
 * wrapped in <Subscript>…</Subscript> become smaller subscript runs. A string is treated as tagged
 * only when every tag-like token in it is a start or end Subscript tag and the count is even;
 * otherwise the whole string, tags included, becomes one plain run. Entity creation reads the
 * static IsElementsDraggable, and measuring shares the static Renderer from the base class.
 */
#nullable enable
using System.Linq;
using System.Drawing;
using System.Text.RegularExpressions;
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using PE.UDF.Enumerations;
using Region = CymeNia.UDF.Region;

namespace Pipemarkers.UkPipemarker
{
    public abstract class PipemarkerBuilderLengthwiseBase : PipemarkerBuilderBase
    {
        /// <summary>
        /// Tag name used by GetStartCaret ("&lt;Subscript&gt;") and GetEndCaret
        /// ("&lt;/Subscript&gt;").
        /// </summary>
        public const string CARET = "Subscript";

        protected EntityBase? LeftSideArrow { get; set; }
        protected EntityBase? RightSideArrow { get; set; }

        #region Protected Methods

        protected static RichTextEntity MakeTextEntity(RichTextEntity entity, string legendLine, string entityName, double height, bool isFontBold, TextAlignment textAlignment)
        {
            // Splits on single spaces, so "HOT WATER" counts 2 words, but "A  B" with a double
            // space counts 3 because of the empty entry.
            int countOfWords = legendLine.Split(' ').Count();
            entity.Value = CreateDocument(height.InchesToDots(), legendLine, isFontBold, textAlignment);
            // The entity's width is divided by the word count, so a 4-unit-wide entity holding two
            // words becomes 2 units wide.
            entity.Width /= countOfWords;
            entity.Name = entityName;
            return entity;
        }

        protected static RichTextDocument CreateDocument(double fontSize, string text, bool isFontBold, TextAlignment textAlignment)
        {
            var result = new RichTextDocument();
            // Body text uses 0.9 of the given size and subscript text 0.6, so a size of 100 gives
            // 90 and 60.
            var textFont = new UdfFont("Arial", fontSize * 0.9);
            var caretFont = new UdfFont("Arial", fontSize * 0.6);
            result.Font = textFont;
            result.Font.Bold = isFontBold;
            result.TextAlignment = textAlignment;
            if (IsSubscriptingText(text))
            {
                MatchCollection matches = GetCaretMatches(text);

                var currentParagraph = new RichTextParagraph();
                currentParagraph.TextAlignment = result.TextAlignment;
                currentParagraph.Font = textFont;

               int i = 0;
               int prevMatchCloseTagEndIndex = 0;
                Match? closeTagMatch = null;

                while (i < matches.Count)
                {
                    Match openTagMatch = matches[i];
                    // Matches are read in pairs as start and end tags. IsSubscriptingText checks
                    // only the count and the tag names, so the pairing relies on the tags
                    // alternating.
                    closeTagMatch = matches[i + 1];

                    #region  one caret simple and caret text
                    // Plain text between the previous end tag, or the start of the string, and
                    // this start tag becomes a normal run.
                    if (openTagMatch.Index - prevMatchCloseTagEndIndex > 0)
                    {
                        string simpleText = text.Substring(prevMatchCloseTagEndIndex, openTagMatch.Index - prevMatchCloseTagEndIndex);

                        var uniRun = new RichTextRun();
                        uniRun.Font = textFont;
                        uniRun.Text = simpleText;
                        currentParagraph.Runs.Add(uniRun);
                    }

                    // Example "H<Subscript>2</Subscript>O": the start tag is at 1, the end tag at
                    // 13 with length 12. The start is 1+12-1=12 and the length is 13-12=1, giving
                    // "2". Adding the end tag's length of 12 to its start gives 11, the start
                    // tag's length, so this points just past the start tag.
                    int spacebetweenCaretTextStartIndex = openTagMatch.Index + closeTagMatch.Length - 1;
                    int spacebetweenCaretTextEndIndex = closeTagMatch.Index - spacebetweenCaretTextStartIndex;

                    string textBetweenCarets = text.Substring(spacebetweenCaretTextStartIndex, spacebetweenCaretTextEndIndex);
                    // In the example this is 13+12=25, where the next plain text begins.
                    prevMatchCloseTagEndIndex = closeTagMatch.Index + closeTagMatch.Length;

                    var simpleCaretruns = new RichTextRun();
                    simpleCaretruns.Font = caretFont;
                    simpleCaretruns.Text = textBetweenCarets;
                    simpleCaretruns.Font.BaselineAlignment = BaselineAlignment.Subscript;

                    currentParagraph.Runs.Add(simpleCaretruns);
                    #endregion
                    i += 2;
                }

                // Text after the last end tag, "O" in the example, becomes a final normal run; it
                // is an empty run when the string ends with a tag.
                if (closeTagMatch != null)
                {
                    int startIndexOfUniText = closeTagMatch.Index + closeTagMatch.Length;
                    string textAfterLastCaret = text.Substring(startIndexOfUniText, text.Length - startIndexOfUniText);
                    currentParagraph.Runs.Add(new RichTextRun { Font = textFont, Text = textAfterLastCaret });
                }

                result.Paragraphs.Add(currentParagraph);
            }
            else
            {
                // Untagged text becomes a single paragraph with one run in the body font.
                var paragraph = new RichTextParagraph();
                paragraph.TextAlignment = result.TextAlignment;
                paragraph.Font = textFont;

                paragraph.Runs.Add(new RichTextRun { Font = textFont, Text = text });

                result.Paragraphs.Add(paragraph);
            }

            return result;
        }
        protected bool IsTextExist()
        {
            // True when either legend line is non-empty or the supplemental line is non-empty, for
            // example when only SecondLegendLine is set.
            return !(string.IsNullOrEmpty(FirstLegendLine) && string.IsNullOrEmpty(SecondLegendLine))
                   || !string.IsNullOrEmpty(SupplementalDataLine);
        }
        public static string GetStartCaret()
        {
            return string.Format("{0}{1}{2}", "<", CARET, ">");
        }
        public static string GetEndCaret()
        {
            return string.Format("{0}{1}{2}", "</", CARET, ">");
        }

        protected static RichTextEntity CreateRichTextEntity(Region region, RectangleF boundingRect, bool autoFit, bool isMultiline)
        {
            // Without a region a bare entity is made; with one, it comes from CreateWrapRichText
            // for that rectangle.
            RichTextEntity result = region == null
                ? new RichTextEntity()
                : MakeCoreEntities.CreateWrapRichText(region, boundingRect);
            result.Width = boundingRect.Width;
            result.Height = boundingRect.Height;
            // Wrapping and multi-line are set together, so the two flags are always opposite.
            result.IsWrapText = isMultiline;
            result.DisableMultiLine = !isMultiline;
            result.CanSelect = IsElementsDraggable;
            result.VerticalTextAlignment = VerticalAlignment.Center;
            return result;
        }
        protected static SizeF MeasureTextEntitySize(RichTextEntity textEntity)
        {
            // Fills the shared static Renderer from the factory, using the same GUID as the base
            // class, whenever it is not yet a RichTextRenderer.
            if ((Renderer as RichTextRenderer) == null) Renderer = RendererFactory.GetRenderer(new System.Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
            SizeF resultInInches = (Renderer!.Measure(textEntity)).DotsToInches();
            return resultInInches;
        }

        #endregion
        #region PrivateStaticMethods
        private static MatchCollection GetCaretMatches(string value)
        {
            // Fails to match DATA here </ DATA> 
            string regexPattern = "</?\\w+((\\s+\\w+(\\s*=\\s*(?:\".*?\"|'.*?'|[^'\">\\s]+))?)+\\s*|\\s*)/?>";
            // Matches any start, end or self-closing tag with optional attributes; a new Regex is
            // built on each call.
            var regex = new Regex(regexPattern);
            return regex.Matches(value);
        }
        private static bool IsSubscriptingText(string value)
        {
            MatchCollection matches = GetCaretMatches(value);
            // "<b>x</b>" has two matches that are not Subscript tags, so it is not treated as
            // tagged and is rendered literally.
            bool result = matches.Count > 0 && MatchesSubscriptingCaret(matches);

            return result;
        }
        private static bool MatchesSubscriptingCaret(MatchCollection matches)
        {
            // An odd count such as "<Subscript>2" with no end tag is never treated as tagged.
            if (matches.Count % 2 != 0)
            {
                return false;
            }

            // Every match must equal the start or end tag, ignoring case, so "<SUBSCRIPT>" also
            // qualifies.
            return matches.Cast<Match>()
                          .All(item => MatchesStartCaret(item) || MatchesEndCaret(item));
        }
        private static bool MatchesStartCaret(Match group)
        {
            return string.Equals(group.Value,
                                 GetStartCaret(),
                                 System.StringComparison.OrdinalIgnoreCase);
        }
        private static bool MatchesEndCaret(Match group)
        {
            return string.Equals(group.Value,
                                 GetEndCaret(),
                                 System.StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
