using System;

namespace CymeNia.UDF.Databinding.DateTimeData
{
    /// <summary>
    /// One piece of a date/time expression: a format command or literal text. A token covers
    /// <see cref="Length"/> characters of the expression's format, starting at
    /// <see cref="StartIndex"/>.
    /// </summary>
    public abstract class DateTimeToken : IUdfSerializable
    {
        protected DateTimeToken(string text, int startIndex)
        {
            Text = text ?? string.Empty;
            StartIndex = startIndex;
        }

        /// <summary>
        /// Written before each token so the reader knows which kind to make.
        /// </summary>
        public abstract Guid TypeId { get; }

        /// <summary>
        /// The token as it stands in the format.
        /// </summary>
        public string Text { get; protected set; }

        public int StartIndex { get; set; }

        public int Length
        {
            get { return Text.Length; }
        }

        /// <summary>
        /// What the token shows.
        /// </summary>
        public abstract string Value { get; }

        public abstract DateTimeToken Clone();

        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Text = reader.ReadString();
        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(Text);
        }
    }
}
