/*
 * A selectable setting entry with a title and image that raises change notifications for data
 * binding. Its shown title adds a localized "Default" word when ShowDefaultText is set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelneNor.ExtensionMethods;

namespace BelneNor.Models;

public class BaseSettingItemModel : INotifyPropertyChanged
{
    private bool _isSelected;
    private string _title;
    private string _imageSource;
    public BaseSettingItemModel()
    {

    }
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // CallerMemberName fills in the name when it is left out, and nothing happens when no
        // handler is attached.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    public int Index { get; set; }
    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            _isSelected = value; OnPropertyChanged(nameof(IsSelected));
            // DisplayTitle is also raised whenever the selection changes.
            OnPropertyChanged(nameof(DisplayTitle));
        }
    }
    public string Title
    {
        get
        {
            return _title;
        }
        set
        {
            _title = value; OnPropertyChanged(nameof(Title));
        }
    }
    public string LeftImageSource
    {
        get
        {
            return _imageSource;
        }
        set
        {
            _imageSource = value;
            OnPropertyChanged(nameof(LeftImageSource));
        }
    }

    /// <summary>
    /// For example, a Title of "Metric" with ShowDefaultText set shows "Metric" plus a space and
    /// the localized "Default". Otherwise it shows just "Metric".
    /// </summary>
    public string DisplayTitle => Title + (ShowDefaultText ? " " + "Default".Localize() : string.Empty);

    /// <summary>
    /// Only code in this assembly can set this.
    /// </summary>
    public bool ShowDefaultText { get; internal set; }
}
