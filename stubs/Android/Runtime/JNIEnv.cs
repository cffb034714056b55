// Stand-in for Mono.Android's Android.Runtime.JNIEnv: a method id names a Java method, and calling it through
// an object handle runs the stand-in's member of the same name (Java's camelCase, .NET's PascalCase), public or not.
using System.Collections.Concurrent;
using System.Reflection;

namespace Android.Runtime
{
    public static class JNIEnv
    {
        static long s_nextId;
        static readonly ConcurrentDictionary<IntPtr, string> s_methods = new ConcurrentDictionary<IntPtr, string>();

        /// <summary>
        /// The class and signature are ignored, and each call makes a new id without any check,
        /// while Android's returns the method's id or throws NoSuchMethodError when none matches.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr kls, string name, string signature)
        {
            var id = new IntPtr(Interlocked.Increment(ref s_nextId));
            s_methods[id] = name;
            return id;
        }

        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            var target = Java.Lang.Object.Lookup(jobject) ?? throw new Java.Lang.NullPointerException("No object for handle " + jobject);
            if (!s_methods.TryGetValue(jmethod, out var name))
                throw new Java.Lang.NoSuchMethodError("Unknown method id " + jmethod);
            var result = InvokeByJavaName(target, name, parms.Select(p => p.Value).ToArray());
            return (result as Java.Lang.Object)?.Handle ?? IntPtr.Zero;
        }

        internal static object InvokeByJavaName(object target, string javaName, object[] args)
        {
            var netName = char.ToUpperInvariant(javaName[0]) + javaName.Substring(1);
            var method = target.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == netName && m.GetParameters().Length == (args?.Length ?? 0));
            if (method == null)
                throw new Java.Lang.NoSuchMethodException(javaName);
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }
        }
    }
}
