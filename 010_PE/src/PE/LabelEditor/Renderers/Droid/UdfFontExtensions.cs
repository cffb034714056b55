/*
 * Converts a UDF font's size, stored in dots, to an Android text size in pixels by going through
 * inches at the display's horizontal DPI.
 */
using CymeNia.UDF;
using SharedCommonUtilities;
using CymeNia.Common.ExtensionMethods;

namespace PE.LabelEditor.Renderers.Droid
{
    public static class UdfFontExtensions
    {
        public static float textSizeInPx(this UdfFont font, IDevice device)
        {
            var sizeInPixels = font.Size.DotsToInches().InchesToDots(device.Display.Xdpi);
            return (float)sizeInPixels;
        }
    }
}
