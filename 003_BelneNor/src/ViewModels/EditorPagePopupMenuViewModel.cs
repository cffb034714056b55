/*
 * Holds the state behind the editor page's popup menu: a command for each menu action, flags for
 * which entries are enabled or shown, and the current file name. Every settable property goes
 * through SetProperty, so bound menu items update when the page assigns a new command or flag. The
 * commands are handed in from outside rather than built here, so a command that is never set stays
 * null.
 */
using System.Windows.Input;
using BelneNor.Models;

namespace BelneNor.ViewModels;

public class EditorPagePopupMenuViewModel : ViewModel
{
    private ICommand _saveFileCommand;
    private ICommand _saveFileAsCommand;
    private ICommand _renameFileCommand;
    private ICommand _labelSetupCommand;
    private ICommand _showRibbonFooterCommand;
    private ICommand _hideRibbonFooterCommand;
    private ICommand _shareLabelCommand;

    public ICommand SaveFileCommand
    {
        get => _saveFileCommand;
        set => SetProperty(ref _saveFileCommand, value);
    }

    private string _fileName;

    /// <summary>
    /// Its backing field is declared at the end of the class, but the property works the same way
    /// as the others.
    /// </summary>
    public ICommand OpenFileCommand
    {
        get => _openFileCommand;
        set => SetProperty(ref _openFileCommand, value);
    }

    public ICommand SaveFileAsCommand
    {
        get => _saveFileAsCommand;
        set => SetProperty(ref _saveFileAsCommand, value);
    }

    public ICommand RenameFileCommand
    {
        get => _renameFileCommand;
        set => SetProperty(ref _renameFileCommand, value);
    }

    public ICommand LabelSetupCommand
    {
        get => _labelSetupCommand;
        set => SetProperty(ref _labelSetupCommand, value);
    }

    public ICommand ShowRibbonFooterCommand
    {
        get => _showRibbonFooterCommand;
        set => SetProperty(ref _showRibbonFooterCommand, value);
    }

    public ICommand HideRibbonFooterCommand
    {
        get => _hideRibbonFooterCommand;
        set => SetProperty(ref _hideRibbonFooterCommand, value);
    }

    public ICommand ShareLabelCommand
    {
        get => _shareLabelCommand;
        set => SetProperty(ref _shareLabelCommand, value);
    }
    
    public string FileName  
    {  
        get => _fileName;
        set => SetProperty(ref _fileName, value);
    }
    
    private bool _canSetupLabel;
    public bool CanSetupLabel
    {
        get => _canSetupLabel;
        set => SetProperty(ref _canSetupLabel, value);
    }
    
    private bool _canSaveLabel;
    public bool CanSaveLabel
    {
        get => _canSaveLabel;
        set => SetProperty(ref _canSaveLabel, value);
    }
    
    private bool _canShareLabel;
    public bool CanShareLabel
    {
        get => _canShareLabel;
        set => SetProperty(ref _canShareLabel, value);
    }
    
    /// <summary>
    /// The show and hide thumbnail flags are separate, so the page sets each one itself; nothing
    /// here keeps them opposite.
    /// </summary>
    private bool _canShowThumbnailsOption;
    public bool CanShowThumbnailsOption
    {
        get => _canShowThumbnailsOption;
        set => SetProperty(ref _canShowThumbnailsOption, value);
    }

    private bool _canHideThumbnailsOption;
    public bool CanHideThumbnailsOption
    {
        get => _canHideThumbnailsOption;
        set => SetProperty(ref _canHideThumbnailsOption, value);
    }
    
    /// <summary>
    /// Read from Common on every get and raises no change notification, so it gives the flag's
    /// value at the moment the binding reads it.
    /// </summary>
    public bool IsELMLite => Common.IsELMLite;
    
    private ICommand _openFileCommand;
}
