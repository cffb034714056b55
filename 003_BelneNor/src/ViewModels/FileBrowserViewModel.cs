using System.Windows.Input;
using BelneNor.Data;
using BelneNor.Helpers;
using CloudFileProvider.ServiceProxy;
using SyranexWebAPI.Models;

namespace BelneNor.ViewModels;

/// <summary>
/// The file browser page's file service (local or cloud), the file types it offers and what happens to the
/// file the user picks.
/// </summary>
public class FileBrowserViewModel : ViewModel
{
    public FileBrowserViewModel(IFileService fileService, FileTypeFamilies fileType, Func<FileModel, Task> fileSelectedAction)
    {
        FileService = fileService;
        FileType = fileType;
        FileSelectedAction = fileSelectedAction;
        FileExtensions = FileTypeHelper.FileTypeFamilyToFileExtensions(fileType).Select(e => e.ToLower()).Distinct().ToList();
    }

    public IFileService FileService { get; }

    public FileTypeFamilies FileType { get; }

    public Func<FileModel, Task> FileSelectedAction { get; }

    /// <summary>
    /// The extensions (with their dot, lower case) of the files the browser lists besides folders.
    /// </summary>
    public IEnumerable<string> FileExtensions { get; }

    public string FileExtensionsString => string.Join(", ", FileExtensions);

    public string Title => Translator.Localize($"FileBrowserPage_Title_Select{FileType}");

    /// <summary>
    /// Set by the page: switches the browser between its list and grid views.
    /// </summary>
    public ICommand ToggleViewCommand { get; set; }
}
