using System.Text.RegularExpressions;

namespace Sharpen
{
    /// <summary>Matches a pattern against one input (Java's Matcher): after <see cref="Matches"/>,
    ///     <see cref="Group"/> and <see cref="Start"/> tell about the match.
    ///     </summary>
    public class Matcher
    {
        private readonly Regex regex;
        private readonly string input;
        private Match match;

        internal Matcher(Regex regex, string input)
        {
            this.regex = regex;
            this.input = input;
        }

        /// <summary>True when the whole input matches.
        ///     </summary>
        public bool Matches()
        {
            match = new Regex(@"\A(?:" + regex + @")\z", regex.Options).Match(input);
            return match.Success;
        }

        /// <returns>The text the group matched, or null when it took part in no match.</returns>
        public string Group(int group)
        {
            Group g = match.Groups[group];
            return g.Success ? g.Value : null;
        }

        /// <returns>Where the group's match starts, or -1.</returns>
        public int Start(int group)
        {
            Group g = match.Groups[group];
            return g.Success ? g.Index : -1;
        }
    }
}
