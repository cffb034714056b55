/*
 * Pairs a safety header with a culture and image file, and derives the drawer text and a color
 * image file name.
 */
using BelneNor.ExtensionMethods;
using Microsoft.Maui.Graphics.Platform;

namespace BelneNor.Models
{
    public class SafetyHeaderData
    {
        public SafetyHeader SafetyHeader { get; set; }
        public string LocalizedHeaderTextToShowInTheDrawer => this.SafetyHeader.ToString().Localize();
        public string Culture { get; set; }
        public string HeaderImageFile { get; set; }
        /// <summary>
        /// "Caution.svg" becomes "Caution Color.svg"; any directory part is dropped.
        /// </summary>
        public string HeaderColorImageFile => System.IO.Path.GetFileNameWithoutExtension(HeaderImageFile) + " Color.svg";
    }
}
