/*
 * Represents one pre-print choice in a selection list, with a Y number, a selection flag, rotate
 * flags and an image. Each property setter raises change notification only when the value actually
 * changes. The constructor shows a placeholder image at once and starts a background download.
 * When the download returns a path, the downloaded file replaces the placeholder on the main
 * thread.
 */
using System.Threading.Tasks;
using BelneNor.Helpers;

namespace BelneNor.ViewModels
{
    public class PreprintSelectionListItemViewModel : ViewModel
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        private string _yNumber;
        public string YNumber
        {
            get => _yNumber;
            set
            {
                if (_yNumber != value)
                {
                    _yNumber = value;
                    OnPropertyChanged(nameof(YNumber));
                }
            }
        }

        private ImageSource _image;
        public ImageSource Image
        {
            get => _image;
            set
            {
                if (_image != value)
                {
                    _image = value;
                    OnPropertyChanged(nameof(Image));
                }
            }
        }

        private bool _hasRotate;
        public bool HasRotate
        {
            get => _hasRotate;
            set
            {
                if (_hasRotate != value)
                {
                    _hasRotate = value;
                    OnPropertyChanged(nameof(HasRotate));
                }
            }
        }

        private bool _doRotate;
        public bool DoRotate
        {
            get => _doRotate;
            set
            {
                if (_doRotate != value)
                {
                    _doRotate = value;
                    OnPropertyChanged(nameof(DoRotate));
                }
            }
        }

        public PreprintSelectionListItemViewModel(string yNumber, bool doRotate)
        {
            YNumber = yNumber;
            // The constructor argument sets HasRotate. DoRotate starts false and changes only
            // through its setter.
            HasRotate = doRotate;
            Image = ImageSource.FromFile("placeholder_image.png"); // A default image

            // The task is not awaited, so the constructor returns before the download ends. A null
            // path keeps the placeholder, and any exception is logged rather than passed to the
            // caller.
            _ = Task.Run(async () =>
            {
                try
                {
                    string imagePath = await PrePrintImageHelper.DownloadPrePrintAsync(yNumber);
                    if (imagePath != null)
                    {
                        var fileImageSource = ImageSource.FromFile(imagePath);

                        // The Image setter raises change notification, so the assignment is run on
                        // the main thread.
                        await DeviceHelper.RunOnMainThreadAsync(() => Image = fileImageSource);
                    }
                }
                catch (Exception exception)
                {
                    CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), exception, $"Failed to download pre-print header for Y-number: {yNumber}.");
                }
            }).ConfigureAwait(false);
        }

    }
}
