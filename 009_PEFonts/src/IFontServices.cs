/*
 * Declares font operations: load a typeface as an untyped object, fill a FontFile from its path,
 * pick substitutes and list system fonts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PE.Fonts
{
    public interface IFontServices
    {
        object LoadTypeface(FontFile fontFile);
        Task HydrateFontFileFromPath(FontFile fontFile);
        FontFile GetSubstituteFont(FontFile fontFile);
        FontFile DefaultFont { get; }
        List<FontFile> LoadSystemFonts();
    }
}
