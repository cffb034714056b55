namespace BelneNor.ViewModels
{
    /// <summary>
    /// View model of the About page; the page binds to its own texts and commands.
    /// </summary>
    public class AboutViewModel : ViewModel
    {
    }
}
