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

        public RichTextRun Clone()
        {
            return new RichTextRun
            {
                Text = Text,
                Font = (UdfFont)Font?.Clone()
            };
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
