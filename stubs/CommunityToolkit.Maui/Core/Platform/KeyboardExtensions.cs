// Stand-in for CommunityToolkit.Maui (not served by any registry here): called members only.
using Microsoft.Maui;

namespace CommunityToolkit.Maui.Core.Platform;

public static class KeyboardExtensions
{
    /// <summary>
    /// Here the console is the keyboard and is always there, so there is nothing to show.
    /// </summary>
    public static Task<bool> ShowKeyboardAsync(this ITextInput targetView, CancellationToken token = default)
    {
        return Task.FromResult(true);
    }
}
