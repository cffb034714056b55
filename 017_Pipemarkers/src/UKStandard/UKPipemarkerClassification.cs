/*
 * UK classification: the base gets no color-norm list, the basic id color becomes the default
 * scheme, and two safety colors are set afterwards within the assembly.
 */
using System.Collections.Generic;

namespace Pipemarkers.UKStandard
{
    public class UKPipemarkerClassification : PipemarkerClassification
    {
        public PipemarkerColorNorm SafetyAndCodeColorOne { get; internal set; }
        public PipemarkerColorNorm SafetyAndCodeColorTwo { get; internal set; }

        public UKPipemarkerClassification(string contentsCategory, List<string> pipeContents, PipemarkerColorScheme basicIdColor)
            : base(contentsCategory, pipeContents, (List<PipemarkerColorNorm>)null)
        {
            DefaultColorScheme = basicIdColor;
        }
    }
}
