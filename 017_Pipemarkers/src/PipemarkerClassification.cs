/*
 * Holds one contents category together with its pipe contents and the color norms allowed for it.
 * ToString returns the category, so list controls show it directly. Neither constructor sets
 * DefaultColorScheme, so it keeps its default value until assigned.
 */
using System.Collections.Generic;

namespace Pipemarkers
{
    public class PipemarkerClassification
    {
        public string ContentsCategory { get; set; }
        public List<string> PipeContents { get; set; }
        public List<PipemarkerColorNorm> ColorNorms { get; set; }
        public PipemarkerColorScheme DefaultColorScheme { get; set; }

        public PipemarkerClassification(string contentsCategory, List<string> pipeContents, List<PipemarkerColorNorm> colorNorms)
            : this()
        {
            ContentsCategory = contentsCategory;
            PipeContents = pipeContents;
            ColorNorms = colorNorms;
        }

        public PipemarkerClassification() { }

        public override string ToString()
        {
            return ContentsCategory;
        }
    }
}
