using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CloudFileProvider.ServiceProxy;

/// <summary>
/// What every file service shares: change notification and the breadcrumb form of a path.
/// </summary>
public abstract class FileServiceBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Splits a path into the folder names a breadcrumb shows: separators and the root are dropped,
    /// so "/", "" and null give no names and "/storage/emulated/0" gives storage, emulated, 0.
    /// </summary>
    public static ObservableCollection<string> GetBreadcrumbPath(string path)
    {
        return new ObservableCollection<string>((path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries));
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
