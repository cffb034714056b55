/*
 * Empty type with only a parameterless constructor and no state.
 */
namespace BelneNor.ViewModels;

public class PopupViewModelBase
{
    public PopupViewModelBase()
    {
    }
}
