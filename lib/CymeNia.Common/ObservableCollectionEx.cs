using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace CymeNia.Common;

/// <summary>
/// An <see cref="ObservableCollection{T}"/> that can take many items at once and then tells its
/// listeners once, with a reset, instead of once per item.
/// </summary>
public class ObservableCollectionEx<T> : ObservableCollection<T>
{
    /// <summary>
    /// Adds every item of <paramref name="items"/> at the end, then raises one reset.
    /// </summary>
    public void AddRange(IEnumerable<T> items)
    {
        CheckReentrancy();
        var added = false;
        foreach (var item in items)
        {
            Items.Add(item);
            added = true;
        }

        if (!added)
        {
            return;
        }

        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
