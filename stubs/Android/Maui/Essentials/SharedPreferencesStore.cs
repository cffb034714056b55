// Stand-in for MAUI's Android Preferences and SecureStorage: values kept in the app's shared preferences (files).
using System.Globalization;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.ApplicationModel
{
    /// <summary>
    /// Keeps every value as an invariant-culture string in Android shared preferences: DateTime as
    /// its ToBinary number, DateTimeOffset in round-trip form. Unlike MAUI, the secure-storage
    /// members use the same unencrypted store, and Set accepts types that MAUI rejects.
    /// </summary>
    sealed class SharedPreferencesStore : IPreferences, ISecureStorage
    {
        readonly string _defaultName;

        public SharedPreferencesStore(string defaultName = null) => _defaultName = defaultName;

        Android.Content.ISharedPreferences Store(string sharedName)
            => Android.App.Application.Context.GetSharedPreferences(sharedName ?? _defaultName ?? $"{Android.StandIn.AndroidHost.PackageName}.preferences", Android.Content.FileCreationMode.Private);

        public bool ContainsKey(string key, string sharedName = null) => Store(sharedName).Contains(key);

        public void Remove(string key, string sharedName = null) => Store(sharedName).Edit().Remove(key).Apply();

        public void Clear(string sharedName = null) => Store(sharedName).Edit().Clear().Apply();

        public void Set<T>(string key, T value, string sharedName = null)
        {
            var editor = Store(sharedName).Edit();
            if (value == null)
                editor.Remove(key);
            else
                editor.PutString(key, value is DateTime dt ? dt.ToBinary().ToString(CultureInfo.InvariantCulture)
                    : value is DateTimeOffset dto ? dto.ToString("O", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture));
            editor.Apply();
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            var store = Store(sharedName);
            if (!store.Contains(key))
                return defaultValue;
            var text = store.GetString(key, null);
            if (text == null)
                return defaultValue;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(DateTime))
                return (T)(object)DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
            if (type == typeof(DateTimeOffset))
                return (T)(object)DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        public Task<string> GetAsync(string key) => Task.FromResult(Get<string>(key, null));

        public Task SetAsync(string key, string value)
        {
            Set(key, value);
            return Task.CompletedTask;
        }

        bool ISecureStorage.Remove(string key)
        {
            var had = ContainsKey(key);
            Remove(key);
            return had;
        }

        public void RemoveAll() => Clear();
    }
}
