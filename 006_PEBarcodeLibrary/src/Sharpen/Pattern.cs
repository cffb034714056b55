using System.Text.RegularExpressions;

namespace Sharpen
{
    /// <summary>A compiled regular expression (Java's Pattern).
    ///     </summary>
    public class Pattern
    {
        private readonly Regex regex;

        private Pattern(string regex)
        {
            this.regex = new Regex(regex);
        }

        public static Pattern Compile(string regex)
        {
            return new Pattern(regex);
        }

        /// <summary>True when the whole input matches the regular expression.
        ///     </summary>
        public static bool Matches(string regex, string input)
        {
            return Compile(regex).Matcher(input).Matches();
        }

        public Matcher Matcher(string input)
        {
            return new Matcher(regex, input);
        }
    }
}
