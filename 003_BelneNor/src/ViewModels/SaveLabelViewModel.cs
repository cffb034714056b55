/*
 * Backs the dialog where a label name is entered before saving. It keeps the typed name and
 * restyles the primary button whenever the name turns valid or invalid. On confirm it turns the
 * name into the value passed to the caller's OkCommand. For printer storage that value is the bare
 * name. Otherwise the name gets a forced extension and is placed in the user files folder or
 * beside the original file, then checked against existing files according to the
 * FilenameRestriction given at construction. The caller supplies OkCommand and CancelCommand; if
 * they are null, the matching taps have no effect.
 */
#nullable enable
using System.IO;
using System.Windows.Input;

using AsyncAwaitBestPractices.MVVM;

using CloudFileProvider.ServiceProxy;

using BelneNor.ExtensionMethods;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;


using CymeNia.Logging;

namespace BelneNor.ViewModels;

public class SaveLabelViewModel : PopupMessageViewModel
{
    /// <summary>
    /// Read directly by HasInvalidCharacter; assign it only through LabelName so that the button
    /// style notification fires.
    /// </summary>
    private string _labelName;
    /// <summary>
    /// Decides what happens when the target file already exists; it is consulted only in
    /// OnPrimaryButtonTapped.
    /// </summary>
    private readonly FilenameRestriction _filenameRestriction;
    private readonly bool _storeOnPrinter;
    private ICommand? _primaryButtonTappedCommand;
    private ICommand? _secondaryButtonTappedCommand;

    public SaveLabelViewModel(string originalFilename, FilenameRestriction filenameRestriction, bool storeOnPrinter)
    {
        OriginalFilename = originalFilename;
        _storeOnPrinter = storeOnPrinter;
        _filenameRestriction = filenameRestriction;
        // Printer storage shows the stem ("dir/box.BWS" becomes "box"), while local saving shows
        // the full file name ("box.BWS"), which OnPrimaryButtonTapped later normalizes.
        LabelName = _storeOnPrinter ? Path.GetFileNameWithoutExtension(originalFilename) : Path.GetFileName(originalFilename)!;
    }

    public ICommand? OkCommand { get; set; }

    public ICommand? CancelCommand { get; set; }

