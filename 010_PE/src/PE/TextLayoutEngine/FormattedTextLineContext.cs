/*
 * Per-line and per-character layout records used by the layout engine. A FormattedTextLineContext
 * is created during horizontal layout with a character range, widths and collapse data, but with
 * zero vertical metrics. Vertical layout then fills in Top, Ascent, Descent, Bottom, white space
 * and script offsets on the same instance. CharInfo holds one measured character of the paragraph
 * text, and the lines index into the array of them.
 */
namespace PE.TextLayoutEngine
{
    public class FormattedTextLineContext
    {
        private int _startIndex = 0;
        /// <summary>
        /// Exclusive end of the line's character range, so the line length is EndIndex minus
        /// StartIndex.
        /// </summary>
        private int _endIndex;
        private float _leftOffset;
        private float _top;
        private float _ascent;
        private float _descent;
        private float _bottom;
        public float _width;
        public float _withoutTrailingSpaceWidth;
        /// <summary>
        /// End of the line without trailing whitespace; Collapse overwrites it with the collapsed
        /// end.
        /// </summary>
        private int _withoutTrailingSpaceEndIndex;
        private bool _hasOverflowed;
        /// <summary>
        /// End and width of the longest prefix whose width stays below the maximum line width, used
        /// to cut text that spills off the right edge.
        /// </summary>
        private int _collapsedEndIndex;
        private float _collapsedWidth;
        /// <summary>
        /// False from the constructor and set only by Collapse; nothing resets it.
        /// </summary>
        private bool _hasCollapsed;

        public FormattedTextLineContext(int startIndex,
            int endIndex,
            float leftOffset,
            float top,
            float ascent,
            float descent,
            float bottom,
            float width,
            int withoutTrailingSpaceEndIndex,
            float withoutTrailingSpaceWidth,
            int collapsedEndIndex,
            float collapsedWidth,
            bool hasOverflowed)
        {
            _startIndex = startIndex;
            _endIndex = endIndex;
            _leftOffset = leftOffset;
            _top = top;
            _ascent = ascent;
            _descent = descent;
            _bottom = bottom;
            _width = width;
            _withoutTrailingSpaceWidth = withoutTrailingSpaceWidth;
            _withoutTrailingSpaceEndIndex = withoutTrailingSpaceEndIndex;
            _collapsedEndIndex = collapsedEndIndex;
            _collapsedWidth = collapsedWidth;
            _hasOverflowed = hasOverflowed;
        }

        public int StartIndex
        {
            get
            {
                return _startIndex;
            }

            set
            {
                _startIndex = value;
            }
        }

        public int EndIndex
        {
            get
            {
                return _endIndex;
            }

            set
            {
                _endIndex = value;
            }
        }

        public float LeftOffset
        {
            get
            {
                return _leftOffset;
            }

            set
            {
                _leftOffset = value;
            }
        }

        public float Top
        {
            get
            {
                return _top;
            }

            set
            {
                _top = value;
            }
        }

        public float Ascent
        {
            get
            {
                return _ascent;
            }

            set
            {
                _ascent = value;
            }
        }

        public float Descent
        {
            get
            {
                return _descent;
            }

            set
            {
                _descent = value;
            }
        }

        public float Bottom
        {
            get
            {
                return _bottom;
            }

            set
            {
                _bottom = value;
            }
        }

        public float BaseLineOffset { get; set; }

        public float WhiteSpaceTop { get; set; }

        public float WhiteSpaceBottom { get; set; }

        /// <summary>
        /// Ascent is negative and descent positive in these metrics, so the difference is the full
        /// height, e.g. ascent -12 and descent 4 give 16.
        /// </summary>
        public float Height
        {
            get
            {
                return _descent - _ascent;
            }
        }

        public float Width
        {
            get
            {
                return _width;
            }
        }

        public float WithoutTrailingSpaceWidth
        {
            get
            {
                return _withoutTrailingSpaceWidth;
            }
        }

        public int WithoutTrailingSpaceEndIndex
        {
            get
            {
                return _withoutTrailingSpaceEndIndex;
            }
        }

        public bool HasOverflowed
        {
            get
            {
                return _hasOverflowed;
            }
        }

        public int CollapsedEndIndex
        {
            get
            {
                return _collapsedEndIndex;
            }
        }

        public float CollapsedWidth
        {
            get
            {
                return _collapsedWidth;
            }
        }

        public bool HasCollapsed
        {
            get
            {
                return _hasCollapsed;
            }
        }

        public float SuperScriptBaselineOffset { get; set; }

        public float SubScriptBaselineOffset { get; set; }

        /// <summary>
        /// Makes later draws stop at the collapsed end. The original trailing-space end and width
        /// are replaced and cannot be recovered. A second call changes nothing.
        /// </summary>
        public void Collapse()
        {
            _withoutTrailingSpaceEndIndex = _collapsedEndIndex;
            _withoutTrailingSpaceWidth = _collapsedWidth;
            _hasCollapsed = true;
        }
    }

    /// <summary>
    /// One entry per character of the non-empty runs, in paragraph order, so paragraph offsets
    /// index it directly.
    /// </summary>
    public struct CharInfo
    {
        public char Character { get; set; }

        public float CharWidth { get; set; }

        public CharType CharType { get; set; }

        public ITextMetrics CharFontTextMetrics { get; set; }

        public PE.UDF.Enumerations.BaselineAlignment CharBaselineAlignment { get; set; }

        /// <summary>
        /// Starts at 1 and increases for each non-empty run; consecutive equal values let callers
        /// rebuild a run's text from the characters.
        /// </summary>
        public int RunNumber { get; set; }
    }

}
