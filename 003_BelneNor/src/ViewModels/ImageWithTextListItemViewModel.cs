/*
 * Backs a list row pairing an image with a display name, raising change notifications through
 * SetProperty, with ToString marking the default item.
 */
using Microsoft.Maui.Controls;

namespace BelneNor.ViewModels
{
    public class ImageWithTextListItemViewModel : ViewModel
    {
        private string _displayName;
        private ImageSource _imageSource;
        private bool _isDefault;

        public string AutoId { get; protected set; }

        public virtual ImageSource Image
        {
            set { SetProperty(ref _imageSource, value); }
            get => _imageSource;
        }

        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }

        public bool IsDefault
        {
            get => _isDefault;
            set => SetProperty(ref _isDefault, value);
        }

        public override string ToString()
        {
            if (!IsDefault)
            {
                return _displayName;
            }

            // Gives the name, a space, then the localized "Default" text.
            return _displayName + " " + Translator.Localize("Default");
        }
    }
}
