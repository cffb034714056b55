using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF.Databinding.DateTimeData
{
    /// <summary>
    /// A date/time format made of tokens, read left to right.
    /// </summary>
    public class DateTimeExpression : IEnumerable<DateTimeToken>
    {
        public DateTimeExpression()
        {
            Tokens = new List<DateTimeToken>();
        }

        public List<DateTimeToken> Tokens { get; private set; }

        /// <summary>
        /// The text the expression shows: the values of its tokens one after the other.
        /// </summary>
        public string Value
        {
            get { return string.Concat(Tokens.Select(t => t.Value)); }
        }

        /// <summary>
        /// The format the expression is written in: its tokens' texts (commands and literals) one
        /// after the other.
        /// </summary>
        public string Format
        {
            get { return string.Concat(Tokens.Select(t => t.Text)); }
        }

        /// <summary>
        /// Whether the other expression is written with the same tokens, in the same order, whatever
        /// dates its commands hold.
        /// </summary>
        public bool CommandsEqual(DateTimeExpression other)
        {
            return other != null &&
                   Tokens.Select(t => (t.TypeId, t.Text)).SequenceEqual(other.Tokens.Select(t => (t.TypeId, t.Text)));
        }

        /// <summary>
        /// The text the expression shows, as the date format picker lists it.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }

        public void AddToken(DateTimeToken token)
        {
            Tokens.Add(token);
        }

        public DateTimeExpression Clone()
        {
            var expression = new DateTimeExpression();
            expression.Tokens.AddRange(Tokens.Select(t => t.Clone()));
            return expression;
        }

        public IEnumerator<DateTimeToken> GetEnumerator()
        {
            return Tokens.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
