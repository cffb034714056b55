using Microsoft.Maui.Controls;

namespace BelneNor.ExtensionMethods;

// Adapted from <see cref="VisualElement"/> subclass finders in https://stackoverflow.com/questions/28257842/finding-a-parent-element-in-xaml/28257843#28257843
public static class VisualElementExtensions
{
    /// <summary>
    /// This extension method specifically looks up the <see cref="VisualElement"/> tree using the original implementation for
    ///  <see cref="Microsoft.Maui.Controls.Xaml.StaticResourceExtension"/>. It will attempt to look up the key from the closest
    ///  <see cref="VisualElement.Resources"/> definition looking up to the <see cref="Application.Current"/> object if it exists.
    /// </summary>
    /// <param name="o">The starting point to search, typically 'this', to search for the closest <see cref="VisualElement"/> with the key..</param>
    /// <param name="key">Key of the resource we're looking for from a <see cref="VisualElement"/> or from the <see cref="Application.Current"/> object, in order from closest to the type we're calling from to the highest.</param>
    public static object? FindResource(this VisualElement o, string key)
    {
        // Walks up through parents, stopping after the first Page so resources of hosting elements
        // above it are skipped.
        while (o is not null)
        {
            if (o.Resources.TryGetValue(key, out var value))
                return value;
            if (o is Page)
                break;
            // A parent that is not a VisualElement ends the walk and the application resources are
            // checked next.
            o = o.Parent as VisualElement;
        }
        // Null is returned both when there is no application and when no level has the key.
        if (Application.Current is null || !Application.Current.Resources.TryGetValue(key, out var appValue))
            return null;
        return appValue;
    }

    /// <summary>Re-order the ZIndex value of a <see cref="VisualElement"/> (as a 'child' of the <see cref="AbsoluteLayout"/>) to ensure it displays in the foreground.</summary>
    /// <param name="layout">Parent <see cref="AbsoluteLayout"/>.</param>
    /// <param name="child">Child <see cref="VisualElement"/>.</param>
    /// <remarks>Adaptation of code from https://stackoverflow.com/questions/47896260/move-layout-up-one-zindex-in-xamarin-forms </remarks>
    public static void RaiseChild(this AbsoluteLayout layout, VisualElement child)
    {
        //  This is typically called when something is being interacted with by the user that could have been lower Z in the z-ordering.
        if (layout is not null && child is not null)
        {
            // Children that are not in the layout are ignored. The condition is always true
            // because maxZ is one above every ZIndex, so the child is always set to that value
            // even when it is already on top.
            if (layout.Children.Contains(child))
            {
                //	take current view's z position
                var zVal = child.ZIndex;

                //	find the actual value of the highest z value and increment it
                var maxZ = layout.Children.Max(c => c.ZIndex) + 1;
                    
                //  Only raise the ZIndex, if it has not already been raised above the highest z value
                if (zVal <= (maxZ - 1))
                    child.ZIndex = maxZ;
            }
        }
    }
}
