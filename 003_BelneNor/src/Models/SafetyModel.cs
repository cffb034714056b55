/*
 * Holds the choices for one safety label: the layout name, element ids, header language and image,
 * three rich-text lines, custom header text, text box count and ribbon color.
 */
using Newtonsoft.Json;
using CymeNia.UDF;

namespace BelneNor.Models
{
    public class SafetyModel
    {
        /// <summary>
        /// A new model uses this layout until another is assigned.
        /// </summary>
        public string LayoutName { get; set; } = "FullHeaderLeftSvgRightText_1";
        public string GraphicHeaderID { get; set; }
        public string CustomHeaderID { get; set; }
        public string IconID { get; set; }
        public string TextBoxID1of1 { get; set; }
        public string TextBoxID1of2 { get; set; }
        public string TextBoxID1of3 { get; set; }
        public string TextBoxID2of2 { get; set; }
        public string TextBoxID2of3 { get; set; }
        public string TextBoxID3of3 { get; set; }
        public string HeaderLanguage { get; set; }
        public string HeaderImageFilePath { get; set; }
        public bool HeaderMonochrome { get; set; }
        public string SVGImageFilePath { get; set; }
        public RichTextDocument FirstLineText { get; set; }
        public RichTextDocument SecondLineText { get; set; }
        public RichTextDocument ThirdLineText { get; set; }
        public RichTextDocument CustomHeaderText { get; set; }
        public int NumberOfTextBoxes { get; set; }
        public string YNumber { get; set; }
        /// <summary>
        /// FromArgb(255, 0, 0, 0) is fully opaque black; this is a System.Drawing color, not the
        /// MAUI color used by SafetyLayout.FrameColor.
        /// </summary>
        public System.Drawing.Color RibbonColor { get; set; } = System.Drawing.Color.FromArgb(255, 0,0,0);
    }
}
