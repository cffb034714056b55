using System.Threading;
using BelneNor.BaseClasses;

namespace BelneNor.Pages;

/// <summary>
/// This is a wrapper for all the components that make up the Label Editor.
/// </summary>
public partial class EditorPage : BaseContentPage
{
    /// <summary>
    /// Static, so every EditorPage instance shares it; a count of 1 lets only one label file save
    /// run at a time across pages.
    /// </summary>
    private static readonly SemaphoreSlim _fileSavingSemaphore = new(1, 1);
    /// <summary>
    /// Static with a count of 1: a second scanner page request waits or fails until the holder
    /// releases it.
    /// </summary>
    private static readonly SemaphoreSlim _onlyAllowOneScannerPageAtATimeSemaphore = new(1, 1);

    /// <summary>
    /// Grouped UI updates that do not affect each other concurrently,
    /// OnPropertyChanged must be called on the UI Thread, hence the reason for this.
    /// </summary>
    public static object SingleUiPropertyLockObject = new object();
}
