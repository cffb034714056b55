/*
 * Internal single-method contract for popups that can be asked to update their size.
 */
namespace BelneNor.PartialViews
{
    interface IResizablePopup
    {
        void UpdateSize();
    }
}
