/*
 * A MAUI view that binds to itself, exposing change-notifying label text and a brush taken from
 * the app's "TabHighlightColor" resource.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FirstTimeTapToEditBubble : ContentView
{
    string _textLabel;
    public string TextLabel
    {
        get => _textLabel;
        set
        {
            _textLabel = value;
            OnPropertyChanged(nameof(TextLabel));
        }
    }

    /// <summary>
    /// Resolved once per instance, with no change notification, so later reassignment won't refresh
    /// bindings.
    /// </summary>
    public SolidColorBrush TabHighlightBrush { get; set; } = new SolidColorBrush((Color)Application.Current.Resources["TabHighlightColor"]);

    public FirstTimeTapToEditBubble()
	{
		InitializeComponent();

        // Lets the XAML bind directly to this view's own properties.
        BindingContext = this;
    }
}
