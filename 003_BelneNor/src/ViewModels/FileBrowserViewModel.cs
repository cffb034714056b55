using System.Windows.Input;
using BelneNor.Data;
using BelneNor.Helpers;
using CloudFileProvider.ServiceProxy;
using SyranexWebAPI.Models;

namespace BelneNor.ViewModels;

/// <summary>
/// The model of a file browser page: the file service (local or cloud) it browses, the
/// extensions of the file type it shows, and what is done with the file picked.
/// </summary>
public class FileBrowserViewModel : ViewModel
{
    public FileBrowserViewModel(IFileService fileService, FileTypeFamilies fileType, Func<FileModel, Task> fileSelectedAction)
    {
        FileService = fileService;
        FileType = fileType;
        FileExtensions = fileType.FileTypeFamilyToFileExtensions().ToList();
        FileSelectedAction = fileSelectedAction;
    }

    public IFileService FileService { get; }

    public FileTypeFamilies FileType { get; }

    /// <summary>
    /// The extensions shown, each with its leading dot (".csv").
    /// </summary>
    public IEnumerable<string> FileExtensions { get; }

    public Func<FileModel, Task> FileSelectedAction { get; }

    /// <summary>
    /// Switches the browser between its list and grid views; the page sets it.
    /// </summary>
    public ICommand ToggleViewCommand { get; set; }

    public string Title => Translator.Localize($"FileBrowserPage_Title_Select{FileType}");

    public string FileExtensionsString => string.Join(", ", FileExtensions);
}
