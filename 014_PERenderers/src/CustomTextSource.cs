/*
 * Carries one settable RichTextParagraph, which neither constructor assigns, so it stays null
 * until set.
 */
using System.Drawing;
using Microsoft.Maui.Controls;
using CymeNia.UDF;

namespace PE.Renderers
{
    public class CustomTextSource
    {
        public CustomTextSource()
        {
        }

        public CustomTextSource(Brush brushFG, Brush brushBG)  
        {
        }
        public RichTextParagraph RichTextParagraph { get; set; }
    }
}
