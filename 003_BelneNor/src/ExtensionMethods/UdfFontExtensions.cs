using CymeNia.UDF;
using FontFile = PE.Fonts.FontFile;

namespace BelneNor.ExtensionMethods
{
	public static class UdfFontExtensions
	{
		/// <summary>
		/// The font file a UDF font names, by family and style, as the label editor looks its typeface up
		/// (the family stands for the full name too).
		/// </summary>
		public static FontFile CreateFontFileFromUdfFont(this UdfFont font)
		{
			return new FontFile
			{
				FullFontName = font.FontFamily,
				FontFamily = font.FontFamily,
				SupportsBold = font.Bold,
				SupportsItalic = font.Italic
			};
		}
	}
}
