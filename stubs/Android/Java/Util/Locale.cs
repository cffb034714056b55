// Stand-in for Mono.Android's Java.Util.Locale: the default is the phone's locale (Android.StandIn.AndroidHost.Locale),
// which the app's .NET culture does not change.
namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object, Java.IO.ISerializable
    {
        readonly System.Globalization.CultureInfo _culture;

        Locale(System.Globalization.CultureInfo culture)
        {
            _culture = culture;
        }

        public static Locale Default => new Locale(new System.Globalization.CultureInfo(Android.StandIn.AndroidHost.Locale));

        public string Language => _culture.TwoLetterISOLanguageName;
        public string Country => _culture.Name.Contains('-') ? _culture.Name.Split('-').Last() : "";
        public string DisplayName => _culture.DisplayName;
        public string ToLanguageTag() => string.IsNullOrEmpty(_culture.Name) ? "und" : _culture.Name;
        public override string ToString() => _culture.Name.Replace('-', '_');
    }
}
