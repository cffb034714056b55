using System.Windows.Input;

namespace BelneNor.ViewModels
{
    /// <summary>
    /// One button of the multi-button popup: its text, style, command and UI test id.
    /// </summary>
    public class MultiButtonPopupMessageButtonItem
    {
        public string Text { get; set; }
        public Style Style { get; set; }
        public ICommand Command { get; set; }
        public string AutomationId { get; set; }
    }
}
