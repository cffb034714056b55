// Stand-in for MAUI's Android-only Microsoft.Maui.Controls.Handlers.Compatibility.VisualElementRenderer<TElement>:
// a native view group that renders one element; SetElement hands it the element and raises OnElementChanged
// (with MAUI's own ElementChangedEventArgs).
namespace Microsoft.Maui.Controls.Handlers.Compatibility
{
    public abstract class VisualElementRenderer<TElement> : Android.Views.ViewGroup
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
    }
}
