using System.Collections.Generic;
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
            Runs = new List<RichTextRun>();
        }

        public List<RichTextRun> Runs { get; private set; }

        public TextAlignment TextAlignment { get; set; }

        /// <summary>
        /// Space between the lines of the paragraph, in dots (96 to the inch); 0 is the font's own.
        /// </summary>
        public double LineSpacing { get; set; }

        public string Text
        {
            get { return string.Concat(Runs.Select(r => r.Text)); }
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
