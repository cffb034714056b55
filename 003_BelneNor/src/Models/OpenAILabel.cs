/*
 * Carries a label's text lines, alignment, copy and serial-number settings, length, repeat count
 * and wrap flag; Copies and SerialIncrement start at 1 and Textlines starts as an empty list.
 */
using CymeNia.LabelPartsDB;
using System.Collections.Generic;

namespace BelneNor.Models
{
    public class OpenAILabel
    {
        public string TextAlignment { get; set; }

        public List<string> Textlines { get; set; } = new List<string>();

        public int Copies { get; set; } = 1;

        public int SerialIncrement { get; set; } = 1;

        public string SerialStart { get; set; }

        public string SerialEnd { get; set; }

        public double Length { get; set; }
        public int RepeatCount { get; set; }
        public bool IsWrap { get; set; }
    }
}
