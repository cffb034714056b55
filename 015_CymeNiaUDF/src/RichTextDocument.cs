using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PE.UDF.Enumerations;

namespace CymeNia.UDF
{
    /// <summary>
    /// Formatted text: paragraphs of runs. The document's own font is the one new text takes when
    /// there is no run to take it from.
    /// </summary>
    [DebuggerDisplay("Text = {Text}")]
    public class RichTextDocument : RichTextElement, IUdfSerializable, ICloneable
    {
        private static readonly string[] LineBreaks = { "\r\n", "\n", "\r" };

        public RichTextDocument()
        {
            Paragraphs = new List<RichTextParagraph>();
        }

        public List<RichTextParagraph> Paragraphs { get; private set; }

        private TextAlignment m_textAlignment;

        /// <summary>
        /// The document's own alignment: setting it aligns every paragraph there is, and paragraphs
        /// made later from <see cref="Text"/> with no paragraph to copy take it.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return m_textAlignment; }
            set
            {
                m_textAlignment = value;
                foreach (RichTextParagraph paragraph in Paragraphs)
                    paragraph.TextAlignment = value;
            }
        }

        /// <summary>
        /// How much, in dots, auto-fit has changed the largest font size of the text from the size
        /// it was given (negative when it shrank the text). 0 when the text has its own size.
        /// </summary>
        public double AutoSizeDelta { get; set; }

        /// <summary>
        /// The plain text, one line per paragraph. Setting it keeps the look of the first
        /// paragraph and its first run: every line becomes a paragraph like it with one run like it.
        /// </summary>
        public string Text
        {
            get { return string.Join(Environment.NewLine, Paragraphs.Select(p => p.Text)); }
            set
            {
                RichTextParagraph patternParagraph = Paragraphs.FirstOrDefault();
                RichTextRun patternRun = patternParagraph?.Runs.FirstOrDefault();
                UdfFont runFont = patternRun?.Font ?? patternParagraph?.Font ?? Font;

                Paragraphs.Clear();
                foreach (string line in (value ?? string.Empty).Split(LineBreaks, StringSplitOptions.None))
                {
                    var paragraph = new RichTextParagraph
                    {
                        Font = (UdfFont)(patternParagraph?.Font ?? Font).Clone(),
                        TextAlignment = patternParagraph?.TextAlignment ?? TextAlignment
                    };
                    paragraph.Runs.Add(new RichTextRun { Font = (UdfFont)runFont.Clone(), Text = line });
                    Paragraphs.Add(paragraph);
                }
            }
        }

        public bool IsEmpty
        {
            get { return Paragraphs.All(p => p.Runs.All(r => string.IsNullOrEmpty(r.Text))); }
        }

        /// <summary>
        /// Puts every subscript or superscript part of the text (document, paragraph or run) back on
        /// the baseline.
        /// </summary>
        public void RemoveSuperAndSubScript()
        {
            foreach (UdfFont font in new[] { Font }.Concat(Paragraphs.SelectMany(p => new[] { p.Font }.Concat(p.Runs.Select(r => r.Font)))))
            {
                if (font != null && (font.BaselineAlignment == BaselineAlignment.Subscript || font.BaselineAlignment == BaselineAlignment.Superscript))
                    font.BaselineAlignment = BaselineAlignment.Baseline;
            }
        }

        /// <summary>
        /// Gives <paramref name="target"/> this document's look while it keeps its own text: its
        /// fonts and alignments are taken paragraph for paragraph and run for run; where the target
        /// has more, the last ones of this document are used again.
        /// </summary>
        public void RestoreFormatingTo(RichTextDocument target)
        {
            target.Font = (UdfFont)Font.Clone();
            target.TextAlignment = TextAlignment;
            if (Paragraphs.Count == 0)
                return;

            for (int p = 0; p < target.Paragraphs.Count; p++)
            {
                RichTextParagraph source = Paragraphs[Math.Min(p, Paragraphs.Count - 1)];
                RichTextParagraph paragraph = target.Paragraphs[p];
                paragraph.Font = (UdfFont)source.Font.Clone();
                paragraph.TextAlignment = source.TextAlignment;
                paragraph.LineSpacing = source.LineSpacing;

                for (int r = 0; r < paragraph.Runs.Count; r++)
                {
                    UdfFont font = source.Runs.Count > 0 ? source.Runs[Math.Min(r, source.Runs.Count - 1)].Font : source.Font;
                    paragraph.Runs[r].Font = (UdfFont)font.Clone();
                }
            }
        }

        /// <summary>
        /// Makes the text one line: the runs of every later paragraph are moved to the end of the
        /// first, a space standing where each paragraph break was.
        /// </summary>
        public void CollapseDownToOneParagraph()
        {
            if (Paragraphs.Count < 2)
                return;

            RichTextParagraph first = Paragraphs[0];
            foreach (RichTextParagraph paragraph in Paragraphs.Skip(1).ToList())
            {
                RichTextRun lastRun = first.Runs.LastOrDefault();
                first.Runs.Add(new RichTextRun { Font = (UdfFont)(lastRun?.Font ?? first.Font).Clone(), Text = " " });
                foreach (RichTextRun run in paragraph.Runs.ToList())
                {
                    paragraph.Runs.Remove(run);
                    first.Runs.Add(run);
                }
            }

            Paragraphs.RemoveRange(1, Paragraphs.Count - 1);
        }

        public RichTextDocument Clone()
        {
            var document = new RichTextDocument { Font = (UdfFont)Font?.Clone(), TextAlignment = TextAlignment, AutoSizeDelta = AutoSizeDelta };
            document.Paragraphs.AddRange(Paragraphs.Select(p => p.Clone()));
            return document;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Equal documents have the same paragraphs with the same alignment and runs of the same
        /// text in equal fonts.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            if (!(obj is RichTextDocument other) || other.Paragraphs.Count != Paragraphs.Count || !Equals(other.Font, Font) || other.TextAlignment != TextAlignment)
                return false;

            for (int p = 0; p < Paragraphs.Count; p++)
            {
                RichTextParagraph mine = Paragraphs[p];
                RichTextParagraph theirs = other.Paragraphs[p];
                if (mine.TextAlignment != theirs.TextAlignment || !mine.LineSpacing.Equals(theirs.LineSpacing) || mine.Runs.Count != theirs.Runs.Count)
                    return false;

                for (int r = 0; r < mine.Runs.Count; r++)
                {
                    if (mine.Runs[r].Text != theirs.Runs[r].Text || !Equals(mine.Runs[r].Font, theirs.Runs[r].Font))
                        return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            return Text.GetHashCode();
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Font = new UdfFont();
            Font.Deserialize(reader, context);
            m_textAlignment = (TextAlignment)reader.ReadInt32();
            AutoSizeDelta = reader.ReadDouble();
            int count = reader.ReadInt32();
            Paragraphs.Clear();
            for (int i = 0; i < count; i++)
            {
                var paragraph = new RichTextParagraph();
                paragraph.Deserialize(reader, context);
                Paragraphs.Add(paragraph);
            }
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            Font.Serialize(writer, context);
            writer.Write((int)TextAlignment);
            writer.Write(AutoSizeDelta);
            writer.Write(Paragraphs.Count);
            foreach (RichTextParagraph paragraph in Paragraphs)
                paragraph.Serialize(writer, context);
        }
    }
}
