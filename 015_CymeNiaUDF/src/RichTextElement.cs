namespace CymeNia.UDF
{
    /// <summary>
    /// The part of rich text that carries a font: a run, a paragraph or the whole document.
    /// </summary>
    public abstract class RichTextElement
    {
        protected RichTextElement()
        {
            Font = new UdfFont();
        }

        public UdfFont Font { get; set; }
    }
}
