// Stand-in for CommunityToolkit.Maui (not served by any registry here): called members only.
// There is no screen edge to slide a bar in from: Show writes the message to the console.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Alerts;

public class Snackbar : ISnackbar
{
    readonly string _message;
    readonly string _actionButtonText;

    Snackbar(string message, string actionButtonText)
    {
        _message = message;
        _actionButtonText = actionButtonText;
    }

    public static ISnackbar Make(string message, Action? action = null, string actionButtonText = "OK", TimeSpan? duration = null)
    {
        return new Snackbar(message, action is null ? string.Empty : actionButtonText);
    }

    public Task Show(CancellationToken token = default)
    {
        Console.WriteLine(string.IsNullOrEmpty(_actionButtonText) ? $"[{_message}]" : $"[{_message}  ({_actionButtonText})]");
        return Task.CompletedTask;
    }

    public Task Dismiss(CancellationToken token = default)
    {
        return Task.CompletedTask;
    }
}
