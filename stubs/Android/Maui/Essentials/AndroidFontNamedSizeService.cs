// Stand-in for MAUI's Android named font sizes (FontSize="Large" …), in Android's scaled pixels.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.ApplicationModel
{
#pragma warning disable CS0612, CS0618 // NamedSize is obsolete in MAUI but still read by XAML
    sealed class AndroidFontNamedSizeService : IFontNamedSizeService
    {
        /// <summary>
        /// Default is 14 for every element type here; MAUI's Android service picks it by type.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14,
        };
    }
#pragma warning restore CS0612, CS0618
}
