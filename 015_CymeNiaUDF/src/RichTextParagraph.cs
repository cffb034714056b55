using System;
using System.Linq;
using PE.UDF.Enumerations;

namespace CymeNia.UDF
{
    /// <summary>
    /// A line of rich text: its runs and its alignment. The paragraph's own font sizes an empty
    /// line.
    /// </summary>
    public class RichTextParagraph : RichTextElement, IUdfSerializable
    {
        public RichTextParagraph()
        {
            Runs = new RichTextRunCollection(this);
            LineSpacing = double.NaN;
        }

        public RichTextParagraph(TextAlignment textAlignment) : this()
        {
            TextAlignment = textAlignment;
        }

        public RichTextRunCollection Runs { get; private set; }

        public TextAlignment TextAlignment { get; set; }

        /// <summary>
        /// Extra space, in dots, below the paragraph (negative draws the next one closer). NaN, the
        /// default, means none is set.
        /// </summary>
        public double LineSpacing { get; set; }

        /// <summary>
        /// The text of the runs. Setting it leaves one run with the text, in the first run's font
        /// (the paragraph's font when there is no run).
        /// </summary>
        public string Text
        {
            get { return string.Concat(Runs.Select(r => r.Text)); }
            set
            {
                UdfFont font = Runs.FirstOrDefault()?.Font ?? Font;
                Runs.Clear();
                Runs.Add(new RichTextRun { Font = (UdfFont)font?.Clone(), Text = value ?? string.Empty });
            }
        }

        /// <summary>
        /// Takes the font and alignment of the document the paragraph is made for.
        /// </summary>
        public void CopyFrom(RichTextDocument document)
        {
            Font = (UdfFont)document.Font?.Clone();
            TextAlignment = document.TextAlignment;
        }

        public RichTextParagraph Clone()
        {
            var paragraph = new RichTextParagraph
            {
                Font = (UdfFont)Font?.Clone(),
                TextAlignment = TextAlignment,
                LineSpacing = LineSpacing
            };
            paragraph.Runs.AddRange(Runs.Select(r => r.Clone()));
            return paragraph;
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Font = new UdfFont();
            Font.Deserialize(reader, context);
            TextAlignment = (TextAlignment)reader.ReadInt32();
            LineSpacing = reader.ReadDouble();
            int count = reader.ReadInt32();
            Runs.Clear();
            for (int i = 0; i < count; i++)
            {
                var run = new RichTextRun();
                run.Deserialize(reader, context);
                Runs.Add(run);
            }
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            Font.Serialize(writer, context);
            writer.Write((int)TextAlignment);
            writer.Write(LineSpacing);
            writer.Write(Runs.Count);
            foreach (RichTextRun run in Runs)
                run.Serialize(writer, context);
        }
    }
}
