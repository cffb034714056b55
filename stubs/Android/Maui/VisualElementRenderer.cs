// Stand-in for MAUI's Android-only Microsoft.Maui.Controls.Handlers.Compatibility.VisualElementRenderer<TElement>:
// a native view group that renders one element; SetElement hands it the element and raises OnElementChanged
// (with MAUI's own ElementChangedEventArgs). As on Android it is the element's handler (registered with AddHandler):
// its platform view is itself, and the element's own children are measured and arranged in it.
namespace Microsoft.Maui.Controls.Handlers.Compatibility
{
    public abstract class VisualElementRenderer<TElement> : Android.Views.ViewGroup, Microsoft.Maui.IViewHandler
        where TElement : Microsoft.Maui.Controls.Element, Microsoft.Maui.IView
    {
        protected VisualElementRenderer(Android.Content.Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            Element = element;
            OnElementChanged(new Microsoft.Maui.Controls.Platform.ElementChangedEventArgs<TElement>(oldElement, element));
        }

        protected virtual void OnElementChanged(Microsoft.Maui.Controls.Platform.ElementChangedEventArgs<TElement> e)
        {
        }

        public IMauiContext MauiContext { get; private set; }

        public bool HasContainer { get; set; }

        public object ContainerView => null;

        public object PlatformView => this;

        IView IViewHandler.VirtualView => Element;

        IElement IElementHandler.VirtualView => Element;

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

        public void SetVirtualView(IElement view) => SetElement((TElement)view);

        public void UpdateValue(string property)
        {
        }

        public void Invoke(string command, object args = null)
        {
        }

        public void DisconnectHandler()
        {
            Dispose(true);
            Element = null;
        }

        public Microsoft.Maui.Graphics.Size GetDesiredSize(double widthConstraint, double heightConstraint)
            => Element is ICrossPlatformLayout layout ? layout.CrossPlatformMeasure(widthConstraint, heightConstraint) : Microsoft.Maui.Graphics.Size.Zero;

        public void PlatformArrange(Microsoft.Maui.Graphics.Rect frame)
        {
            var density = Android.StandIn.AndroidHost.ScreenDensity;
            Layout((int)Math.Round(frame.X * density), (int)Math.Round(frame.Y * density), (int)Math.Round(frame.Right * density), (int)Math.Round(frame.Bottom * density));
            (Element as ICrossPlatformLayout)?.CrossPlatformArrange(new Microsoft.Maui.Graphics.Rect(0, 0, frame.Width, frame.Height));
        }
    }
}
