// Stand-in for Mono.Android's Java.Lang.Object: every wrapper gets a handle from a process-wide table, so
// JNIEnv calls and GetObject can find the object again. Dispose clears the handle, as on a phone.
using System.Collections.Concurrent;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        static long s_nextHandle;
        static readonly ConcurrentDictionary<IntPtr, Object> s_objects = new ConcurrentDictionary<IntPtr, Object>();

        public Object()
        {
            Handle = Register(this);
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = handle != IntPtr.Zero && !s_objects.ContainsKey(handle) ? handle : Register(this);
            s_objects[Handle] = this;
        }

        public IntPtr Handle { get; private set; }

        public Class Class => Class.ForType(GetType());

        static IntPtr Register(Object o)
        {
            var handle = new IntPtr(Interlocked.Increment(ref s_nextHandle));
            s_objects[handle] = o;
            return handle;
        }

        internal static Object Lookup(IntPtr handle)
        {
            return handle != IntPtr.Zero && s_objects.TryGetValue(handle, out var o) ? o : null;
        }

        /// <summary>
        /// Ignores transfer; an unknown handle gives null, where Mono.Android creates a wrapper.
        /// </summary>
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return Lookup(handle) as T;
        }

        public void Dispose()
        {
            Dispose(true);
            if (Handle != IntPtr.Zero)
                s_objects.TryRemove(Handle, out _);
            Handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
