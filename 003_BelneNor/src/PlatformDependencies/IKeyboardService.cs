/*
 * Reports when the on-screen keyboard is shown or hidden, gives its height, and dismisses it.
 */
namespace BelneNor.PlatformDependencies
{
    public interface IKeyboardService
    {
        event EventHandler KeyboardIsShown;

        event EventHandler KeyboardIsHidden;

        int KeyboardHeight { get; }

        void DismissKeyboard();
    }
}
