// Stand-in for Mono.Android's Android.Content.Intent: an action, data, type, categories, flags and extras.
namespace Android.Content
{
    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";

        readonly Android.OS.Bundle _extras = new Android.OS.Bundle();
        readonly List<string> _categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, System.Type type)
        {
            // The component here is the .NET type's full name, not an Android component of package
            // and Java class name.
            Component = type.FullName;
        }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public string Component { get; private set; }
        public string Package { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public string Scheme => Data?.Scheme;
        /// <summary>
        /// Empty rather than null when no category was added, unlike Android.
        /// </summary>
        public ICollection<string> Categories => _categories;
        public Android.OS.Bundle Extras => _extras.IsEmpty ? null : new Android.OS.Bundle(_extras);

        public Intent SetAction(string action) { Action = action; return this; }
        /// <summary>
        /// Setting the data leaves the type, and SetType leaves the data, unlike Android, where
        /// each clears the other.
        /// </summary>
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        /// <summary>
        /// Duplicates are kept here, where Android holds the categories in a set.
        /// </summary>
        public Intent AddCategory(string category) { _categories.Add(category); return this; }

        public Intent PutExtra(string name, string value) { _extras.PutString(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { _extras.PutStringArray(name, value); return this; }
        public Intent PutExtra(string name, bool value) { _extras.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, int value) { _extras.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { _extras.PutLong(name, value); return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable value) { _extras.PutObject(name, value); return this; }
        public Intent PutExtra(string name, Java.IO.ISerializable value) { _extras.PutObject(name, value); return this; }
        public Intent PutExtra(string name, Android.OS.Bundle value) { _extras.PutBundle(name, value); return this; }
        public Intent PutExtras(Android.OS.Bundle extras) { _extras.PutAll(extras); return this; }

        public bool HasExtra(string name) => _extras.ContainsKey(name);
        public string GetStringExtra(string name) => _extras.GetString(name);
        public string[] GetStringArrayExtra(string name) => _extras.GetStringArray(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => _extras.GetInt(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => _extras.GetLong(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => _extras.GetObject(name) as Java.Lang.Object;
        public Android.OS.Bundle GetBundleExtra(string name) => _extras.GetBundle(name);

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.INTENT", target).PutExtra(ExtraTitle, title);
        }
    }
}
