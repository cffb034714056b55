/*
 * Holds one user-defined UK classification: a category, a basic color id and at most two safety
 * color ids. The constructor assigns the slots from the count of ids it is given.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Pipemarkers.UKStandard
{
    public class CustomUKPipemarkersClassification
    {
        public Guid BasicColor { get; set; }
        public Guid SafetyColorOne { get; set; }
        public Guid SafetyColorTwo { get; set; }
        public string Category { get; set; }
        public CustomUKPipemarkersClassification(string category, Guid basicColor, IList<Guid> safetyColors)
        {
            Category = category;
            BasicColor = basicColor;
            switch (safetyColors.Count())
            {
                case 1:
                    SafetyColorOne = safetyColors.First();
                    SafetyColorTwo = Guid.Empty;
                    break;
                case 2:
                    SafetyColorOne = safetyColors.First();
                    SafetyColorTwo = safetyColors.Last();
                    break;
                // Any count other than one or two, such as zero or three, leaves both slots as
                // Guid.Empty, which the XML writer treats as an absent color.
                default:
                    SafetyColorOne = Guid.Empty;
                    SafetyColorTwo = Guid.Empty;
                    break;
            }
        }
    }
}
