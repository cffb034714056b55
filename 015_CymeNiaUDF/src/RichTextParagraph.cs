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

        public RichTextParagraph(TextAlignment textAlignment) : this()
        {
            TextAlignment = textAlignment;
        }

        public List<RichTextRun> Runs { get; private set; }

        public TextAlignment TextAlignment { get; set; }

        public string Text
        {
            get { return string.Concat(Runs.Select(r => r.Text)); }
        }

        public RichTextParagraph Clone()
        {
            var paragraph = new RichTextParagraph
            {
                Font = (UdfFont)Font?.Clone(),
                TextAlignment = TextAlignment
            };
            paragraph.Runs.AddRange(Runs.Select(r => r.Clone()));
            return paragraph;
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Font = new UdfFont();
            Font.Deserialize(reader, context);
            TextAlignment = (TextAlignment)reader.ReadInt32();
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
            writer.Write(Runs.Count);
            foreach (RichTextRun run in Runs)
                run.Serialize(writer, context);
        }
    }
}
