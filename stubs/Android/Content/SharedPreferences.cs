// Stand-in for Android's shared preferences: each named file keeps its values as JSON under the app's data folder
// (shared_prefs/NAME.json), so they outlast the process.
using System.Text.Json;

namespace Android.Content
{
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> s_files = new Dictionary<string, SharedPreferences>();
        readonly string _path;
        readonly Dictionary<string, JsonElement> _values;

        SharedPreferences(string path)
        {
            _path = path;
            _values = System.IO.File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(path)) ?? new Dictionary<string, JsonElement>()
                : new Dictionary<string, JsonElement>();
        }

        internal static SharedPreferences Get(string name)
        {
            lock (s_files)
            {
                var path = Path.Combine(Android.StandIn.AndroidHost.DataDirectory, "shared_prefs", name + ".json");
                if (!s_files.TryGetValue(path, out var prefs))
                    s_files[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        T Read<T>(string key, T defValue)
        {
            lock (_values)
                return _values.TryGetValue(key, out var v) ? v.Deserialize<T>() : defValue;
        }

        public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }
        public string GetString(string key, string defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public float GetFloat(string key, float defValue) => Read(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _prefs;
            readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            bool _clear;

            public Editor(SharedPreferences prefs) { _prefs = prefs; }

            ISharedPreferencesEditor Put(string key, object value) { _changes[key] = value; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { _clear = true; return this; }

            public bool Commit()
            {
                lock (_prefs._values)
                {
                    if (_clear)
                        _prefs._values.Clear();
                    foreach (var kv in _changes)
                    {
                        if (kv.Value == null)
                            _prefs._values.Remove(kv.Key);
                        else
                            _prefs._values[kv.Key] = JsonSerializer.SerializeToElement(kv.Value);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(_prefs._path));
                    System.IO.File.WriteAllText(_prefs._path, JsonSerializer.Serialize(_prefs._values));
                }
                // True whenever the write returns; a failed write throws here, where Android's
                // Commit gives false.
                return true;
            }

            /// <summary>
            /// Writes the file at once on the calling thread, as Commit does; Android's Apply
            /// updates memory at once and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}
