// Stand-in for Mono.Android's Java.Lang.Reflect.Method: invoking runs the stand-in member of the same name.
namespace Java.Lang.Reflect
{
    public sealed class Method : Object
    {
        readonly string _name;
        readonly int _parameterCount;

        internal Method(string name, int parameterCount)
        {
            _name = name;
            _parameterCount = parameterCount;
        }

        public string Name => _name;

        public Object Invoke(Object obj, params Object[] args)
        {
            return Android.Runtime.JNIEnv.InvokeByJavaName(obj, _name, args ?? new Object[0]) as Object;
        }
    }
}
