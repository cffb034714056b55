/*
 * Wraps MAUI Preferences so the managers read and write string, double and bool values by key; the
 * overload is chosen by the type of the value or default argument, and removal and existence
 * checks pass straight through.
 */
namespace BelneNor
{
    public static class Settings
    {
        public static void SetSettings(string key, string value)
        {
            Microsoft.Maui.Storage.Preferences.Set(key, value);
        }

        /// <summary>
        /// The null default lets callers tell a missing key from a stored value; the JSON-backed
        /// managers rely on this.
        /// </summary>
        public static string? GetSettings(string key, string? defaultValue = null)
        {
            return Microsoft.Maui.Storage.Preferences.Get(key, defaultValue);
        }

        public static void SetSettings(string key, double value)
        {
            Microsoft.Maui.Storage.Preferences.Set(key, value);
        }

        /// <summary>
        /// A missing key reads as 0, which looks the same as a stored zero; Contains tells the two
        /// apart.
        /// </summary>
        public static double GetSettings(string key, double defaultValue = 0)
        {
            return Microsoft.Maui.Storage.Preferences.Get(key, defaultValue);
        }

        public static void SetSettings(string key, bool value)
        {
            Microsoft.Maui.Storage.Preferences.Set(key, value);
        }

        public static bool GetSettings(string key, bool defaultValue = false)
        {
            return Microsoft.Maui.Storage.Preferences.Get(key, defaultValue);
        }

        public static void Remove(string key)
        {
            Microsoft.Maui.Storage.Preferences.Remove(key);
        }

        public static bool Contains(string key)
        {
            return Microsoft.Maui.Storage.Preferences.ContainsKey(key);
        }
    }
}
