/*
 * An Editor subclass that selects all of its text on focus by default, through a shared
 * SelectAllTextBehavior that the SelectAllOnFocus setter adds or removes. It grows with its text
 * until the line count reaches MaxNumberOfLines, then stops auto-sizing. Two events are raised
 * only when outside code calls OnDoneButtonTapped or OnBackspacePressed.
 */
using System;
using System.Linq;
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace BelneNor.Controls
{
    public class EditorEx : Editor
    {
        public static readonly BindableProperty MaxNumberOfLinesProperty = BindableProperty.Create(
            "MaxNumberOfLines",
            typeof(int),
            typeof(EditorEx),
            1,
            BindingMode.OneWay,
            null,
            OnMaxNumberOfLinesChanged,
            null,
            null);

        /// <summary>
        /// A single behavior instance is kept, so the setter removes the same object the
        /// constructor added.
        /// </summary>
        readonly Behavior SelectAllBehavior
            = new SelectAllTextBehavior();

        /// <summary>
        /// Starts true to match the behavior already added in the constructor.
        /// </summary>
        bool _selectAllOnFocus = true;
        public event EventHandler DoneButtonTappedEvent;
        public event EventHandler BackspaceTappedOnEmptyEvent;

        public EditorEx()
        {
            Behaviors.Add(SelectAllBehavior);
            TextChanged += EditorEx_TextChanged;
        }

        public bool SelectAllOnFocus
        {
            get =>
                _selectAllOnFocus;
            set
            {
                // The guard stops the same behavior from being added twice or removed when it is
                // absent.
                if (_selectAllOnFocus != value)
                {
                    _selectAllOnFocus =
                        value;
                    if (_selectAllOnFocus)
                    {
                        Behaviors.Add(
                            SelectAllBehavior);
                    }
                    else
                    {
                        Behaviors.Remove(
                            SelectAllBehavior);
                    }
                }
            }
        }

        public int MaxNumberOfLines
        {
            get { return (int)GetValue(MaxNumberOfLinesProperty); }
            set { SetValue(MaxNumberOfLinesProperty, value); }
        }

        public void OnDoneButtonTapped()
        {
            DoneButtonTappedEvent?.Invoke(this, EventArgs.Empty);
        }

        public void OnBackspacePressed()
        {
            BackspaceTappedOnEmptyEvent?.Invoke(this, EventArgs.Empty);
        }

        static void OnMaxNumberOfLinesChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private void EditorEx_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateEditorAutoSize();
        }

        void UpdateEditorAutoSize()
        {
            // Counts newline characters plus one, so "a\nb" gives 2 and null or empty text gives
            // 1.
            var lines = (Text ?? string.Empty).Count(c => c == '\n') + 1;

            // With the default limit of 1, even empty text gives 1 >= 1 and auto-size is off; with
            // a limit of 3, "a\nb" keeps growing and a third line stops it.
            AutoSize = lines >= MaxNumberOfLines ?
                 EditorAutoSizeOption.Disabled :
                 EditorAutoSizeOption.TextChanges;
        }
    }
}
