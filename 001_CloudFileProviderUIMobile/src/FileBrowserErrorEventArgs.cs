/*
 * Carries the exception that the file browser hands to subscribers of its error event.
 */
namespace CloudFileProvider.UI.Mobile;

public class FileBrowserErrorEventArgs : EventArgs
{
    public Exception Exception { get; set; }

    public FileBrowserErrorEventArgs()
    {
    }

    public FileBrowserErrorEventArgs(Exception exception)
    {
        Exception = exception;
    }

}
