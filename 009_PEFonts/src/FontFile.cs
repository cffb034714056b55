/*
 * Holds one font's metadata: path, family, full name, bold and italic support, and embedded,
 * default and visible flags. Each setter raises PropertyChanged only when it stores a different
 * value, so bound views refresh without redundant notifications. MatchesFontFile compares two
 * instances either strictly or loosely by name. ToString and the debugger display give a one-line
 * summary for logs and inspection.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PE.Fonts
{
    [DebuggerDisplay("FullFontName = {FullFontName}, FontFamily = {FontFamily}, Bold = {SupportsBold}, Italic = {SupportsItalic}, Embedded = {IsEmbedded}, Path = {Path}")]
    public class FontFile : INotifyPropertyChanged
    {
        private bool _isDefault;
        private bool _isEmbedded;
        private string _path;
        private string _fontFamily;
        private string _fullFontName;
        private bool _supportsBold;
        private bool _supportsItalic;
        /// <summary>
        /// _isVisible starts true, so a new instance counts as visible until a caller clears it;
        /// the other flags start false and the strings start null.
        /// </summary>
        private bool _isVisible = true;

        public bool IsDefault
        {
            get => _isDefault;
            set
            {
                // Assigning the current value raises no event, so listeners do not refresh on
                // no-op writes.
                if (_isDefault != value)
                {
                    _isDefault = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsEmbedded
        {
            get => _isEmbedded;
            set
            {
                if (_isEmbedded != value)
                {
                    _isEmbedded = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Path
        {
            get => _path;
            set
            {
                if (_path != value)
                {
                    _path = value;
                    OnPropertyChanged();
                }
            }
        }

        public string FontFamily
        {
            get => _fontFamily;
            set
            {
                if (_fontFamily != value)
                {
                    _fontFamily = value;
                    OnPropertyChanged();
                }
            }
        }

        public string FullFontName
        {
            get => _fullFontName;
            set
            {
                if (_fullFontName != value)
                {
                    _fullFontName = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool SupportsBold
        {
            get => _supportsBold;
            set
            {
                if (_supportsBold != value)
                {
                    _supportsBold = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool SupportsItalic
        {
            get => _supportsItalic;
            set
            {
                if (_supportsItalic != value)
                {
                    _supportsItalic = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// With exactMatch true, the full name and family must match ignoring case, and the bold
        /// and italic flags must be identical. With exactMatch false, a match on either the full
        /// name or the family is enough. For example, "Arial Bold" against "Arial", both with
        /// family "Arial", fails the exact test but passes the loose one. fontFile must not be
        /// null.
        /// </summary>
        public bool MatchesFontFile(FontFile fontFile, bool exactMatch)
        {
            if (exactMatch)
            {
                return string.Equals(fontFile.FullFontName, FullFontName, System.StringComparison.OrdinalIgnoreCase) &&
                    fontFile.SupportsBold == SupportsBold &&
                    fontFile.SupportsItalic == SupportsItalic && 
                    string.Equals(fontFile.FontFamily, FontFamily, System.StringComparison.OrdinalIgnoreCase);
            }
            // Static string.Equals treats two null strings as equal, so two instances whose names
            // are both unset match loosely.
            return string.Equals(fontFile.FullFontName, FullFontName, System.StringComparison.OrdinalIgnoreCase)
                   || string.Equals(fontFile.FontFamily, FontFamily, System.StringComparison.OrdinalIgnoreCase);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name, so each setter
        /// raises its own property without passing a string.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public override string ToString()
        {
            return string.Format("FontFile FullFontName = {0}, FontFamily = {1}, Bold = {2}, Italic = {3}, Embedded = {4}, Path = {5}, Visible = {6}", FullFontName, FontFamily, SupportsBold, SupportsItalic, IsEmbedded, Path, IsVisible);
        }
    }
}
