// Stand-in for Mono.Android's Android.Widget.EditText.
namespace Android.Widget
{
    public class EditText : TextView
    {
        public EditText(Android.Content.Context context) : base(context)
        {
        }

        public int SelectionStart { get; private set; }

        /// <summary>
        /// No range check, unlike Android.
        /// </summary>
        public void SetSelection(int index) => SelectionStart = index;
    }
}
