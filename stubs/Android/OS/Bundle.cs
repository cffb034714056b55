// Stand-in for Mono.Android's Android.OS.Bundle: a map of typed values.
namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle() { }

        public Bundle(Bundle other)
        {
            if (other != null)
                foreach (var kv in other._values)
                    _values[kv.Key] = kv.Value;
        }

        public ICollection<string> KeySet() => _values.Keys.ToList();
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public bool IsEmpty => _values.Count == 0;
        public int Size() => _values.Count;
        public void Remove(string key) => _values.Remove(key);
        public void Clear() => _values.Clear();
        public void PutAll(Bundle other) { foreach (var kv in other._values) _values[kv.Key] = kv.Value; }

        public void PutString(string key, string value) => _values[key] = value;
        public void PutInt(string key, int value) => _values[key] = value;
        public void PutLong(string key, long value) => _values[key] = value;
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public void PutDouble(string key, double value) => _values[key] = value;
        public void PutFloat(string key, float value) => _values[key] = value;
        public void PutByteArray(string key, byte[] value) => _values[key] = value;
        public void PutStringArray(string key, string[] value) => _values[key] = value;
        public void PutParcelable(string key, IParcelable value) => _values[key] = value;
        public void PutBundle(string key, Bundle value) => _values[key] = value;
        /// <summary>
        /// This stores a copy of the list, where Android keeps the caller's list.
        /// </summary>
        public void PutStringArrayList(string key, IList<string> value) => _values[key] = value?.ToList();
        internal void PutObject(string key, object value) => _values[key] = value;

        T Get<T>(string key, T defaultValue) => key != null && _values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public long GetLong(string key) => Get(key, 0L);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public double GetDouble(string key) => Get(key, 0d);
        public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
        public float GetFloat(string key) => Get(key, 0f);
        public float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public byte[] GetByteArray(string key) => Get<byte[]>(key, null);
        public string[] GetStringArray(string key) => Get<string[]>(key, null);
        public Bundle GetBundle(string key) => Get<Bundle>(key, null);
        public IList<string> GetStringArrayList(string key) => Get<List<string>>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Get<Java.Lang.Object>(key, null);
        /// <summary>
        /// Values stored by PutString, PutInt and the other plain-type setters are not Java objects
        /// here, so this gives null for them, where Android gives their boxed value.
        /// </summary>
        public Java.Lang.Object Get(string key) => Get<Java.Lang.Object>(key, null);
        internal object GetObject(string key) => key != null && _values.TryGetValue(key, out var v) ? v : null;
    }
}
