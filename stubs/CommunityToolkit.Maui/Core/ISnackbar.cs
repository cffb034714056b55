// Stand-in for CommunityToolkit.Maui (not served by any registry here): called members only.
namespace CommunityToolkit.Maui.Core;

public interface ISnackbar
{
    Task Show(CancellationToken token = default);

    Task Dismiss(CancellationToken token = default);
}
