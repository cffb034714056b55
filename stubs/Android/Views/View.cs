// Stand-in for Mono.Android's Android.Views.View: a view with a size that draws into a canvas over a bitmap of
// that size when invalidated, and takes touches through DispatchTouchEvent.
namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }

        /// <summary>
        /// Each view has its own observer here; on Android, attached views share their window's
        /// observer.
        /// </summary>
        readonly ViewTreeObserver _observer = new ViewTreeObserver();
        bool _willNotDraw;

        public View(Android.Content.Context context)
        {
            Context = context;
        }

        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Android.Content.Context Context { get; }
        public int Id { get; set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public string ContentDescription { get; set; }
        public ViewTreeObserver ViewTreeObserver => _observer;
        /// <summary>
        /// A token of this view's own that is never null; Android returns the window's token, or
        /// null before the view is attached.
        /// </summary>
        public Android.OS.IBinder WindowToken { get; } = new Android.OS.Binder();
        public ViewGroup Parent { get; internal set; }
        public Android.Graphics.Bitmap LastDrawing { get; private set; }

        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<KeyEventArgs> KeyPress;

        public void SetWillNotDraw(bool willNotDraw) => _willNotDraw = willNotDraw;

        public void Layout(int l, int t, int r, int b)
        {
            Left = l; Top = t; Width = r - l; Height = b - t;
            _observer.DispatchOnGlobalLayout();
        }

        public void GetWindowVisibleDisplayFrame(Android.Graphics.Rect outRect)
        {
            // The whole screen here; Android leaves out the status bar and the soft keyboard.
            outRect.Set(0, 0, Android.StandIn.AndroidHost.ScreenWidthPixels, Android.StandIn.AndroidHost.ScreenHeightPixels);
        }

        /// <summary>Draws the view now (there is no frame clock here) into a bitmap of its size, kept in LastDrawing.</summary>
        public void Invalidate()
        {
            if (Width <= 0 || Height <= 0)
                return;
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(Width, Height, Android.Graphics.Bitmap.Config.Argb8888);
            using (var canvas = new Android.Graphics.Canvas(bitmap))
                Draw(canvas);
            var old = LastDrawing;
            LastDrawing = bitmap;
            old?.Recycle();
        }

        public virtual void Draw(Android.Graphics.Canvas canvas)
        {
            if (!_willNotDraw)
                OnDraw(canvas);
        }

        protected virtual void OnDraw(Android.Graphics.Canvas canvas)
        {
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var args = new TouchEventArgs(true, e);
            if (Touch == null)
                return OnTouchEvent(e);
            // A Touch handler that sets Handled to false does not fall through to OnTouchEvent
            // here, unlike Android.
            Touch(this, args);
            return args.Handled;
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public bool DispatchKeyEvent(KeyEvent e)
        {
            var args = new KeyEventArgs(true, e.KeyCode, e);
            if (KeyPress == null)
                return false;
            KeyPress(this, args);
            return args.Handled;
        }

        public View FindViewById(int id) => Id == id ? this : (this as ViewGroup)?.FindChild(id);
    }
}
