using PE.UDF.Enumerations;
using PE.Renderers;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Linq;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;
using TextAlignment = PE.UDF.Enumerations.TextAlignment;

namespace PE.TextLayoutEngine
{
    /// <summary>
    /// A text laying out engine.
    /// This engine is used to lay out both normal text lines and collapsed text lines
    /// with overflow indication.
    /// 
    /// This engine is able to handle white spaces in flush-left text lines properly.
    /// 
    /// It is not relying on any specific output medium. It just needs text and font information.
    /// </summary>
    public abstract class FormattedParagraphContextBase : IParagraphFormatter
    {

        protected RichTextParagraph _paragraph;
        protected string? _paragraphText;
        protected TextAlignment _alignment;
        protected TextWrapping _wrapping;

        private float _maxLineWidth;

        protected abstract float MeasurementDPI { get; }

        protected abstract float StandardToDeviceScale { get; }

        protected abstract float DeviceToStandardScale { get; }

        public abstract float MeasurementToDeviceScale { get; }

        public abstract float MeasurementToStandardScale { get; }

        public abstract float StandardToMeasurementScale { get; }

        protected FormattedParagraphState _state = FormattedParagraphState.NotLaidOut;

        protected Guid _version;

        protected CharInfo[] _paragraphCharInfo;

        protected List<FormattedTextLineContext> _formattedTextLines;

        protected FormattedParagraphContextBase()
        {

        }

        /// <summary>
        /// Subclasses implement this to do the actual drawing
        /// </summary>
        protected abstract void Draw(DrawingContext drawingContext, ITextMetrics textMetrics, UdfFont font, Color textColor, string text, int startIndex, int stopIndex, float left, float top, float baselineOffset, float measurementDPI);

        /// <summary>
        /// Subclasses implement this to return the value of their font metrics for the font of the paragraph
        /// </summary>
        /// <param name="font"></param>
        /// <returns></returns>
        protected abstract ITextMetrics GetFontStyleContexForParagraph(out UdfFont font);

        /// <summary>
        /// Subclasses implement this to return the value of their font metrics for a specific run (if the run has different fonts
        /// than the paragraph)
        /// </summary>
        /// <param name="run"></param>
        /// <param name="font"></param>
        /// <returns></returns>
        protected abstract ITextMetrics GetFontStyleContexForRun(RichTextRun run, out UdfFont font);

        protected abstract RectangleF GetTextBounds(ITextMetrics textMetricsInterface, string text, int start, int length);

        protected abstract void SetupFontStylesMap();

        /// <summary>
        /// Classifies a UTF-16 code unit for line breaking: true means the character may end a line
        /// by itself, with no word boundary needed. Every range is closed except Hiragana, whose
        /// upper bound is exclusive, so U+309F is not matched. Anything at or above U+FF00 counts,
        /// with no upper bound.
        /// </summary>
        protected bool IsJapeneseOrChineseOrKoreanCharacter(char ch)
        {
            bool Japanese_Chinese_Korean_Chars_Start = ch >= '\u3000';
            bool Japanese_Chinese_Korean_Chars_End = ch <= '\u303F';

            bool Hiragana_A_Start = ch >= '\u3040';
            bool Hiragana_A_End = ch < '\u309F';

            bool Katakana_A_Start = ch >= '\u30A0';
            bool Katakana_A_End = ch <= '\u30FF';

            bool Japanese_HalfWidth_Forms_And_FullWidth_ASCII_Starts = ch >= '\uFF00';

            bool Japanese_CJK_Unified_Ideographs_Start = ch >= '\u4E00';
            bool Japanese_CJK_Unified_Ideographs_End = ch <= '\u9FAF';

            bool Japanese_CJK_Unified_Ideographs_Extension_A_Start = ch >= '\u3400';
            bool Japanese_CJK_Unified_Ideographs_Extension_A_End = ch <= '\u4DBF';

            bool Japanese_HangulJamoStart = ch >= '\uAC00';
            bool Japanese_HangulJamoEnd = ch <= '\uD7A3';

            bool Korean_Jamo_Start = ch >= '\u1100';
            bool Korean_Jamo_End = ch <= '\u11FF';

            bool Korean_CompatibilityJamo_Start = ch >= '\u3130';
            bool Korean_CompatibilityJamo_End = ch <= '\u318F';

            bool Korean_JamoExtended_A_Start = ch >= '\uA960';
            bool Korean_JamoExtended_A_End = ch <= '\uA97F';

            bool Korean_JamoExtended_B_Start = ch >= '\uD7B0';
            bool Korean_JamoExtended_B_End = ch <= '\uD7FF';

            return (
                Japanese_Chinese_Korean_Chars_Start && Japanese_Chinese_Korean_Chars_End
                || Hiragana_A_Start && Hiragana_A_End
                || Katakana_A_Start && Katakana_A_End
                || Japanese_HalfWidth_Forms_And_FullWidth_ASCII_Starts
                || Japanese_CJK_Unified_Ideographs_Start && Japanese_CJK_Unified_Ideographs_End
                || Japanese_CJK_Unified_Ideographs_Extension_A_Start && Japanese_CJK_Unified_Ideographs_Extension_A_End
                || Japanese_HangulJamoStart && Japanese_HangulJamoEnd
                || Korean_Jamo_Start && Korean_Jamo_End
                || Korean_CompatibilityJamo_Start && Korean_CompatibilityJamo_End
                || Korean_JamoExtended_A_Start && Korean_JamoExtended_A_End
                || Korean_JamoExtended_B_Start && Korean_JamoExtended_B_End
            );
        }


        /// <summary>
        /// There is one builder per thread, so layouts running on different threads do not share
        /// it. The returned string is copied out by ToString, so reusing the builder afterwards is
        /// harmless.
        /// </summary>
        [ThreadStatic]
        private static System.Text.StringBuilder? _runTextStringBuilder;

