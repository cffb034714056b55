// Stand-in for Mono.Android's Android.Views.ViewTreeObserver: global layout listeners hear each layout pass.
namespace Android.Views
{
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        public interface IOnGlobalLayoutListener : Android.Runtime.IJavaObject
        {
            void OnGlobalLayout();
        }

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) { lock (_listeners) _listeners.Add(listener); }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) { lock (_listeners) _listeners.Remove(listener); }

        public void DispatchOnGlobalLayout()
        {
            List<IOnGlobalLayoutListener> listeners;
            lock (_listeners)
                listeners = _listeners.ToList();
            foreach (var l in listeners)
                l.OnGlobalLayout();
        }
    }
}
