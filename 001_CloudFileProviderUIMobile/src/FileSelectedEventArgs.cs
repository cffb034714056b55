/*
 * Carries the file model the user picked, passed to handlers of the file-selection event.
 */
using SyranexWebAPI.Models;

namespace CloudFileProvider.UI.Mobile;

public class FileSelectedEventArgs : EventArgs
{
	public FileModel File { get; set; }

    public FileSelectedEventArgs()
    {
    }

    public FileSelectedEventArgs(FileModel file)
    {
        File = file;
    }

}