        /// <summary>
        /// Collects characters from index up to, but not including, maxIndex, stopping at the first
        /// character whose RunNumber differs from the one at index. The result therefore never
        /// crosses a run. An index past the end of the char info gives an empty string.
        /// </summary>
        protected string GetRunTextUsingCharInfo(int index, int maxIndex)
        {
            if (index >= _paragraphCharInfo.Length)
            {
                return string.Empty;
            }

            int runNumber = _paragraphCharInfo[index].RunNumber;

            if (_runTextStringBuilder == null) _runTextStringBuilder = new System.Text.StringBuilder(512);
            var stringBuilderTemp = _runTextStringBuilder;

            // The builder starts with a capacity of 512 characters, which is enough
            // to handle an initial run of text.  It grows automatically if the string
            // being built gets longer.
            stringBuilderTemp.Clear();
            
            while (index < maxIndex)
            {
                if (_paragraphCharInfo[index].RunNumber == runNumber)
                {
                    stringBuilderTemp.Append(_paragraphCharInfo[index].Character);
                }
                else
                {
                    break;
                }

                index++;
            }

            return stringBuilderTemp.ToString();
        }

        /// <summary>
        /// GetLine and GetLineCount only work once LayoutParagraph has finished; before that they
        /// throw. A negative index is not rejected here.
        /// </summary>
        public TextLine GetLine(int index)
        {
            if (_state != FormattedParagraphState.LaidOut)
            {
                throw new InvalidOperationException();
            }

            if (index >= _formattedTextLines.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return TextLine.Create(this, index, _version, false);
        }

        public int GetLineCount()
        {
            if (_state != FormattedParagraphState.LaidOut)
            {
                throw new InvalidOperationException();
            }

            return _formattedTextLines.Count;
        }

        /// <summary>
        /// Guards every per-line accessor. It throws InvalidOperationException both before layout
        /// and for an index outside the lines, including a negative one.
        /// </summary>
        protected void Verify(int index)
        {
            if (_state != FormattedParagraphState.LaidOut)
            {
                throw new InvalidOperationException();
            }

            if (index < 0 || index >= _formattedTextLines.Count)
            {
                throw new InvalidOperationException();
            }
        }

        public bool HasOverflowed(int index)
        {
            Verify(index);

            return _formattedTextLines[index].HasOverflowed;
        }

        public float CollapsedWidth(int index)
        {
            Verify(index);

            return _formattedTextLines[index].CollapsedWidth;
        }

        public int CollapsedEndIndex(int index)
        {
            Verify(index);

            return _formattedTextLines[index].CollapsedEndIndex;
        }

        public TextLine CollapseLine(int index)
        {
            Verify(index);

            TextLine line = TextLine.Create(this, index, _version, true);

            return line;
        }

        /// <summary>
        /// This accessor does not call Verify, so an out-of-range index reaches the list indexer
        /// directly.
        /// </summary>
        public bool HasCollapsed(int index)
        {
            return _formattedTextLines[index].HasCollapsed;
        }

        public int TextStart(int index)
        {
            Verify(index);

            return _formattedTextLines[index].StartIndex;
        }

        public int TextLength(int index)
        {
            Verify(index);

            int start = _formattedTextLines[index].StartIndex;
            int end = _formattedTextLines[index].EndIndex;

            return end - start;
        }

        public float Height(int index)
        {
            Verify(index);

            return (_formattedTextLines[index].Height) * MeasurementToStandardScale;
        }

        /// <summary>
        /// Converts to standard units. Any value above 1 is reduced by one unit, for example 3.4
        /// becomes 2.4, while values of 1 or less pass through unchanged.
        /// </summary>
        public float WhiteSpaceTop(int index)
        {
            Verify(index);

            float whiteSpaceTop = (_formattedTextLines[index].WhiteSpaceTop) * MeasurementToStandardScale;
            if (whiteSpaceTop > 1)
            {
                whiteSpaceTop -= 1;
            }

            return whiteSpaceTop;
        }

        /// <summary>
        /// Uses the same rule as WhiteSpaceTop: values above 1 lose one unit and smaller ones are
        /// kept.
        /// </summary>
        public float WhiteSpaceBottom(int index)
        {
            Verify(index);

            float whiteSpaceBottom = (_formattedTextLines[index].WhiteSpaceBottom) * MeasurementToStandardScale;
            if (whiteSpaceBottom > 1)
            {
                whiteSpaceBottom -= 1;
            }

            return whiteSpaceBottom;
        }

        public float Width(int index, bool hasCollapsed)
        {
            Verify(index);

            if (!hasCollapsed)
            {
                return _formattedTextLines[index].Width * MeasurementToStandardScale;
            }

            return _formattedTextLines[index].CollapsedWidth * MeasurementToStandardScale;
        }

        public float WidthIncludingTrailingWhitespace(int index)
        {
            Verify(index);

            return _formattedTextLines[index].Width * MeasurementToStandardScale;
        }

        /// <summary>
        /// Ascent is stored as a negative value measured upward from the baseline. Its absolute
        /// value is the distance from the line top to the baseline.
        /// </summary>
        public float Baseline(int index)
        {
            Verify(index);

            return Math.Abs(_formattedTextLines[index].Ascent) * MeasurementToStandardScale;
        }

        /// <summary>
        /// Sums the cached per-character widths over [start, start + count). The caller must keep
        /// that range inside _paragraphCharInfo.
        /// </summary>
        protected float CalculateTextWidth(int start, int count)
        {
            float width = 0;
            int maxIndex = start + count;
            for (int i = start; i < maxIndex; i++)
            {
                width += _paragraphCharInfo[i].CharWidth;
            }

            return width;
        }
       
        /// <summary>
        /// Each layout pass gets a new Guid. A TextLine created by an earlier layout compares
        /// unequal, which shows its indices no longer match the paragraph.
        /// </summary>
        public bool VerifyVersion(Guid version)
        {
            return version == _version;
        }

        /// <summary>
        /// Maps a paragraph offset to a run and an offset inside it. For runs of lengths 3 and 5,
        /// offset 4 gives the second run with runOffset 1. Empty runs are skipped naturally,
        /// because offset &lt; 0 is never true. Returns null when the offset is at or beyond the
        /// total length.
        /// </summary>
        protected RichTextRun FindRunAtStringOffset(int offset, out int runOffset)
        {
            RichTextParagraph paragraph = _paragraph;

            runOffset = 0;
            foreach (RichTextRun run in paragraph.Runs)
            {
                if (offset < run.Text.Length)
                {
                    runOffset = offset;
                    return run;
                }
                else
                {
                    offset -= run.Text.Length;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first non-empty run starting at run. It returns null if run is null or if
        /// only empty runs follow.
        /// </summary>
        protected RichTextRun SkipEmptyRuns(RichTextRun run)
        {
            // for some need to handle the case of empty runs
            if (run == null)
            {
                return run;
            }

            while (run.Text.Length == 0)
            {
                // special case to handle, two consecutive runs have \r on \n respectively (which is possible in UDF)
                if (run.NextRun == null)
                {
                    return null;
                }

                // for some need to handle the case of empty runs
                run = run.NextRun;
            }
            return run;
        }

        /// <summary>
        /// Gives the number of characters to draw for a line. For a collapsed line this is up to
        /// CollapsedEndIndex. Otherwise, or if the collapsed count is zero or less, it is up to the
        /// end without trailing whitespace, so trailing spaces are never drawn.
        /// </summary>
        private int CalculateRemainingCharactersOnLine(int index, PE.Renderers.TextLine? collapsedTextLine = null)
        {
            bool hasCollapsed = false;

            if (collapsedTextLine is not null)
            {
                if (collapsedTextLine.HasCollapsed)
                {
                    hasCollapsed = true;
                }
            }

            FormattedTextLineContext textLine = _formattedTextLines![index];

            int remainingCharactersOnThisLineToRender = 0;

            if (hasCollapsed)
            {
                remainingCharactersOnThisLineToRender = textLine.CollapsedEndIndex - textLine.StartIndex;
            }

            if (remainingCharactersOnThisLineToRender <= 0)
            {
                remainingCharactersOnThisLineToRender = textLine.WithoutTrailingSpaceEndIndex - textLine.StartIndex;
            }

            return remainingCharactersOnThisLineToRender;
        }

        /// <summary>
        /// draw the specified text line at the specified location on the paint surface
        /// </summary>
        /// <param name="index"></param>
        /// <param name="drawingContext"></param>
        /// <param name="location">measured in standard 96 dpi</param>
        /// <param name="collapsedTextLine">the text line that is collapsed if any, to extract text rendering information from</param>
        public void Draw(int index, DrawingContext drawingContext, PointF location, TextLine? collapsedTextLine)
        {
            Verify(index);

            int remainingCharactersOnThisLineToRender = CalculateRemainingCharactersOnLine(index, collapsedTextLine);
            
            DrawInternal(index, drawingContext, location, remainingCharactersOnThisLineToRender);
        }

        /// <summary>
        /// draw the specified text line at the specified location on the paint surface
        /// </summary>
        /// <param name="index"></param>
        /// <param name="drawingContext"></param>
        /// <param name="location">measured in standard 96 dpi</param>
        /// <param name="remainingCharactersOnThisLineToRender">the number of characters of the line to draw</param>
        public void DrawInternal(int index, DrawingContext drawingContext, PointF location, int remainingCharactersOnThisLineToRender)
        {
            Verify(index);

            FormattedTextLineContext textLine = _formattedTextLines![index];

            if (remainingCharactersOnThisLineToRender < 1)
            {
                return;
            }

            int textStart = textLine.StartIndex;
            int runOffset;
            var run = FindRunAtStringOffset(textStart, out runOffset);

            // if the runs in a paragraph have different sizes then we need to restore
            // the run to the original font before rendering additional text

            if (run == null)
            {
                // We are in trouble here:
                // This is happening FrequentlY when the text is being refreshed such as in texChanged events.
                // So we need to protect against this null reference here since soon thereafter paragraphcontextbase will be renewed
                // and update will move forward. 
                // Because _formattedTextLines[index] is a class, textLine's content should be updated but somehow is not.
                // It looks like a task is accessing formattedTextLines while another texttask is modifying it.
                return;  
            }

            int runEnd = run.Text.Length;

            // this can be a negative number
            float xOffset = textLine.LeftOffset;

            // when the text is centered in the layout region the text remains on the first line so only offset by the centering
            // when the text overflows onto a new line, extend to the left edge

            float topOffset = 0;

            // location is in standard units and is converted to measurement units. All x/y
            // arithmetic below happens in measurement units, and values are converted back only
            // when passed to Draw.
            float textY = topOffset + (float)(location.Y * StandardToMeasurementScale);

            // Ascent is negative, so this is the positive distance from the line top down to the
            // baseline.
            float baselineOffset = -textLine.Ascent;
            float textX = topOffset + xOffset + (float)(location.X * StandardToMeasurementScale);

            float width = 0;

            while (remainingCharactersOnThisLineToRender > 0)
            {
                while (runOffset < runEnd)
                {
                    int remainingCharactersInRun = runEnd - runOffset;

                    int charactersToMeasure = Math.Min(remainingCharactersOnThisLineToRender, remainingCharactersInRun);

                    UdfFont font;
                    var fontStyleContext = GetFontStyleContexForRun(run, out font);
                    // The width comes from the cached char info at the paragraph position
                    // textStart, not from re-measuring. textStart and runOffset have to advance
                    // together.
                    width = CalculateTextWidth(textStart, charactersToMeasure);

                    float adjustedY = 0;
                    // Super and subscript glyphs are shifted by the line's offsets, which were
                    // computed during vertical layout. Default glyphs use adjustedY of zero.
                    switch (font.BaselineAlignment)
                    {
                        case BaselineAlignment.Subscript:
                            adjustedY = textLine.SubScriptBaselineOffset;
                            break;
                        case BaselineAlignment.Superscript:
                            adjustedY = textLine.SuperScriptBaselineOffset;
                            break;
                    }

                    Draw(drawingContext, fontStyleContext, font, run.Font.Color, run.Text, runOffset, runOffset + charactersToMeasure,
                        textX * MeasurementToStandardScale, // convert to standard 96
                        textY * MeasurementToStandardScale, // convert to standard 96
                        (baselineOffset + adjustedY) * MeasurementToStandardScale,
                        MeasurementDPI);

                    textX += width;
                    remainingCharactersOnThisLineToRender -= charactersToMeasure;
                    textStart += charactersToMeasure;

                    // Stops before advancing runOffset, so when the line ends mid-run the outer
                    // loop ends too, because remaining is now zero.
                    if (remainingCharactersOnThisLineToRender == 0)
                    {
                        break;
                    }

                    runOffset += charactersToMeasure;
                }

                // Only moves to the next run once the current one is fully consumed. Empty runs
                // are skipped so that runEnd is never zero on the next pass.
                if (runOffset == runEnd)
                {
                    run = SkipEmptyRuns(run.NextRun);

                    if (run == null)
                    {
                        return;
                    }

                    runOffset = 0;
                    runEnd = run.Text.Length;
                }
            }
        }       
        
        [ThreadStatic]
        private static List<CharInfo>? _paragraphCharInfoTemp;

        /// <summary>
        /// Builds one CharInfo per character in paragraph order, skipping empty runs. Run numbers
        /// start at 1 and increase only for non-empty runs. The result must line up one-to-one with
        /// _paragraph.Text, because every index used in layout and drawing addresses both.
        /// </summary>
        private void SetupParagraphCharInfo()
        {
            int paragraphTextLength = _paragraph.Text.Length;

            if (_paragraphCharInfoTemp == null) _paragraphCharInfoTemp = new List<CharInfo>(512);

            var paragraphCharInfoTemp = _paragraphCharInfoTemp;

            paragraphCharInfoTemp.Clear();

            int runNumber = 0;

            foreach (RichTextRun run in _paragraph.Runs)
            {
                string text = run.Text;

                int remainingCharactersInRun = text.Length;
                if (remainingCharactersInRun == 0)
                {
                    continue;
                }

                runNumber++;

                UdfFont font;
                var fontStyleContext = GetFontStyleContexForRun(run, out font);

                int charactersToMeasure = remainingCharactersInRun;

                float[] widths = new float[text.Length];
                // Widths are measured once per run with that run's font. Each character's width is
                // later summed for line breaking instead of measuring substrings.
                fontStyleContext.GetTextWidths(text, widths);

                for (int i = 0; i < charactersToMeasure; i++)
                {
                    char ch = text[i];

                    CharType charType;

                    // Any whitespace is classed as Space, including tabs and newlines. Characters
                    // that are neither whitespace nor CJK, such as digits, punctuation and
                    // hyphens, are treated as Latin letters and so do not break mid-word.
                    if (System.Char.IsWhiteSpace(ch))
                    {
                        charType = CharType.Space;
                    }
                    else
                    {
                        if (IsJapeneseOrChineseOrKoreanCharacter(ch))
                        {
                            charType = CharType.AsianLetter;
                        }
                        else
                        {
                            // covers: hyphen and latin characters and just all other characters
                            charType = CharType.LatinLetter;
                        }
                    }

                    var baselineAlignment = font.BaselineAlignment;

                    paragraphCharInfoTemp.Add(new CharInfo()
                    {
                        RunNumber = runNumber,
                        Character = text[i],
                        CharBaselineAlignment = baselineAlignment,
                        CharType = charType,
                        CharWidth = widths[i],
                        CharFontTextMetrics = fontStyleContext
                    });
                }
            }

            // Copies the data into a fresh array and clears the shared per-thread list, so the
            // next layout on this thread starts empty.
            _paragraphCharInfo = paragraphCharInfoTemp.ToArray();

            paragraphCharInfoTemp.Clear();
        }

        private bool NoWrappingIsEnabled()
        {
            return (_wrapping == TextWrapping.NoWrap);
        }

        /// <summary>
        /// lays out the complete text by assigning newline characters to the text as it is measured against the maximum width.
        /// </summary>
        /// <param name="paragraph"></param>
        /// <param name="maxLineWidth"></param>
        /// <param name="wrapping"></param>
        /// <param name="alignment"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public void LayoutParagraph(RichTextParagraph paragraph, float maxLineWidth, TextWrapping wrapping, TextAlignment alignment)
        {
            bool forceSingleNewlineOnSpacingIssue = false;

            _state = FormattedParagraphState.NotLaidOut;

            _version = Guid.NewGuid();

            // We need to handle simple case of one run of text with no text, as it gets
            // special treatment in the text layout engine.

            if (string.IsNullOrEmpty(paragraph.Text))
            {
                // if the run has no text, then force it to have a newline in it.
                paragraph = paragraph.Clone();
                paragraph.Text = " ";

                forceSingleNewlineOnSpacingIssue = true;
            }

            _paragraph = paragraph;
            _paragraphText = paragraph.Text;

            // The font map has to be ready before char info is built, because
            // SetupParagraphCharInfo asks for per-run metrics.
            SetupFontStylesMap();
            SetupParagraphCharInfo();

            _formattedTextLines = new List<FormattedTextLineContext>();
            _alignment = alignment;
            _wrapping = wrapping;

            // Converts the limit to measurement units and adds half a unit of slack. For example,
            // 100 at a scale of 2 gives 200.5, so text measuring exactly the limit still fits
            // despite rounding.
            _maxLineWidth = (maxLineWidth * StandardToMeasurementScale) + 0.5f;

            DoLayoutParagraph();

            // Now take care of last part of simpl case where we had a run with no text, if the run
            // had no text, then force it to have a newline in it, now that we have done
            // the layout on the text, we should take it out and then return    
            // No need to process this if we forced a newline on a run with no text.
            // This is a special case. UDF supports labels with runs with no text
            // such as "&#82;Sample" which means that the first run's body consists of no text...
            // we should force a single newline on such a run so the layout is the same as the printing
            // and rendering

            if (forceSingleNewlineOnSpacingIssue)
            {
                // Shrinks the placeholder space's line to zero length. TextLength returns 0 and
                // nothing is drawn, but the line keeps the metrics of the space.
                if (_formattedTextLines != null && _formattedTextLines.Count > 0)
                {
                    _formattedTextLines[0].StartIndex = 0;
                    _formattedTextLines[0].EndIndex = 0;
                }
            }

            _state = FormattedParagraphState.LaidOut;
        }


        // private methods

        // laying out text is a 2 step process, first walk the text to find the line breaks.
        // We do this by walking through the runs and measuring the text
        // After we are done with this, we walk back through the lines again to calculate the metrics for each line
        // We have to do this because otherwise if we have runs > 1 then we do not know what the final height of the run would be
        // until we have walked through each run so we could measure the tallest one
        // The next 2 methods orchestrate these 2 steps
        // Note how we walk the text by lines, not by runs
        private void DoLayoutParagraph()
        {
            // get first run in the paragraph
            RichTextRun run = _paragraph.Runs.FirstOrDefault();

            int paragraphTextPosition = 0;

            int paragraphTextLength = _paragraphText.Length;

            // For use to disable word wrap

            bool noWrappingEnabled = NoWrappingIsEnabled();

            int lineNumber = 0;

            // Each line starts where the previous one ended. With NoWrap there is exactly one line
            // holding all the text. If a line ever came back empty, the position would not advance
            // and this loop would never end.
            do
            {
                FormattedTextLineContext textLine = DoHorizontalTextLineLayout(paragraphTextPosition);

                DoVerticalTextLineLayout(textLine);

                if (noWrappingEnabled)
                {
                    break;
                }

                // move onto the next line
                int theLengthOfCurrentLine = (textLine.EndIndex - textLine.StartIndex);
                paragraphTextPosition += theLengthOfCurrentLine;

                lineNumber++;

            } while (paragraphTextPosition < paragraphTextLength);
        }

		/// <summary>
        /// handles paragraph text that is all on the same line as well as addressing the subtleties of text spanning more than one line.
        /// Basically layoutRowTextType is divided into two parts - those runs that are on line n, and those runs that appear on n + 1.
        /// </summary>
        /// <param name="textPosition">
        /// when measuring from the start of the paragraph, this will be 0,
        /// when measuring later parts of the paragraph this will be the end of the last line (e.g. the start of this line)
        /// </param>
        /// <returns>a class that contains all the information required to render a text line</returns>
        private FormattedTextLineContext DoHorizontalTextLineLayout(int textPosition)
        {
            // if there is no wrapping then set the max size to a much bigger number so we can still get the line width
            // after we have executed the loop
            int startIndex = textPosition;
            bool noWrappingEnabled = NoWrappingIsEnabled();
            // With NoWrap the limit is 5 units wider. Breaking is also switched off below by
            // boundariesAreEnabled, so this only matters if that check changes.
            float maxWidthForWrapping = _maxLineWidth + (_wrapping == TextWrapping.NoWrap ? 5 : 0);

            // the point of both these metrics is to come up
            // with a width for the text line
            // they might differ because a text line might end in whitespace
            // but we need both measures
            float widthIncludingTrailingWhitespace = 0;
            int endIndexIncludingTrailingWhitespace = textPosition;

            float widthWithoutTrailingWhitespace = 0;
            int endIndexWithoutTrailingWhitespace = textPosition;

            float collapsedWidth = 0.0f;
            int collapsedEndIndex = textPosition;

            // These hold the line state as it was just before the current Latin word began. When a
            // word overflows, the line can be cut back to that point. They are null while no word
            // is in progress.
            float? lastWidthIncludingTrailingWhitespace = null;
            int? lastEndIndexIncludingTrailingWhitespace = null;
            float? lastWidthWithoutTrailingWhitespace = null;
            int? lastEndIndexWithoutTrailingWhitespace = null;

            CharType lastCharType = CharType.None;
            CharType lastLatinCharType = CharType.None;

            while (textPosition < _paragraphCharInfo.Length)
            {
                var charInfo = _paragraphCharInfo[textPosition];

                textPosition++;

                float charWidth = charInfo.CharWidth;

                // The first character of a line never triggers a break, so every line holds at
                // least one character even if that character alone is wider than the limit.
                bool checkBoundariesOfText = (lastCharType != CharType.None);
                bool boundariesAreEnabled = (_wrapping != TextWrapping.NoWrap);

                if (boundariesAreEnabled && checkBoundariesOfText)
                {
                    bool endOfLine = ((widthIncludingTrailingWhitespace + charWidth) > maxWidthForWrapping);

                    if (endOfLine)
                    {
                        // On the first overflow, lastLatinCharType is seeded from the previous
                        // character. Later overflows on the same line reuse it.
                        if (lastLatinCharType == CharType.None)
                        {
                            lastLatinCharType = lastCharType;
                        }

                        bool wrapText = false;

                        switch (charInfo.CharType)
                        {
                            case CharType.AsianLetter:
                                // wrap here as we don't break words loke western text
                                wrapText = true;
                                break;
                            case CharType.LatinLetter:
                                {
                                    if (lastLatinCharType == CharType.LatinLetter)
                                    {
                                        if (lastEndIndexWithoutTrailingWhitespace.HasValue)
                                        {
                                            // The word began at the line start, so there is no
                                            // earlier break point. The word stays on this line and
                                            // overflows it instead of splitting.
                                            if (lastEndIndexWithoutTrailingWhitespace.Value == startIndex)
                                            {
                                                // Don't split the word on two lines - we are only dealing with Latin scripts
                                                // width on the continuing line will become > width of the control
                                                // Best to let it extend beyond then hide so the user
                                                // doesn't get confused and then have to go back and unshow the panels
                                                break;
                                            }

                                            // Rolls the line back to just before the current word,
                                            // so the whole word moves to the next line.
                                            widthIncludingTrailingWhitespace = lastWidthIncludingTrailingWhitespace.Value;
                                            endIndexIncludingTrailingWhitespace = lastEndIndexIncludingTrailingWhitespace.Value;

                                            if (lastWidthWithoutTrailingWhitespace != null && lastEndIndexWithoutTrailingWhitespace != null)
                                            {
                                                widthWithoutTrailingWhitespace = lastWidthWithoutTrailingWhitespace.Value;
                                                endIndexWithoutTrailingWhitespace = lastEndIndexWithoutTrailingWhitespace.Value;
                                            }

                                            wrapText = true;
                                        }
                                        else
                                        {
                                            wrapText = true;
                                        }
                                    }
                                    else
                                    {
                                        wrapText = true;
                                    }
                                    break;
                                }
                            case CharType.Space:
                                {
                                    // A space overflowing right after a word also rolls back to
                                    // the word's start. This happens only when that word did not
                                    // begin the line.
                                    if (lastLatinCharType == CharType.LatinLetter)
                                    {
                                        if (lastEndIndexWithoutTrailingWhitespace.HasValue)
                                        {
                                            // Don't split the word on two lines if it starts the line - we are only dealing with Latin scripts
                                            if (lastEndIndexWithoutTrailingWhitespace.Value != startIndex)
                                            {
                                                widthIncludingTrailingWhitespace = lastWidthIncludingTrailingWhitespace.Value;

                                                widthWithoutTrailingWhitespace = lastWidthWithoutTrailingWhitespace.Value;

                                                endIndexIncludingTrailingWhitespace = lastEndIndexIncludingTrailingWhitespace.Value;

                                                endIndexWithoutTrailingWhitespace = lastEndIndexWithoutTrailingWhitespace.Value;

                                                wrapText = true;

                                                break;
                                            }
                                        }
                                        else
                                        {
                                            wrapText = true;
                                        }
                                    }

                                    // Once a space is reached, later overflows are not treated as
                                    // in the middle of a word.
                                    lastLatinCharType = CharType.Space;

                                    break;
                                }
                        }

                        if (wrapText)
                        {
                            // the character that caused the measurement to exceed the max width needs to be bumped up to the next line
                            textPosition--;
                            break;
                        }
                    }
                }

                // stash this type in a place to use when this information is need in next iteration
                lastCharType = charInfo.CharType;

                bool previousCharIsWhitespace = (charInfo.CharType == CharType.Space);

                if (charInfo.CharType == CharType.LatinLetter)
                {
                    // Snapshots only at the first letter of a word. Later letters keep the
                    // snapshot, so a rollback always returns to the word's start.
                    if (lastEndIndexIncludingTrailingWhitespace == null)
                    {
                        lastWidthIncludingTrailingWhitespace = widthIncludingTrailingWhitespace;
                        lastWidthWithoutTrailingWhitespace = widthWithoutTrailingWhitespace;
                        lastEndIndexIncludingTrailingWhitespace = endIndexIncludingTrailingWhitespace;
                        lastEndIndexWithoutTrailingWhitespace = endIndexWithoutTrailingWhitespace;
                    }
                }
                else
                {
                    lastWidthIncludingTrailingWhitespace = null;
                    lastWidthWithoutTrailingWhitespace = null;
                    lastEndIndexIncludingTrailingWhitespace = null;
                    lastEndIndexWithoutTrailingWhitespace = null;
                }

                widthIncludingTrailingWhitespace += charWidth;
                endIndexIncludingTrailingWhitespace = textPosition;

                // Only non-space characters extend the trimmed end and width. Trailing spaces
                // count toward the full width only.
                if (!previousCharIsWhitespace)
                {
                    endIndexWithoutTrailingWhitespace = textPosition;
                    widthWithoutTrailingWhitespace = widthIncludingTrailingWhitespace;

                    // these calculations are for collapsing text off the right hand edge
                    // this is different to endIndexWithoutTrailingWhitespace because it excludes the text that spills off the right edge
                    if (widthIncludingTrailingWhitespace < _maxLineWidth)
                    {
                        collapsedEndIndex = endIndexWithoutTrailingWhitespace;
                        collapsedWidth = widthWithoutTrailingWhitespace;
                    }
                }
            }

            // The line ends at the later of the two ends, so trailing spaces belong to this line
            // and the next line does not start with them. The line counts as overflowed only when
            // its trimmed width exceeds the limit.
            FormattedTextLineContext lineInfo = new FormattedTextLineContext(startIndex,
                Math.Max(endIndexWithoutTrailingWhitespace, endIndexIncludingTrailingWhitespace),
                0,
                0, // top
                0, // ascent
                0, // descent
                0, // bottom
                Math.Max(widthIncludingTrailingWhitespace, widthWithoutTrailingWhitespace),
                endIndexWithoutTrailingWhitespace,
                widthWithoutTrailingWhitespace,
                collapsedEndIndex,
                collapsedWidth,
                widthWithoutTrailingWhitespace > _maxLineWidth);

            _formattedTextLines.Add(lineInfo);

            return lineInfo;
        }

        /// <summary>
        /// Properly align the formatted text on the vertical line
        /// </summary>
        /// <param name="formattedTextLineContext"></param>
        private void DoVerticalTextLineLayout(FormattedTextLineContext formattedTextLineContext)
        {
            // A zero-length line, such as the placeholder for an empty paragraph, skips the metric
            // passes, and its metrics and LeftOffset keep their defaults.
            if (formattedTextLineContext.StartIndex == formattedTextLineContext.EndIndex)
            {
                if (_paragraphCharInfo.Count() < formattedTextLineContext.StartIndex)
                {
                    var fontMetricsInt = _paragraphCharInfo[formattedTextLineContext.StartIndex].CharFontTextMetrics;

                    formattedTextLineContext.Top = fontMetricsInt.Top - fontMetricsInt.Leading;
                    formattedTextLineContext.Ascent = fontMetricsInt.Ascent - fontMetricsInt.Leading;
                    formattedTextLineContext.Descent = fontMetricsInt.Descent;
                    formattedTextLineContext.Bottom = fontMetricsInt.Bottom;
                }
                else
                {
                    return;
                }
            }
            else
            {

                // Passes one time to compute the maximum values of Top, Ascent, Descent and Bottom
                // using the features of the fontmetrics

                {
                    int textStart = formattedTextLineContext.StartIndex;
                    int textEnd = formattedTextLineContext.EndIndex;

                    // Top and ascent are negative and grow by becoming smaller, while descent and
                    // bottom are positive and grow larger. Starting all four at 0 means no metric
                    // extends past the baseline until a character sets one.
                    float maxTop = 0;
                    float maxAscent = 0;
                    float maxDescent = 0;
                    float maxBottom = 0;

                    bool hasBaselineText = false;

                    while (textStart < textEnd)
                    {
                        var charInfo = _paragraphCharInfo[textStart];

                        float leading = charInfo.CharFontTextMetrics.Leading;

                        float top = charInfo.CharFontTextMetrics.Top - leading;
                        float ascent = charInfo.CharFontTextMetrics.Ascent - leading;
                        float descent = charInfo.CharFontTextMetrics.Descent;
                        float bottom = charInfo.CharFontTextMetrics.Bottom;

                        // Note that font metric top is a negative value, ascent also a negative value
                        // Descent and bottom are positive values.  Furthermore, the top and ascent may
                        // not be in sync with the real pixel height rendering because
                        // font metrics represents typical vertical char requirements, not the true
                        // vertical char requirements for a particular font glyph.
                        // This means that top and ascent have to be corrected after we compute them
                        // with the corrected glpyh Top and Bottom values.

                        if (charInfo.CharBaselineAlignment == PE.UDF.Enumerations.BaselineAlignment.Baseline)
                        {
                            // only characters on the normal baseline are considered here,
                            // super and sub scripts are left out of the normal font metrics.

                            // In other words, we don't allow a super or subscript to affect the
                            // baseline of the text.
                            // Super/subscripts are rendered properly but don't modify the baseline of
                            // the text. On an iPhone, super/subscripts actually modify the baseline of
                            // the text which on an automobile license (for example) make the text taller,
                            // messing up the layout (even though the it looks correct.)
                            hasBaselineText = true;

                            if (maxTop > top)
                            {
                                maxTop = top;
                            }

                            if (maxAscent > ascent)
                            {
                                maxAscent = ascent;
                            }

                            if (maxDescent < descent)
                            {
                                maxDescent = descent;
                            }

                            if (maxBottom < bottom)
                            {
                                maxBottom = bottom;
                            }
                        }

                        textStart++;
                    }


                    // Just in case we have no valid metrics, because the line consists only of
                    // super/subscripts, use the paragraph font metrics.

                    // We still use these valid values for positioning the text baseline.


                    if (!hasBaselineText)
                    {
                        // Used only when every character on the line is a super or subscript, so
                        // the line still gets a normal height from the paragraph font.
                        var fontStyleContext = GetFontStyleContexForParagraph(out UdfFont _);
                        // Since we don't have any text on the normal baseline, assign the paragraph font heights to the line heights
                        maxTop = fontStyleContext.Top - fontStyleContext.Leading;
                        maxAscent = fontStyleContext.Ascent - fontStyleContext.Leading;
                        maxDescent = fontStyleContext.Descent;
                        maxBottom = fontStyleContext.Bottom;
                    }

                    // need a different kind of iterator because iterating here may cause the paragraph
                    // context to be disposed

                    textStart = formattedTextLineContext.StartIndex;
                    textEnd = formattedTextLineContext.EndIndex;

                    float topHeight = maxAscent;
                    float descentHeight = maxDescent;

                    // Both offsets come from the baseline text only. The subscript offset is half
                    // the descent; for a descent of 6 it moves down 3. The superscript offset is
                    // two thirds of the ascent; for an ascent of -12 it gives -8, which moves up.
                    formattedTextLineContext.SubScriptBaselineOffset = descentHeight / 2.0f;
                    formattedTextLineContext.SuperScriptBaselineOffset = topHeight * 2.0f / 3.0f;

                    float subScriptOffset = formattedTextLineContext.SubScriptBaselineOffset;
                    float superScriptOffset = formattedTextLineContext.SuperScriptBaselineOffset;

                    // The second pass widens the line bounds so that shifted super and subscript
                    // glyphs fit, without moving the baseline chosen in the first pass.
                    while (textStart < textEnd)
                    {
                        var charInfo = _paragraphCharInfo[textStart];

                        var charMetrics = charInfo.CharFontTextMetrics;

                        float charTop = charMetrics.Top - charMetrics.Leading;
                        float charAscent = charMetrics.Ascent - charMetrics.Leading;
                        float charDescent = charMetrics.Descent;
                        float charBottom = charMetrics.Bottom;

                        // Note that font metric top is a negative value, ascent also a negative value
                        // Descent and bottom are positive values.  Furthermore, the top and ascent may
                        // not be in sync with the real pixel height rendering because
                        // font metrics represents typical vertical char requirements, not the true
                        // vertical char requirements for a particular font glyph.
                        // This means that top and ascent have to be corrected after we compute them
                        // with the corrected glpyh Top and Bottom values.


                        var baselineAlignment = charInfo.CharBaselineAlignment;

                        float adjustedBaseLine = 0;
                        bool adjustmentRequired = false;

                        switch (baselineAlignment)
                        {
                            case BaselineAlignment.Subscript:
                                adjustedBaseLine = subScriptOffset;
                                adjustmentRequired = true;
                                break;
                            case BaselineAlignment.Superscript:
                                adjustedBaseLine = superScriptOffset;
                                adjustmentRequired = true;
                                break;
                        }

                        if (adjustmentRequired)
                        {
                            float adjustedTop = charTop + adjustedBaseLine;
                            float adjustedAscent = charAscent + adjustedBaseLine;
                            float adjustedDescent = charDescent + adjustedBaseLine;
                            float adjustedBottom = charBottom + adjustedBaseLine;

                            if (adjustedTop < maxTop)
                            {
                                maxTop = adjustedTop;
                            }

                            if (adjustedAscent < maxAscent)
                            {
                                maxAscent = adjustedAscent;
                            }

                            if (adjustedDescent > maxDescent)
                            {
                                maxDescent = adjustedDescent;
                            }

                            if (adjustedBottom > maxBottom)
                            {
                                maxBottom = adjustedBottom;
                            }
                        }

                        textStart++;
                    }

                    // now refine the top, ascent
                    // using the feature of text bounds

                    textStart = formattedTextLineContext.StartIndex;
                    textEnd = formattedTextLineContext.EndIndex;

                    float longestWhiteSpaceTop = 0;
                    float longestWhiteSpaceBottom = 0;

                    bool first = false;

                    // Walks the line one run segment at a time and compares measured glyph bounds
                    // with the font metrics. This estimates the empty space above and below the
                    // ink.
                    while (textStart < textEnd)
                    {
                        var charInfo = _paragraphCharInfo[textStart];

                        // because of our caching algorithm
                        // this string might be substantially shorter than a single char and the measured height
                        // will be shorter than the font height
                        // but it will give us the shortest possible consistent string
                        // which allows us to measure the padding for a normal line that either leaks above or below
                        // the bottom of the text bounds (because of the way font derived metrics are measured)
                        string theString = GetRunTextUsingCharInfo(textStart, textEnd);

                        var fontMetricsInt = charInfo.CharFontTextMetrics;
                        float charTop = fontMetricsInt.Top - fontMetricsInt.Leading;
                        float charAscent = fontMetricsInt.Ascent - fontMetricsInt.Leading;
                        float charDescent = fontMetricsInt.Descent;
                        float charBottom = fontMetricsInt.Bottom;

                        // the fontMetricsBounds are a more accurate indication of the height needed to make this text look right
                        // but plain text has a slightly different layout, so we will adjust by this step value
                        var textBound = GetTextBounds(charInfo.CharFontTextMetrics, theString, 0, theString.Length);

                        // top and bottom can be both positive and negative
                        float topPadding = (float)textBound.Top;
                        float bottomPadding = (float)textBound.Bottom;

                        // by default we are not starting this on the baseline, we are starting it in the padding 
                        var baselineAlignment = charInfo.CharBaselineAlignment;


                        float adjustedBaseLine = 0;

                        switch (baselineAlignment)
                        {
                            case BaselineAlignment.Subscript:
                                adjustedBaseLine = subScriptOffset;
                                break;
                            case BaselineAlignment.Superscript:
                                adjustedBaseLine = superScriptOffset;
                                break;
                        }

                        charTop += adjustedBaseLine;
                        charAscent += adjustedBaseLine;
                        charDescent += adjustedBaseLine;
                        charBottom += adjustedBaseLine;

                        // The bounds of "X" clamp the measured ink. A segment that has only short
                        // or only low glyphs is still treated as reaching cap height and baseline.
                        var capHeightTextBound = GetTextBounds(charInfo.CharFontTextMetrics, "X", 0, 1);

                        float specialPaddingTop;
                        if ((topPadding + adjustedBaseLine) > capHeightTextBound.Top)
                        {
                            specialPaddingTop = (float)(capHeightTextBound.Top);
                        }
                        else
                        {
                            specialPaddingTop = (topPadding + adjustedBaseLine);
                        }
                        float specialPaddingTopOnOneRow = maxAscent - specialPaddingTop;

                        float specialPaddingBottom;
                        if ((bottomPadding + adjustedBaseLine) < capHeightTextBound.Bottom)
                        {
                            specialPaddingBottom = (float)(capHeightTextBound.Bottom);
                        }
                        else
                        {
                            specialPaddingBottom = (bottomPadding + adjustedBaseLine);
                        }

                        // if we get a zero height for whatever reason we need to be sure we charThisString to two non-overlapping,
                        // otherwise we run the risk of divide by 0 problems
                        if (specialPaddingBottom == 0)
                        {
                            // A zero bottom is replaced by one standard unit (1/96 inch) in
                            // measurement units.
                            specialPaddingBottom += this.MeasurementDPI * 1f / 96f;
                        }

                        float specialPaddingBottomOnOneRow = maxDescent - specialPaddingBottom;

                        if (first == false)
                        {
                            // remember these padding only applies to this line 
                            // for example, white space top could be huge
                            longestWhiteSpaceTop = specialPaddingTopOnOneRow;
                            longestWhiteSpaceBottom = specialPaddingBottomOnOneRow;

                            first = true;
                        }
                        else
                        {
                            // The top keeps the largest gap and the bottom keeps the smallest
                            // signed value across segments.
                            longestWhiteSpaceTop = Math.Max(longestWhiteSpaceTop, specialPaddingTopOnOneRow);
                            longestWhiteSpaceBottom = Math.Min(longestWhiteSpaceBottom, specialPaddingBottomOnOneRow);
                        }

                        // Jumps a whole run segment at a time. GetRunTextUsingCharInfo stops at
                        // run boundaries and at textEnd, so this lands exactly on the next
                        // segment.
                        textStart += theString.Length;
                    }

                    formattedTextLineContext.WhiteSpaceTop = Math.Abs(longestWhiteSpaceTop);
                    formattedTextLineContext.WhiteSpaceBottom = Math.Abs(longestWhiteSpaceBottom);

                    formattedTextLineContext.Top = maxTop;
                    formattedTextLineContext.Ascent = maxAscent;

                    formattedTextLineContext.Descent = maxDescent;
                    formattedTextLineContext.Bottom = maxBottom;
                }


                float leftOffset = 0.0f;

                // handle top and left text

                float controlWidth = _maxLineWidth; // can be left space too!

                // Alignment uses the width without trailing spaces, so trailing spaces do not push
                // centred or right-aligned text. The offset is clamped at 0, which makes lines
                // wider than the limit start at the left edge.
                float lineWidthOfText = formattedTextLineContext.WithoutTrailingSpaceWidth;

                switch (_alignment)
                {
                    case TextAlignment.Center:
                        {
                            leftOffset = Math.Max(0, (controlWidth - lineWidthOfText) / 2);
                            break;
                        }

                    case TextAlignment.Right:
                        {
                            leftOffset = Math.Max(0, controlWidth - lineWidthOfText);
                            break;
                        }
                }

                formattedTextLineContext.LeftOffset = leftOffset;
            }

            return;
        }
    }
}
