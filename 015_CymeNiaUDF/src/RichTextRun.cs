using System.Collections.Generic;
using System.Diagnostics;

namespace CymeNia.UDF
{
    /// <summary>
    /// A piece of text in one font.
    /// </summary>
    [DebuggerDisplay("Text = {Text}")]
    public class RichTextRun : RichTextElement, IUdfSerializable
    {
        /// <summary>
        /// Takes no room; holds a line's height and baseline where there is no text.
        /// </summary>
        public const string ZeroWidthSpace = "\u200B";

        public RichTextRun()
        {
            Text = string.Empty;
        }

        public string Text { get; set; }

        /// <summary>
        /// Takes the font of the paragraph the run is made for.
        /// </summary>
        public void CopyFrom(RichTextParagraph paragraph)
        {
            Font = (UdfFont)paragraph.Font?.Clone();
        }

        /// <summary>
        /// The paragraph whose runs hold this run, or null.
        /// </summary>
        public RichTextParagraph Parent { get; internal set; }

        /// <summary>
        /// The run after this one in its paragraph, or null.
        /// </summary>
        public RichTextRun NextRun
        {
            get { return Neighbour(1); }
        }

        /// <summary>
        /// The run before this one in its paragraph, or null.
        /// </summary>
        public RichTextRun PreviousRun
        {
            get { return Neighbour(-1); }
        }

        /// <summary>
        /// Cuts the run's text at every occurrence of one of the <paramref name="separators"/>: each
        /// occurrence becomes a piece of its own, the text between them the pieces in between. For
        /// example "a69b" split at "6" and "9" gives "a", "6", "9", "b". Empty pieces are left out.
        /// </summary>
        public static IList<string> SplitTextInRun(RichTextRun run, string[] separators)
        {
            var pieces = new List<string>();
            string text = run.Text ?? string.Empty;
            int start = 0;
            int index = 0;
            while (index < text.Length)
            {
                string separator = null;
                foreach (string candidate in separators)
                {
                    if (!string.IsNullOrEmpty(candidate) && string.CompareOrdinal(text, index, candidate, 0, candidate.Length) == 0
                        && (separator == null || candidate.Length > separator.Length))
                        separator = candidate;
                }

                if (separator == null)
                {
                    index++;
                    continue;
                }

                if (index > start)
                    pieces.Add(text.Substring(start, index - start));
                pieces.Add(separator);
                index += separator.Length;
                start = index;
            }

            if (start < text.Length)
                pieces.Add(text.Substring(start));
            return pieces;
        }

        public RichTextRun Clone()
        {
            return new RichTextRun
            {
                Text = Text,
                Font = (UdfFont)Font?.Clone()
            };
        }

        private RichTextRun Neighbour(int step)
        {
            if (Parent == null)
                return null;

            int index = Parent.Runs.IndexOf(this) + step;
            return index >= 0 && index < Parent.Runs.Count ? Parent.Runs[index] : null;
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Font = new UdfFont();
            Font.Deserialize(reader, context);
            Text = reader.ReadString();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            Font.Serialize(writer, context);
            writer.Write(Text);
        }
    }
}
