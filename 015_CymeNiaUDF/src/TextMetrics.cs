namespace CymeNia.UDF
{
    /// <summary>
    /// Class TextMetrics.
    /// </summary>
    public class TextMetrics
    {
        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        public double Width { get; set; }
        /// <summary>
        /// Gets or sets the width of the wrap.
        /// </summary>
        /// <value>The width of the wrap.</value>
        public double WrapWidth { get; set; }
        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public double Height { get; set; }
        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        /// <value>The start.</value>
        public double Start { get; set; }

        /// <summary>
        /// Gets or sets the topwhitespace height
        /// </summary>
        /// <value>The Top whitespace</value>
        public double TopWhitespace { get; set; }

        /// <summary>
        /// Gets or sets the bottomwhitespace height
        /// </summary>
        /// <value>The Bottom whitespace</value>
        public double BottomWhitespace { get; set; }

        /// <summary>
        /// Class TextMetrics.
        /// </summary>
        public TextMetrics()
        {
            // Start begins at double.MaxValue, so the first smaller value that is compared against
            // it will replace it.
            this.Start = double.MaxValue;
        }
    }
}
