/*
 * An Entry that, when FirstToRespond is true and it gets a parent while holding text, waits one
 * second and then selects all its text and shows the soft keyboard.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace BelneNor.Controls
{
    public class EntryEx : Entry
    {
        public static readonly BindableProperty FirstToRespondProperty = BindableProperty.Create("FirstToRespond", typeof(bool), typeof(bool), false, BindingMode.OneWay);

        public bool FirstToRespond
        {
            get
            {
                return (bool)GetValue(FirstToRespondProperty);
            }
            set
            {
                SetValue(FirstToRespondProperty, value);
                OnPropertyChanged("FirstToRespond");
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Checked only when the parent is set, so setting FirstToRespond or Text afterwards
            // has no effect here.
            if (FirstToRespond && Text != null)
            {
                // The delay's continuation runs off the UI thread, so the selection and keyboard
                // calls are sent back to the main thread.
                Task.Delay(1000).ContinueWith(_ => MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Select the text from the start of the Entry up to the end of its contents
                    this.SelectionLength = Text.Length;
                    this.ShowSoftInputAsync(CancellationToken.None);
                }));
            }
        }
    }
}
