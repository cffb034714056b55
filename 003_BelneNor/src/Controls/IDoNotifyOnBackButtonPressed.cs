/*
 * Lets an implementer respond to a back button press with a boolean result.
 */
namespace BelneNor.Controls
{
    public interface IDoNotifyOnBackButtonPressed
    {
        bool BackButtonPressed();
    }
}
