/*
 * Holds a fixed table from brace-wrapped names to single characters, and uses it to strip those
 * characters out of a string. The static constructor fills the table once, before first use.
 * RemoveEscapeSequences only reads the table, and it looks at the table's values, never at its
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PE.BarcodeLibrary
{
    public class BarcodeUtil
    {
        private static readonly IDictionary<string, string> _dictionary;
        
        static BarcodeUtil()
        {
            // Keys {NUL} to {US} and {DEL} map to the ASCII control codes 0–31 and 127. The other
            // keys map to single characters high in the 16-bit range, and every value in the table
            // is distinct.
            _dictionary = new Dictionary<string, string>
            {
                { "{NUL}", ((char)0).ToString() },
                { "{SOH}", ((char)1).ToString() },
                { "{STX}", ((char)2).ToString() },
                { "{ETX}", ((char)3).ToString() },
                { "{EOT}", ((char)4).ToString() },
                { "{ENQ}", ((char)5).ToString() },
                { "{ACK}", ((char)6).ToString() },
                { "{BEL}", ((char)7).ToString() },
                { "{BS}", ((char)8).ToString() },
                { "{HT}", ((char)9).ToString() },
                { "{LF}", ((char)10).ToString() },
                { "{VT}", ((char)11).ToString() },
                { "{FF}", ((char)12).ToString() },
                { "{CR}", ((char)13).ToString() },
                { "{SO}", ((char)14).ToString() },
                { "{SI}", ((char)15).ToString() },
                { "{DLE}", ((char)16).ToString() },
                { "{DC1}", ((char)17).ToString() },
                { "{DC2}", ((char)18).ToString() },
                { "{DC3}", ((char)19).ToString() },
                { "{DC4}", ((char)20).ToString() },
                { "{NAK}", ((char)21).ToString() },
                { "{SYN}", ((char)22).ToString() },
                { "{ETB}", ((char)23).ToString() },
                { "{CAN}", ((char)24).ToString() },
                { "{EM}", ((char)25).ToString() }, 
                { "{SUB}", ((char)26).ToString() }, 
                { "{ESC}", ((char)27).ToString() }, 
                { "{FS}", ((char)28).ToString() }, 
                { "{GS}", ((char)29).ToString() }, 
                { "{RS}", ((char)30).ToString() }, 
                { "{US}", ((char)31).ToString() }, 
                { "{DEL}", ((char)127).ToString() }, 
                { "{SHIFT}", ((char)65280).ToString() }, 
                { "{FNC1}", ((char)65281).ToString() }, 
                { "{FNC2}", ((char)65282).ToString() }, 
                { "{FNC3}", ((char)65283).ToString() }, 
                { "{FNC4}", ((char)65284).ToString() }, 
                { "{START}", ((char)65432).ToString() }, 
                { "{STOP}", ((char)65433).ToString() }, 
                { "{STARTA}", ((char)65285).ToString() }, 
                { "{STARTB}", ((char)65286).ToString() }, 
                { "{STARTC}", ((char)65287).ToString() }, 
                { "{SWITCHA}", ((char)65288).ToString() }, 
                { "{SWITCHB}", ((char)65289).ToString() }, 
                { "{SWITCHC}", ((char)65290).ToString() } 
            };
        }

        /// <summary>
        /// Returns the input with every table character removed; null or empty input gives an empty
        /// string. The names are left alone, so "{STX}AB" comes back unchanged, while "A" + (char)2
        /// + "B" becomes "AB".
        /// </summary>
        public static string RemoveEscapeSequences(string inAdd)
        {
            if (string.IsNullOrEmpty(inAdd)) return string.Empty;
            var sb = new StringBuilder(inAdd);
            foreach (var src in _dictionary.Values)
            {
                // The test searches the original string, which the builder never changes, so
                // Replace runs only for characters that are present; ordinal comparison matches
                // exact code units.
                var i = inAdd.IndexOf(src, StringComparison.Ordinal);
                if (i != -1)
                {
                    sb.Replace(src, string.Empty);
                }
            }
            
            return sb.ToString();
        }
    }
}
