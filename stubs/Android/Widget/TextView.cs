// Stand-in for Mono.Android's Android.Widget.TextView.
namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Android.Content.Context context) : base(context)
        {
        }

        /// <summary>
        /// Null stays null here; Android stores empty text.
        /// </summary>
        public string Text { get; set; }
        public Android.Graphics.Typeface Typeface { get; set; }
        public float TextSize { get; set; }
    }
}
