using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace BelneNor.Tests.App;

static class ControlsTreeExtensions
{
    /// <summary>
    /// The element and everything under it in the visual tree (control templates included), depth first.
    /// </summary>
    public static IEnumerable<Element> Descendants(this Element element)
    {
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
        {
            yield return child;
            foreach (var grandChild in child.Descendants())
                yield return grandChild;
        }
    }

    /// <summary>
    /// Does what a tap on the view does: runs the command of its tap gesture recognizer.
    /// </summary>
    public static void Tap(this View view)
    {
        var recognizer = view.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
        recognizer.Command.Execute(recognizer.CommandParameter);
    }
}
