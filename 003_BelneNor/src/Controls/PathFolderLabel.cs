/*
 * A Label subclass adding one settable string property, CaseSensitiveFolderName.
 */
namespace BelneNor.Controls;

public class PathFolderLabel : Label
{
    public string CaseSensitiveFolderName { get; set; }
}
