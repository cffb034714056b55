/*
 * Wraps a private Dictionary: reads pass straight through, and each change goes through OnChanged.
 * OnChanged raises one CollectionChanged event, then PropertyChanged for Count, the indexer, Keys
 * and Values. Keys and Values return the inner dictionary's live collections.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BelneNor.Helpers;

/// <summary>
/// A dictionary that tells bound views of every change, like an ObservableCollection does.
/// </summary>
public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
{
    /// <summary>
    /// The only storage; every read and write reaches it.
    /// </summary>
    private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public event PropertyChangedEventHandler PropertyChanged;

    public TValue this[TKey key]
    {
        get => _dictionary[key];
        set
        {
            // An existing key raises Replace with the new and old pairs; a new key goes through
            // Add and raises Add.
            if (_dictionary.TryGetValue(key, out var oldValue))
            {
                _dictionary[key] = value;
                OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                    new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, oldValue)));
            }
            else
            {
                Add(key, value);
            }
        }
    }

    public ICollection<TKey> Keys => _dictionary.Keys;

    public ICollection<TValue> Values => _dictionary.Values;

    public int Count => _dictionary.Count;

    public bool IsReadOnly => false;

    public void Add(TKey key, TValue value)
    {
        // A duplicate key throws here before any event is raised, so listeners never see a failed
        // add.
        _dictionary.Add(key, value);
        OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
    }

    public void Add(KeyValuePair<TKey, TValue> item)
    {
        Add(item.Key, item.Value);
    }

    public void Clear()
    {
        _dictionary.Clear();
        // Reset carries no items, so listeners must read the whole dictionary again.
        OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public bool Contains(KeyValuePair<TKey, TValue> item)
    {
        // The null-key check returns false where the inner dictionary would throw; the value is
        // compared with its type's default equality.
        return item.Key != null && ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item);
    }

    public bool ContainsKey(TKey key)
    {
        return _dictionary.ContainsKey(key);
    }

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
    {
        ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);
    }

    public bool Remove(TKey key)
    {
        // A missing key returns false and raises nothing.
        if (!_dictionary.TryGetValue(key, out var value))
        {
            return false;
        }

        _dictionary.Remove(key);
        OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, value)));
        return true;
    }

    /// <summary>
    /// Removes the pair only when both its key and its value match; a default pair (no key)
    /// removes nothing.
    /// </summary>
    public bool Remove(KeyValuePair<TKey, TValue> item)
    {
        // Only after both key and value match is the key removed, which raises Remove.
        return Contains(item) && Remove(item.Key);
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        return _dictionary.TryGetValue(key, out value);
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        // Changing the dictionary while this enumerator is in use makes the inner enumerator
        // throw.
        return _dictionary.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private void OnChanged(NotifyCollectionChangedEventArgs args)
    {
        CollectionChanged?.Invoke(this, args);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
        // "Item[]" is the property name bindings watch for indexer paths, so bound lookups by key
        // refresh.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Keys)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Values)));
    }
}
