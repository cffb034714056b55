/*
 * Maps a font file's bold and italic support to MAUI font attributes: both give Bold | Italic, one
 * alone gives that flag, and neither gives None.
 */
using FontAttributes = Microsoft.Maui.Controls.FontAttributes;
using FontFile = PE.Fonts.FontFile;

namespace BelneNor.ExtensionMethods
{
	public static class FontExtensions
	{
		public static FontAttributes ToFontAttributes(this FontFile file)
		{
			FontAttributes fontAttributes = FontAttributes.None;
			if (file.SupportsBold)
			{
				fontAttributes = FontAttributes.Bold;
			}

			if (file.SupportsItalic)
			{
				// Each branch overwrites rather than combines the flags, which is why the case
				// with both is handled last.
				fontAttributes = FontAttributes.Italic;
			}

			if (file.SupportsBold && file.SupportsItalic)
			{
				fontAttributes = FontAttributes.Bold | FontAttributes.Italic;
			}

			return fontAttributes;
		}
	}
}
