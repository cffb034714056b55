/*
 * Holds the title, message and buttons that the multi-button popup binds to. Each setter raises
 * PropertyChanged on every assignment, even when the value is unchanged. Replacing ButtonItems
 * tells bindings about the new collection, while adding or removing buttons is reported by the
 * collection itself.
 */
using System.Collections.ObjectModel;

namespace BelneNor.ViewModels
{
    /// <summary>
    /// Title, message and the buttons of the popup that offers several choices.
    /// </summary>
    public class MultiButtonPopupMessageViewModel : BindableObject
    {
        private string _titleText;
        private string _messageText;
        /// <summary>
        /// Starts empty rather than null, so a popup that has no buttons assigned still binds to a
        /// list.
        /// </summary>
        private ObservableCollection<MultiButtonPopupMessageButtonItem> _buttonItems = new();

        public string TitleText
        {
            get => _titleText;
            set
            {
                _titleText = value;
                OnPropertyChanged();
            }
        }

        public string MessageText
        {
            get => _messageText;
            set
            {
                _messageText = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<MultiButtonPopupMessageButtonItem> ButtonItems
        {
            get => _buttonItems;
            set
            {
                _buttonItems = value;
                OnPropertyChanged();
            }
        }
    }
}
