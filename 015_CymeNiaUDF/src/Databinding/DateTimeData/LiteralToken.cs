/*
 * Shows its text unchanged whatever the date, so increments never affect it; the adapter passes
 * its value straight through.
 */
using System;

namespace CymeNia.UDF.Databinding.DateTimeData
{
    /// <summary>
    /// Text shown as it is, between the date and time commands.
    /// </summary>
    public class LiteralToken : DateTimeToken
    {
        /// <summary>
        /// Written before each literal's fields so the reader makes a LiteralToken.
        /// </summary>
        public static readonly Guid TokenGuid = new Guid("4E2A7C90-1B6D-4F38-9D05-C3A8E6B1F274");

        public LiteralToken(string text, int startIndex)
            : base(text, startIndex)
        {
        }

        public override Guid TypeId
        {
            get { return TokenGuid; }
        }

        public override string Value
        {
            get { return Text; }
        }

        public override DateTimeToken Clone()
        {
            return new LiteralToken(Text, StartIndex);
        }
    }
}