    public ICommand PrimaryButtonTappedCommand
    {
        get
        {
            // Built once and cached. Exceptions thrown by OnPrimaryButtonTapped go to the error
            // callback and are logged instead of propagating.
            return
                _primaryButtonTappedCommand
                ?? (_primaryButtonTappedCommand =
                    new AsyncCommand(OnPrimaryButtonTapped,
                    null,
                    ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping primary button in save label view.")));
        }
    }

    public ICommand SecondaryButtonTappedCommand
    {
        get
        {
            return
                _secondaryButtonTappedCommand //This also decide the type of button to be used
                ?? (_secondaryButtonTappedCommand = new Command(OnSecondaryButtonTapped));
        }
    }

    public Entry? NameEntry { get; set; }

    //The name input text a user types in the ui.
    public string LabelName
    {
        get => _labelName;
        set
        {
            _labelName = value;
            OnPropertyChanged(nameof(LabelName));
            // The style depends on HasInvalidCharacter, so raising it on every keystroke lets the
            // bound button switch between the OK and Cancel looks as the user types.
            OnPropertyChanged(nameof(PrimaryButtonStyle));
        }
    }

    public string OriginalFilename { get; }

    public Style? PrimaryButtonStyle
    {
        get
        {
            // A valid name gets the OK style. An empty name, a leading dot or a forbidden
            // character gets the Cancel style. The result is null when there is no current
            // Application.
            return !HasInvalidCharacter()
                ? Application.Current?.Resources["DarkModalOkButtonStyle"] as Style
                : Application.Current?.Resources["DarkModalCancelButtonStyle"] as Style;
        }
    }


    /// <summary>
    /// Steps run in a fixed order: reject an invalid name, take the printer shortcut, normalize the
    /// extension, pick the folder, check for an existing file, then hand the full path to
    /// OkCommand.
    /// </summary>
    private async Task OnPrimaryButtonTapped()
    {
        //No invalid characters
        if (HasInvalidCharacter())
        {
            return;
        }

        //storeOnPrinter(file save to printer set), we don't save locally. No further checking
        if (_storeOnPrinter)
        {
            // Only the stem is passed, so typed "box.BWS" becomes "box". Nothing is written
            // locally here, so no existence check is made.
            OkCommand?.Execute(Path.GetFileNameWithoutExtension(LabelName));
            return;
        }


        //We will overwrite this variable with the real filename we save to 
        var filename = LabelName;


        //NOTE: Our scaled down version only handles bmm, forced
        if (Common.IsELMLite)
        {
            // "shelf" becomes "shelf.bmm". "shelf.BMM" is kept as typed because the check ignores
            // case.
            if (!filename.EndsWith(".bmm", StringComparison.OrdinalIgnoreCase))
            {
                filename = LabelName + ".bmm";
            }

            //For bmm, we won't force upper case.
            filename = Path.GetFileNameWithoutExtension(filename)
                       + Path.GetExtension(filename);
        }
        else
        {

            // "shelf" becomes "shelf.BWS". "shelf.bws" passes the check, and the next step
            // rewrites it to "shelf.BWS".
            if (!filename.EndsWith(".BWS", StringComparison.OrdinalIgnoreCase))
            {
                filename = LabelName + ".BWS";
            }

            filename = Path.GetFileNameWithoutExtension(filename)
                       + Path.GetExtension(filename).ToUpper();
        }

        var originalLabelFolderPath = Path.GetDirectoryName(OriginalFilename);
        var fileService = Common.GetInstance<ILocalFileService>();

        var filePath = string.Empty;

        //First checking if it's a new label
        if (string.IsNullOrEmpty(originalLabelFolderPath) || originalLabelFolderPath == AppSettings.ApplicationUserFilesDirectoryPath
            || DeviceInfo.Platform == DevicePlatform.iOS)
        {
            filePath = Path.Combine(AppSettings.ApplicationUserFilesDirectoryPath, filename);
        }
        else
        {
            filePath = Path.Combine(originalLabelFolderPath, filename);
        }


        // Alerts are shown from the first page on the custom navigation stack. With an empty stack
        // no existence check runs and the path is accepted as is.
        if (Common.CustomNavigation.NavigationStack.Count > 0)
        {
            var doesFileExist = fileService.FileExistsNonAsync(filePath);

            //UI display file name doesn't include extension
            filename = Common.IsELMLite
            ? Path.GetFileNameWithoutExtension(filename)
            : filename;


            if (doesFileExist)
            {
                var appName = Common.IsELMLite ? "AppName_Lite".Localize() : "AppName".Localize();

                // FileMustNotExist blocks any existing file. FileMustNotExistUnlessMatchesOriginal
                // blocks unless the name equals the original's by case-sensitive string
                // comparison. For example, resaving "a.BWS" as "a.BWS" passes, while saving as an
                // existing "b.BWS" is blocked. A block shows the alert and keeps the dialog open
                // without calling either command.
                if ((_filenameRestriction == FilenameRestriction.FileMustNotExist) ||
                    ((_filenameRestriction == FilenameRestriction.FileMustNotExistUnlessMatchesOriginal) && (filename != (Common.IsELMLite ? Path.GetFileNameWithoutExtension(OriginalFilename) : Path.GetFileName(OriginalFilename)))))
                {
                    await Common.CustomNavigation.NavigationStack.First().DisplayAlert(
                        appName,
                        string.Format("SaveLabelView_Overwrite".Localize(),
                            filename), "OK".Localize());
                    return;
                }

                if (_filenameRestriction == FilenameRestriction.FileMayExist)
                {
                    // For FileMayExist, declining the overwrite cancels the whole save through
                    // CancelCommand instead of returning to the dialog.
                    if (!await Common.CustomNavigation.NavigationStack.First().DisplayAlert(
                            appName,
                            string.Format("SaveLabelView_OverwriteExisting".Localize(),
                                filename), "OK".Localize(), "CANCEL".Localize()))
                    {
                        CancelCommand?.Execute(null);
                        return;
                    }
                }
            }
        }

        // Receives the full path, for example the user files folder combined with "shelf.BWS".
        OkCommand?.Execute(filePath);
    }

    private void OnSecondaryButtonTapped()
    {
        CancelCommand?.Execute(null);
    }

    /// <summary>
    /// This only raises FocusNameEntryEvent. Nothing in this class uses NameEntry, so focusing
    /// depends on a subscriber.
    /// </summary>
    public void SetFocusToTextInput()
    {
        FocusNameEntryEvent?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? FocusNameEntryEvent;

    /// <summary>
    /// Returns true for an empty or whitespace name, a name starting with ".", or a name containing
    /// any listed character. On iOS the control characters 0x1c and 0x1d are also rejected. For
    /// example, "a:b" and ".hidden" are invalid, while "label 1" is valid.
    /// </summary>
    private bool HasInvalidCharacter()
    {
        const string INVALID_CHARACTERS = "?,\\/*:<>|\"";

        if (DeviceInfo.Platform == DevicePlatform.iOS) //iOS specifics
        {
            foreach (var c in _labelName)
            {
                if (0x1c == c              /* fs */
                    || 0x1d == c /* gs */)
                {
                    return true;
                }
            }
        }

        return string.IsNullOrWhiteSpace(_labelName)
               || _labelName.StartsWith(".")
               || INVALID_CHARACTERS.Any(_labelName.Contains);
    }

    /// <summary>
    /// Specifies whether is it allowed to have file with the same name as provided
    /// </summary>
    public enum FilenameRestriction
    {
        FileMayExist = 0,
        FileMustNotExist,
        FileMustNotExistUnlessMatchesOriginal
    }
}
