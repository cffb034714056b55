using Microsoft.Maui.Controls;

namespace BelneNor.Navigation
{
    /// <summary>
    /// Asks a drawer to show <see cref="NewView"/> in place of its content.
    /// </summary>
    public class AdvanceDrawerEventArgs : EventArgs
    {
        public AdvanceDrawerEventArgs(View newView)
        {
            NewView = newView;
        }

        public View NewView { get; }
    }
}
