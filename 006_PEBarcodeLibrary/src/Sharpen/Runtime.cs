using System.Text;

namespace Sharpen
{
    public static class Runtime
    {
        /// <summary>The characters from <paramref name="begin"/> up to (not including) <paramref name="end"/>.
        ///     </summary>
        public static string Substring(string text, int begin, int end)
        {
            return text.Substring(begin, end - begin);
        }

        public static string Substring(string text, int begin)
        {
            return text.Substring(begin);
        }

        /// <summary>The string's bytes in UTF-8.
        ///     </summary>
        public static byte[] GetBytesForString(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }
    }
}
