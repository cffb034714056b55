// Stand-in for Mono.Android's Android.Runtime.JValue: one argument of a JNI call.
namespace Android.Runtime
{
    public struct JValue
    {
        public JValue(int value) { Value = value; }
        public JValue(long value) { Value = value; }
        public JValue(bool value) { Value = value; }
        public JValue(IntPtr value) { Value = Java.Lang.Object.Lookup(value); }
        public JValue(Java.Lang.Object value) { Value = value; }

        internal object Value { get; }
    }
}
