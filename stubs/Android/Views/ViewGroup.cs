// Stand-in for Mono.Android's Android.Views.ViewGroup: a view that holds child views and draws them after itself.
namespace Android.Views
{
    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Android.Content.Context context) : base(context)
        {
        }

        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount => _children.Count;
        public bool ClipChildren { get; private set; } = true;
        public bool ClipToPadding { get; private set; } = true;

        public View GetChildAt(int index) => _children[index];

        public void AddView(View child)
        {
            // A child that already has a parent is taken here; Android throws for that.
            child.Parent = this;
            _children.Add(child);
        }

        public void RemoveView(View child)
        {
            _children.Remove(child);
            child.Parent = null;
        }

        public void SetClipChildren(bool clipChildren) => ClipChildren = clipChildren;
        /// <summary>
        /// Only stored; drawing here never clips to padding, as Android does.
        /// </summary>
        public void SetClipToPadding(bool clipToPadding) => ClipToPadding = clipToPadding;

        internal View FindChild(int id) => _children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public override void Draw(Android.Graphics.Canvas canvas)
        {
            base.Draw(canvas);
            foreach (var child in _children)
            {
                var count = canvas.Save();
                canvas.Translate(child.Left, child.Top);
                if (ClipChildren)
                    canvas.ClipRect(0, 0, child.Width, child.Height);
                child.Draw(canvas);
                canvas.RestoreToCount(count);
            }
        }
    }
}
