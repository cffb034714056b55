/*
 * Holds a design count and a list of string-keyed header dictionaries.
 */
using System.Collections.Generic;

namespace BelneNor.Models
{
    public class MultiPartFileInfo
    {
        public int NumberOfDesigns { get; set; }
        public List<Dictionary<string, string>> Headers { get; set; }
    }
}
